/*
 * Holds the server's settings. Configure reads the local conf file once, in its constructor, into
 * public fields, and creates a SyncConfig. SyncConfig's LoadAllSyncConfig later fills the shared
 * settings from the Mongo database through g.mongo. Until it succeeds, its fields keep their
 * defaults; if the database is not reachable, the load is reported as an error and returns false.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using MongoDB.Bson;
using Alnedex.MyAlnedex;

namespace Alnedex.DNS.Server.Common
{
    /// <summary>
    /// The server's own settings, read from cookydns.conf in the server's folder as name=value
    /// lines (section headers are skipped), the same file that the installer and the web use.
    /// </summary>
    public class Configure
    {
        public string db_mongodb_server;
        public string db_mongodb_database;
        public string db_mongodb_username;
        public string db_mongodb_password;
        public string db_mongodb_type;
        public string server_setting_forwarders;
        public bool server_setting_forwarding;
        public string server_setting_max_udp_packet;
        public bool server_setting_debug;
        public string server_net_udp;
        public string server_net_tcp;
        public SyncConfig syncConfig;

        public Configure(GBC g)
        {
            syncConfig = new SyncConfig(g);
            // A missing file makes the constructor throw. With an empty prefix, every line
            // containing '=' is taken; headers such as "[db]" have no '=' and are skipped. A
            // repeated name keeps its last value.
            string[] lines = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cookydns.conf"));
            NameValueCollection values = SmString.AnalyzeNameValue(lines, "=", "");
            db_mongodb_server = values["db_mongodb_server"];
            db_mongodb_database = values["db_mongodb_database"];
            db_mongodb_username = values["db_mongodb_username"];
            db_mongodb_password = values["db_mongodb_password"];
            // This field is read from the name server_setting_type.
            db_mongodb_type = values["server_setting_type"];
            server_setting_forwarders = values["server_setting_forwarders"];
            // A name that is absent gives null, which StringToBool turns into false. The string
            // fields are left null in that case.
            server_setting_forwarding = values["server_setting_forwarding"].StringToBool();
            server_setting_max_udp_packet = values["server_setting_max_udp_packet"];
            server_setting_debug = values["server_setting_debug"].StringToBool();
            server_net_udp = values["server_net_udp"];
            server_net_tcp = values["server_net_tcp"];
        }
    }

    /// <summary>
    /// Settings shared by every DNS server, kept in the one document of the Mongo collection
    /// "config" that the web's shared-settings page writes.
    /// </summary>
    public class SyncConfig
    {
        GBC g;
        /// <summary>
        /// These defaults hold until a load succeeds.
        /// </summary>
        public bool ForceTcp = false;
        public bool NoNXDOMAIN = false;
        public string ApiUrl = "";

        public SyncConfig(GBC g)
        {
            this.g = g;
        }

        public bool LoadAllSyncConfig()
        {
            try
            {
                // FindOneAs gives the collection's first document, or null. An empty collection
                // becomes an empty document, so the defaults below apply.
                BsonDocument doc = g.mongo.database.GetCollection("config").FindOneAs<BsonDocument>();
                if (doc == null) doc = new BsonDocument();
                // doc[name, default] returns the default when the field is absent. A stored value
                // that is not a boolean makes AsBoolean throw, and the catch below handles it. If
                // nonxdomain is the bad field, ForceTcp has already been updated.
                ForceTcp = doc["forcetcp", false].AsBoolean;
                NoNXDOMAIN = doc["nonxdomain", false].AsBoolean;
                ApiUrl = doc["apiurl", ""].ToString();
                g.onOutputText("load sync config success, forcetcp:" + ForceTcp + ", nonxdomain:" + NoNXDOMAIN, OutputType.OK);
                return true;
            }
            catch (Exception e)
            {
                // Flag -1 marks the line as an error.
                g.onOutputText("load sync config error." + "(" + e.Message + ")", -1);
                return false;
            }
        }
    }
}
