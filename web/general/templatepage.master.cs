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

public class general_templatepage : System.Web.UI.MasterPage, Alnedex.Web.ISmPage
{
    protected ContentPlaceHolder head;
    protected HtmlHead Head1;
    protected UserControl UserStatusMenu1;
    protected UserControl UserMenu1;
    protected ContentPlaceHolder ContentPlaceHolder1;
    protected Label ctlSoftInfoLabel;
    protected Label ctlNewVersionPopLabel;
    protected Label ctlCopyrightLabel;
    protected HtmlForm form1;

    UserSession us = new UserSession();

    protected void Page_Load(object sender, EventArgs e)
    {
        // BindData checks us.State, so the session must be read before InitPage runs.
        us.ReadSession();
        InitPage();
    }

    #region ISmPage 成员

    public void BindData()
    {
        // The using block disposes the LogicControl when the block exits, even if IsAdmin throws.
        using (new LogicControl())
        {
            if (us.State == LoginState.Logined)
            {
                // The return value is not used here.
                SysHelper.IsAdmin(us);
            }
        }
    }

    public void DrawPage()
    {
        if (Configure.UpdateInfoInitOK && Configure.CurrentVersion != Configure.WebManagerVersion)
        {

            // When a newer version is flagged, this master keeps the label's existing color.
            ctlNewVersionPopLabel.Text = "有新版本 " + Configure.WebManagerVersion + "; 当前版本 " + Configure.CurrentVersion;
        }
        else
        {
            // White is set only for the up-to-date case or when update info has not loaded.
            ctlNewVersionPopLabel.ForeColor = System.Drawing.Color.White;
            ctlNewVersionPopLabel.Text = "版本 " + Configure.CurrentVersion;
        }
        ctlCopyrightLabel.Text = "示例公司 <a href=\"http://www.vendor.example/?come=web_dnsmanager_template_index\" target=\"_blank\">VENDOR.EXAMPLE</a>";
        ctlSoftInfoLabel.Text = Alnedex.DNS.ControlCore.License.SoftName + " " + Alnedex.DNS.ControlCore.License.VersionName;

        BindData();
    }

    public void InitPage()
    {
        if (!this.IsPostBack)
        {
            DrawPage();
        }
    }

    #endregion
}
