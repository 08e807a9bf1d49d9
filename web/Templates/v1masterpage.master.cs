using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Alnedex.Web.Controls;
using Alnedex.DNS.Web;
using Alnedex.DNS.ControlCore;

public class Templates_v1masterpage : System.Web.UI.MasterPage, Alnedex.Web.ISmPage
{
    protected ContentPlaceHolder head;
    protected Label ctlUserStateLabel;
    protected LinkButton ctlLogoutLinkButton;
    protected UserControl UserStatusMenu1;
    protected ContentPlaceHolder ContentPlaceHolder1;
    protected Label ctlSoftInfoLabel;
    protected Label ctlNewVersionPopLabel;
    protected Label ctlCopyrightLabel;
    protected HtmlForm form1;

    /// <summary>
    /// Holds no data until ReadSession is called, so each handler reads it before using State or
    /// UserName.
    /// </summary>
    UserSession us = new UserSession();

    protected void Page_Load(object sender, EventArgs e)
    {
        us.ReadSession();

        if (us.State == LoginState.Logined)
        {
            ctlUserStateLabel.Text = "用户：" + us.UserName;
            ctlLogoutLinkButton.Visible = true;
        }
        else
        {
            ctlUserStateLabel.Text = "<a href=\"../user/signin.aspx\">登录</a> 或 <a href=\"../user/signup.aspx\">注册</a>";
            ctlLogoutLinkButton.Visible = false;
        }

        InitPage();
    }

    #region ISmPage 成员

    public void BindData()
    {


    }

    public void DrawPage()
    {
        // A new version is flagged only once update info has loaded; if that flag is false, a
        // mismatch still shows just the current version.
        if (Configure.UpdateInfoInitOK && Configure.CurrentVersion != Configure.WebManagerVersion)
        {
            ctlNewVersionPopLabel.ForeColor = System.Drawing.Color.Red;
            ctlNewVersionPopLabel.Text = "有新版本 " + Configure.WebManagerVersion + "; 当前版本 " + Configure.CurrentVersion;
        }
        else
        {
            ctlNewVersionPopLabel.Text = "版本 " + Configure.CurrentVersion;
        }
        ctlCopyrightLabel.Text = "示例公司 <a href=\"http://www.vendor.example/?come=web_dnsmanager_template_index\" target=\"_blank\">VENDOR.EXAMPLE</a>";
        ctlSoftInfoLabel.Text = Alnedex.DNS.ControlCore.License.SoftName + " " + Alnedex.DNS.ControlCore.License.VersionName;

        // BindData is empty in this master, so this call does nothing.
        BindData();
    }

    public void InitPage()
    {
        // Postbacks skip DrawPage entirely.
        if (!this.IsPostBack)
        {
            DrawPage();
        }
    }

    #endregion

    protected void ctlLogoutLinkButton_Click(object sender, EventArgs e)
    {
        us.ReadSession();
        us.DoLogout();
        // The user is logged out before this redirect sends them to the sign-in page.
        Response.Redirect("../user/signin.aspx");
    }
}
