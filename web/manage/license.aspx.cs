/*
 * Shows and manages the software licence stored as the first document of the MongoDB "license"
 * collection. The first request displays its product, version and end dates. Buttons reveal the
 * serial entry panel, register a serial, check the licence online or remove it. Registering or
 * removing reloads the configure file before the page refreshes.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Alnedex.DNS.ControlCore.Data;
using MongoDB.Driver;
using MongoDB.Bson;
using WebForms = Alnedex.Web.UI.WebForms;
using Alnedex.DNS.ControlCore;
using Alnedex.DNS.Web;
using Alnedex.Web.Controls;

public partial class manage_license : System.Web.UI.Page, Alnedex.Web.ISmPage
{
    UserSession us = new UserSession();

    protected void Page_Load(object sender, EventArgs e)
    {
        us.ReadSession();
        if (us.VaildateLogin(100))
            InitPage();
    }

    protected void ctlEnterSNButton_Click(object sender, EventArgs e)
    {
        // Only reveals the entry panel; registration itself happens in ctlSubmitButton_Click.
        Panel1.Visible = true;
    }

    protected void ctlSubmitButton_Click(object sender, EventArgs e)
    {
        // inputLicense receives the entered serial as typed, and only a true result reloads the
        // configure file.
        bool success = License.inputLicense(TextBox1.Text);
        if (success)
        {
            WebForms.MessageBox("软件注册成功！");
            Configure.loadConfigureFile();
        }
        else
        {
            WebForms.MessageBox("软件注册失败！");
        }
        WebForms.RefreshPage();
    }

    public void BindData()
    {
        using (Mongo mongo = new Mongo())
        {
            MongoCollection collection = mongo.GetDatabase().GetCollection("license");
            BsonDocument info = collection.FindOneAs<BsonDocument>();

            // With no stored document, the labels keep whatever text the markup gives them.
            if (info != null)
            {
                Label1.Text = info["ProductName"].ToString();
                ctlVersionNameLabel.Text = info["VersionName"].ToString();
                ctlUseEndDateLabel.Text = info["UseEndDate"].ToString();
                ctlSupportEndDateLabel.Text = info["SupportEndDate"].ToString();
            }
        }
    }

    public void DrawPage()
    {
        BindData();
    }

    public void InitPage()
    {
        if (!IsPostBack)
        {
            DrawPage();
        }
    }

    /// <summary>
    /// The online check runs only when a licence document exists. A failed validation shows a
    /// message and then removes the stored licence.
    /// </summary>
    protected void ctlOnlineCheckButton_Click(object sender, EventArgs e)
    {
        using (Mongo mongo = new Mongo())
        {
            MongoCollection collection = mongo.GetDatabase().GetCollection("license");
            BsonDocument info = collection.FindOneAs<BsonDocument>();

            if (info != null)
            {
                if (License.validateLicense())
                    WebForms.MessageBox("正常，感谢您使用正版软件！");
                else
                {
                    WebForms.MessageBox("请不要使用盗版软件！已经清除盗版注册信息。");
                    License.removeLicense();
                }
            }
            else
            {
                WebForms.MessageBox("没有注册，请购买正版软件！");
            }
        }
        WebForms.RefreshPage();
    }
    protected void ctlRemoveSNButton_Click(object sender, EventArgs e)
    {
        // removeLicense's result picks the message, and the configure file is reloaded only when
        // it reports success.
        if (License.removeLicense())
        {
            WebForms.MessageBox("已经删除！");
            Configure.loadConfigureFile();
        }
        else
        {
            WebForms.MessageBox("删除失败或者没有注册！");
        }
        WebForms.RefreshPage();
    }
}
