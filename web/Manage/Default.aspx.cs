/*
 * Reads the session on each load and calls InitPage only when VaildateLogin(10) returns true;
 * BindData, DrawPage and InitPage have empty bodies, so nothing is bound or drawn from code.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Alnedex.DNS.Web;
using Alnedex.Web.Controls;

public partial class Manage_Default : System.Web.UI.Page, Alnedex.Web.ISmPage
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
}
