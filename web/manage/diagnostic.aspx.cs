/*
 * Checks a domain, a count and a number of seconds, then sends them as a collectip command through
 * Helper.SendCommandToAllServer. The notice shown afterwards says the replies appear later in the
 * message list.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Alnedex.DNS.Web;
using Alnedex.Web.Controls;
using Alnedex.DNS.ControlCore;
using WebForms = Alnedex.Web.UI.WebForms;

public partial class manage_diagnostic : System.Web.UI.Page, Alnedex.Web.ISmPage
{
    UserSession us = new UserSession();

    protected void Page_Load(object sender, EventArgs e)
    {
        us.ReadSession();
        if (us.VaildateLogin(10))
            InitPage();
    }

    protected void ctlSendCollectIPButton_Click(object sender, EventArgs e)
    {
        // TryParse leaves 0 on non-numeric input, and the range checks below then reject it.
        int sec = 0; int.TryParse(ctlSecoundTextBox.Text, out sec);
        int total = 0; int.TryParse(ctlTotalTextBox.Text, out total);
        string domain = ctlDomainTextBox.Text;

        if (string.IsNullOrEmpty(domain))
        {
            WebForms.MessageBox("域名不能为空！"); return;
        }
        // Accepts 1 to 600 seconds and 1 to 100 for the count.
        if (sec < 1 || sec > 600)
        {
            WebForms.MessageBox("秒数不能小于1大约600！"); return;
        }
        if (total < 1 || total > 100)
        {
            WebForms.MessageBox("数量不能小于1大约100！"); return;
        }

        // The command is space-separated: domain example.com, total 5 and sec 30 give "collectip
        // example.com 5 30".
        Helper.SendCommandToAllServer("collectip " + domain + " " + total + " " + sec);
        WebForms.MessageBox("发送成功，会在指定的时间后所有的服务器会返回收集到的IP，可以到消息列表中查看\r\n部分没有列出在DNS服务器中的DNS服务器和因网络关系没有收到数据的服务器不会返回数据。");
        WebForms.RefreshPage();
    }

    public void BindData()
    {

    }

    public void DrawPage()
    {

    }

    public void InitPage()
    {

    }
}
