/*
 * Web Forms page class whose load handler is empty, so it adds no load-time logic.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class index_Default : System.Web.UI.Page
{
    /// <summary>
    /// Runs on each request to this page, doing nothing.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
    }
}
