/*
 * Edits the stored SMTP and site settings and sends a test mail. The first request fills the grade
 * list and copies Config into the controls. Submit writes every field through LogicControl, then
 * reloads Config so later reads, including the test mail, use the new values.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Alnedex.DNS.Web;
using Alnedex.Web.Controls;
using Alnedex.DNS.ControlCore;
using WebForms = Alnedex.Web.UI.WebForms;

public partial class manage_config : System.Web.UI.Page, Alnedex.Web.ISmPage
{
    UserSession us = new UserSession();

    protected void Page_Load(object sender, EventArgs e)
    {
        us.ReadSession();
        // Unlike most pages here, the gate passes 100 to VaildateLogin.
        if (us.VaildateLogin(100))
            InitPage();
    }

    public void BindData()
    {
        Config.LoadConfig();
        ctlSmtpHostTextBox.Text = Config.Smtp_Host;
        ctlSmtpUserTextBox.Text = Config.Smtp_User;
        ctlSmtpPasswordTextBox.Text = Config.Smtp_Password;
        ctlSmtpEnableTlsCheckBox.Checked = Config.Smtp_EnableTls;
        ctlSmtpFromTextBox.Text = Config.Smtp_From;
        ctlSmtpNameTextBox.Text = Config.Smtp_Name;
        ctlUrlServer1TextBox.Text = Config.Set_UrlServer1;
        // Setting Text selects the item with that value, so DrawPage adds the items before calling
        // BindData.
        ctlNewUserGradeDropDownList.Text = Config.Set_NewUserGrade;
    }

    public void DrawPage()
    {
        ctlNewUserGradeDropDownList.Items.Add(new ListItem("无权限添加域名(0)", "0"));
        ctlNewUserGradeDropDownList.Items.Add(new ListItem("普通权限用户(1)", "1"));
        ctlNewUserGradeDropDownList.Items.Add(new ListItem("可以使用Url记录用户(3)", "3"));
        // These handlers switch the input to type text while it has focus and back to password on
        // blur.
        ctlSmtpPasswordTextBox.Attributes.Add("onfocus", "get('" + ctlSmtpPasswordTextBox.ClientID + "').type = 'text';");
        ctlSmtpPasswordTextBox.Attributes.Add("onblur", "get('" + ctlSmtpPasswordTextBox.ClientID + "').type = 'password';");
        BindData();
    }

    public void InitPage()
    {
        // Filling the controls only on the first request keeps posted edits, so the submit handler
        // reads the user's input rather than reloaded values.
        if (!IsPostBack)
        {
            DrawPage();
        }
    }

    protected void ctlSubmitButton_Click(object sender, EventArgs e)
    {
        using (LogicControl lc = new LogicControl())
        {
            lc.WriteConfig("smtp_host", ctlSmtpHostTextBox.Text);
            lc.WriteConfig("smtp_user", ctlSmtpUserTextBox.Text);
            lc.WriteConfig("smtp_password", ctlSmtpPasswordTextBox.Text);
            lc.WriteConfig("smtp_from", ctlSmtpFromTextBox.Text);
            lc.WriteConfig("smtp_enabletls", ctlSmtpEnableTlsCheckBox.Checked.ToString());
            lc.WriteConfig("smtp_name", ctlSmtpNameTextBox.Text);
            lc.WriteConfig("set_urlserver1", ctlUrlServer1TextBox.Text);
            lc.WriteConfig("set_newusergrade", ctlNewUserGradeDropDownList.SelectedValue);
            // Reloading after the writes makes the in-memory Config match what was just stored.
            Config.LoadConfig();
            ctlMsgLabel.Text = "更新成功";
        }
    }

    protected void ctlTextMailLinkButton_Click(object sender, EventArgs e)
    {
        // The test mail goes to the SMTP user address. Success means the reply contains "success";
        // otherwise the reply follows the failure text.
        string response = Helper.SendMail(Config.Smtp_User, "测试邮件", "测试邮件主体", false);
        if (response.Contains("success"))
            ctlMsgLabel.Text = "测试成功";
        else
            ctlMsgLabel.Text = "测试失败，" + response;
    }
}
