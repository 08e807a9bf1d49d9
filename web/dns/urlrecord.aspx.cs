/*
 * Adds or edits a URL-forwarding record. The record is saved as a CNAME whose value is the
 * configured URL server, and the target URL and redirect flag are kept in an extra options
 * document. InitPage stops the request when the license level is below 1, picks add or edit mode
 * from "_id", and validates the domain. DrawPage disables submitting when no URL server is
 * configured or the domain grade is too low, then fills the controls. The submit handler validates
 * the URL with checkValue, checks the grade again, and calls CreateRecord or UpdateRecord with
 * options whose additiontype is TYPE_URL. record.aspx uses that additiontype to route such records
 * back here.
 */
using Alnedex.Text;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Alnedex.DNS.ControlCore.Data;
using Alnedex.DNS.ControlCore;
using static Alnedex.DNS.ControlCore.Helper;
using Alnedex.DNS.Web;
using static Alnedex.Web.UI.WebForms;
using static Alnedex.DNS.Web.SysHelper;

public partial class dns_urlrecord : System.Web.UI.Page
{
    /// <summary>
    /// Configured URL server in FQDN form; it is stored as the value of every record saved here.
    /// </summary>
    private readonly string urlServer = Alnedex.DNS.ControlCore.Helper.GetFQDN(Alnedex.DNS.ControlCore.Config.Set_UrlServer1);
    private UserSession us = new UserSession();
    bool add = true;
    private BsonObjectId _id;
    private string domain;

    protected void Page_Load(object sender, EventArgs e)
    {
        us.ReadSession();
        if (us.VaildateLogin() == true)
        {
            InitPage();
        }
    }
    public void BindData()
    {
        using (var db = new Mongo())
        {
            var dbs = db.GetDatabase();
            var reccol = dbs.GetCollection("records");
            var recquery = new QueryDocument();
            recquery.Add("_id", BsonObjectId.Create(Request.QueryString["_id"]));

            var recres = reccol.FindAs<BsonDocument>(recquery).ToArray();
            if (recres.Count() == 1)
            {
                this.ctlFQDNLabel.Text = Punycode.DecodingDomain(recres[0]["fqdn"].ToString());
                this.ctlHostTextBox.Text = Punycode.DecodingDomain(recres[0]["host"].ToString());
                this.ctlTypeDropDownList.Text = recres[0]["type"].ToString();
                this.ctlUrlTextBox.Text = recres[0]["url"].ToString();
                // The stored "accuredirect" flag must be a BSON boolean, because AsBoolean is used
                // to read it.
                this.ctlAccuRedirectCheckBox.Checked = recres[0]["accuredirect"].AsBoolean;
                this.ctlNetMarkDropDownList.Text = recres[0]["netmark", "default"].ToString();
                this.ctlTTLTextBox.Text = recres[0]["ttl"].ToString();
                this.ctlStateCheckBox.Checked = recres[0]["state"].ToString() == "ok";
            }
        }
    }
    public void DrawPage()
    {
        // "localhost." is treated as no URL server configured: submit is disabled and a
        // configuration message replaces the FQDN label.
        if (urlServer == "localhost.")
        {
            ctlSubmitButton.CssClass = "button_red";
            ctlSubmitButton.Text = "配置问题：Url服务器未指定";
            ctlFQDNLabel.ForeColor = System.Drawing.Color.Red;
            ctlFQDNLabel.Font.Bold = true;
            ctlFQDNLabel.Text = "请管理员到后台配置中配置一个Url转发服务器";
            ctlSubmitButton.Enabled = false;
            return;
        }

        using (var dc = new LogicControl())
        {
            var notenames = dc.GetNetmarkNoteNames();
            for (int i = 0; i < notenames.Count; i++)
                this.ctlNetMarkDropDownList.Items.Add(new ListItem(notenames[i], notenames.GetKey(i)));
        }
        if (this.ctlNetMarkDropDownList.Items.Count == 0)
            this.ctlNetMarkDropDownList.Items.Add(new ListItem("默认", "default"));

        // This is the only type offered, so every record saved here has type CNAME; additiontype
        // in the options marks it as a URL record.
        this.ctlTypeDropDownList.Items.Add(new ListItem("URL (CNAME AND URL) - 定位转向记录", ((int)DNS_TYPE.TYPE_CNAME).ToString()));
        if (!string.IsNullOrEmpty(Request.QueryString["paramsters"]))
        {
            var paramsters = Request.QueryString["paramsters"];
            var pnvc = Alnedex.SmString.AnalyzeNameValue(paramsters.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries), ":", "");

            this.ctlHostTextBox.Enabled = !Alnedex.SmString.StringToBool(pnvc["lockhosttextbox"]);
        }
        if (Request.QueryString["host"] != null)
            this.ctlHostTextBox.Text = Request.QueryString["host"];

        this.ctlHostTextBox.Attributes.Add("onkeyup", "return valuechange();");

        // A host passed in the query string is filled in first, so in edit mode BindData
        // overwrites it with the stored host.
        if (!add)
            this.BindData();
        else { this.ctlFQDNLabel.Text = Punycode.DecodingDomain(this.domain); }

        // Domains whose grade is below PermissionOfUrlRecord get a disabled submit button and an
        // explanatory label.
        using (LogicControl dc = new LogicControl())
        {
            var grade = dc.GetDomainGrade(domain);
            if (grade < PermissionList.PermissionOfUrlRecord)
            {
                ctlSubmitButton.CssClass = "button_red";
                ctlSubmitButton.Text = "域名等级不够";
                ctlFQDNLabel.ForeColor = System.Drawing.Color.Red;
                ctlFQDNLabel.Font.Bold = true;
                ctlFQDNLabel.Text = "域名等级不够";
                ctlSubmitButton.Enabled = false;
            }
        }
    }
    public void InitPage()
    {
        // Response.End stops the request after the state-code text is written, so nothing below
        // runs when the license level is below 1.
        if(License.LimitLevel < 1)
        {
            Response.Write(TextAndField.STATECODE_TO_STRING(STATECODE.SOFT_LIMIT));
            Response.End();
        }
        if (string.IsNullOrEmpty(Request.QueryString["_id"]) == true)
            add = true;
        else
        {
            add = false;
            _id = BsonObjectId.Create(Request.QueryString["_id"]);
        }

        domain = Request.QueryString["domain"];

        // The returned value replaces the query-string domain and is used for grade lookups and
        // saving.
        domain = PageUtilites.ValidateInputRecordOwnerStop(domain, _id, us, add, true);
        this.ctlDomainHideField.Value = Punycode.DecodingDomain(domain);

        if (!IsPostBack)
        {
            DrawPage();
        }
    }
    protected void ctlSubmitButton_Click(object sender, EventArgs e)
    {
        if (this.ctlHostTextBox.Text == "")
            this.ctlHostTextBox.Text = "@";
        this.ctlFQDNLabel.Text = this.ctlFQDNLabel.Text.Trim();
        this.ctlUrlTextBox.Text = this.ctlUrlTextBox.Text.Trim();

        // checkValue may append a trailing slash to the URL box, so it runs before the URL is
        // copied into the options.
        if (!checkValue())
        {
            Alnedex.Web.UI.WebForms.MessageBox("Url不合法！");
            return;
        }

        var rsType = RECORD_STATE_TYPE.OK;
        if (ctlStateCheckBox.Checked == false)
            rsType = RECORD_STATE_TYPE.DISABLE;

        using (LogicControl dc = new LogicControl())
        {
            // The grade is checked again on submit because the click handler runs on any postback,
            // however the button was rendered.
            var grade = dc.GetDomainGrade(domain);
            if (grade < PermissionList.PermissionOfUrlRecord)
            {
                ctlSubmitButton.Text = "域名等级不够";
                ctlSubmitButton.Enabled = false;
                Alnedex.Web.UI.WebForms.MessageBox("域名等级不够！！！不要试图修改HTML！");
                return;
            }

            // The URL is stored both as "url", which BindData reads, and as "additionvalue";
            // additiontype TYPE_URL is the marker that record.aspx's BindData routes on.
            var options = new BsonDocument();
            options.Add("url", this.ctlUrlTextBox.Text);
            options.Add("accuredirect", this.ctlAccuRedirectCheckBox.Checked);
            options.Add("additionvalue", this.ctlUrlTextBox.Text);
            options.Add("additiontype", BsonInt32.Create((int)DNS_TYPE.TYPE_URL));

            if (add == true)
            {
                // The DNS value is urlServer, not the typed URL, so the host resolves to the
                // forwarding server.
                var res = dc.CreateRecord(Punycode.EncodingDomain(this.ctlHostTextBox.Text), domain, (DNS_TYPE)int.Parse(this.ctlTypeDropDownList.Text), this.ctlNetMarkDropDownList.Text, urlServer, int.Parse(this.ctlTTLTextBox.Text), rsType, options);
                if (res == STATECODE.SUCCESS)
                {
                    Alnedex.Web.UI.WebForms.MessageBox("添加记录成功！");
                    Alnedex.Web.UI.WebForms.RefreshParentWindow();
                    Alnedex.Web.UI.WebForms.ClosePage();
                }
                else Alnedex.Web.UI.WebForms.MessageBox("添加失败！\r\n错误：" + Alnedex.DNS.ControlCore.Helper.TextAndField.STATECODE_TO_STRING(res));
            }
            else
            {
                var res = dc.UpdateRecord(BsonObjectId.Create(Request.QueryString["_id"]), Punycode.EncodingDomain(this.ctlHostTextBox.Text), domain, (DNS_TYPE)int.Parse(this.ctlTypeDropDownList.Text), this.ctlNetMarkDropDownList.Text, urlServer, int.Parse(this.ctlTTLTextBox.Text), rsType, options);
                if (res == STATECODE.SUCCESS)
                {
                    Alnedex.Web.UI.WebForms.MessageBox("修改记录成功！");
                    Alnedex.Web.UI.WebForms.RefreshParentWindow();
                }
                else Alnedex.Web.UI.WebForms.MessageBox("修改记录失败！\r\n错误：" + Alnedex.DNS.ControlCore.Helper.TextAndField.STATECODE_TO_STRING(res));
            }

        }
    }
    private bool checkValue()
    {
        if (ctlUrlTextBox.Text.Length < 9)
            return false;
        if (ctlUrlTextBox.Text.Substring(0, 7).ToLower() != "http://" &&
            ctlUrlTextBox.Text.Substring(0, 8).ToLower() != "https://")
            return false;
        string testbuff = ctlUrlTextBox.Text;
        if (ctlUrlTextBox.Text.Substring(0, 7).ToLower() != "https://")
            testbuff = testbuff.Substring(8, ctlUrlTextBox.Text.Length - 8);
        else if (ctlUrlTextBox.Text.Substring(0, 7).ToLower() != "http://")
            testbuff = testbuff.Substring(7, ctlUrlTextBox.Text.Length - 7);
        if (testbuff.IndexOf("/") == -1)
            ctlUrlTextBox.Text = ctlUrlTextBox.Text + "/";
        return true;
    }
}
