/*
 * Moves ownership of the domain named in the query string to another user over two button clicks.
 * The first click checks that the target is a different, existing user, then reveals the password
 * box and locks the target name. The second click is recognised by the password box being visible.
 * It checks the current user's password and ownership of the domain before calling
 * ChangeDomainOwner. The visibility set between the clicks carries over postbacks through view
 * state.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Alnedex.DNS.Web;
using Alnedex.DNS.ControlCore;
using static Alnedex.DNS.ControlCore.Helper;
using Alnedex.Web;

public partial class user_domaintransmission : System.Web.UI.Page, ISmPage
{
    UserSession us = new UserSession();

    protected void Page_Load(object sender, EventArgs e)
    {
        us.ReadSession();
        if (us.VaildateLogin())
            InitPage();
    }
    /// <summary>
    /// Set by InitPage during Page_Load on each request that passes the login check, so the click
    /// handler, which runs later, sees the encoded name.
    /// </summary>
    string _domain;
    protected void ctlSubmitButton_Click(object sender, EventArgs e)
    {
        if (ctlPasswordTextBox.Visible == true)
        {
            using (LogicControl lc = new LogicControl())
            {
                STATECODE _code = lc.ValidateUserPassword(us.UserName, ctlPasswordTextBox.Text);
                if (_code == STATECODE.SUCCESS)
                {
                    Alnedex.StateFlag f = SysHelper.PageUtilites.ValidateInputRecordOwner(_domain, null, this.us, true, false);
                    if (f.Success)
                    {
                        STATECODE _code2 = lc.ChangeDomainOwner(_domain, ctlToUsernameTextBox.Text);
                        if (_code2 == STATECODE.SUCCESS)
                            ctlMsgLabel.Text = "转移成功！";
                        else ctlMsgLabel.Text = "转移失败！";
                    }
                    else
                        ctlMsgLabel.Text = "错误(" + f.Message + ")！";
                }
                else
                    ctlMsgLabel.Text = "密码错误！";
            }
        }
        else
        {
            using (LogicControl lc = new LogicControl())
            {
                if (this.ctlToUsernameTextBox.Text == us.UserName)
                {
                    ctlMsgLabel.Text = "不能转移给自己。";
                    return;
                }
                else if (!lc.UserIsExist(this.ctlToUsernameTextBox.Text))
                {
                    ctlMsgLabel.Text = "转移的用户不存在。";
                    return;
                }
            }
            ctlPasswordTextBox.Visible = true;
            Label1.Visible = true;
            ctlToUsernameTextBox.ReadOnly = true;
        }
    }


    public void BindData()
    {
    }

    public void DrawPage()
    {
        // Shown decoded back to Unicode and HTML-encoded, since the value comes straight from the
        // query string.
        this.ctlDomainLabel.Text = HttpUtility.HtmlEncode(Alnedex.Text.Punycode.DecodingDomain(_domain));
    }

    public void InitPage()
    {
        _domain = Request.QueryString["domain"];
        // Internationalized names are converted to Punycode so the ownership check and owner
        // change receive the ASCII form.
        if (Helper.IsIDN(_domain)) _domain = Alnedex.Text.Punycode.EncodingDomain(_domain);
        if (!IsPostBack) DrawPage();

    }

}
