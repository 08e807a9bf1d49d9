/*
 * Runs a step-by-step install wizard for the web application, where each press of Next calls the
 * handler for the current step and a false result cancels the move forward. The steps test the
 * MySQL login typed on the page, run the schema script, save the connection string into
 * web.config, reload the MongoDB seed collections from JSON files and create the first account.
 * Every step rebuilds its own connection string from the text boxes, because each request gets a
 * new page instance and the fields start empty. Finish writes install.lock, and InitPage refuses
 * to run the wizard while that file exists.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

using MySql.Data.MySqlClient;
using Alnedex.DNS.ControlCore;
using Alnedex.DNS.ControlCore.Data;

public partial class setup_install : System.Web.UI.Page, Alnedex.Web.ISmPage
{
    /// <summary>
    /// Holds whichever web.config was loaded last; readKeyValue and writeKeyValue each reload it
    /// from disk before use.
    /// </summary>
    XmlDocument xml = new XmlDocument();
    MySqlConnection con = new MySqlConnection();

    string connstring = "";

    protected void Page_Load(object sender, EventArgs e)
    {
        InitPage();
    }

    /// <summary>
    /// Scans only the direct children of node and returns the first add element whose key attribute
    /// matches, or null when none matches.
    /// </summary>
    XmlNode findKeyValue(XmlNode node, string key)
    {
        foreach (XmlNode childnode in node)
        {
            if (childnode.Name == "add")
            {
                // An add element without a key attribute makes this indexer return null, so the
                // comparison throws.
                if (childnode.Attributes["key"].InnerText == key)
                {
                    return childnode;
                }
            }
        }
        return null;
    }

    string readKeyValue(string key)
    {
        string path = Alnedex.Web.HttpHelper.PathRoot + @"web.config";
        xml.Load(path);

        XmlNode root = xml["configuration"]["appSettings"];

        // The key must already be present under appSettings, since a null result from findKeyValue
        // throws here.
        return findKeyValue(root, key).Attributes["value"].InnerText;
    }
    /// <summary>
    /// Only changes an existing entry and never adds one, so web.config must already declare the
    /// key before this runs.
    /// </summary>
    void writeKeyValue(string key, string value)
    {
        string path = Alnedex.Web.HttpHelper.PathRoot + @"web.config";
        xml.Load(path);

        XmlNode root = xml["configuration"]["appSettings"];

        findKeyValue(root, key).Attributes["value"].InnerText = value;

        xml.Save(path);
    }


    /// <summary>
    /// Wizard step indexes count from zero, so index 0 runs step1, index 1 runs step2, and so on up
    /// to index 4 running step5.
    /// </summary>
    protected void Wizard1_NextButtonClick(object sender, WizardNavigationEventArgs e)
    {
        if (e.CurrentStepIndex == 0)
            if (!step1()) e.Cancel = true;
        if (e.CurrentStepIndex == 1)
            if (!step2()) e.Cancel = true;
        if (e.CurrentStepIndex == 2)
            if (!step3()) e.Cancel = true;
        if (e.CurrentStepIndex == 3)
            if (!step4()) e.Cancel = true;
        if (e.CurrentStepIndex == 4)
            if (!step5()) e.Cancel = true;
    }

    /// <summary>
    /// 步骤5
    /// </summary>
    private bool step5()
    {
        using (LogicControl lc = new LogicControl())
        {
            // Creates the account from the wizard's name and password fields; the remaining
            // arguments are fixed values.
            STATECODE state = lc.CreateUser(ctlusernametextbox.Text, ctlpasswordtextbox.Text, "管理员", "email@email.com", "", "", "ok", 100, 100);
            if (state == STATECODE.SUCCESS) return true; else return false;
        }
    }
    /// <summary>
    /// 步骤4
    /// </summary>
    private bool step4()
    {
        // Loads configuration before opening Mongo, then loads it again after seeding at the end
        // of the method.
        Alnedex.DNS.Web.Configure.loadConfigureFile();

        try
        {
            using (Mongo mongo = new Mongo())
            {
                string netmarks = Alnedex.Web.HttpHelper.PathRoot + @"/App_Data/Init/netmarks.json";
                string tlds = Alnedex.Web.HttpHelper.PathRoot + @"/App_Data/Init/tlds.json";
                var col = mongo.GetDatabase().GetCollection("netmarks");
                // Dropping an existing collection first lets the step be repeated without
                // inserting duplicate seed documents.
                if (col.Exists()) col.Drop();
                using (StreamReader reader = new StreamReader(netmarks))
                {
                    using (MongoDB.Bson.IO.BsonReader bsonReader = new MongoDB.Bson.IO.JsonReader(reader))
                    {
                        // The JSON file is read as a series of top-level documents, and each one
                        // is inserted on its own until the reader reaches end of file.
                        while (!bsonReader.IsAtEndOfFile())
                        {
                            MongoDB.Bson.BsonDocument document = MongoDB.Bson.Serialization.BsonSerializer.Deserialize<MongoDB.Bson.BsonDocument>(bsonReader);
                            col.Insert(document);
                        }
                    }
                }

                col = mongo.GetDatabase().GetCollection("tlds");
                if (col.Exists()) col.Drop();
                using (StreamReader reader = new StreamReader(tlds))
                {
                    using (MongoDB.Bson.IO.BsonReader bsonReader = new MongoDB.Bson.IO.JsonReader(reader))
                    {
                        while (!bsonReader.IsAtEndOfFile())
                        {
                            MongoDB.Bson.BsonDocument document = MongoDB.Bson.Serialization.BsonSerializer.Deserialize<MongoDB.Bson.BsonDocument>(bsonReader);
                            col.Insert(document);
                        }
                    }
                }

            }
        }
        catch (Exception ex)
        {
            ctlmongodbdataerrlabel.Text = "初始化错误<br />" + ex.Message;
            return false;
        }

        Alnedex.DNS.Web.Configure.loadConfigureFile();

        return true;
    }
    /// <summary>
    /// 使用步骤3
    /// </summary>
    private bool step3()
    {
        try
        {
            MySqlConnectionStringBuilder msb = new MySqlConnectionStringBuilder();
            msb.Server = "localhost";
            msb.Database = ctldbnametextbox.Text;
            msb.UserID = ctldbusernametextbox.Text;
            msb.Password = ctldbpasswordtextbox.Text;
            // Passing true keeps the password in the string, and that full string is what gets
            // saved into web.config.
            connstring = msb.GetConnectionString(true);

            // Throws if web.config has no MySql entry; the catch below then shows the error and
            // cancels the step.
            writeKeyValue("MySql", connstring);
            ctlsavemysqlconfiglabel.Text = "";

            return true;
        }
        catch (Exception ex)
        {
            ctlsavemysqlconfiglabel.Text = "保存web.config配置错误<br />" + ex.Message;
            return false;
        }
    }
    /// <summary>
    /// 步骤1：检查数据库是否可以连接
    /// </summary>
    private bool step1()
    {
        try
        {
            MySqlConnectionStringBuilder msb = new MySqlConnectionStringBuilder();
            msb.Server = "localhost";
            msb.Database = ctldbnametextbox.Text;
            msb.UserID = ctldbusernametextbox.Text;
            msb.Password = ctldbpasswordtextbox.Text;
            connstring = msb.GetConnectionString(true);

            con.ConnectionString = connstring;
            // Opening the connection is the whole test: a bad host, database or login throws, and
            // the error goes to the label.
            con.Open();
            con.Close();

            ctldberrmsglabel.Text = "";
            return true;
        }
        catch (Exception ex)
        {
            ctldberrmsglabel.Text = "数据库连接出错，请检查信息。<br />" + ex.Message;
            return false;
        }
    }
    /// <summary>
    /// 步骤2：插入数据表
    /// </summary>
    private bool step2()
    {
        try
        {
            MySqlConnectionStringBuilder msb = new MySqlConnectionStringBuilder();
            msb.Server = "localhost";
            msb.Database = ctldbnametextbox.Text;
            msb.UserID = ctldbusernametextbox.Text;
            msb.Password = ctldbpasswordtextbox.Text;
            // Sets UTF-8 so that the UTF-8 script text reaches the server without its characters
            // being changed.
            msb.CharacterSet = "utf8";
            connstring = msb.GetConnectionString(true);

            con.ConnectionString = connstring;
            con.Open();

            // Backticks in the database name are doubled so the name stays inside the quoted
            // identifier, and the script then runs as one batch against that database.
            string sql = "USE `" + ctldbnametextbox.Text.Replace("`", "``") + "`;" + File.ReadAllText(Alnedex.Web.HttpHelper.PathRoot + "/App_Data/non_create.sql", Encoding.UTF8);
            MySqlCommand mc = new MySqlCommand(sql, con);
            mc.ExecuteNonQuery();

            ctlcreatetablelabel.Text = "";
        }
        catch (Exception ex)
        {
            // Closes the connection on failure as well as on success, so the shared connection is
            // left closed whichever way the step ends.
            con.Close();
            ctlcreatetablelabel.Text = "创建数据表出错<br />" + ex.Message;
            return false;
        }
        con.Close();
        return true;
    }
    protected void Wizard1_FinishButtonClick(object sender, WizardNavigationEventArgs e)
    {
        // The lock file goes in the page's own folder, which is the same path that InitPage
        // checks.
        File.WriteAllText(Server.MapPath(".") + "/install.lock", "installed");


        Alnedex.DNS.Web.Configure.loadConfigureFile();
        Wizard1.Visible = false;
        Alnedex.DNS.Web.SysHelper.Notify("installFinish", "完成CookyDNS Web安装");
    }

    #region ISmPage Members

    public void BindData()
    {

    }

    public void DrawPage()
    {

    }

    public void InitPage()
    {
        // The check runs on postbacks too, so a wizard that is already open stops working once
        // setup has finished.
        if (File.Exists(Server.MapPath(@"install.lock"))) { Response.Write("请删除Setup/install.lock之后再安装"); Response.End(); }

        if (!IsPostBack)
        {
            if (License.LimitLevel > 0) { Response.Write("请删除软件授权后再安装！"); Response.End(); }

            try
            {
                // Writing and then deleting a throwaway file proves the folder can be written to,
                // which the Finish step needs for install.lock.
                File.WriteAllText(Server.MapPath(".") + "/check.check", "installed");
                File.Delete(Server.MapPath(".") + "/check.check");
            }
            catch
            {
                Response.Write("网站目录没有读写权限，可以先给予读写权限，安装完毕后，去掉写权限。"); Response.End();
            }

            DrawPage();
        }
    }

    #endregion
}
