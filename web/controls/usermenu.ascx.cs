/*
 * Shows the menu panel only when the session reads as logged in, and shows the manage link as well
 * for admin users.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Alnedex.DNS.Web;

public partial class controls_usermenu : System.Web.UI.UserControl
{
    UserSession us = new UserSession();
    protected void Page_Load(object sender, EventArgs e)
    {
        us.ReadSession();
        if (us.State == Alnedex.Web.Controls.LoginState.Logined)
        {
            Panel1.Visible = true;
            // The admin check runs only for logged-in users, and this code only ever shows the
            // manage link.
            if (SysHelper.IsAdmin(us))
            {
                ctlManageHyperLink.Visible = true;
            }
        }
        else
        {
            Panel1.Visible = false;
        }
    }
}
