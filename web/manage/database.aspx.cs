/*
 * Rebuilds the "netmarks" and "tlds" MongoDB collections from JSON seed files under App_Data/Init
 * when the start button is clicked. Page_Load reads the session and calls InitPage only once
 * VaildateLogin(100) passes. BindData and DrawPage are empty, so a first load renders only the
 * markup. The click handler drops each existing collection before reloading it, so an import
 * replaces earlier data instead of merging with it.
 */
using System;
using Alnedex.DNS.Web;
using Alnedex.DNS.ControlCore;
using Alnedex.DNS.ControlCore.Data;
using Alnedex.Web;
using Alnedex.Web.Controls;
using Alnedex.Web.UI;
using System.IO;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;
using MongoDB.Bson;
using MongoDB.Driver;

public partial class manage_database : System.Web.UI.Page, Alnedex.Web.ISmPage
{
    UserSession us = new UserSession();
    protected void Page_Load(object sender, EventArgs e)
    {
        us.ReadSession();
        if (us.VaildateLogin(100))
            InitPage();
    }

    public void BindData()
    {
    }
    public void DrawPage()
    {
    }
    public void InitPage()
    {
        if (!IsPostBack)
        {
            DrawPage();
        }
    }

    protected void ctlStartInitDataButton_Click(object sender, EventArgs e)
    {
        // One Mongo instance serves both reloads and is disposed when the using block ends.
        using (Mongo mongo = new Mongo())
        {
            string jsonNetmarkFile = HttpHelper.PathRoot + "/App_Data/Init/netmarks.json";
            string jsonTldFile = HttpHelper.PathRoot + "/App_Data/Init/tlds.json";

            MongoCollection collection = mongo.GetDatabase().GetCollection("netmarks");

            // Because the collection is dropped first, running the import again gives the same
            // content rather than duplicate documents.
            if (collection.Exists())
                collection.Drop();

            using (StreamReader file = new StreamReader(jsonNetmarkFile))
            using (BsonReader reader = new JsonReader(file))
            {
                // The file is read as a series of top-level JSON documents. Each one is
                // deserialized and inserted on its own until the reader reaches end of file, so an
                // empty file leaves an empty collection.
                while (!reader.IsAtEndOfFile())
                {
                    BsonDocument document = BsonSerializer.Deserialize<BsonDocument>(reader);
                    collection.Insert(document);
                }
            }

            collection = mongo.GetDatabase().GetCollection("tlds");
            if (collection.Exists())
                collection.Drop();

            using (StreamReader file = new StreamReader(jsonTldFile))
            using (BsonReader reader = new JsonReader(file))
            {
                while (!reader.IsAtEndOfFile())
                {
                    BsonDocument document = BsonSerializer.Deserialize<BsonDocument>(reader);
                    collection.Insert(document);
                }
            }
        }
        // The message and the refresh happen only after both imports finish; an exception while
        // reading or inserting skips them.
        WebForms.MessageBox("操作完成！");
        WebForms.RefreshPage();
    }
}
