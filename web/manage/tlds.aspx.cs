/*
 * Lists, adds, renames and deletes top-level domains through LogicControl. A "modifyTLD" query
 * value switches the page into edit mode: DrawPage makes the text box single-line and relabels the
 * submit button, and BindData puts the matching TLD into the box while binding the full list to
 * Repeater1. Submit adds each line as a new TLD when modifyTLD is null, and otherwise replaces
 * modifyTLD with the box text. Each repeater row links to edit mode and carries a delete command.
 */
using System;
using System.Data;
using Alnedex.DNS.Web;
using Alnedex.DNS.ControlCore;
using Alnedex.DNS.ControlCore.Data;
using Alnedex.Web;
using Alnedex.Web.Controls;
using Alnedex.Web.UI;

public partial class manage_tlds : System.Web.UI.Page, Alnedex.Web.ISmPage
{
    UserSession us = new UserSession();
    string modifyTLD;
    protected void Page_Load(object sender, EventArgs e)
    {
        us.ReadSession();
        if (us.VaildateLogin(10))
            InitPage();
    }
    
    public void BindData()
    {
        using (LogicControl logic = new LogicControl())
        {
            var tlds = logic.GetTopLevelDomains();
            DataTable dt = new DataTable();
            dt.Columns.Add("tld");
            foreach (var item in tlds)
            {
                dt.Rows.Add(new string[] { item });

                // The box is filled only on an exact match. If the requested TLD is not in the
                // list, the box stays empty while the page remains in edit mode.
                if (modifyTLD != null && item == modifyTLD)
                    ctlTLDTextBox.Text = item;
            }

            Repeater1.DataSource = dt;
            Repeater1.DataBind();
            dt.Dispose();
        }
    }
    public void DrawPage()
    {   
        if (modifyTLD != null)
        {
            ctlTLDTextBox.TextMode = System.Web.UI.WebControls.TextBoxMode.SingleLine;
            ctlSubmitButton.Text = "提交修改";
        }

        BindData();
    }
    public void InitPage()
    {
        if (!String.IsNullOrEmpty(Request.QueryString["modifyTLD"]))
            modifyTLD = Request.QueryString["modifyTLD"];

        if (!IsPostBack)
            DrawPage();
    }

    protected void Repeater1_ItemDataBound(object sender, System.Web.UI.WebControls.RepeaterItemEventArgs e)
    {
        if (e.Item.ItemType == System.Web.UI.WebControls.ListItemType.AlternatingItem ||
            e.Item.ItemType == System.Web.UI.WebControls.ListItemType.Item)
        {
            System.Web.UI.WebControls.HyperLink ctlModifyHuperLink = e.Item.FindControl("ctlModifyHuperLink") as System.Web.UI.WebControls.HyperLink;
            System.Web.UI.WebControls.LinkButton ctlDeleteLinkButton = e.Item.FindControl("ctlDeleteLinkButton") as System.Web.UI.WebControls.LinkButton;
            
            // The edit link reloads this page with the row's TLD in modifyTLD, and the delete
            // button carries the same value for Repeater1_ItemCommand.
            ctlModifyHuperLink.NavigateUrl = "?modifyTLD=" + System.Web.UI.DataBinder.Eval(e.Item.DataItem, "tld").ToString();
            ctlDeleteLinkButton.CommandArgument = System.Web.UI.DataBinder.Eval(e.Item.DataItem, "tld").ToString();
        }
    }
    protected void ctlSubmitButton_Click(object sender, EventArgs e)
    {
        // Input is trimmed and then lowercased, so whitespace-only input is rejected. For example
        // " COM\r\nNet " becomes "com\r\nnet", which adds two entries.
        ctlTLDTextBox.Text = ctlTLDTextBox.Text.Trim();

        if (String.IsNullOrEmpty(ctlTLDTextBox.Text))
        {
            WebForms.MessageBox("添加的顶级域不能为空！");
            return;
        }

        ctlTLDTextBox.Text = ctlTLDTextBox.Text.ToLower();

        using (LogicControl logic = new LogicControl())
        {

            if (modifyTLD == null)
            {
                // Add mode takes one TLD per line, and blank lines are dropped by
                // RemoveEmptyEntries.
                string[] tlds = ctlTLDTextBox.Text.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string t in tlds)
                {
                    string _t = t.Replace("\r", "").Replace("\n", "");
                    logic.AddTopLevelDomain(_t);
                }

                WebForms.MessageBox("添加成功。");
                // Redirecting to "?no_action" drops modifyTLD from the query, so the next load is
                // in add mode.
                WebForms.ScriptRedirect("?no_action");
            }
            else
            {
                // In edit mode the whole box text is the new name and is not split into lines.
                logic.UpdateTopLevelDomain(modifyTLD, ctlTLDTextBox.Text);
                WebForms.MessageBox("更新成功。");
                WebForms.ScriptRedirect("?no_action");
            }
        }
    }
    protected void Repeater1_ItemCommand(object source, System.Web.UI.WebControls.RepeaterCommandEventArgs e)
    {
        // Only "deletetld" is handled. The success message and refresh follow the call without
        // checking its result.
        if (e.CommandName == "deletetld")
        {
            using (LogicControl logic = new LogicControl())
            {
                logic.DeleteTopLevelDomain(e.CommandArgument.ToString());
                WebForms.MessageBox("删除成功！");
                WebForms.RefreshPage();
            }
        }


    }
}
