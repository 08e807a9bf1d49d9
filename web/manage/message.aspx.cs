/*
 * Shows one message record, chosen by the numeric id query parameter, in read-only labels and a
 * text box. Page_Load reads the user session and continues only when VaildateLogin(10) succeeds.
 * InitPage then renders on the first request only, and DrawPage hands off to BindData, which
 * queries the messages table and copies each column into its control. Nothing is rebound on
 * postbacks, so the controls keep the values they already hold.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using static Alnedex.DNS.ControlCore.Helper;
using Alnedex.DNS.ControlCore.Data;
using Alnedex.DNS.Web;
using Alnedex.Data.SqlClient;
using Alnedex.Web;
using Alnedex.Web.UI;
using Alnedex.Web.Controls;

public class manage_message : System.Web.UI.Page, Alnedex.Web.ISmPage
{
    protected Label ctlTitleLabel;
    protected Label ctlFromLabel;
    protected Label ctlTypeLabel;
    protected Label ctlSubTypeLabel;
    protected Label ctlLevelLabel;
    protected Label ctlDateLabel;
    protected TextBox ctlContentLabel;

    UserSession us = new UserSession();
    protected void Page_Load(object sender, EventArgs e)
    {
        us.ReadSession();
        if (us.VaildateLogin(10))
            this.InitPage();
    }
    public void BindData()
    {
        int msgid = int.Parse(Request["id"]);
        using (MySQL mysql = new MySQL())
        {
            DataTable dt = mysql.DataSource.GetDataTable("SELECT * FROM `messages` WHERE id = "+msgid);
            // An id that matches no row, or more than one, leaves every field except the title
            // empty and puts a not-found text in the title.
            if (dt.Rows.Count == 1)
            {
                this.ctlTitleLabel.Text = dt.Rows[0]["title"].ToString();
                this.ctlTypeLabel.Text = dt.Rows[0]["type"].ToString();
                this.ctlFromLabel.Text = dt.Rows[0]["from"].ToString();
                this.ctlSubTypeLabel.Text = dt.Rows[0]["subtype"].ToString();
                this.ctlLevelLabel.Text = dt.Rows[0]["level"].ToString();
                this.ctlDateLabel.Text = dt.Rows[0]["date"].ToString();
                this.ctlContentLabel.Text = dt.Rows[0]["content"].ToString();
            }
            else
                this.ctlTitleLabel.Text = "消息不存在";
        }
    }

    public void DrawPage()
    {
        this.BindData();
    }

    public void InitPage()
    {
        if (!this.IsPostBack)
            this.DrawPage();
    }
}
