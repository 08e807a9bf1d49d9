/*
 * Edits the shared configuration: the API URL, the trusted IP list, the name server IP list and
 * three flags. On first load BindData copies the single document in MongoDB's "config" collection
 * into the controls. The add and remove buttons change the list boxes only on the page until
 * submit saves them. Submit first probes the API URL and stops unless the response body is exactly
 * "___API_OK", then writes each setting through LogicControl. The reload button calls
 * SharedConfig.LoadConfig.
 */
using System;
using Alnedex.DNS.ControlCore;
using Alnedex.DNS.ControlCore.Data;
using Alnedex.DNS.Web;
using Alnedex.Web;
using Alnedex.Web.Controls;
using Alnedex.Web.UI;
using System.Net;
using MongoDB.Driver;
using MongoDB.Bson;


public partial class manage_synconfig : System.Web.UI.Page, Alnedex.Web.ISmPage
{
    UserSession us = new UserSession();

    protected void Page_Load(object sender, EventArgs e)
    {
        us.ReadSession();
        if (us.VaildateLogin(10))
            InitPage();
    }
    protected void ctlButtonSubmit_Click(object sender, EventArgs e)
    {
        using (WebClient client = new WebClient())
        {
            try
            {
                // A malformed URL makes new Uri throw. It lands in the same catch as a failed
                // download, and nothing is saved in either case.
                Uri uri = new Uri(ctlAPIUrlTextBox.Text);
                string responseString = client.DownloadString(uri);
                if (responseString != "___API_OK")
                {
                    WebForms.MessageBox("API地址验证失败！");
                    return;
                }
            }
            catch (Exception exc)
            {
                WebForms.MessageBox("API地址验证失败！" + exc.Message.Replace("'", ""));
                return;
            }
        }




        using (LogicControl logic = new LogicControl())
        {
            STATECODE state = logic.UpdateAPIUrl(ctlAPIUrlTextBox.Text);
            // A failed update shows a message but does not stop; every later setting is still
            // written.
            if (state != STATECODE.SUCCESS)
                WebForms.MessageBox("更新API失败：" + state);


            System.Collections.ArrayList ips = new System.Collections.ArrayList();
            // Saves the list box as it is now, including entries added or removed on this page
            // since it loaded.
            for (int i = 0; i < ctlTurstIPListBox.Items.Count; i++)
                ips.Add(ctlTurstIPListBox.Items[i].Value);

            state = logic.UpdateTrustIPs((string[])ips.ToArray(typeof(string)));
            if (state != STATECODE.SUCCESS)
                WebForms.MessageBox("更新可信的IP失败：" + state);



            // The same list is reused for the name server IPs, so it must be cleared first or the
            // trusted IPs would be saved again.
            ips.Clear();
            for (int i = 0; i < ctlNSIPListBox.Items.Count; i++)
                ips.Add(ctlNSIPListBox.Items[i].Value);

            state = logic.UpdateDNSIPs((string[])ips.ToArray(typeof(string)));
            if (state != STATECODE.SUCCESS)
                WebForms.MessageBox("更新所有域名服务器的IP失败：" + state);


            // When License.LimitLevel is above zero, monitorsync is saved as false whatever the
            // checkbox shows.
            if (License.LimitLevel > 0)
                logic.UpdateSharedParam("monitorsync", BsonBoolean.Create(false));
            else
                logic.UpdateSharedParam("monitorsync", BsonBoolean.Create(ctlMonitorNotifyCheckBox.Checked));

            logic.UpdateSharedParam("forcetcp", BsonBoolean.Create(ctlForceTcpCheckBox.Checked));
            logic.UpdateSharedParam("nonxdomain", BsonBoolean.Create(ctlNoNXDOMAINCheckBox.Checked));

            // This message appears even when one of the updates above reported a failure.
            ctlMsgLabel.Text = "修改完成。";
        }
    }

    
    public void BindData()
    {
        using (Mongo mongo = new Mongo())
        {
            MongoCollection collection = mongo.GetDatabase().GetCollection("config");
            // With no query, FindOneAs returns the first document. If there is none, the controls
            // keep their markup defaults.
            var document = collection.FindOneAs<BsonDocument>();
            if (document != null)
            {
                // Each indexer with a default returns that default when the field is missing, so a
                // missing list binds as empty and a missing flag reads false.
                ctlAPIUrlTextBox.Text = document["apiurl", ""].ToString();
                ctlTurstIPListBox.DataSource = document["trustiplist", new BsonArray(new string[] { })];
                ctlTurstIPListBox.DataBind();
                ctlNSIPListBox.DataSource = document["dnsiplist", new BsonArray(new string[] { })];
                ctlNSIPListBox.DataBind();
                ctlMonitorNotifyCheckBox.Checked = (bool)document["monitorsync", BsonBoolean.Create(false)];
                ctlForceTcpCheckBox.Checked = (bool)document["forcetcp", BsonBoolean.Create(false)];
                ctlNoNXDOMAINCheckBox.Checked = (bool)document["nonxdomain", BsonBoolean.Create(false)];
            }
        }
    }
    public void DrawPage()
    {
        // The checkbox is enabled here only when LimitLevel is above zero; otherwise its enabled
        // state comes from the markup.
        if (License.LimitLevel > 0)
            ctlMonitorNotifyCheckBox.Enabled = true;
        
        BindData();
    }
    public void InitPage()
    {
        if (!IsPostBack)
        {
            DrawPage();
        }
    }
    protected void ctlAddTrustIPButton_Click(object sender, EventArgs e)
    {
        // Empty input is ignored. Otherwise the text is appended as it is and the box is cleared.
        if (ctlAddTrustIPTextBox.Text == "")
            return;
        ctlTurstIPListBox.Items.Add(ctlAddTrustIPTextBox.Text);
        ctlAddTrustIPTextBox.Text = "";
    }
    protected void ctlRemoveTrustIPButton_Click(object sender, EventArgs e)
    {
        // A SelectedIndex of -1 means nothing is selected, so there is nothing to remove.
        if (ctlTurstIPListBox.SelectedIndex == -1)
            return;
        ctlTurstIPListBox.Items.RemoveAt(ctlTurstIPListBox.SelectedIndex);
    }
    protected void ctlAddTrustIPButton0_Click(object sender, EventArgs e)
    {
        if (ctlAddTrustIPTextBox0.Text == "")
            return;

        ctlNSIPListBox.Items.Add(ctlAddTrustIPTextBox0.Text);
        ctlAddTrustIPTextBox0.Text = "";
    }
    protected void ctlRemoveTrustIPButton0_Click(object sender, EventArgs e)
    {
        if (ctlNSIPListBox.SelectedIndex == -1)
            return;
        ctlNSIPListBox.Items.RemoveAt(ctlNSIPListBox.SelectedIndex);
        
    }
    protected void ctlReloadConfigButton_Click(object sender, EventArgs e)
    {
        // Only LoadConfig is called and nothing on the form is saved, so unsaved list edits stay
        // on the page.
        SharedConfig.LoadConfig();
        ctlMsgLabel.Text = "已经重新加载。";
    }
}
