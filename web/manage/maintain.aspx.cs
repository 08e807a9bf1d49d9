/*
 * Lets a user send a typed command, or the fixed reloadall command, through
 * Helper.SendCommandToAllServer.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Alnedex.DNS.Web;
using Alnedex.Web.Controls;
using Alnedex.DNS.ControlCore;

public partial class manage_maintain : System.Web.UI.Page, Alnedex.Web.ISmPage
{
    UserSession us = new UserSession();

    protected void Page_Load(object sender, EventArgs e)
    {
        us.ReadSession();
        if (us.VaildateLogin(10))
            InitPage();
    }

    public void BindData()
    {

    }

    public void DrawPage()
    {

    }

    public void InitPage()
    {

    }

    protected void ctlCmdButton_Click(object sender, EventArgs e)
    {
        if (ctlCmdTextBox.Text == "") return;
        string cmd = ctlCmdTextBox.Text;
        string[] cmds = cmd.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
        // Input made only of spaces is not sent. Neither is input whose first word is exit in any
        // case: "  Exit now" splits to "Exit", which lowercases to "exit".
        if (cmds.Length == 0 || cmds[0].ToLower() == "exit") return;
        // The original text is sent untouched, including leading or repeated spaces; the split
        // serves only the checks above.
        Helper.SendCommandToAllServer(ctlCmdTextBox.Text);
    }

    protected void ctlReloadAllButton_Click(object sender, EventArgs e)
    {
        Helper.SendCommandToAllServer("reloadall");
    }
}
