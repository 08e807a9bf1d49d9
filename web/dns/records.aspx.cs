/*
 * Shows the DNS records of one domain, named by the domain query value, once the session login
 * check passes. Page_Load reads the session and calls InitPage, which converts an IDN domain to
 * punycode, picks the sort field and runs the ownership check; DrawPage then runs on first load
 * only. DrawPage fills the header labels from the MySQL domains table, sets domainGrade and the
 * menu links, then calls BindData. BindData reads the domain state and the records from MongoDB
 * into a DataTable, adds row colours and binds Repeater1. Repeater1_ItemDataBound formats each row
 * using domainGrade, and Repeater1_ItemCommand changes or deletes a record and then redraws.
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
using System.Data;
using System.Collections;
using Alnedex;
using Alnedex.Text;
using Alnedex.Data.SqlClient;
using Alnedex.Web;
using Alnedex.DNS.ControlCore;
using Alnedex.DNS.Web;
using MongoDB.Driver;
using MongoDB.Bson;
using System.Drawing;

public class dns_records : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState {
    
    protected System.Web.UI.ScriptManager ScriptManager1;
    
    protected System.Web.UI.WebControls.Menu ctlRecordMenu;
    
    protected System.Web.UI.WebControls.Label ctlDomainLabel;
    
    protected System.Web.UI.WebControls.Label ctlDomainGradeLabel;
    
    protected System.Web.UI.WebControls.Label ctlStatusLabel;
    
    protected System.Web.UI.WebControls.Label ctlOwnerLabel;
    
    protected System.Web.UI.UpdateProgress UpdateProgress1;
    
    protected System.Web.UI.WebControls.Repeater Repeater1;
    
    protected System.Web.UI.UpdatePanel UpdatePanel1;
    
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

    /// <summary>
    /// Session wrapper filled by ReadSession in Page_Load; the same instance goes to both ownership
    /// checks, in InitPage and Repeater1_ItemCommand.
    /// </summary>
    UserSession us = new UserSession();
    /// <summary>
    /// Holds the punycode form after InitPage when the query value is an IDN; the MySQL and MongoDB
    /// lookups and the menu links all use that encoded form.
    /// </summary>
    public string domain;
    protected void Page_Load(object sender, EventArgs e)
    {
        us.ReadSession();
        // When the login check fails nothing below runs, so labels, menu and repeater keep their
        // markup defaults.
        if (us.VaildateLogin())
        {

            InitPage();
        }
    }
    /// <summary>
    /// Replaced only in DrawPage from the MySQL grade column, so it stays -9 when no MySQL row
    /// matches; SysHelper.GetMonitorAvailable decides from it whether monitor columns appear.
    /// </summary>
    public int domainGrade = -9;
    /// <summary>
    /// Any non-empty sort query value replaces this and is passed unchanged to SetSortOrder in
    /// BindData.
    /// </summary>
    string sortField = "host";
    public void InitPage()
    {
        domain = Request.QueryString["domain"];
        // The title uses the raw query value, before the punycode conversion below, so an IDN
        // appears in its native form.
        Title = domain + " - 域名记录管理 - 曲奇智能DNS解析系统（SybetorDNS）";
        if (Helper.IsIDN(domain)) { domain = Alnedex.Text.Punycode.EncodingDomain(domain); }
        if (!string.IsNullOrEmpty(Request.QueryString["sort"])) sortField = Request.QueryString["sort"];
        // Runs on every request, postbacks included, before any data is read; the record id is
        // null because only the domain is checked here.
        SysHelper.PageUtilites.ValidateInputRecordOwnerStop(domain, null, us, true, true);
        if (!IsPostBack)
        {
            // Postbacks skip this because the repeater comes back from view state, and
            // Repeater1_ItemCommand calls DrawPage itself after a change.
            if (!string.IsNullOrEmpty(domain))DrawPage();
        }
    }

    /// <summary>
    /// Width for the state column in the markup; DrawPage widens it to 93px when monitoring is
    /// available for domainGrade.
    /// </summary>
    public string stateTDLen = "35px";
    public void BindData()
    {
        using (Alnedex.DNS.ControlCore.Data.Mongo mongo = new Alnedex.DNS.ControlCore.Data.Mongo())
        {
            MongoDatabase data = mongo.GetDatabase();
            MongoCollection collection = data.GetCollection("domains");

            //检查域名是否存在

            QueryDocument doc = new QueryDocument("domain", domain);
            MongoCursor<BsonDocument> cursor = collection.FindAs<BsonDocument>(doc);

            // Only the first matching domain document sets the status label; with no match the
            // label shows the not-found text in red.
            if (cursor.Count() != 0)
            {
                BsonDocument domainDoc = cursor.ToArray()[0];
                // The state is stored as an integer; the label is green by default, grey for
                // DISABLED and red for ADMIN_DISABLE.
                DOMAIN_STATE state = (DOMAIN_STATE)domainDoc["state"].ToInt32();

                ctlStatusLabel.Text = Helper.TextAndField.DOMAIN_STATE_TO_TEXT(state);
                ctlStatusLabel.ForeColor = System.Drawing.Color.Green;
                if (state == DOMAIN_STATE.DISABLED) ctlStatusLabel.ForeColor = System.Drawing.Color.Gray;
                if (state == DOMAIN_STATE.ADMIN_DISABLE) ctlStatusLabel.ForeColor = System.Drawing.Color.Red;
            }
            else
            {
                ctlStatusLabel.ForeColor = System.Drawing.Color.Red;
                ctlStatusLabel.Text = "不存在！";
            }

            collection = data.GetCollection("records");
            // NotIn with an empty array excludes no type, so in effect only the domain equality
            // filters; results are sorted on sortField.
            var recordcursor = collection.FindAs<BsonDocument>(Query.And(Query.NotIn("type", BsonArray.Create(new int[] { })), Query.EQ("domain", domain))).SetSortOrder(sortField);

            using (LogicControl control = new LogicControl())
            {
                // Maps netmark keys to display names, so the netmark column shows a name rather
                // than the stored key.
                System.Collections.Specialized.NameValueCollection netMarks = control.GetNetmarkNoteNames();
                using (DataTable dt = new DataTable())
                {
                    // This array sets both the DataTable columns and the order in which each
                    // document's values are read, so the two always line up.
                    string[] fieldNames = new string[] { "_id", "fqdn", "type", "value", "ttl", "host", "netmark", "state", "additiontype", "additionvalue", "monitorstate", "monitorstatecode", "monitortype" };
                    foreach (string field in fieldNames)
                        dt.Columns.Add(field);

                    foreach (BsonDocument doc1 in recordcursor)
                    {
                        // A root SOA record disables the third child menu item, the one DrawPage
                        // points at soarecord.aspx, so no second SOA can be started from the menu.
                        if (int.Parse(doc1["type"].ToString()) == (int)DNS_TYPE.TYPE_SOA && doc1["host"] == "@")
                        {
                            ctlRecordMenu.Items[0].ChildItems[2].Enabled = false;
                        }

                        System.Collections.ArrayList rows = new System.Collections.ArrayList();
                        for (int i = 0; i < fieldNames.Length; i++)
                        {
                            // The default-value indexer gives an empty string for a missing field,
                            // so every row gets a value for every column.
                            string v = doc1[fieldNames[i], ""].ToString();

                            // A key with no entry in netMarks yields null, which leaves that cell
                            // empty.
                            if (fieldNames[i] == "netmark")
                            { rows.Add(netMarks[v]); }
                            else
                            { rows.Add(v); }
                        }
                        dt.Rows.Add(rows.ToArray(typeof(string)) as string[]);
                    }


                    // Must follow the row loop, because it adds a column and then fills it for
                    // each existing row.
                    fillColorData(dt);

                    Repeater1.DataSource = dt;
                    Repeater1.DataBind();
                }
            }
        }
    }
    public void DrawPage()
    {
        // 域名基本信息
        using (Alnedex.DNS.ControlCore.Data.MySQL mysql = new Alnedex.DNS.ControlCore.Data.MySQL())
        {
            // Backslashes are doubled before quotes are escaped, so the backslashes added for
            // quotes are not doubled again; for example a'b becomes a\'b.
            string safeDomain = (domain ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
            DataTable table = mysql.DataSource.GetDataTable("SELECT * FROM `domains` WHERE domain = '" + safeDomain + "'");
            if (table.Rows.Count > 0)
            {
                DataRow row = table.Rows[0];
                ctlOwnerLabel.Text = row["username"].ToString();
                ctlDomainLabel.Text = Punycode.DecodingDomain(row["domain"].ToString());
                ctlDomainGradeLabel.Text = row["grade"].ToString();

                // int.Parse throws if the grade column is not numeric.
                domainGrade = int.Parse(row["grade"].ToString());
            }
        }

        if (SysHelper.GetMonitorAvailable(domainGrade))
        {
            stateTDLen = "93px";
        }

        // Menu items are addressed by position: item 0 and its children 0 to 3 and 5; child 4
        // keeps its markup URL.
        ctlRecordMenu.Items[0].NavigateUrl = "record.aspx?domain=" + domain;
        ctlRecordMenu.Items[0].ChildItems[0].NavigateUrl = "record.aspx?domain=" + domain;
        ctlRecordMenu.Items[0].ChildItems[1].NavigateUrl = "mxrecord.aspx?domain=" + domain;
        ctlRecordMenu.Items[0].ChildItems[2].NavigateUrl = "soarecord.aspx?domain=" + domain;
        ctlRecordMenu.Items[0].ChildItems[3].NavigateUrl = "urlrecord.aspx?domain=" + domain;
        // Opens record.aspx with host $hijack and the host box locked; Repeater1_ItemDataBound
        // shows such rows with fixed text.
        ctlRecordMenu.Items[0].ChildItems[5].NavigateUrl = "record.aspx?host=$hijack&paramsters=lockhosttextbox:true&domain=" + domain;
        if (SysHelper.IsIE()) this.ctlRecordMenu.Height = Unit.Pixel(26);

        // Runs after domainGrade is set, because the DataBind inside BindData fires
        // Repeater1_ItemDataBound, which reads it.
        BindData();

    }


    /// <summary>
    /// Adds a fullbackcolor column and fills it per row. A missing or unparsable monitorstatecode
    /// gives #EEEEEE. HTTPGET rows map by code: 200 gives #77FFAA, 300–399 #99FFFF, 400–499
    /// #FEFE55, 500–599 #FFCC33, and any other code, such as 201 or 0, gives #FFAAAA. Other monitor
    /// types give #FFFFFF.
    /// </summary>
    private void fillColorData(DataTable dt)
    {
        dt.Columns.Add("fullbackcolor");
        for (int j = 0; j < dt.Rows.Count; j++)
        {
            int monitorState = -999;
            MONITOR_TYPE monitorType = MONITOR_TYPE.UNDEFINE;

            int i = (int)monitorType;
            // A failed TryParse sets i to 0, but monitorType keeps UNDEFINE because it is assigned
            // only on success.
            if (int.TryParse(dt.Rows[j]["monitortype"].ToString(), out i)) monitorType = (MONITOR_TYPE)i;

            // -999 is the marker for no usable state code, checked just below.
            if (!int.TryParse(dt.Rows[j]["monitorstatecode"].ToString(), out monitorState)) monitorState = -999;

            if (monitorState == -999)
            {
                dt.Rows[j]["fullbackcolor"] = "#EEEEEE";
                continue;
            }

            if (monitorType == MONITOR_TYPE.HTTPGET)
            {
                if (monitorState == 200)
                {
                    dt.Rows[j]["fullbackcolor"] = "#77FFAA";
                }
                else
                    if ((monitorState > 299) && (monitorState < 400))
                    {
                        dt.Rows[j]["fullbackcolor"] = "#99FFFF";
                    }
                    else
                        if ((monitorState > 399) && (monitorState < 500))
                        {
                            dt.Rows[j]["fullbackcolor"] = "#FEFE55";
                        }
                        else
                            if ((monitorState > 499) && (monitorState < 600))
                            {
                                dt.Rows[j]["fullbackcolor"] = "#FFCC33";
                            }
                            else
                            {
                                dt.Rows[j]["fullbackcolor"] = "#FFAAAA";
                            }
            }
            else
            {
                dt.Rows[j]["fullbackcolor"] = "#FFFFFF";
            }
        }
    }
    /// <summary>
    /// CommandArgument carries the record _id; domain was already set by InitPage during Page_Load,
    /// which runs before this event. After each change DrawPage rebinds the list with fresh data,
    /// and an unknown CommandName does nothing.
    /// </summary>
    protected void Repeater1_ItemCommand(object source, RepeaterCommandEventArgs e)
    {
        using (LogicControl control = new LogicControl())
        {
            BsonObjectId _id = BsonObjectId.Create(e.CommandArgument);
            // Checks that the record belongs to the domain and user before any change; add is
            // false because an existing record is targeted.
            SysHelper.PageUtilites.ValidateInputRecordOwnerStop(domain, _id, us, false, true);
            switch (e.CommandName)
            {
                case "deleteRecord":
                    control.RemoveRecord(_id, domain);
                    DrawPage();
                    break;
                case "setstateok":
                    control.SetRecordState(_id, RECORD_STATE_TYPE.OK);
                    DrawPage();
                    break;
                case "setstatedisable":
                    control.SetRecordState(_id, RECORD_STATE_TYPE.DISABLE);
                    DrawPage();
                    break;
            }
        }
    }
    protected void Repeater1_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        if ((e.Item.ItemType == ListItemType.AlternatingItem) || (e.Item.ItemType == ListItemType.Item))
        {
            Label ctlStateLabel = e.Item.FindControl("ctlStateLabel") as Label;
            Label ctlFQDNLabel = e.Item.FindControl("ctlFQDNLabel") as Label;
            Label ctlTypeLabel = e.Item.FindControl("ctlTypeLabel") as Label;
            Label ctlValueLabel = e.Item.FindControl("ctlValueLabel") as Label;
            Label ctlNetmarkNameLabel = e.Item.FindControl("ctlNetmarkNameLabel") as Label;

            Label ctlMonitorLabel = e.Item.FindControl("ctlMonitorLabel") as Label;
            HyperLink ctlMonitorHyperLink = e.Item.FindControl("ctlMonitorHyperLink") as HyperLink;
            LinkButton ctlStateButton = e.Item.FindControl("ctlStateButton") as LinkButton;

            string fqdn = DataBinder.Eval(e.Item.DataItem, "fqdn").ToString();
            string host = DataBinder.Eval(e.Item.DataItem, "host").ToString();
            host = Punycode.DecodingDomain(host);
            string cdomain = Punycode.DecodingDomain(domain);
            // Shows the decoded host in bold before the decoded domain; a host containing $hijack
            // shows fixed text instead, and the tooltip keeps the stored fqdn.
            string text = "<b>" + host + "</b>." + cdomain;
            if (text.Contains("$") && text.Contains("$hijack")) text = "域劫持记录";
            ctlFQDNLabel.Text = text;
            ctlFQDNLabel.ToolTip = "完整的名字：" + fqdn;

            // Only the state value "ok" gives a disable button; any other value, empty included,
            // gives an enable button. The CommandName set here is what Repeater1_ItemCommand
            // receives.
            if (DataBinder.Eval(e.Item.DataItem, "state").ToString() == "ok")
            {

                ctlStateButton.Text = "禁用";
                ctlStateButton.CommandName = "setstatedisable";
                ctlStateLabel.Text = "正常";
            }
            else
            {

                ctlStateButton.Text = "启用";
                ctlStateButton.CommandName = "setstateok";
                ctlStateLabel.Text = "停止";
            }


            string additionType = DataBinder.Eval(e.Item.DataItem, "additiontype").ToString();
            // A non-zero additiontype replaces the shown type and value; otherwise the type comes
            // from the type column and the value label is left to the markup.
            if (additionType == "0" || additionType == "" || additionType == null)
            {
                ctlTypeLabel.Text = Helper.TextAndField.DOMAIN_TYPE_TO_STRING((DNS_TYPE)int.Parse(DataBinder.Eval(e.Item.DataItem, "type").ToString()));
            }
            else
            {
                ctlTypeLabel.Text = Helper.TextAndField.DOMAIN_TYPE_TO_STRING((DNS_TYPE)int.Parse(additionType));
                ctlValueLabel.Text = DataBinder.Eval(e.Item.DataItem, "additionvalue").ToString();
            }

            // Only rows whose shown type text is "A" get a monitor state and link; other rows show
            // fixed grey text with the link hidden.
            if (SysHelper.GetMonitorAvailable(domainGrade))
            {
                if (ctlTypeLabel.Text == "A")
                {
                    string state = Helper.TextAndField.DOMAIN_MONITORSTATE_TO_TEXT(DataBinder.Eval(e.Item.DataItem, "monitorstate").ToString());
                    // Unmonitored records link to the monitor setup page; monitored ones link to
                    // the detail page.
                    if (state == "未监控")
                    {
                        ctlMonitorLabel.Font.Italic = true;
                        ctlMonitorLabel.ForeColor = Color.Gray;
                        ctlMonitorHyperLink.NavigateUrl = "../Monitor/RecordMonitor.aspx?_id=" + DataBinder.Eval(e.Item.DataItem, "_id").ToString();
                    }
                    else
                    {
                        ctlMonitorHyperLink.NavigateUrl = "../Monitor/RecordDetail.aspx?_id=" + DataBinder.Eval(e.Item.DataItem, "_id").ToString();


                    }
                    ctlMonitorLabel.Text = state;


                }
                else
                {
                    ctlMonitorLabel.Font.Italic = true;
                    ctlMonitorLabel.ForeColor = Color.Silver;
                    ctlMonitorLabel.Text = "不适用";
                    ctlMonitorHyperLink.Visible = false;
                }
            }
            else
            {
                ctlMonitorHyperLink.Visible = false;
            }
        }
        else if ((e.Item.ItemType == ListItemType.Header))
        {

            // The header monitor label is only made visible here; when monitoring is unavailable
            // it keeps its markup visibility.
            Label ctlHeaderMonitorLabel = e.Item.FindControl("ctlHeaderMonitorLabel") as Label;
            if (SysHelper.GetMonitorAvailable(domainGrade))
            {
                ctlHeaderMonitorLabel.Visible = true;
            }

        }
    }
}
}
