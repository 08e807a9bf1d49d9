/*
 * Master page that, on first load only, fills a label with either a new-version notice or the
 * current version, then calls an empty data-binding hook.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;

using Alnedex.DNS.Web;

public partial class Manage_MasterPage : System.Web.UI.MasterPage, Alnedex.Web.ISmPage
{
    protected System.Web.UI.WebControls.Label ctlNewVersionPopLabel;
    protected void Page_Load(object sender, EventArgs e)
    {
        InitPage();
    }
    public void BindData()
    {

    }
    public void DrawPage()
    {
        // The new version is announced only when update info initialised and the versions differ;
        // otherwise the label turns silver and shows the current version.
        if (Alnedex.DNS.Web.Configure.UpdateInfoInitOK && Configure.CurrentVersion != Configure.WebManagerVersion)
        {
            ctlNewVersionPopLabel.Text = "有新版本(" + Configure.WebManagerVersion + ")";
        }
        else
        {
            ctlNewVersionPopLabel.ForeColor = System.Drawing.Color.Silver;
            ctlNewVersionPopLabel.Text = "版本：" + Configure.CurrentVersion;
        }

        BindData();
    }
    public void InitPage()
    {
        // Postbacks skip drawing, leaving the label as view state restores it.
        if (!IsPostBack) { DrawPage(); }
    }
}
