/*
 * Sets the static connection settings that every later LogicControl, MySQL and Mongo in
 * LogicControlTests reads, then readies both databases once for that test class.
 */
using System;
using System.IO;
using Alnedex.DNS.ControlCore;
using Alnedex.DNS.ControlCore.Data;
using MongoDB.Driver;

namespace ControlCore.Tests
{
    /// <summary>
    /// Points the control core at MariaDB (database from ALNEDEXDNS_MYSQL_DB, default alnedexdns) and
    /// the MongoDB stand-in (ALNEDEXDNS_MONGO, default 127.0.0.1), as the web's Configure does, makes
    /// the tables from web/App_Data/non_create.sql and clears what earlier runs left.
    /// </summary>
    public class CoreFixture
    {
        public CoreFixture()
        {
            DataAccessInfo.MySql_Server = "127.0.0.1";
            DataAccessInfo.MySql_UID = "alnedexdns";
            DataAccessInfo.MySql_Pwd = "alnedexdns";
            DataAccessInfo.MySql_Database = Environment.GetEnvironmentVariable("ALNEDEXDNS_MYSQL_DB") ?? "alnedexdns";
            DataAccessInfo.MongoDB_server = Environment.GetEnvironmentVariable("ALNEDEXDNS_MONGO") ?? "127.0.0.1";
            DataAccessInfo.MongoDB_database = "coretests_zone";
            DataAccessInfo.MongoDB_monitor_database = "coretests_monitor";
            DataAccessInfo.HashString = "coretests";

            // Walks up from the test binaries until a folder holds web/App_Data/non_create.sql; if
            // none does, the directory becomes null above the root and Path.Combine throws.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "web/App_Data/non_create.sql"))) dir = Path.GetDirectoryName(dir);
            using (MySQL mysql = new MySQL())
            {
                mysql.DataSource.ExecNonQuery(File.ReadAllText(Path.Combine(dir, "web/App_Data/non_create.sql")));
                // In C# 'ct\\_%' becomes ct\_%, so MySQL treats the underscore literally and
                // deletes only names starting with ct_, leaving all other rows alone.
                mysql.DataSource.ExecNonQuery("DELETE FROM `users` WHERE username LIKE 'ct\\_%'; DELETE FROM `domains` WHERE domain LIKE '%.cttest.'; DELETE FROM `netmarks` WHERE netmark LIKE 'ct\\_%'; DELETE FROM `config` WHERE `key` LIKE 'ct\\_%'");
            }
            using (Mongo mongo = new Mongo())
            {
                foreach (string c in new[] { "domains", "records", "tlds", "netmarks", "config", "license" })
                    mongo.GetDatabase().GetCollection(c).Remove(new QueryDocument(), SafeMode.True);
                foreach (string c in new[] { "monitorlist", "monitorinfo", "syncqueue" })
                    mongo.GetDatabase(DataAccessInfo.MongoDB_monitor_database).GetCollection(c).Remove(new QueryDocument(), SafeMode.True);
            }
            // Registers cttest as a top-level domain so the tests can create domains that end in
            // .cttest.
            using (var logic = new Alnedex.DNS.ControlCore.LogicControl()) logic.AddTopLevelDomain("cttest");
        }
    }
}
