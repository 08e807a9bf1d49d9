/*
 * Shows one DNS record's host, domain, type, line and value with its latest monitoring status, and
 * lets the owner remove the monitor attached to it. Page_Load restores the session and runs
 * InitPage only for a validated login. InitPage reads the record id from the "_id" query string,
 * checks ownership and, on first load only, goes through DrawPage to BindData, which reads the
 * "records" collection. The delete handler reuses the _id that InitPage set during Page_Load,
 * which runs before postback event handlers.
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
    using Alnedex.Web;
    using Alnedex.Text;
    using Alnedex.DNS.ControlCore;
    using static Alnedex.DNS.ControlCore.Helper;
    using MongoDB.Bson;
    using MongoDB.Driver;
    using Alnedex.DNS.ControlCore.Data;


    public class monitor_recorddetail : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState, Alnedex.Web.ISmPage
    {

        /// <summary>
        /// Created empty per request; ReadSession fills it before any login check.
        /// </summary>
        Alnedex.DNS.Web.UserSession us = new Alnedex.DNS.Web.UserSession();


        protected void Page_Load(object sender, EventArgs e)
        {
            us.ReadSession();
            if (us.VaildateLogin())
                InitPage();
        }
        protected System.Web.UI.WebControls.Label ctlFullDomainlabel;
        protected System.Web.UI.WebControls.Label ctlDomainInfoLabel;
        protected System.Web.UI.WebControls.Label ctlMonitorStatusLabel;
        protected System.Web.UI.WebControls.Button ctlDeleteMonitorButton;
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

        /// <summary>
        /// Set in InitPage from the query string and shared by BindData and the delete handler.
        /// </summary>
        BsonObjectId _id;
        private string domain;
        #endregion


        public void BindData()
        {
            using (Mongo mongo = new Mongo())
            {
                using (LogicControl logicControl = new LogicControl())
                {
                    MongoCollection records = mongo.GetDatabase().GetCollection("records");
                    QueryDocument query = new QueryDocument();
                    query.Add("_id", _id);
                    MongoCursor recordCursor = records.FindAs<BsonDocument>(query);
                    // Labels are filled only when exactly one document matches; with zero matches
                    // they keep their markup text.
                    if (recordCursor.Count() == 1)
                    {
                        foreach (BsonDocument record in recordCursor)
                        {
                            ctlFullDomainlabel.Text = HttpUtility.HtmlEncode(Punycode.DecodingDomain(record["host"].ToString())) + ".<b>" + HttpUtility.HtmlEncode(Punycode.DecodingDomain(record["domain"].ToString())) + "</b>";
                            ctlDomainInfoLabel.Text = "<b>" + TextAndField.DOMAIN_TYPE_TO_STRING((DNS_TYPE)record["type"].AsInt32);
                            ctlDomainInfoLabel.Text += "</b> 类型的 <b>" + HttpUtility.HtmlEncode(logicControl.GetNetmarkNoteName(record["netmark"].ToString())) + "</b> 线路 -> <b>" + HttpUtility.HtmlEncode(record["value"].ToString()) + "</b>";
                            // The two-argument indexer returns "#" when the field is absent, so
                            // "#" means no monitoring data has been written yet.
                            if (record["monitorstate", "#"].ToString() != "#")
                                ctlMonitorStatusLabel.Text = HttpUtility.HtmlEncode(record["monitorstate"] + "(" + record["monitorstatecode"] + ")");
                            else
                                ctlMonitorStatusLabel.Text = "未有监控数据";
                        }
                    }
                }
            }
        }

        public void DrawPage()
        {
            BindData();
        }
        public void InitPage()
        {
            string idStr = Request.QueryString["_id"];
            if (string.IsNullOrEmpty(idStr))
            {
                Response.Write("recordid is empty.");
                // Ending the response here keeps an empty string from reaching
                // BsonObjectId.Create.
                Response.End();
            }
            _id = BsonObjectId.Create(idStr);
            // The returned value is taken as the record's domain and is Punycode-encoded below
            // when it is an IDN.
            domain = Alnedex.DNS.Web.SysHelper.PageUtilites.ValidateInputRecordOwnerStop(null, _id, us, false, true);
            if (Helper.IsIDN(domain))
                domain = Punycode.EncodingDomain(domain);
            // Postbacks skip rebinding; the labels keep their text from view state.
            if (!IsPostBack)
                DrawPage();

        }

        protected void ctlDeleteMonitorButton_Click(object sender, EventArgs e)
        {
            using (LogicControl logicControl = new LogicControl())
            {
                // Any result other than SUCCESS is reported as a failure, which may mean the
                // monitor is already gone.
                if (logicControl.RemoveMonitor(_id) == STATECODE.SUCCESS)
                {
                    Alnedex.Web.UI.WebForms.MessageBox("删除成功！");
                    Alnedex.Web.UI.WebForms.RefreshParentWindow();
                    Alnedex.Web.UI.WebForms.ClosePage();
                }
                else
                    Alnedex.Web.UI.WebForms.MessageBox("删除失败，可能数据已经不存在！");
            }
        }
    }
}
