/*
 * Looks up the host name from the "fqdn" query string and lists its IP addresses in a repeater.
 * Page_Load reads the session and, on a valid login and a first (non-postback) request, runs
 * InitPage, DrawPage, then BindData. An empty name or a failed lookup shows a red message in
 * Label1 instead.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Alnedex.Web;
using Alnedex.DNS.Web;
using System.Data;
using System.Drawing;
using System.Net;

public class utilities_fqdntoip : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState, ISmPage
{
    protected System.Web.UI.HtmlControls.HtmlHead Head1;
    protected Label Label1;
    protected Repeater Repeater1;
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    private UserSession us = new UserSession();

    protected System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return (System.Web.Profile.DefaultProfile)Context.Profile;
        }
    }
    protected ASP.global_asax ApplicationInstance
    {
        get
        {
            return (ASP.global_asax)Context.ApplicationInstance;
        }
    }

    #region 公共方法
    public void BindData()
    {
        IPAddress[] hostAddresses;
        try
        {
            // Any exception, such as an unresolvable name, jumps to the catch block and leaves the
            // repeater unbound.
            hostAddresses = Dns.GetHostAddresses(Request.QueryString["fqdn"]); 

            using (DataTable dt = new DataTable())
            {
                // Repeater markup must bind this column name, and each address becomes one row.
                dt.Columns.Add("ip");

                foreach (IPAddress ip in hostAddresses)
                    dt.Rows.Add(ip.ToString());
                Repeater1.DataSource = dt;
                Repeater1.DataBind();
            }
        }
        catch 
        {
            Label1.ForeColor = Color.Red;
            // The raw query value is HTML-encoded before it goes into the label.
            Label1.Text = "无法解析 [" + HttpUtility.HtmlEncode(Request.QueryString["fqdn"]) + "] 为IP地址。";
        }
    }
    public void DrawPage()
    {
        // A missing or empty name stops here, so no lookup is made.
        if (string.IsNullOrEmpty(Request.QueryString["fqdn"]))
        {
            Label1.ForeColor = Color.Red;
            Label1.Text = "提交的域名为空。";
            return;
        }

        BindData();
        
    }
    public void InitPage()
    {
        if (!IsPostBack)
        {
            DrawPage();
        }
    }
    #endregion

    #region 页面模块
    protected void Page_Load(object sender, EventArgs e)
    {
        us.ReadSession();
        if (us.VaildateLogin()) InitPage();
    }
    #endregion
}
