/*
 * Lists every row of the MySQL messages table with a row count. A button clears the messages
 * through LogicControl.ClearMessages and refreshes the page.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Alnedex.DNS.Web;
using Alnedex.Web.Controls;
using Alnedex.DNS.ControlCore.Data;
using Alnedex.DNS.ControlCore;
using WebForms = Alnedex.Web.UI.WebForms;

public partial class manage_messages : System.Web.UI.Page, Alnedex.Web.ISmPage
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
        using (MySQL Mysql = new MySQL())
        {
            // Sorting by id descending lists the highest id first.
            DataTable dt = Mysql.DataSource.GetDataTable("SELECT * FROM `messages` ORDER BY id DESC");
            // The total is the count of the rows fetched, so it always matches what the repeater
            // shows.
            ctlMessageTotalLabel.Text = dt.Rows.Count.ToString();
            this.Repeater1.DataSource = dt;
            this.Repeater1.DataBind();
        }
    }

    public void DrawPage()
    {
        BindData();
    }

    public void InitPage()
    {
        if (!IsPostBack)
        {
            DrawPage();
        }
    }

    protected void ctlClearMessageButton_Click(object sender, EventArgs e)
    {
        using (LogicControl lc = new LogicControl())
        {
            // ClearMessages returns a number, which is shown in the notice before the page
            // refreshes.
            int retn = lc.ClearMessages();
            WebForms.MessageBox("已经" + retn + "删除掉条信息。");
            WebForms.RefreshPage();
        }
    }
}
