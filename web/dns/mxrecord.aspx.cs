/*
 * Adds or edits one MX record kept in the MongoDB "records" collection. InitPage chooses add or
 * edit mode by whether an _id query value is present, and it checks the domain against the
 * record's owner. On the first request DrawPage fills the dropdowns, then shows the domain name
 * when adding or loads the stored record through BindData when editing. The submit handler
 * normalizes the inputs and calls CreateRecord or UpdateRecord, with the MX level passed as an
 * extra document, and reports the outcome in a message box.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Alnedex.DNS.ControlCore;
using Alnedex.DNS.ControlCore.Data;
using Alnedex.DNS.Web;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web.UI.WebControls;

public partial class dns_mxrecord : System.Web.UI.Page
{
    UserSession us = new UserSession();
    /// <summary>
    /// InitPage resets add and _id on every request; _id stays null in add mode.
    /// </summary>
    bool add = true;
    private BsonObjectId _id;
    string domain;


    protected void Page_Load(object sender, EventArgs e)
    {
        us.ReadSession();
        if (us.VaildateLogin())
            InitPage();
    }
    public void BindData()
    {
        using (var mongo = new Mongo())
        {
            MongoDB.Driver.MongoDatabase mongodb = mongo.GetDatabase();
            var records = mongodb.GetCollection("records");
            MongoDB.Driver.QueryDocument qdocument = new MongoDB.Driver.QueryDocument
            {
                { "_id", MongoDB.Bson.BsonObjectId.Create(Request.QueryString["_id"]) }
            };
            var documents = records.FindAs<MongoDB.Bson.BsonDocument>(qdocument).ToArray();
            // The form is filled only when exactly one record matches; otherwise the fields keep
            // their defaults.
            if (documents.Count() == 1)
            {
                var document = documents[0];
                ctlFQDNLabel.Text = Alnedex.Text.Punycode.DecodingDomain(document["fqdn"].ToString());
                ctlHostTextBox.Text = Alnedex.Text.Punycode.DecodingDomain(document["host"].ToString());
                ctlTypeDropDownList.Text = document["type"].ToString();
                ctlValueTextBox.Text = document["value"].ToString();
                ctlMXLevelTextBox.Text = document["mxlevel"].ToString();
                // The BsonDocument indexer with a default returns "default" when the record has no
                // netmark field.
                ctlNetMarkDropDownList.Text = document["netmark", "default"].ToString();
                ctlTTLTextBox.Text = document["ttl"].ToString();
                // Only the exact state text "ok" checks the box.
                ctlStateCheckBox.Checked = document["state"].ToString() == "ok";
            }
        }
    }
    public void DrawPage()
    {
        using (LogicControl control = new LogicControl())
        {
            NameValueCollection netmarks = control.GetNetmarkNoteNames();
            for (int i = 0; i < netmarks.Count; i++)
            {
                // Each option shows the netmark's note name as its text and keeps the netmark key
                // as its value.
                ctlNetMarkDropDownList.Items.Add(new ListItem(netmarks[i], netmarks.GetKey(i)));
            }
        }
        // Falls back to a single default option so that a netmark value is always posted.
        if (ctlNetMarkDropDownList.Items.Count == 0)
            ctlNetMarkDropDownList.Items.Add(new ListItem("默认", "default"));

        // MX is the only type offered; its value is the numeric DNS_TYPE as text, which the submit
        // handler casts back.
        ctlTypeDropDownList.Items.Add(new ListItem("MX (Mail eXchange) - 邮件交互记录", ((int)DNS_TYPE.TYPE_MX).ToString()));

        if (!string.IsNullOrEmpty(Request.QueryString["paramsters"]))
        {
            var paramsters = Request.QueryString["paramsters"];
            // paramsters holds semicolon-separated name:value pairs, such as
            // "lockhosttextbox:1;other:x"; the host box is locked when lockhosttextbox converts to
            // true.
            var parameter = Alnedex.SmString.AnalyzeNameValue(paramsters.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries), ":", "");
            ctlHostTextBox.Enabled = !Alnedex.SmString.StringToBool(parameter["lockhosttextbox"]);
        }

        // In edit mode, BindData runs later in this method and replaces this prefilled host.
        if (Request.QueryString["host"] != null)
            ctlHostTextBox.Text = Request.QueryString["host"];


        ctlHostTextBox.Attributes.Add("onkeyup", "return valuechange();");
        if (add)
            ctlFQDNLabel.Text = Alnedex.Text.Punycode.DecodingDomain(domain);
        else
            BindData();
    }
    public void InitPage()
    {
        if (string.IsNullOrEmpty(Request.QueryString["_id"]))
        {
            add = true;
        }
        else
        {
            add = false;
            _id = MongoDB.Bson.BsonObjectId.Create(Request.QueryString["_id"]);
        }

        domain = Request.QueryString["domain"];
        // The domain returned by the owner check replaces the query value, and every later call
        // uses that returned value.
        domain = SysHelper.PageUtilites.ValidateInputRecordOwnerStop(domain, _id, us, add, true);
        ctlDomainHideField.Value = Alnedex.Text.Punycode.DecodingDomain(domain);

        if (!IsPostBack)
            DrawPage();
    }

    protected void ctlSubmitButton_Click(object sender, EventArgs e)
    {
        // An empty host is saved as "@" before it is punycode-encoded.
        if (ctlHostTextBox.Text == "")
            ctlHostTextBox.Text = "@";

        ctlFQDNLabel.Text = Alnedex.Text.Punycode.DecodingDomain(ctlFQDNLabel.Text.Trim());
        ctlValueTextBox.Text = ctlValueTextBox.Text.Trim();
        // The value is trimmed first, so FQDNFormat never sees surrounding spaces.
        ctlValueTextBox.Text = Alnedex.DNS.ControlCore.Helper.FQDNFormat(ctlValueTextBox.Text);



        RECORD_STATE_TYPE recordState = RECORD_STATE_TYPE.OK;
        // An unchecked box saves the record as DISABLE; a checked box saves it as OK.
        if (!ctlStateCheckBox.Checked)
            recordState = RECORD_STATE_TYPE.DISABLE;

        using (var logicControl = new LogicControl())
        {
            if (add)
            {
                // The TTL and MX level boxes go straight through int.Parse, so non-numeric text
                // throws FormatException before any record is created.
                var result = logicControl.CreateRecord(Alnedex.Text.Punycode.EncodingDomain(ctlHostTextBox.Text), domain, (DNS_TYPE)int.Parse(ctlTypeDropDownList.Text), ctlNetMarkDropDownList.Text, ctlValueTextBox.Text, int.Parse(ctlTTLTextBox.Text), recordState, new BsonDocument("mxlevel", int.Parse(ctlMXLevelTextBox.Text)));
                if (result == STATECODE.SUCCESS)
                {
                    Alnedex.Web.UI.WebForms.MessageBox("添加记录成功！");
                    Alnedex.Web.UI.WebForms.RefreshParentWindow();
                    // After a successful add, the parent window is refreshed and this page closes.
                    Alnedex.Web.UI.WebForms.ClosePage();
                }
                else
                    Alnedex.Web.UI.WebForms.MessageBox("添加失败！\r\n错误：" + Alnedex.DNS.ControlCore.Helper.TextAndField.STATECODE_TO_STRING(result));
            }
            else
            {
                // The record id is read again from the query string; after a successful update the
                // parent is refreshed and this page stays open.
                var result = logicControl.UpdateRecord(BsonObjectId.Create(Request.QueryString["_id"]), Alnedex.Text.Punycode.EncodingDomain(ctlHostTextBox.Text), domain, (DNS_TYPE)int.Parse(ctlTypeDropDownList.Text), ctlNetMarkDropDownList.Text, ctlValueTextBox.Text, int.Parse(ctlTTLTextBox.Text), recordState, new BsonDocument("mxlevel", int.Parse(ctlMXLevelTextBox.Text)));
                if (result == STATECODE.SUCCESS)
                {
                    Alnedex.Web.UI.WebForms.MessageBox("修改记录成功！");
                    Alnedex.Web.UI.WebForms.RefreshParentWindow();
                }
                else
                    Alnedex.Web.UI.WebForms.MessageBox("修改记录失败！\r\n错误：" + Alnedex.DNS.ControlCore.Helper.TextAndField.STATECODE_TO_STRING(result));
            }
        }
    }
}
