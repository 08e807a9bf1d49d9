/*
 * Registers a new account after four checks, each of which shows a message box and stops on
 * failure. The passwords must match, both terms lists must be set to "1", a captcha value must be
 * present in the session, and that value must equal the typed code.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Alnedex.DNS.Web;
using WebForms = Alnedex.Web.UI.WebForms;
using Alnedex.DNS.ControlCore;
using static Alnedex.DNS.ControlCore.Helper;

public partial class user_signup : System.Web.UI.Page
{
    UserSession us = new UserSession();

    protected void Page_Load(object sender, EventArgs e)
    {
        us.ReadSession();
    }
    protected void ctlSubmitButton_Click(object sender, EventArgs e)
    {
        if (ctlPasswordTextBox.Text != ctlRepasswordTextBox.Text)
        {
            WebForms.MessageBox("密码确认失败。");
            return;
        }
        if (this.ctlConfirm1RadioButtonList.SelectedValue != "1" || this.ctlConfirm2RadioButtonList.SelectedValue != "1")
        {
            WebForms.MessageBox("您没有同意我们的条款。");
            return;
        }
        // An empty stored code stops here, so an empty typed code cannot pass the equality check
        // below.
        if (string.IsNullOrEmpty(us.ReadSession("vcode")))
        {
            WebForms.MessageBox("验证异常，没有找到验证码缓存数据。");
            return;
        }
        if (us.ReadSession("vcode") != ctlValidateCodeTextBox.Text)
        {
            WebForms.MessageBox("验证码错误。");
            return;
        }
        using (LogicControl lc = new LogicControl())
        {
            // int.Parse throws if the configured new-user grade is not an integer.
            STATECODE _code = lc.CreateUser(ctlUsernameTextBox.Text, ctlPasswordTextBox.Text, ctlRealnameTextBox.Text, ctlEmailTextBox.Text, ctlHomePageTextBox.Text, ctlIDInfoTextBox.Text, "ok", int.Parse(Config.Set_NewUserGrade), 1);
            if (_code == STATECODE.SUCCESS)
            {
                WebForms.MessageBox("注册成功！");
                // Sends the browser to the sign-in page with ref=regok after the success message.
                WebForms.ScriptRedirect("signin.aspx?ref=regok");
            }
            else
                WebForms.MessageBox("注册失败，错误（"+TextAndField.STATECODE_TO_STRING(_code)+"）");
        }
    }
}
