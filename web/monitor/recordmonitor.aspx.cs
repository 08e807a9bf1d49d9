/*
 * Form for creating or editing the monitor of one DNS record. InitPage stops the request when
 * License.LimitLevel is below 1 or the "_id" query value is missing, checks ownership, and on
 * first load has DrawPage add the type option before BindData fills the record fields. When a
 * monitor already exists, BindData also loads its saved settings and changes the submit caption to
 * "修改". The submit handler reads that caption as its mode flag, creating a monitor otherwise. The
 * type handler enables or disables the port, path and send-data fields for type codes 0 to 4.
 */
namespace ASP
{
using System;
using System.Linq;
using System.Web;
using System.Web.Caching;
using System.Web.Profile;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Alnedex;
using Alnedex.Web;
using Alnedex.Text;
using Alnedex.DNS.ControlCore;
using static Alnedex.DNS.ControlCore.Helper;
using System.Net;
using MongoDB.Bson;
using MongoDB.Driver;
using Alnedex.DNS.ControlCore.Data;

    public class monitor_recordmonitor : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState, Alnedex.Web.ISmPage
    {

        Alnedex.DNS.Web.UserSession us = new Alnedex.DNS.Web.UserSession();

        protected void Page_Load(object sender, EventArgs e)
        {
            us.ReadSession();
            if (us.VaildateLogin())
                InitPage();
        }
        protected System.Web.UI.WebControls.Label ctlFQDNLabel;
        protected System.Web.UI.WebControls.Label ctlInfoLabel;
        protected System.Web.UI.WebControls.DropDownList ctlTypeDropDownList;
        protected System.Web.UI.WebControls.TextBox ctlPortTextBox;
        protected System.Web.UI.WebControls.TextBox ctlUrlPathTextBox;
        protected System.Web.UI.WebControls.TextBox ctlValueTextBox;
        protected System.Web.UI.WebControls.TextBox ctlBackValueTextBox;
        protected System.Web.UI.WebControls.TextBox ctlSendDataTextBox;
        protected System.Web.UI.WebControls.CheckBox CheckBox1;
        protected System.Web.UI.WebControls.CheckBox ctlStateCheckBox;
        protected System.Web.UI.WebControls.Button ctlSubmitButton;
        /// <summary>
        /// Carries the record's host across postbacks so that the create call can pass it.
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField ctlHostHideField;
        #region Properties

        protected System.Web.Profile.DefaultProfile Profile
        {
            get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; }
        }

        protected ASP.global_asax ApplicationInstance
        {
            get
            {
                return (ASP.global_asax)this.Context.ApplicationInstance;
            }
        }

        MongoDB.Bson.BsonObjectId _id;
        private string domain;
        #endregion


        public void BindData()
        {
            using (LogicControl logicControl = new LogicControl())
            {
                using (Mongo mongo = new Mongo())
                {
                    MongoCollection records = mongo.GetDatabase().GetCollection("records");
                    QueryDocument query = new QueryDocument("_id", _id);
                    MongoCursor recordCursor = records.FindAs<BsonDocument>(query);
                    if (recordCursor.Count() == 1)
                    {
                        foreach (BsonDocument record in recordCursor)
                        {
                            ctlFQDNLabel.Text = HttpUtility.HtmlEncode(Punycode.DecodingDomain(record["fqdn"].ToString()));
                            ctlHostHideField.Value = record["host"].ToString();

                            ctlInfoLabel.Text = "<b>" + TextAndField.DOMAIN_TYPE_TO_STRING((DNS_TYPE)record["type"].AsInt32);
                            ctlInfoLabel.Text += "</b> 类型的 <b>" + HttpUtility.HtmlEncode(logicControl.GetNetmarkNoteName(record["netmark"].ToString())) + "</b> 线路 -> <b>" + HttpUtility.HtmlEncode(record["value"].ToString()) + "</b>";
                            // Prefilled with the record's value; the submit handler parses this
                            // text as an IP address.
                            ctlValueTextBox.Text = record["value"].ToString();
                        }
                    }
                    else
                        ctlFQDNLabel.Text = "没有找到这个记录。";
                    // Edit mode follows ExistMonitor, so the caption changes even when the lookup
                    // below finds no document.
                    if (logicControl.ExistMonitor(_id))
                    {
                        // Monitors live in a separate database and point back to the record
                        // through "recordoid", which holds the record's _id.
                        MongoCollection monitorlist = mongo.GetDatabase(Alnedex.DNS.ControlCore.DataAccessInfo.MongoDB_monitor_database).GetCollection("monitorlist");
                        QueryDocument querym = new QueryDocument("recordoid", _id);
                        BsonDocument monitor = monitorlist.FindOneAs<BsonDocument>(querym);
                        if (monitor != null)
                        {
                            ctlTypeDropDownList.Text = monitor["type"].ToString();
                            ctlUrlPathTextBox.Text = monitor["param"].ToString();
                            ctlPortTextBox.Text = monitor["port"].ToString();
                            // "backvalue" is stored as an array; only its first element is shown,
                            // and submitting writes back a one-element array.
                            ctlBackValueTextBox.Text = monitor["backvalue"].AsBsonArray[0].ToString();
                            ctlSendDataTextBox.Text = monitor["senddata"].ToString();
                            // The monitor's stored source value replaces the record value, and the
                            // box is locked so editing cannot change the monitored address.
                            ctlValueTextBox.Text = monitor["sourcevalue"].ToString();
                            ctlValueTextBox.Enabled = false;
                        }
                        ctlSubmitButton.Text = "修改";
                        // Called directly to apply the field enablement for the loaded type; the
                        // handler ignores both arguments, so null is accepted.
                        ctlTypeDropDownList_SelectedIndexChanged(this, null);
                    }
                }
            }
        }

        public void DrawPage()
        {
            // Only type "1" (HTTP GET) is offered here.
            ctlTypeDropDownList.Items.Add(new ListItem("网站访问 - (TCP/HTTP GET请求)", "1"));
            BindData();
        }
        public void InitPage()
        {

            // Below level 1 the SOFT_LIMIT text is written and the response ends before any record
            // is read.
            if (License.LimitLevel < 1)
            {
                Response.Write(TextAndField.STATECODE_TO_STRING(STATECODE.SOFT_LIMIT));
                Response.End();
            }
            string idStr = Request.QueryString["_id"];
            if (string.IsNullOrEmpty(idStr))
            {
                Response.Write("recordid is empty.");
                Response.End();
            }
            _id = BsonObjectId.Create(idStr);
            domain = Alnedex.DNS.Web.SysHelper.PageUtilites.ValidateInputRecordOwnerStop(null, _id, us, false, true);
            if (Helper.IsIDN(domain))
                domain = Punycode.EncodingDomain(domain);
            if (!IsPostBack)
                DrawPage();

        }

        protected void ctlTypeDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The list's Text is its selected value, which is the numeric type code.
            switch (ctlTypeDropDownList.Text)
            {
                // PING needs no port or payload; the path box keeps its current state.
                case "0"://PING
                    ctlPortTextBox.Enabled = false;
                    ctlSendDataTextBox.Enabled = false;
                    break;
                case "1"://HTTP GET
                    switch_httpget();
                    break;
                case "2"://TCP Connect
                    switch_tcpconnect();
                    break;
                case "3"://TCP Recv
                    switch_tcprecv();
                    break;
                case "4"://TCP Send Recv
                    switch_tcpsendrecv();
                    break;
                default:
                    break;
            }
        }

        protected void ctlSubmitButton_Click(object sender, EventArgs e)
        {
            // IPAddress.Parse and int.Parse throw FormatException when the value box holds no IP
            // address or the type or port text is not an integer.
            IPAddress value = IPAddress.Parse(ctlValueTextBox.Text);
            MONITOR_TYPE type = (MONITOR_TYPE)int.Parse(ctlTypeDropDownList.Text);
            int port = int.Parse(ctlPortTextBox.Text);
            using (LogicControl logicControl = new LogicControl())
            {
                // The caption set by BindData selects create or update.
                if (ctlSubmitButton.Text != "修改")
                {
                    // The label holds the HTML-encoded Unicode FQDN, so it is decoded back before
                    // being passed on, while domain is already Punycode.
                    STATECODE state = logicControl.CreateMonitor(domain, ctlHostHideField.Value, HttpUtility.HtmlDecode(ctlFQDNLabel.Text), value, port, _id, ctlUrlPathTextBox.Text, type, ctlValueTextBox.Text, new string[1] { ctlBackValueTextBox.Text }, ctlSendDataTextBox.Text);
                    if (state == STATECODE.SUCCESS)
                    {
                        Alnedex.Web.UI.WebForms.MessageBox("添加监视器数据成功！数据并非立即生效，可能需要等！");
                        Alnedex.Web.UI.WebForms.RefreshParentWindow();
                        // Both success paths refresh the opener and return this window to the
                        // detail page for the same record.
                        Alnedex.Web.UI.WebForms.ScriptRedirect("RecordDetail.aspx?_id=" + _id);
                    }
                    else
                        Alnedex.Web.UI.WebForms.MessageBox("添加失败！(" + TextAndField.STATECODE_TO_STRING(state) + ")");
                }
                else
                {
                    STATECODE state = logicControl.UpdateMonitor(_id, HttpUtility.HtmlDecode(ctlFQDNLabel.Text), domain, port, ctlUrlPathTextBox.Text, type, new string[1] { ctlBackValueTextBox.Text }, ctlSendDataTextBox.Text);
                    if (state == STATECODE.SUCCESS)
                    {
                        Alnedex.Web.UI.WebForms.MessageBox("更新监视器数据成功！数据并非立即生效，可能需要等！");
                        Alnedex.Web.UI.WebForms.RefreshParentWindow();
                        Alnedex.Web.UI.WebForms.ScriptRedirect("RecordDetail.aspx?_id=" + _id);
                    }
                    else
                        Alnedex.Web.UI.WebForms.MessageBox("添加失败，可能不存在数据！(" + TextAndField.STATECODE_TO_STRING(state) + ")");
                }
            }
        }
        void switch_httpget()
        {
            ctlPortTextBox.Enabled = true;
            ctlSendDataTextBox.Enabled = false;
            string fqdn = HttpUtility.HtmlDecode(ctlFQDNLabel.Text);
            ctlSendDataTextBox.Text = "GET /{路径} HTTP/1.1\r\nHOST: " + fqdn.Substring(0, fqdn.Length - 1) + "\r\n\r\n";
            // Short-circuiting avoids indexing an empty string; any path that does not start with
            // "/" is reset to "/".
            if (ctlUrlPathTextBox.Text == "" || ctlUrlPathTextBox.Text[0] != char.Parse("/"))
                ctlUrlPathTextBox.Text = "/";
        }
        void switch_tcpconnect()
        {
            ctlPortTextBox.Enabled = true;
            ctlSendDataTextBox.Enabled = false;
            ctlUrlPathTextBox.Enabled = false;
            // When the port text fails the check against 1 to 65535, it falls back to 80.
            if (!SmInt.ChkStringToIntValue(ctlPortTextBox.Text, 1, 65535))
                ctlPortTextBox.Text = "80";
        }
        void switch_tcprecv()
        {
            ctlPortTextBox.Enabled = true;
            ctlSendDataTextBox.Enabled = false;
            ctlUrlPathTextBox.Enabled = false;
            if (!SmInt.ChkStringToIntValue(ctlPortTextBox.Text, 1, 65535))
                ctlPortTextBox.Text = "80";
        }
        void switch_tcpsendrecv()
        {
            ctlPortTextBox.Enabled = true;
            // Only send-and-receive mode lets the user edit the data sent.
            ctlSendDataTextBox.Enabled = true;
            ctlUrlPathTextBox.Enabled = false;
            if (!SmInt.ChkStringToIntValue(ctlPortTextBox.Text, 1, 65535))
                ctlPortTextBox.Text = "80";
        }
    }
}
