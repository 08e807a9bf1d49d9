/*
 * Lets a signed-in user view and edit their profile and change their password. BindData fills the
 * four profile boxes from the user's row only on the first request. On a postback the edited
 * values therefore survive until the submit handler passes them to UpdateUserInfo. The password
 * form is handled separately and reports in its own label.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Alnedex.DNS.ControlCore.Data;
using WebForms = Alnedex.Web.UI.WebForms;
using Alnedex.DNS.Web;
using Alnedex.DNS.ControlCore;
using Alnedex.Web;

public partial class user_userinfo : System.Web.UI.Page, ISmPage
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
        using (MySQL s = new MySQL())
        {
            DataTable dt = s.DataSource.GetDataTable("SELECT * FROM `users` WHERE username = '" + s.DataSource.InjectFieldReplace(us.UserName) + "'");
            // With zero or several matching rows, the boxes are left empty.
            if (dt.Rows.Count == 1)
            {
                this.ctlRealNameTextBox.Text = dt.Rows[0]["realname"].ToString();
                this.ctlEmailTextBox.Text = dt.Rows[0]["email"].ToString();
                this.ctlHomePageTextBox.Text = dt.Rows[0]["homepage"].ToString();
                this.ctlIdInfoTextBox.Text = dt.Rows[0]["idinfo"].ToString();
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
        // Reloading on postbacks would overwrite the user's edits before the click handler reads
        // them.
        if(!IsPostBack)
            DrawPage();
    }
    protected void ctlSubmitButton_Click(object sender, EventArgs e)
    {
        using (LogicControl lc = new LogicControl())
        {
            STATECODE _code = lc.UpdateUserInfo(us.UserName,ctlRealNameTextBox.Text,ctlEmailTextBox.Text,ctlHomePageTextBox.Text,ctlIdInfoTextBox.Text);
            if (_code == STATECODE.SUCCESS) ctlUserMsgLabel.Text = "信息修改成功！";
            else ctlUserMsgLabel.Text = "信息修改失败";
        }
    }
    protected void ctlSubmitChangePasswordButton_Click(object sender, EventArgs e)
    {
        // The confirmation must match before the old password is checked at all.
        if (ctlNewPasswordTextBox.Text != ctlRepasswordTextBox.Text)
        {
            WebForms.MessageBox("密码确认失败。");
            return;
        }
        using (LogicControl lc = new LogicControl())
        {
            // Unlike the recovery page, this call also passes the old password.
            STATECODE _code = lc.ChangeUserPassword(us.UserName, ctlOldPasswordTextBox.Text, ctlNewPasswordTextBox.Text);
            if (_code == STATECODE.SUCCESS) ctlPasswordMsgLabel.Text = "密码修改成功！";
            else ctlPasswordMsgLabel.Text = "密码修改失败！";
        }
    }
}
