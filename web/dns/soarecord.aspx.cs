/*
 * Adds or edits one SOA record of a domain. InitPage picks add or edit mode from the _id query
 * value, runs the ownership check and keeps the domain it returns, then calls DrawPage on first
 * load only. DrawPage fills the drop-downs, applies the host and paramsters query values and, in
 * edit mode, has BindData load the stored record into the fields. ctlSubmitButton_Click normalises
 * the inputs, packs the SOA fields into a BsonDocument and calls CreateRecord or UpdateRecord,
 * then reports the result through WebForms message boxes.
 */
namespace ASP {
using System;
using System.IO;
using System.Xml.Serialization;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.Profile;
using System.Web.Configuration;

using System.Linq;
using MongoDB.Driver.Builders;
using Alnedex;
using Alnedex.Text;
using Alnedex.Data.SqlClient;
using Alnedex.Web;
using Alnedex.Web.UI;
using MongoDB.Driver;
using MongoDB.Bson;
using Alnedex.DNS.ControlCore;
using Alnedex.DNS.Web;

public class dns_soarecord : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState {
    
    protected System.Web.UI.WebControls.Label ctlFQDNLabel;
    
    protected System.Web.UI.WebControls.TextBox ctlHostTextBox;
    
    protected System.Web.UI.WebControls.DropDownList ctlTypeDropDownList;
    
    protected System.Web.UI.WebControls.TextBox ctlValueTextBox;
    
    protected System.Web.UI.WebControls.DropDownList ctlNetMarkDropDownList;
    
    protected System.Web.UI.WebControls.TextBox ctlTTLTextBox;
    
    protected System.Web.UI.WebControls.TextBox ctlPrimaryTextBox;
    
    protected System.Web.UI.WebControls.TextBox ctlAuthorityTextBox;
    
    protected System.Web.UI.WebControls.TextBox ctlSNTextBox;
    
    protected System.Web.UI.WebControls.TextBox ctlRefreshTextBox;
    
    protected System.Web.UI.WebControls.TextBox ctlRetryTextBox;
    
    protected System.Web.UI.WebControls.TextBox ctlExpireTextBox;
    
    protected System.Web.UI.WebControls.TextBox ctlMinttlTextBox;
    
    protected System.Web.UI.WebControls.CheckBox ctlStateCheckBox;
    
    protected System.Web.UI.WebControls.Button ctlSubmitButton;
    
    protected System.Web.UI.WebControls.HiddenField HiddenField1;
    
    protected System.Web.UI.WebControls.HiddenField ctlDomainHideField;
    
    protected System.Web.Profile.DefaultProfile Profile {
        get {
            return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }
    
    protected ASP.global_asax ApplicationInstance {
        get {
            return ((ASP.global_asax)(this.Context.ApplicationInstance));
        }
    }
    UserSession us = new UserSession();
    /// <summary>
    /// Set on every request by InitPage: true when no _id is given, false otherwise.
    /// </summary>
    bool add = true;
    MongoDB.Bson.BsonObjectId _id;
    string domain;
    protected void Page_Load(object sender, EventArgs e) {
        us.ReadSession();
        if (us.VaildateLogin()) {

            InitPage(); 
        }
    }
    public void InitPage() {
        if (string.IsNullOrEmpty(Request.QueryString["_id"])) { add = true; } else { add = false; _id = BsonObjectId.Create(Request.QueryString["_id"]); }
        domain = Request.QueryString["domain"];

        // The returned value replaces domain and is used by every later step, including
        // CreateRecord and UpdateRecord.
        domain = SysHelper.PageUtilites.ValidateInputRecordOwnerStop(domain, _id, us, add, true);

        ctlDomainHideField.Value = Punycode.DecodingDomain(domain);
        // Postbacks keep the field values from view state, so the form is filled only once.
        if (!IsPostBack) DrawPage();
    }

    public void BindData()
    {
        using (Alnedex.DNS.ControlCore.Data.Mongo mongo = new Alnedex.DNS.ControlCore.Data.Mongo())
        {
            MongoDatabase data = mongo.GetDatabase();
            MongoCollection collection = data.GetCollection("records");

            QueryDocument doc = new QueryDocument();
            doc.Add("_id", BsonObjectId.Create(Request.QueryString["_id"]));
            BsonDocument[] cursor = collection.FindAs<BsonDocument>(doc).ToArray();
            // Fields are filled only when exactly one document matches; netmark falls back to
            // "default" when missing, while the other fields are read without defaults.
            if (cursor.Count() == 1)
            {
                ctlFQDNLabel.Text = Punycode.DecodingDomain(cursor[0]["fqdn"].ToString());
                ctlHostTextBox.Text = Punycode.DecodingDomain(cursor[0]["host"].ToString());
                // Setting Text selects the drop-down item with that value, so the items must
                // already exist; DrawPage therefore fills the lists before calling BindData.
                ctlTypeDropDownList.Text = cursor[0]["type"].ToString();
                ctlValueTextBox.Text = cursor[0]["value"].ToString();
                ctlNetMarkDropDownList.Text = cursor[0]["netmark", "default"].ToString();
                ctlTTLTextBox.Text = cursor[0]["ttl"].ToString();
                ctlStateCheckBox.Checked = (cursor[0]["state"].ToString() == "ok");
                ctlPrimaryTextBox.Text = cursor[0]["primary"].ToString();
                ctlAuthorityTextBox.Text = cursor[0]["authority"].ToString();
                ctlSNTextBox.Text = cursor[0]["sn"].ToString();
                ctlRefreshTextBox.Text = cursor[0]["refresh"].ToString();
                ctlRetryTextBox.Text = cursor[0]["retry"].ToString();
                ctlExpireTextBox.Text = cursor[0]["expire"].ToString();
                ctlMinttlTextBox.Text = cursor[0]["minttl"].ToString();
            }
        }
    }
    public void DrawPage()
    {
        using (LogicControl control = new LogicControl())
        {
            System.Collections.Specialized.NameValueCollection netMarks = control.GetNetmarkNoteNames();
            // Each netmark becomes an item with its name as text and its key as value; with none,
            // a single "default" item is added below.
            for (int nm = 0; nm < netMarks.Count; nm++)
            {
                ctlNetMarkDropDownList.Items.Add(new ListItem(netMarks[nm], netMarks.GetKey(nm)));
            }
        }
        if (ctlNetMarkDropDownList.Items.Count == 0)ctlNetMarkDropDownList.Items.Add(new ListItem("默认", "default")); 
        
        // SOA is the only type offered, stored as the numeric DNS_TYPE value.
        ctlTypeDropDownList.Items.Add(new ListItem("SoA (Start of Authority) - 起始授权机构", ((int)DNS_TYPE.TYPE_SOA).ToString()));

        if (!string.IsNullOrEmpty(Request.QueryString["paramsters"]))
        {
            string p = Request.QueryString["paramsters"];
            // paramsters is split on ';' into name:value pairs; for example "lockhosttextbox:true"
            // disables the host box.
            System.Collections.Specialized.NameValueCollection paramsters = Alnedex.SmString.AnalyzeNameValue(p.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries), ":", "");
            ctlHostTextBox.Enabled = !Alnedex.SmString.StringToBool(paramsters["lockhosttextbox"]);
        }

        if (Request.QueryString["host"] != null)
        {
            ctlHostTextBox.Text = Request.QueryString["host"];
        }
        ctlHostTextBox.Attributes.Add("onkeyup", "return valuechange();");

        // In add mode the FQDN label shows just the decoded domain, since no host is stored yet.
        if (!add)
        {
            BindData();
        }
        else
        {
            ctlFQDNLabel.Text = Punycode.DecodingDomain(domain);
        }
    }
    protected void ctlSubmitButton_Click(object sender, EventArgs e)
    {
        // An empty host is stored as "@", the zone root.
        if (ctlHostTextBox.Text == "") ctlHostTextBox.Text = "@";

        ctlAuthorityTextBox.Text = ctlAuthorityTextBox.Text.Replace(@"@", ".");
        ctlFQDNLabel.Text = ctlFQDNLabel.Text.Trim();
        ctlValueTextBox.Text = ctlValueTextBox.Text.Trim();
        ctlPrimaryTextBox.Text = Helper.FQDNFormat(ctlPrimaryTextBox.Text);
        ctlAuthorityTextBox.Text = Helper.FQDNFormat(ctlAuthorityTextBox.Text);

        RECORD_STATE_TYPE state = RECORD_STATE_TYPE.OK;
        if (!ctlStateCheckBox.Checked) state = RECORD_STATE_TYPE.DISABLE;
        using (LogicControl control = new LogicControl())
        {
            BsonDocument soaData = new BsonDocument();
            soaData["primary"] = BsonString.Create(ctlPrimaryTextBox.Text);
            soaData["authority"] = BsonString.Create(ctlAuthorityTextBox.Text);
            // The numeric SOA fields are built directly from the text box strings.
            soaData["sn"] = BsonInt32.Create(ctlSNTextBox.Text);
            soaData["refresh"] = BsonInt32.Create(ctlRefreshTextBox.Text);
            soaData["retry"] = BsonInt32.Create(ctlRetryTextBox.Text);
            soaData["expire"] = BsonInt32.Create(ctlExpireTextBox.Text);
            soaData["minttl"] = BsonInt32.Create(ctlMinttlTextBox.Text);
            if (add)
            {
                // The host is punycode-encoded and the TTL goes through int.Parse, which throws on
                // non-numeric input.
                STATECODE status = control.CreateRecord(Punycode.EncodingDomain(ctlHostTextBox.Text),
                    domain,
                    (DNS_TYPE)int.Parse(ctlTypeDropDownList.Text),
                    ctlNetMarkDropDownList.Text,
                    ctlValueTextBox.Text,
                    int.Parse(ctlTTLTextBox.Text),
                    state, soaData);

                // On success the page reports, refreshes the opener and closes itself; on failure
                // the status text is shown and the form stays open.
                if (status == STATECODE.SUCCESS)
                {
                    WebForms.MessageBox("添加记录成功！");
                    WebForms.RefreshParentWindow();
                    WebForms.ClosePage();
                }
                else
                {
                    WebForms.MessageBox("添加失败！\r\n错误：" + Helper.TextAndField.STATECODE_TO_STRING(status));
                }

            }
            else
            {
                // Edit mode reads the record id again from the query string, not from the _id
                // field.
                STATECODE status = control.UpdateRecord(BsonObjectId.Create(Request.QueryString["_id"]),
                    Punycode.EncodingDomain(ctlHostTextBox.Text),
                    domain,
                    (DNS_TYPE)int.Parse(ctlTypeDropDownList.Text),
                    ctlNetMarkDropDownList.Text,
                    ctlValueTextBox.Text,
                    int.Parse(ctlTTLTextBox.Text),
                    state, soaData);

                // After a successful edit the parent is refreshed but this page stays open.
                if (status == STATECODE.SUCCESS)
                {
                    WebForms.MessageBox("修改记录成功！");
                    WebForms.RefreshParentWindow();
                }
                else
                {
                    WebForms.MessageBox("修改记录失败！\r\n错误：" + Helper.TextAndField.STATECODE_TO_STRING(status));
                }
            }
        }
    }
}
}
