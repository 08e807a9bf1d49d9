/*
 * Switches the status area between two views: logged in shows the user-name label and the logout
 * button, and logged out shows the two links instead. Clicking logout ends the session and sends
 * the browser to the sign-in page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Alnedex.DNS.Web;

public partial class controls_userstatusmenu : System.Web.UI.UserControl
{
    UserSession us = new UserSession();
    protected void Page_Load(object sender, EventArgs e)
    {
        us.ReadSession();
        if (us.State == Alnedex.Web.Controls.LoginState.Logined)
        {
            // Non-breaking spaces pad the name on both sides inside the label.
            ctlStatusLabel.Text = "&nbsp;用户:" + us.UserName + "&nbsp;";
            ctlLogoutButton.Visible = true;
            ctlStatusLabel.Visible = true;
            HyperLink1.Visible = false;
            HyperLink2.Visible = false;
        }
        else
        {
            ctlLogoutButton.Visible = false;
            ctlStatusLabel.Visible = false;
            HyperLink1.Visible = true;
            HyperLink2.Visible = true;
        }
    }
    protected void ctlLogoutButton_Click(object sender, EventArgs e)
    {
        us.DoLogout();
        // This relative path resolves against the current page's URL, going up one folder and then
        // into user.
        Response.Redirect("../user/signin.aspx");
    }
}
