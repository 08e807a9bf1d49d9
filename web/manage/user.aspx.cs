/*
 * Shows and edits the profile and password of the user named in the "username" query string.
 * InitPage sets username before the first-load BindData fills four text boxes from that user's
 * MySQL row. The two submit handlers send the edited values or the new password to LogicControl
 * for the same username.
 */
using System;
using System.Data;
using Alnedex.DNS.ControlCore;
using Alnedex.DNS.ControlCore.Data;
using Alnedex.DNS.Web;
using Alnedex.Data.SqlClient;
using Alnedex.Net;
using Alnedex.Web;
using Alnedex.Web.Controls;
using Alnedex.Web.UI;

public partial class manage_user : System.Web.UI.Page, Alnedex.Web.ISmPage
{
    UserSession us = new UserSession();

    string username = "";

    protected void Page_Load(object sender, EventArgs e)
    {
        us.ReadSession();
        if( us.VaildateLogin(10) )
            InitPage();
    }
    protected void ctlSubmitButton_Click(object sender, EventArgs e)
    {
        using (var logic = new LogicControl())
        {
            // The success message and refresh follow without checking what UpdateUserInfo returns.
            logic.UpdateUserInfo(username, ctlRealNameTextBox.Text, ctlEmailTextBox.Text, ctlHomePageTextBox.Text, ctlIdInfoTextBox.Text);
        }
        WebForms.MessageBox("用户信息修改成功！");
        WebForms.RefreshPage();
    }
    protected void ctlSubmitChangePasswordButton_Click(object sender, EventArgs e)
    {
        // The confirmation is compared before LogicControl is called, and a mismatch stops here
        // with a message.
        if (ctlNewPasswordTextBox.Text != ctlRepasswordTextBox.Text)
        {
            WebForms.MessageBox("密码确认失败。");
            return;
        }
        STATECODE statecode;
        using (var logic = new LogicControl())
        {
            statecode = logic.ChangeUserPassword(username, ctlNewPasswordTextBox.Text);
        }
        // Only SUCCESS counts as success; every other state code shows the failure message.
        if (statecode == STATECODE.SUCCESS)
            WebForms.MessageBox("密码修改成功！");
        else
            WebForms.MessageBox("密码修改失败！");
    }
    
    public void BindData()
    {
        using (MySQL mysql = new MySQL())
        {
            // The fields are filled only when exactly one row matches; otherwise the boxes keep
            // their markup values.
            DataTable dt = mysql.DataSource.GetDataTable("SELECT * FROM `users` WHERE username = '" + mysql.DataSource.InjectFieldReplace(username) + "'");
            if (dt.Rows.Count == 1)
            {
                ctlRealNameTextBox.Text = dt.Rows[0]["realname"].ToString();
                ctlEmailTextBox.Text = dt.Rows[0]["email"].ToString();
                ctlHomePageTextBox.Text = dt.Rows[0]["homepage"].ToString();
                ctlIdInfoTextBox.Text = dt.Rows[0]["idinfo"].ToString();
            }
            dt.Dispose();
        }
    }
    public void DrawPage()
    {
        BindData();
    }
    public void InitPage()
    {
        if (!String.IsNullOrEmpty(Request.QueryString["username"]))
        {
            username = Request.QueryString["username"];
        }

        if (!IsPostBack)
        {
            DrawPage();
        }
    }
}
