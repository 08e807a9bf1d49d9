/*
 * Creates a DNS domain or updates an existing one. Page_Load reads the session and, when the login
 * check passes, InitPage reads the domain from the query string and Punycode-encodes it. On a
 * first load, DrawPage chooses create mode or update mode. Update mode loads the stored name and
 * its AXFR list from the Mongo "domains" collection. The button handler turns the typed name into
 * an encoded FQDN and calls CreateDomain or UpdateDomain on LogicControl. The `domain` field is
 * set by InitPage on every request and picks the mode for both rendering and the handler.
 */
using Alnedex.Text;
using MongoDB.Bson;
using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Alnedex.DNS.ControlCore;
using Alnedex.DNS.Web;
using Alnedex.DNS.ControlCore.Data;
using static Alnedex.DNS.ControlCore.Helper;
using static Alnedex.Web.UI.WebForms;
using static Alnedex.DNS.Web.SysHelper;

public partial class dns_domain : System.Web.UI.Page, Alnedex.Web.ISmPage
{
    /// <summary>
    /// Encoded domain taken from the query string; null or empty means create mode, anything else
    /// means update mode.
    /// </summary>
    string domain = null;
    UserSession us = new UserSession();
    protected void Page_Load(object sender, EventArgs e)
    {
        // The session is read before the login check, and InitPage runs only for a logged-in user,
        // so `domain` stays null otherwise.
        us.ReadSession();
        if (us.VaildateLogin() == true)
            InitPage();
    }
    protected void ctlAddDomainButton_Click(object sender, EventArgs e)
    {
        if (ctlDomainTextBox.Text == "") return;

        var axfrIPs = new string[] { };
        if (ctlEnableAxfrCheckBox.Checked == true) axfrIPs = new string[] { "0.0.0.0" };


        ctlDomainTextBox.Text = Alnedex.DNS.ControlCore.Helper.GetFQDN(ctlDomainTextBox.Text);

        using (LogicControl dc = new LogicControl())
        {
            var domainName = ctlDomainTextBox.Text;
            // Names are stored in ASCII form, so an internationalized name is Punycode-encoded
            // here, just as InitPage encodes the query-string value.
            if (Alnedex.DNS.ControlCore.Helper.IsIDN(ctlDomainTextBox.Text)) domainName = Punycode.EncodingDomain(ctlDomainTextBox.Text);

            if (string.IsNullOrEmpty(domain) == true)
            {
                var res = dc.CreateDomain(domainName, us.UserName, axfrIPs);
                if (res == STATECODE.SUCCESS)
                {
                    Alnedex.Web.UI.WebForms.MessageBox("添加成功");
                    Alnedex.Web.UI.WebForms.RefreshParentWindow();
                    Alnedex.Web.UI.WebForms.ClosePage();
                }
                else
                    Alnedex.Web.UI.WebForms.MessageBox("错误(" + TextAndField.STATECODE_TO_STRING(res) + ")");
            }
            else
            {
                // In update mode this check runs with the page's domain and session before
                // UpdateDomain is called.
                PageUtilites.ValidateInputRecordOwnerStop(domain, null, us, true, true);

                var res = dc.UpdateDomain(domainName, us.UserName, axfrIPs);
                if (res == STATECODE.SUCCESS)
                {
                    Alnedex.Web.UI.WebForms.MessageBox("更新成功");
                    Alnedex.Web.UI.WebForms.RefreshParentWindow();
                    Alnedex.Web.UI.WebForms.RefreshPage();
                }
                else Alnedex.Web.UI.WebForms.MessageBox("域名更新到DNS数据失败！");
            }
        }
    }
    public void BindData()
    {
        PageUtilites.ValidateInputRecordOwnerStop(domain, null, us, true, true);
        using (var db = new Mongo())
        {
            var dbs = db.GetDatabase();
            var domcol = dbs.GetCollection("domains");
            var recquery = new MongoDB.Driver.QueryDocument("domain", domain);
            var res = domcol.FindOneAs<BsonDocument>(recquery);

            if (res != null)
            {
                this.ctlDomainTextBox.Text = Punycode.DecodingDomain(res["domain"].ToString());
                // The box is shown checked when the stored axfrips array has at least one entry,
                // which mirrors how the handler builds that array.
                this.ctlEnableAxfrCheckBox.Checked = !(res["axfrips"].AsBsonArray.Count == 0);
            }
            else
                Alnedex.Web.UI.WebForms.MessageBox("域名不存在！");
        }
    }
    public void DrawPage()
    {
        if (string.IsNullOrEmpty(domain) == true)
        {
            this.ctlDomainTransHyperLink.Visible = false;
            this.ctlAddDomainButton.Text = "创建";
            return;
        }
        else
        {
            this.ctlDomainTransHyperLink.Visible = true;
            this.ctlDomainTransHyperLink.NavigateUrl = "../user/domaintransmission.aspx?domain=" + domain;
            this.ctlAddDomainButton.Text = "更新";
            // In update mode the name cannot be edited; only the AXFR setting changes.
            this.ctlDomainTextBox.Enabled = false;
            this.BindData();
        }
    }
    public void InitPage()
    {
        domain = Request.QueryString["domain"];
        // Encoding here makes the BindData lookup and the transfer link use the same ASCII form
        // that the create call stores.
        if (domain != null && Alnedex.DNS.ControlCore.Helper.IsIDN(domain)) domain = Punycode.EncodingDomain(domain);
        if (this.IsPostBack == false)
            this.DrawPage();
    }
}
