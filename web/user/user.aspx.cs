/*
 * Page for a signed-in user that follows the InitPage, DrawPage, BindData sequence of the other
 * user pages, running it only on the first request after a successful login check; BindData loads
 * nothing.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Alnedex.DNS.Web;
using Alnedex.Web;

public partial class user_user : System.Web.UI.Page,ISmPage
{
    UserSession us = new UserSession();

    protected void Page_Load(object sender, EventArgs e)
    {
        us.ReadSession();
        if (us.VaildateLogin())
            InitPage();
    }

    public void BindData()
    {
    }

    public void DrawPage()
    {
        BindData();
    }

    public void InitPage()
    {
        if (!IsPostBack)
            DrawPage();
    }
}
