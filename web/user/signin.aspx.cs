/*
 * Signs a user in: after the password check succeeds, the stored level must be non-zero before the
 * session is logged in and the browser is sent to the domain list.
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
using System.Net.Mail;

public partial class user_signin : System.Web.UI.Page
{
    UserSession us = new UserSession();

    protected void Page_Load(object sender, EventArgs e)
    {
        us.ReadSession();

        // The message parameter is HTML-encoded because it comes from the URL and is written into
        // the page on every load.
        ctlMsgLabel.Text = HttpUtility.HtmlEncode(Request.QueryString["message"]);
    }

    protected void ctlLoginButton_Click(object sender, EventArgs e)
    {
        using (LogicControl lc = new LogicControl())
        {
            if (lc.ValidateUserPassword(ctlUsernameTextBox.Text, ctlPasswordTextBox.Text) == STATECODE.SUCCESS)
            {
                int level = lc.GetUserlevel(ctlUsernameTextBox.Text);
                if (level != 0)
                {
                    us.DoLogin(ctlUsernameTextBox.Text, ctlPasswordTextBox.Text, level);
                    // Redirect ends the current response, so nothing after it runs on success.
                    Response.Redirect("../dns/domains.aspx");
                }
                else ctlMsgLabel.Text = "用户权限鉴别失败。";
            }
            else ctlMsgLabel.Text = "用户名密码错误！";
        }
    }
}
