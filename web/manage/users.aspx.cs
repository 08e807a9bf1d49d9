/*
 * Lists every row of the users table in a repeater and lets the signed-in user delete other
 * accounts. Page_Load validates the session, and on the first request BindData fills Repeater1.
 * ItemDataBound then points each row's domain link, edit link and delete button at that row's
 * username. A delete click returns through ItemCommand with the username as the command argument.
 * ItemCommand calls LogicControl.RemoveUser, shows the outcome and refreshes the page.
 */
using System;
using System.Data;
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
using Alnedex.DNS.ControlCore;

public class manage_users : System.Web.UI.Page, Alnedex.Web.ISmPage
{
    protected Repeater Repeater1;

    UserSession us = new UserSession();
    protected void Page_Load(object sender, EventArgs e)
    {
        us.ReadSession();
        if (us.VaildateLogin(10))
            this.InitPage();
    }

    public void BindData()
    {
        using (MySQL mysql = new MySQL())
        {
            DataTable dt = mysql.DataSource.GetDataTable("SELECT * FROM `users`");
            this.Repeater1.DataSource = dt;
            this.Repeater1.DataBind();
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

    protected void Repeater1_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        // Header, footer and separator items carry no data row, so only item and alternating rows
        // are wired.
        if (e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.Item)
        {
            string username = DataBinder.Eval(e.Item.DataItem, "username").ToString();
            HyperLink link_domain = (e.Item.FindControl("ctlNavDomainHyperLink") as HyperLink);
            HyperLink link = e.Item.FindControl("ctlUpdateUserHyperLink") as HyperLink;
            LinkButton linkbtn_del = e.Item.FindControl("ctlDeleteUserLinkButton") as LinkButton;
            link_domain.NavigateUrl = "../dns/domains.aspx?username=" + username;
            link.NavigateUrl = "user.aspx?username=" + username;
            linkbtn_del.CommandArgument = username;
            // The delete button is disabled on the signed-in user's own row, matched by exact
            // username comparison.
            if (username == this.us.UserName)
            {
                linkbtn_del.Enabled = false;
                linkbtn_del.ToolTip = "不能删除自己";
            }
        }
    }
    protected void Repeater1_ItemCommand(object source, RepeaterCommandEventArgs e)
    {
        if (e.CommandName == "deleteuser")
        {
            string de_username=e.CommandArgument.ToString();
            // Repeats the row-level guard, so a deleteuser command naming the signed-in account is
            // refused here as well.
            if(de_username==this.us.UserName)
            {
                WebForms.MessageBox("不能删除自己！"); 
                WebForms.RefreshPage();
                return;
            }
            using (LogicControl lc = new LogicControl())
            {
                STATECODE result = lc.RemoveUser(de_username);
                // Any STATECODE other than SUCCESS counts as failure, and its text form is
                // appended to the failure message.
                if (result == STATECODE.SUCCESS)
                    WebForms.MessageBox("删除用户成功！");
                else
                    WebForms.MessageBox("删除用户失败！" + TextAndField.STATECODE_TO_STRING(result));
                WebForms.RefreshPage();
                return;
            }
        }
    }
}
