/*
 * Looks up a user by name to change their userlevel and grade, and looks up a domain to change its
 * grade and state. Each lookup enables the matching edit controls only when it finds a match.
 * Every change is keyed by the text still in the lookup box, not by the row that was found.
 * Raising a userlevel to 9 or more takes a second click on a confirm button.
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
using Alnedex.DNS.ControlCore;
using Alnedex.Web.Controls;
using WebForms = Alnedex.Web.UI.WebForms;
using Alnedex.DNS.ControlCore.Data;
using Alnedex.Web;
using Alnedex.Text;

public partial class manage_permission : System.Web.UI.Page, ISmPage
{
    UserSession us = new UserSession();
    protected void Page_Load(object sender, EventArgs e)
    {
        us.ReadSession();
        if (us.VaildateLogin(10))
            InitPage();
    }
    protected void ctlp1EnterButton_Click(object sender, EventArgs e)
    {
        if (ctlUsernameTextbox.Text == "")
            return;
        using (MySQL mysql = new MySQL())
        {
            // The name passes through InjectFieldReplace before it is placed inside the quoted SQL
            // literal.
            DataTable dt = mysql.DataSource.GetDataTable("SELECT * FROM `users` WHERE username = '" + mysql.DataSource.InjectFieldReplace(ctlUsernameTextbox.Text) + "'");
            // Exactly one row is required; zero or several rows show the not-found message and
            // leave the edit controls as they were.
            if (dt.Rows.Count == 1)
            {
                ctlUserlevelTextBox.Enabled = true;
                ctlSubmitUserlevelButton.Enabled = true;
                ctlUserGradeTextBox.Enabled = true;
                ctlSubmitUserGradeButton.Enabled = true;
                ctlUserlevelTextBox.Text = dt.Rows[0]["userlevel"].ToString();
                ctlUserGradeTextBox.Text = dt.Rows[0]["grade"].ToString();
            }
            else
            {
                WebForms.MessageBox("没有找到相关用户");
            }
        }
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
        {
            DrawPage();
        }
    }

    protected void ctlSubmitButton_Click(object sender, EventArgs e)
    {
        // int.Parse throws on empty or non-numeric input. A value of 9 or more, such as 9, only
        // reveals the confirm button, while a value such as 5 is applied at once.
        int userlevel = int.Parse(ctlUserlevelTextBox.Text);
        if (userlevel >= 9)
        {
            WebForms.MessageBox("您将提升一个管理员用户，需要您再次点击【确认】按钮！");
            ctlConfirmUserlevelButton.Visible = true;
        }
        else
        {
            changeUserLevel();
        }
    }

    protected void ctlConfirmButton_Click(object sender, EventArgs e)
    {
        // The level is not checked again here; changeUserLevel reads whatever the box holds when
        // confirm is clicked.
        changeUserLevel();
    }
    protected void ctlSubmitUserGradeButton_Click(object sender, EventArgs e)
    {
        changeUserGrade();
    }

    /// <summary>
    /// Parses the box again and refreshes only on success, so a failed change leaves the entered
    /// values on screen.
    /// </summary>
    private void changeUserLevel()
    {
        using (LogicControl logic = new LogicControl())
        {
            int newUserlevel = int.Parse(ctlUserlevelTextBox.Text);
            if (logic.ChangeUserLevel(ctlUsernameTextbox.Text, newUserlevel) == STATECODE.SUCCESS)
            {
                WebForms.MessageBox("用户（" + ctlUsernameTextbox.Text + "）的权限修改成功");
                WebForms.RefreshPage();
            }
            else
            {
                WebForms.MessageBox("用户（" + ctlUsernameTextbox.Text + "）的权限修改失败");
            }
        }
    }
    /// <summary>
    /// Follows the same flow as changeUserLevel for the grade box, with no confirmation step.
    /// </summary>
    private void changeUserGrade()
    {
        using (LogicControl logic = new LogicControl())
        {
            int newUserGrade = int.Parse(ctlUserGradeTextBox.Text);
            if (logic.ChangeUserGrade(ctlUsernameTextbox.Text, newUserGrade) == STATECODE.SUCCESS)
            {
                WebForms.MessageBox("用户（" + ctlUsernameTextbox.Text + "）的等级修改成功");
                WebForms.RefreshPage();
            }
            else
            {
                WebForms.MessageBox("用户（" + ctlUsernameTextbox.Text + "）的等级修改失败");
            }
        }
    }

    protected void ctlEnterDomainButton_Click(object sender, EventArgs e)
    {
        if (ctlDomainTextBox.Text == "") return;
        // The domain is normalised with GetFQDN, encoded with Punycode and written back to the
        // box, so both lookups below and any later submit use the encoded form.
        ctlDomainTextBox.Text = Punycode.EncodingDomain(Helper.GetFQDN(ctlDomainTextBox.Text));
        using (MySQL mysql = new MySQL())
        {
            DataTable dt = mysql.DataSource.GetDataTable("SELECT * FROM `domains` WHERE domain = '" + mysql.DataSource.InjectFieldReplace(ctlDomainTextBox.Text) + "'");
            // As with users, only an exact single match enables grade editing.
            if (dt.Rows.Count == 1)
            {
                ctlDomainGradeTextBox.Enabled = true;
                ctlSubmitDomainGradeButton.Enabled = true;
                ctlDomainGradeTextBox.Text = dt.Rows[0]["grade"].ToString();
            }
            else
            {
                WebForms.MessageBox("没有找到相关域名");
            }
        }

        // The state lookup runs even when the grade lookup found nothing, and it enables its
        // controls for any state other than NOT_EXIST.
        using (LogicControl logic = new LogicControl())
        {
            int state = logic.GetDomainState(ctlDomainTextBox.Text);
            if (state != (int)DOMAIN_STATE.NOT_EXIST)
            {
                // Setting Text selects the list item whose value is the state number;
                // ctlSubmitDomainStateButton_Click maps the values 1, 0 and -1.
                ctlDomainStateDropDownList.Text = state.ToString();
                ctlDomainStateDropDownList.Enabled = true;
                ctlSubmitDomainStateButton.Enabled = true;
            }
        }
    }

    protected void ctlSubmitDomainGradeButton_Click(object sender, EventArgs e)
    {
        int grade = int.Parse(ctlDomainGradeTextBox.Text);
        using (LogicControl logic = new LogicControl())
        {
            // No refresh follows, so the entered grade stays in the box whatever the result.
            if (logic.ChangeDomainGrade(ctlDomainTextBox.Text, grade) == STATECODE.SUCCESS)
            {
                WebForms.MessageBox("域名等级更改成功！");
            }
            else
            {
                WebForms.MessageBox("域名等级更改失败！");
            }
        }
    }

    protected void ctlSubmitDomainStateButton_Click(object sender, EventArgs e)
    {
        using (LogicControl logic = new LogicControl())
        {
            // Starting at ERROR makes any selected value other than "1", "0" or "-1" report
            // failure.
            STATECODE state = STATECODE.ERROR;
            switch (ctlDomainStateDropDownList.Text)
            {
                case "1":
                    state = logic.EnableDomain(ctlDomainTextBox.Text);
                    break;
                case "0":
                    state = logic.DisableDomain(ctlDomainTextBox.Text);
                    break;
                case "-1":
                    state = logic.AdminDisableDomain(ctlDomainTextBox.Text);
                    break;
            }
            if (state == STATECODE.SUCCESS)
            {
                WebForms.MessageBox("操作成功！");
                WebForms.RefreshPage();
            }
            else
            {
                WebForms.MessageBox("操作失败！");
            }
        }
    }
}
