/*
 * Lists DNS domains in a repeater and lets the user enable or disable a domain from its row.
 * Ownership rows come from the MySQL `domains` table, and the live state of each domain is merged
 * in from the MongoDB "domains" collection. Page_Load checks the session, then InitPage reads
 * listtype and binds on the first request only. Admins see every domain with listtype=adminall,
 * another user's domains with a username query value, or their own; other users see only their
 * own. Row commands call LogicControl and rebind after a successful change.
 */
using Alnedex.DNS.ControlCore;
using Alnedex.DNS.ControlCore.Data;
using Alnedex.DNS.Web;
using System;
using System.Collections.Specialized;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;

public partial class dns_domains : System.Web.UI.Page, Alnedex.Web.ISmPage
{
    UserSession us = new UserSession();
    /// <summary>
    /// Defaults to "my"; InitPage overwrites it from the listtype query value, and only "adminall"
    /// changes what an admin sees.
    /// </summary>
    string listType = "my";

    protected void Page_Load(object sender, EventArgs e)
    {
        us.ReadSession();
        // When login validation fails, InitPage is skipped and the repeater stays empty.
        if (us.VaildateLogin())
            InitPage();
    }
    public void BindData()
    {
        using (Alnedex.DNS.ControlCore.Data.MySQL mysql = new MySQL())
        {
            DataTable tableDomains = null;
            if (SysHelper.IsAdmin(us))
            {
                // The order matters: listtype=adminall wins over a username query value, which
                // wins over the admin's own name.
                if (listType == "adminall")
                    tableDomains = mysql.DataSource.GetDataTable("SELECT * FROM `domains`");
                else if (!string.IsNullOrEmpty(Request.QueryString["username"]))
                    tableDomains = mysql.DataSource.GetDataTable("SELECT * FROM `domains` WHERE username = '" + mysql.DataSource.InjectFieldReplace(Request.QueryString["username"]) + "'");
                else
                    tableDomains = mysql.DataSource.GetDataTable("SELECT * FROM `domains` WHERE username = '" + mysql.DataSource.InjectFieldReplace(us.UserName) + "'");
            }
            else
            {
                tableDomains = mysql.DataSource.GetDataTable("SELECT * FROM `domains` WHERE username = '" + mysql.DataSource.InjectFieldReplace(us.UserName) + "'");
            }
            // Swaps the MySQL state column for an untyped string column, so every row can take the
            // Mongo state text. The query must return a state column, because
            // DataColumnCollection.Remove throws when the column is absent.
            tableDomains.Columns.Remove("state");
            tableDomains.Columns.Add("state");

            foreach (DataRow drDomain in tableDomains.Rows)
                drDomain["state"] = (int)DOMAIN_STATE.NOT_EXIST;

            var results = new NameValueCollection();
            using (var mongo = new Alnedex.DNS.ControlCore.Data.Mongo())
            {
                MongoDB.Driver.MongoDatabase mongodb = mongo.GetDatabase();
                var domains = mongodb.GetCollection("domains");
                MongoDB.Driver.QueryDocument qdocument = new MongoDB.Driver.QueryDocument();
                // This filter follows the MySQL branch for admins. Otherwise the query document
                // stays empty and every Mongo domain document is read, but only domains present in
                // tableDomains are ever looked up.
                if (SysHelper.IsAdmin(us) && listType != "adminall")
                {
                    if (!string.IsNullOrEmpty(Request.QueryString["username"]))
                        qdocument.Add("username", Request.QueryString["username"]);
                    else
                        qdocument.Add("username", us.UserName);
                }

                var mongof = domains.FindAs<MongoDB.Bson.BsonDocument>(qdocument);
                // NameValueCollection.Add appends rather than replaces, so two documents for one
                // domain come back from the indexer as their states joined by a comma.
                foreach (MongoDB.Bson.BsonDocument document in mongof)
                    results.Add(document["domain"].ToString(), document["state"].ToString());
            }

            foreach (DataRow dr in tableDomains.Rows)
            {
                // Domains with no Mongo document keep the NOT_EXIST value set above.
                var result = results[dr["domain"].ToString()];
                if (result != null)
                    dr["state"] = result.ToString();
            }

            Repeater1.DataSource = tableDomains;
            Repeater1.DataBind();

            tableDomains.Dispose();
        }

    }

    public void DrawPage()
    {
        BindData();
    }
    public void InitPage()
    {
        if (!string.IsNullOrEmpty(Request.QueryString["listtype"]))
            listType = Request.QueryString["listtype"];

        // Postbacks skip binding here; the repeater is rebound from ItemCommand after a successful
        // change.
        if (!IsPostBack)
            DrawPage();
    }

    protected void Repeater1_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        // Header, footer and separator items have no DataItem, so only data rows are filled.
        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
        {
            string domain = DataBinder.Eval(e.Item.DataItem, "domain").ToString();
            Label ctlDomainLabel = e.Item.FindControl("ctlDomainLabel") as Label;
            Label ctlStateLabel = e.Item.FindControl("ctlStateLabel") as Label;
            LinkButton ctlChangStateLinkButton = e.Item.FindControl("ctlChangStateLinkButton") as LinkButton;

            // The state cell holds an integer as text, either NOT_EXIST or the Mongo state string,
            // and is parsed back into the enum.
            DOMAIN_STATE state = (DOMAIN_STATE)int.Parse(DataBinder.Eval(e.Item.DataItem, "state").ToString());

            ctlStateLabel.Text = Alnedex.DNS.ControlCore.Helper.TextAndField.DOMAIN_STATE_TO_TEXT(state);
            // A DISABLED domain gets an enabledomain command and an ENABLED one gets
            // disabledomain. Every other state, NOT_EXIST included, leaves the button shown but
            // disabled with an explanatory tooltip.
            if (state == DOMAIN_STATE.DISABLED)
            {
                ctlChangStateLinkButton.Text = "启用";
                ctlChangStateLinkButton.CommandArgument = domain;
                ctlChangStateLinkButton.CommandName = "enabledomain";
                ctlChangStateLinkButton.OnClientClick = "return confirm('要启用这个域名吗(" + domain + ")？');";
            }
            else if (state == DOMAIN_STATE.ENABLED)
            {
                ctlChangStateLinkButton.Text = "禁用";
                ctlChangStateLinkButton.CommandArgument = domain;
                ctlChangStateLinkButton.CommandName = "disabledomain";
                ctlChangStateLinkButton.OnClientClick = "return confirm('要停止解析这个域名吗(" + domain + ")？');";
            }
            else
            {
                ctlChangStateLinkButton.Text = "禁用";
                ctlChangStateLinkButton.Enabled = false;
                ctlChangStateLinkButton.ToolTip = "根据域名的当前状态，您无权或者无法操作。";
            }
            ctlDomainLabel.ToolTip = "域名所属用户:" + DataBinder.Eval(e.Item.DataItem, "username");
            // The stored punycode name is decoded only for display; CommandArgument keeps the
            // stored form that LogicControl receives.
            ctlDomainLabel.Text = Alnedex.Text.Punycode.DecodingDomain(DataBinder.Eval(e.Item.DataItem, "domain").ToString());


        }
    }

    protected void Repeater1_ItemCommand(object source, RepeaterCommandEventArgs e)
    {
        var domain = e.CommandArgument.ToString();
        using (Alnedex.DNS.ControlCore.LogicControl control = new Alnedex.DNS.ControlCore.LogicControl())
        {
            // Each branch rebinds only when the control layer returns SUCCESS, so a failed change
            // leaves the list unchanged.
            if (e.CommandName == "deletedomain")
            {
                if (control.DeleteDomain(domain) == STATECODE.SUCCESS)
                    BindData();
            }
            else if (e.CommandName == "enabledomain")
            {
                if (control.EnableDomain(domain) == STATECODE.SUCCESS)
                    BindData();
            }
            else if (e.CommandName == "disabledomain")
            {
                if (control.DisableDomain(domain) == STATECODE.SUCCESS)
                    BindData();
            }
        }
    }
}
