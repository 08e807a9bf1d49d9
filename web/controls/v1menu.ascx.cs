/*
 * Reads the current user session when the page loads and makes it available through the public us
 * field.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

public partial class controls_v1menu : System.Web.UI.UserControl
{
    public Alnedex.DNS.Web.UserSession us = new Alnedex.DNS.Web.UserSession();

    protected void Page_Load(object sender, EventArgs e)
    {
        us.ReadSession();
    }
}
