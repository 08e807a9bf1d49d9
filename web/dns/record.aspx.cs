/*
 * Adds or edits a plain DNS record of type A, CNAME, TXT, AAAA or NS. Page_Load checks the login
 * and then calls InitPage. InitPage picks add or edit mode from the "_id" query value and passes
 * the domain through PageUtilites.ValidateInputRecordOwnerStop, whose result becomes the domain
 * used from then on. On a first load, DrawPage fills the drop-downs and applies query-string
 * options. In edit mode, BindData loads the record from the Mongo "records" collection, and SOA,
 * MX and URL records are sent to their own editor pages. The submit handler normalizes and
 * validates the value for its type, then calls CreateRecord or UpdateRecord.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Alnedex.DNS.ControlCore;
using Alnedex.DNS.ControlCore.Data;
using static Alnedex.DNS.ControlCore.Helper;
using Alnedex.DNS.Web;
using Alnedex.Text;
using MongoDB.Bson;
using MongoDB.Driver;
using static Alnedex.Web.UI.WebForms;
using static Alnedex.DNS.Web.SysHelper;

public partial class dns_record : System.Web.UI.Page, Alnedex.Web.ISmPage
{
    private UserSession us = new UserSession();
    /// <summary>
    /// True when no "_id" is given; set on every request by InitPage, because the submit handler
    /// also reads it.
    /// </summary>
    bool add = true;
    /// <summary>
    /// Record id parsed from the query string; it stays null in add mode.
    /// </summary>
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
            recquery.Add("_id", MongoDB.Bson.BsonObjectId.Create(Request.QueryString["_id"]));

            var recres = reccol.FindAs<BsonDocument>(recquery).ToArray();
            if (recres.Count() == 1)
            {
                // The "additiontype" field, read with a default of 0 when it is missing, decides
                // the type first. Example: a URL record saved by urlrecord.aspx has type CNAME but
                // additiontype TYPE_URL, so it is routed to UrlRecord.aspx rather than edited here
                // as a CNAME.
                var type = (DNS_TYPE)recres[0]["additiontype", 0].AsInt32;
                if(type == DNS_TYPE.TYPE_UNDEFINED) type = (DNS_TYPE)recres[0]["type"].AsInt32;

                this.processTypeRecord(type);

                this.ctlFQDNLabel.Text = Punycode.DecodingDomain(recres[0]["fqdn"].ToString());
                this.ctlHostTextBox.Text = Punycode.DecodingDomain(recres[0]["host"].ToString());
                // Drop-down item values are the integer codes of DNS_TYPE, so the stored numeric
                // type selects the matching item.
                this.ctlTypeDropDownList.Text = recres[0]["type"].ToString();
                this.ctlValueTextBox.Text = recres[0]["value"].ToString();
                // Records without a netmark fall back to "default", the same value as the fallback
                // item that DrawPage adds.
                this.ctlNetMarkDropDownList.Text = recres[0]["netmark", "default"].ToString();
                this.ctlTTLTextBox.Text = recres[0]["ttl"].ToString();
                // State is stored as a string, and only "ok" counts as enabled, which matches
                // RECORD_STATE_TYPE.OK on save.
                this.ctlStateCheckBox.Checked = recres[0]["state"].ToString() == "ok";
            }
        }
    }
    public void DrawPage()
    {
        using (var dc = new LogicControl())
        {
            // Each netmark becomes one item, with the note name as its text and the collection key
            // as its value.
            var notenames = dc.GetNetmarkNoteNames();
            for (int i = 0; i < notenames.Count; i++)
                this.ctlNetMarkDropDownList.Items.Add(new ListItem(notenames[i], notenames.GetKey(i)));
        }
        // When no netmarks are configured, a single "default" item keeps the list usable.
        if (this.ctlNetMarkDropDownList.Items.Count == 0)
            this.ctlNetMarkDropDownList.Items.Add(new ListItem("默认", "default"));

        this.ctlTypeDropDownList.Items.Add(new ListItem("A (Address) - 主机记录", ((int)DNS_TYPE.TYPE_A).ToString()));
        this.ctlTypeDropDownList.Items.Add(new ListItem("CNAME (Canonical Name) - 别名记录", ((int)DNS_TYPE.TYPE_CNAME).ToString()));
        this.ctlTypeDropDownList.Items.Add(new ListItem("TXT (Text) - 文本记录", ((int)DNS_TYPE.TYPE_TXT).ToString()));
        this.ctlTypeDropDownList.Items.Add(new ListItem("AAAA (Address over IPv6) - IPv6主机记录", ((int)DNS_TYPE.TYPE_AAAA).ToString()));
        this.ctlTypeDropDownList.Items.Add(new ListItem("NS (Name Server) - 域服务器记录", ((int)DNS_TYPE.TYPE_NS).ToString()));

        // Every keystroke in the host box calls the client-side function valuechange().
        this.ctlHostTextBox.Attributes.Add("onkeyup", "return valuechange();");

        // "paramsters" holds semicolon-separated name:value pairs; for example,
        // "lockhosttextbox:true" disables the host box when StringToBool reads the value as true.
        if (!string.IsNullOrEmpty(Request.QueryString["paramsters"]))
        {
            var paramsters = Request.QueryString["paramsters"];
            var pnvc = Alnedex.SmString.AnalyzeNameValue(paramsters.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries), ":", "");

            this.ctlHostTextBox.Enabled = !Alnedex.SmString.StringToBool(pnvc["lockhosttextbox"]);
        }
        // A host passed in the query string pre-fills the box; in edit mode BindData runs
        // afterwards and overwrites it with the stored host.
        if (Request.QueryString["host"] != null)
            this.ctlHostTextBox.Text = Request.QueryString["host"];

        if (add == false)
            this.BindData();
        else
        {
            this.ctlFQDNLabel.Text = Punycode.DecodingDomain(this.domain);
        }
    }
    public void InitPage()
    {
        if (string.IsNullOrEmpty(Request.QueryString["_id"]) == true)
            add = true;
        else
        {
            add = false;
            _id = BsonObjectId.Create(Request.QueryString["_id"]);
        }

        domain = Request.QueryString["domain"];
        // The returned value replaces the raw query-string domain, and it is the value passed to
        // CreateRecord and UpdateRecord.
        domain = PageUtilites.ValidateInputRecordOwnerStop(domain, _id, us, add, true);
        this.ctlDomainHideField.Value = Punycode.DecodingDomain(domain);

        // Controls are filled only on the first GET; postbacks keep the values from view state, so
        // DrawPage must not run again.
        if (!IsPostBack)
        {
            DrawPage();
        }
    }
    private void processTypeRecord(DNS_TYPE type)
    {
        if (type == DNS_TYPE.TYPE_SOA)
        {
            Alnedex.Web.UI.WebForms.ScriptRedirect("SoARecord.aspx?_id=" + Request.QueryString["_id"]);
            return;
        }

        if (type == DNS_TYPE.TYPE_MX)
        {
            Alnedex.Web.UI.WebForms.ScriptRedirect("MXRecord.aspx?_id=" + Request.QueryString["_id"]);
            return;
        }
        if (type == DNS_TYPE.TYPE_URL)
        {
            Alnedex.Web.UI.WebForms.ScriptRedirect("UrlRecord.aspx?_id=" + Request.QueryString["_id"]);
            return;
        }
    }
    protected void ctlSubmitButton_Click(object sender, EventArgs e)
    {
        // An empty host becomes "@", the DNS shorthand for the zone apex.
        if (this.ctlHostTextBox.Text == "")
            this.ctlHostTextBox.Text = "@";
        this.ctlFQDNLabel.Text = this.ctlFQDNLabel.Text.Trim();
        this.ctlValueTextBox.Text = this.ctlValueTextBox.Text.Trim();

        var type = (DNS_TYPE)int.Parse(this.ctlTypeDropDownList.Text);

        switch (type)
        {
            case DNS_TYPE.TYPE_CNAME:
            case DNS_TYPE.TYPE_MX:
            case DNS_TYPE.TYPE_NS:
                // CNAME, MX and NS values are host names, so they are brought into FQDN form
                // before saving.
                this.ctlValueTextBox.Text = Alnedex.DNS.ControlCore.Helper.FQDNFormat(this.ctlValueTextBox.Text);
                break;
            default:
                break;
        }

        if (type == DNS_TYPE.TYPE_A)
        {
            IPAddress parseiptmp = null;
            // The value must parse as an IP address of the IPv4 family; for example, "::1" parses
            // but is rejected here.
            if (!IPAddress.TryParse(this.ctlValueTextBox.Text, out parseiptmp) || !(parseiptmp.AddressFamily == AddressFamily.InterNetwork))
            {
                Alnedex.Web.UI.WebForms.MessageBox("IPv4地址格式错误。");
                return;
            }
            // The parsed address is written back in its canonical text form.
            this.ctlValueTextBox.Text = parseiptmp.ToString();
        }
        if (type == DNS_TYPE.TYPE_AAAA)
        {
            IPAddress parseiptmp = null;
            if (!IPAddress.TryParse(this.ctlValueTextBox.Text, out parseiptmp) || !(parseiptmp.AddressFamily == AddressFamily.InterNetworkV6))
            {
                Alnedex.Web.UI.WebForms.MessageBox("IPv6地址格式错误。");
                return;
            }
            // The IPv6 value is stored in canonical form; for example,
            // "2001:0db8:0000:0000:0000:0000:0000:0001" is saved as "2001:db8::1".
            this.ctlValueTextBox.Text = parseiptmp.ToString();
        }

        var rsType = RECORD_STATE_TYPE.OK;
        if (ctlStateCheckBox.Checked == false)
            rsType = RECORD_STATE_TYPE.DISABLE;

        using (LogicControl dc = new LogicControl())
        {
            if (add == true)
            {
                // The host is Punycode-encoded, while the domain is already in validated form. The
                // TTL goes through int.Parse, which throws on non-numeric text. The final null
                // means no extra options, unlike the URL page.
                var res = dc.CreateRecord(Punycode.EncodingDomain(this.ctlHostTextBox.Text), domain, (DNS_TYPE)int.Parse(this.ctlTypeDropDownList.Text), this.ctlNetMarkDropDownList.Text, this.ctlValueTextBox.Text, int.Parse(this.ctlTTLTextBox.Text), rsType, null);
                if (res == STATECODE.SUCCESS)
                {
                    Alnedex.Web.UI.WebForms.MessageBox("添加记录成功！");
                    Alnedex.Web.UI.WebForms.RefreshParentWindow();
                    // After a successful add the dialog closes; after a successful edit (below) it
                    // stays open and only the parent window refreshes.
                    Alnedex.Web.UI.WebForms.ClosePage();
                }
                else Alnedex.Web.UI.WebForms.MessageBox("添加失败！\r\n错误：" + Alnedex.DNS.ControlCore.Helper.TextAndField.STATECODE_TO_STRING(res));
            }
            else
            {
                // The record id is parsed again from the query string rather than taken from
                // `_id`.
                var res = dc.UpdateRecord(BsonObjectId.Create(Request.QueryString["_id"]), Punycode.EncodingDomain(this.ctlHostTextBox.Text), domain, (DNS_TYPE)int.Parse(this.ctlTypeDropDownList.Text), this.ctlNetMarkDropDownList.Text, this.ctlValueTextBox.Text, int.Parse(this.ctlTTLTextBox.Text), rsType, null);
                if (res == STATECODE.SUCCESS)
                {
                    Alnedex.Web.UI.WebForms.MessageBox("修改记录成功！");
                    Alnedex.Web.UI.WebForms.RefreshParentWindow();
                }
                else Alnedex.Web.UI.WebForms.MessageBox("修改记录失败！\r\n错误：" + Alnedex.DNS.ControlCore.Helper.TextAndField.STATECODE_TO_STRING(res));
            }
        }
    }
}
