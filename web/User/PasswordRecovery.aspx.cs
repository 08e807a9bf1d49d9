/*
 * Lets a visitor recover a password in two stages on one page. Submitting a username and email
 * builds a secret, URL-encodes it into a link back to this page and mails that link. Opening the
 * link makes DrawPage show the second panel. On every click, the update handler decrypts the
 * secret again and splits it into a 32-character hash and a username. It changes the password only
 * when the typed username matches and the hash equals the MD5 of that user's stored password
 * value.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Alnedex.Data.SqlClient;
using Alnedex.DNS.Web;
using Alnedex.Text;
using Alnedex.Security;
using Alnedex.DNS.ControlCore.Data;
using Alnedex.DNS.ControlCore;
using static Alnedex.DNS.ControlCore.Helper;
using static Alnedex.DNS.ControlCore.Helper.TextAndField;
using Alnedex.Web;

public partial class User_PasswordRecovery : System.Web.UI.Page, ISmPage
{
    UserSession us = new UserSession();

    protected void Page_Load(object sender, EventArgs e)
    {
        us.ReadSession();

        InitPage();

        // The button is disabled through a 1 ms timeout rather than at once, because a disabled
        // button is left out of the form post and its server-side click would not fire.
        ctlSubmitButton.OnClientClick = "setTimeout(\"get('" + ctlSubmitButton.ClientID + "').disabled = true\", \"1\");";
    }
    protected void ctlSubmitButton_Click(object sender, EventArgs e)
    {
        string secretText = Op.MakePasswordRecoverSecret(this.ctlUsernameTextBox.Text, this.ctlEmailTextBox.Text);
        // An empty result or the literal "err" means no secret was produced for this username and
        // email, so no mail is sent.
        if (!String.IsNullOrEmpty(secretText) && secretText != "err")
        {
            // UrlEncode keeps the secret intact inside the query string; Request.QueryString
            // decodes it again when the link is opened.
            string verifyUrl = SysHelper.GetWebRootUri() + "/user/passwordrecovery.aspx?secret=" + Server.UrlEncode(secretText);

            string messageBody = @"<p>"+Config.Name+"域名解析系统邮件<br />密码找回连接：<a href=\"" + verifyUrl + "\">" + verifyUrl + "</a></p>";

            string Title = Config.Name + " 找回用户密码";

            string Msg = Helper.SendMail(this.ctlEmailTextBox.Text, Title, messageBody, true);
            // SendMail reports through its returned text: anything not containing "success" is
            // shown to the user as the error detail.
            if (Msg.Contains("success"))
            {
                ctlMsgLabel.Text = "已经发送找回密码邮件。";
                ctlSubmitButton.Enabled = false;
            }
            else ctlMsgLabel.Text = "错误，系统错误(" + Msg + ")";
        }
        else ctlMsgLabel.Text = "用户名和邮箱有问题，无法发送！";
    }

    public void BindData()
    {

    }

    public void DrawPage()
    {
        if (!String.IsNullOrEmpty(Request.QueryString["secret"]))
        {
            Panel1.Visible = false;
            Panel2.Visible = true;

            string str = Request.QueryString["secret"];
            str = Helper.Decrypt(str);
            // Fewer than 33 characters cannot hold the 32-character hash plus a username of at
            // least one character.
            if (str.Length < 33)
                ctlUpdateMsgLabel.Text = "错误！";
        }
        else
        {
            Panel1.Visible = true;
            Panel2.Visible = false;
        }

        this.ctlUsernameTextBox.Text = Request.QueryString["username"];

        BindData();
    }

    public void InitPage()
    {
        // Panels and the pre-filled username are set only on the first request; postbacks keep
        // them through view state.
        if (!IsPostBack)
            DrawPage();
    }
    protected void ctlUpdatePasswordButton_Click(object sender, EventArgs e)
    {
        if (!String.IsNullOrEmpty(Request.QueryString["secret"]))
        {
            string str = Request.QueryString["secret"];
            str = Helper.Decrypt(str);
            if (str.Length >= 33)
            {
                if (ctlPasswordTextBox.Text == ctlRepasswordTextBox.Text)
                {
                    // Example: a decrypted value of 32 hash characters followed by "alice" gives
                    // md5 as those 32 characters and username "alice".
                    string md5 = str.Substring(0, 32);
                    string username = str.Substring(32, str.Length - 32);
                    // Exact, case-sensitive match against the username typed on the second panel.
                    if (this.ctlUsernameTextBox2.Text == username)
                    {
                        using (MySQL mysql = new MySQL())
                        {
                            DataTable dt = mysql.DataSource.GetDataTable("SELECT * FROM `users` WHERE username = '" + mysql.DataSource.InjectFieldReplace(username) + "'");
                            // Zero rows and duplicate rows both end as "no such user".
                            if (dt.Rows.Count == 1)
                            {
                                // The hash is taken over the stored password value as it is now,
                                // so once that value changes the same link no longer matches.
                                string nowpasswordmd5 = SmHash.Get32MD5((string)dt.Rows[0]["password"]);
                                if (nowpasswordmd5.ToLower() == md5.ToLower())
                                {
                                    using (LogicControl logic = new LogicControl())
                                    {
                                        STATECODE code =  logic.ChangeUserPassword(username, ctlPasswordTextBox.Text);
                                        if (code == STATECODE.SUCCESS)
                                        {
                                            ctlUpdateMsgLabel.Text = "修改成功！";
                                            this.ctlUpdatePasswordButton.Enabled = false;
                                        }
                                        else ctlUpdateMsgLabel.Text = "错误:" + TextAndField.STATECODE_TO_STRING(code);
                                    }
                                }
                                else ctlUpdateMsgLabel.Text = "信息校验失败！(password)";
                            }
                            else ctlUpdateMsgLabel.Text = "没有此用户！";
                        }
                    }
                    else
                    {
                        ctlUpdateMsgLabel.Text = "信息校验失败！(username)";
                        return;
                    }
                }
                else ctlUpdateMsgLabel.Text = "两次输入的密码不一样！";
            }
            else ctlUpdateMsgLabel.Text = "错误！";
        }
    }
}
