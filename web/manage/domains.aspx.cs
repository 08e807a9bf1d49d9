/*
 * Lists every domain from the MySQL `domains` table, with each row's state taken from MongoDB's
 * "domains" collection, and lets the operator enable or disable resolution of a domain. BindData
 * builds the merged table and binds it to Repeater1. Repeater1_ItemDataBound turns each row's
 * state into a label and a command button. Repeater1_ItemCommand passes the button's command name
 * and domain to LogicControl and then refreshes the page. Binding happens only on the first,
 * non-postback load.
 */
using System;
using System.Data;
using Alnedex.DNS.Web;
using Alnedex.DNS.ControlCore;
using Alnedex.DNS.ControlCore.Data;
using Alnedex.Web;
using Alnedex.Web.Controls;
using Alnedex.Web.UI;
using MongoDB.Bson;
using MongoDB.Driver;
using System.Collections.Generic;
using System.Collections.Specialized;

public partial class manage_domains : System.Web.UI.Page, Alnedex.Web.ISmPage
{
    UserSession us = new UserSession();
    protected void Page_Load(object sender, EventArgs e)
    {
        us.ReadSession();
        if (us.VaildateLogin(10))
            InitPage();
    }

    public void BindData()
    {
        using (var mysql = new MySQL())
        {
            var dt = mysql.DataSource.GetDataTable("SELECT * FROM `domains`");
            // The MySQL state column is dropped and added back as an empty untyped column so it
            // can be refilled from MongoDB; its stored values are never shown.
            dt.Columns.Remove("state");
            dt.Columns.Add("state");

            // Every row defaults to NOT_EXIST, so a domain with no MongoDB document is shown in
            // that state.
            foreach (DataRow item in dt.Rows)
                item["state"] = (int)DOMAIN_STATE.NOT_EXIST;


            // Maps each MongoDB domain string to its state text, so the join below needs one
            // lookup per row.
            var map = new NameValueCollection();
            using (var mongo = new Mongo())
            {
                MongoDatabase db = mongo.GetDatabase();
                MongoCollection collection = db.GetCollection("domains");
                // An empty QueryDocument matches every document in the collection.
                QueryDocument query = new QueryDocument();
                MongoCursor<BsonDocument> cursor = collection.FindAs<BsonDocument>(query);
                foreach (BsonDocument document in cursor)
                    map.Add(document["domain"].ToString(), document["state"].ToString());
            }

            foreach (DataRow item in dt.Rows)
            {
                // The lookup uses the exact stored domain string; rows with no match keep their
                // NOT_EXIST default.
                var o = map[item["domain"].ToString()];
                if (o != null)
                    item["state"] = o.ToString();
            }

            Repeater1.DataSource = dt;
            Repeater1.DataBind();
            dt.Dispose();
        }
    }

    public void DrawPage()
    {
        BindData();
    }

    public void InitPage()
    {
        if (!IsPostBack)
            DrawPage();
    }

    protected void Repeater1_ItemDataBound(object sender, System.Web.UI.WebControls.RepeaterItemEventArgs e)
    {
        // Header, footer and separator items carry no data item, so only Item and AlternatingItem
        // rows are filled in.
        if (e.Item.ItemType == System.Web.UI.WebControls.ListItemType.Item ||
            e.Item.ItemType == System.Web.UI.WebControls.ListItemType.AlternatingItem)
        {
            string domain = System.Web.UI.DataBinder.Eval(e.Item.DataItem, "domain").ToString();


            System.Web.UI.WebControls.Label ctlDomainLabel = e.Item.FindControl("ctlDomainLabel") as System.Web.UI.WebControls.Label;
            System.Web.UI.WebControls.Label ctlStateLabel = e.Item.FindControl("ctlStateLabel") as System.Web.UI.WebControls.Label;
            System.Web.UI.WebControls.LinkButton ctlChangStateLinkButton = e.Item.FindControl("ctlChangStateLinkButton") as System.Web.UI.WebControls.LinkButton;

            // The state is held as its integer text (for example "2" parses back to enum value 2).
            // Both the default and the MongoDB value go through this parse.
            DOMAIN_STATE state = (DOMAIN_STATE)int.Parse(System.Web.UI.DataBinder.Eval(e.Item.DataItem, "state").ToString());

            ctlStateLabel.Text = Alnedex.DNS.ControlCore.Helper.TextAndField.DOMAIN_STATE_TO_TEXT(state);

            // Only DISABLED and ENABLED get an active toggle. The CommandName set here is what
            // Repeater1_ItemCommand branches on, and CommandArgument carries the stored domain
            // string.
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
                // Any other state, including NOT_EXIST, gets a disabled button with an explanatory
                // tooltip.
                ctlChangStateLinkButton.Text = "禁用";
                ctlChangStateLinkButton.Enabled = false;
                ctlChangStateLinkButton.ToolTip = "根据域名的当前状态，您无权或者无法操作。";
            }

            ctlDomainLabel.ToolTip = "域名所属用户:" + System.Web.UI.DataBinder.Eval(e.Item.DataItem, "username");
            // The label shows the result of Punycode.DecodingDomain, while the command argument
            // above keeps the stored form that LogicControl receives.
            ctlDomainLabel.Text = Alnedex.Text.Punycode.DecodingDomain(System.Web.UI.DataBinder.Eval(e.Item.DataItem, "domain").ToString());
        }
    }

    protected void Repeater1_ItemCommand(object source, System.Web.UI.WebControls.RepeaterCommandEventArgs e)
    {
        // Each branch shows a message only when LogicControl returns SUCCESS. Any other code
        // produces no message, but the page is still refreshed.
        string domain = e.CommandArgument.ToString();

        using (var logic = new LogicControl())
        {
            if (e.CommandName == "deletedomain")
            {
                if (logic.DeleteDomain(domain) == STATECODE.SUCCESS)
                    WebForms.MessageBox("删除成功！");
            }
            else if (e.CommandName == "enabledomain")
            {
                if (logic.EnableDomain(domain) == STATECODE.SUCCESS)
                    WebForms.MessageBox("启用成功！");
            }
            else if (e.CommandName == "disabledomain")
            {
                if (logic.DisableDomain(domain) == STATECODE.SUCCESS)
                    WebForms.MessageBox("禁用成功，域名(" + domain + ")已经停止解析！");
            }
        }

        // The refresh reloads the page, so BindData runs again and shows the changed state.
        WebForms.RefreshPage();
    }
}
