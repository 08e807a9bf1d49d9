/*
 * Lists the netmarks table and edits one entry at a time; a ?markid= query value switches the form
 * from creating a row to updating that row. InitPage parses markid during Page_Load, before the
 * button and repeater events, so the handlers know which record is being edited. Each repeater row
 * carries an edit link and a delete command keyed by its id.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Alnedex.DNS.Web;
using Alnedex.Web.Controls;
using Alnedex.DNS.ControlCore;
using WebForms = Alnedex.Web.UI.WebForms;
using Alnedex.DNS.ControlCore.Data;
using Alnedex.Data;

public partial class manage_netmarks : System.Web.UI.Page, Alnedex.Web.ISmPage
{
    UserSession us = new UserSession();
    /// <summary>
    /// 0 means no record is being edited; any other value is the id from the query string.
    /// </summary>
    private int markid;

    protected void Page_Load(object sender, EventArgs e)
    {
        us.ReadSession();
        if (us.VaildateLogin(10))
            InitPage();
    }

    public void BindData()
    {
        using (MySQL mysql = new MySQL())
        {
            DataTable dt = mysql.DataSource.GetDataTable("SELECT * FROM `netmarks`");
            if (markid != 0)
            {
                // The filter compares id with markid as text, as in "id = '7'". When no row
                // matches, the boxes stay empty and the form still posts as an update.
                DataRow[] s = dt.Select("id = '" + markid + "'");
                if (s.Length != 0)
                {
                    ctlNetmarkTextbox.Text = s[0]["netmark"].ToString();
                    ctlNotenameTextBox.Text = s[0]["notename"].ToString();
                }
            }
            Repeater1.DataSource = dt;
            Repeater1.DataBind();
            dt.Dispose();
        }
    }

    public void DrawPage()
    {
        if (markid != 0)
        {
            // When a record is being edited, the button label changes to one for submitting
            // changes.
            ctlSubmitButton.Text = "提交修改";
        }
        BindData();
    }

    public void InitPage()
    {
        // int.Parse throws on a non-numeric markid, while an absent or empty value leaves 0.
        if (!String.IsNullOrEmpty(Request.QueryString["markid"])) markid = int.Parse(Request.QueryString["markid"]);
        if (!IsPostBack)
        {
            DrawPage();
        }
    }

    protected void Repeater1_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        // Only item and alternating rows have a DataItem; header, footer and separator rows are
        // skipped.
        if (e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.Item)
        {
            HyperLink modifylink = e.Item.FindControl("ctlModifyHyperLink") as HyperLink;
            LinkButton deletelink = e.Item.FindControl("ctlDeleteLinkButton") as LinkButton;
            modifylink.NavigateUrl = "?markid=" + DataBinder.Eval(e.Item.DataItem, "id").ToString();
            deletelink.CommandName = "deletenetmark";
            // Repeater1_ItemCommand reads this command name and id back when the delete button is
            // clicked.
            deletelink.CommandArgument = DataBinder.Eval(e.Item.DataItem, "id").ToString();
        }
    }

    protected void ctlSubmitButton_Click(object sender, EventArgs e)
    {
        using (LogicControl lc = new LogicControl())
        {
            if (markid == 0)
            {
                lc.CreateNetmark(ctlNetmarkTextbox.Text, ctlNotenameTextBox.Text, 1, 1);
                WebForms.MessageBox("添加成功！");
            }
            else
            {
                // An update reports success only when UpdateNetmark returns STATECODE.SUCCESS.
                if (lc.UpdateNetmark(markid, ctlNetmarkTextbox.Text, ctlNotenameTextBox.Text, 1, 1) == STATECODE.SUCCESS)
                {
                    // The redirect target carries no markid, so the next request is back in create
                    // mode.
                    WebForms.ScriptRedirect("?noaction");
                    WebForms.MessageBox("更新成功！");
                }
                else
                {
                    WebForms.MessageBox("更新失败！");
                }
            }
            WebForms.RefreshPage();
        }
    }

    protected void Repeater1_ItemCommand(object source, RepeaterCommandEventArgs e)
    {
        if (e.CommandName == "deletenetmark")
        {
            using (LogicControl lc = new LogicControl())
            {
                if (lc.RemoveNetmark(int.Parse(e.CommandArgument.ToString())) == STATECODE.SUCCESS)
                {
                    WebForms.MessageBox("删除成功！");
                }
                else
                {
                    WebForms.MessageBox("删除失败！");
                }
            }
            WebForms.RefreshPage();
        }
    }
}
