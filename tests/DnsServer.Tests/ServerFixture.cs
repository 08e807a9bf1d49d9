/*
 * Sets up one DNS server for a test class and gives tests a way to wait for it. The constructor
 * starts mongod on a new empty folder and rebuilds the MySQL test database from the schema script.
 * It then fills both through LogicControl, writes the server config, and starts the server. Server
 * output lines are collected into a list under a lock. OutputMark, WaitOutput and SendCommand use
 * that list to wait only for lines written after a given point, and SetShared builds on
 * SendCommand to reload after a setting changes. Dispose stops the server and then kills mongod.
 */
extern alias cc;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Alnedex.DNS.Server;
using cc::Alnedex.DNS.ControlCore;
using MongoDB.Bson;
using MySql.Data.MySqlClient;

namespace DnsServer.Tests
{
    /// <summary>
    /// Starts a MongoDB stand-in of its own (127.0.0.1:27113, empty data folder) and a fresh
    /// MariaDB database alnedexdns_dnstest, writes the zones through the control core as the web
    /// does, then starts the server through Startup as the console program does (port 53).
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public const int MongoPort = 27113;
        public Startup Server;
        readonly List<string> output = new List<string>();
        Process mongod;

        public ServerFixture()
        {
            // bin is the test binaries' folder, where the server config is written; root, five
            // folders up, is where the mongod executable and the schema script are found.
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string root = Path.GetFullPath(Path.Combine(bin, "..", "..", "..", "..", ".."));
            // A GUID in the folder name gives each run an empty data folder.
            string dbpath = Path.Combine(Path.GetTempPath(), "dnsserver-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dbpath);
            mongod = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(root, "stubs/mongod/bin/Debug/net48/mongod.exe") + "\" --dbpath=" + dbpath + " --port=" + MongoPort) { UseShellExecute = false });
            // Setup waits until the port accepts a TCP connection, for about 30 seconds at most.
            Wait(() => { try { new TcpClient("127.0.0.1", MongoPort).Close(); return true; } catch { return false; } });

            using (MySqlConnection conn = new MySqlConnection("server=localhost;user id=alnedexdns;password=alnedexdns"))
            {
                conn.Open();
                // Drop, create, select and the whole schema script run as one command on one
                // connection, so the script's tables land in the fresh database.
                new MySqlCommand("DROP DATABASE IF EXISTS alnedexdns_dnstest; CREATE DATABASE alnedexdns_dnstest; USE alnedexdns_dnstest; " + File.ReadAllText(Path.Combine(root, "web/App_Data/non_create.sql")), conn).ExecuteNonQuery();
            }
            DataAccessInfo.MySql_Server = "localhost";
            DataAccessInfo.MySql_UID = DataAccessInfo.MySql_Pwd = "alnedexdns";
            DataAccessInfo.MySql_Database = "alnedexdns_dnstest";
            // Another address text than the server's, so the control core does not share (and
            // close) the server's connection.
            DataAccessInfo.MongoDB_server = "localhost:" + MongoPort;
            DataAccessInfo.MongoDB_database = "zone";
            DataAccessInfo.MongoDB_monitor_database = "monitor";
            DataAccessInfo.HashString = "dnstest";
            using (LogicControl lc = new LogicControl())
            {
                // The user dnstest owns the zones that CreateZone makes below.
                lc.CreateUser("dnstest", "dnstest", "", "dnstest@localhost", "", "", "ok", 1, 1);
                lc.AddTopLevelDomain("test");
                CreateZone(lc, "alpha.test.", "0.0.0.0");
                CreateZone(lc, "beta.test.");
                CreateZone(lc, "gamma.test.", "127.0.0.1");
                CreateZone(lc, "delta.test.");
                Add(lc, "@", "alpha.test.", cc::DNS_TYPE.TYPE_NS, "ns1.alpha.test.");
                // mxlevel 10 becomes the preference a client reads as 10 mail.alpha.test.
                Add(lc, "@", "alpha.test.", cc::DNS_TYPE.TYPE_MX, "mail.alpha.test.", "default", new BsonDocument("mxlevel", 10));
                Add(lc, "@", "alpha.test.", cc::DNS_TYPE.TYPE_TXT, "v=spf1 -all");
                Add(lc, "www", "alpha.test.", cc::DNS_TYPE.TYPE_A, "192.0.2.10");
                Add(lc, "www", "alpha.test.", cc::DNS_TYPE.TYPE_AAAA, "2001:db8::10");
                Add(lc, "alias", "alpha.test.", cc::DNS_TYPE.TYPE_CNAME, "www.alpha.test.");
                Add(lc, "*.wild", "alpha.test.", cc::DNS_TYPE.TYPE_A, "192.0.2.20");
                Add(lc, "nm", "alpha.test.", cc::DNS_TYPE.TYPE_A, "192.0.2.30");
                // A second nm record under the lan netmark, served to clients inside that
                // netmark's range.
                Add(lc, "nm", "alpha.test.", cc::DNS_TYPE.TYPE_A, "192.0.2.31", "lan");
                // Three TXT records, 250 repeated a, b and c, which together overflow the UDP
                // limit set below.
                foreach (char c in "abc") Add(lc, "big", "alpha.test.", cc::DNS_TYPE.TYPE_TXT, new string(c, 250));
                Add(lc, "$hijack", "beta.test.", cc::DNS_TYPE.TYPE_A, "192.0.2.40");
                Add(lc, "www", "gamma.test.", cc::DNS_TYPE.TYPE_A, "192.0.2.50");
                Add(lc, "www", "delta.test.", cc::DNS_TYPE.TYPE_A, "192.0.2.60");
                // Created with state DISABLE directly, because Add always writes state OK.
                lc.CreateRecord("off", "delta.test.", cc::DNS_TYPE.TYPE_A, "default", "192.0.2.61", 600, cc::RECORD_STATE_TYPE.DISABLE, null);
                lc.SetNetmarks(new cc::Netmark[] { new cc::Netmark { Mark = "lan", IP = IPAddress.Parse("127.0.0.2"), Mask = 32, Address = 0x7F000002, Offset = 0 } }, "lan");
                lc.UpdateDNSIPs(new string[] { "127.0.0.1" });
                // The address the collectip test listens on for the server's report.
                lc.UpdateAPIUrl("http://127.0.0.1:18103/api.ashx");
            }

            File.WriteAllText(Path.Combine(bin, "cookydns.conf"), "[mongodb]\ndb_mongodb_server=127.0.0.1:" + MongoPort + "\ndb_mongodb_database=zone\n[server]\nserver_setting_forwarders=127.0.0.77\nserver_setting_forwarding=false\nserver_setting_max_udp_packet=512\nserver_net_udp=true\nserver_net_tcp=true\n");
            Server = new Startup();
            // The handler is attached and the mark taken before Start, so the load message cannot
            // be missed.
            Server.Product.OnOutputTextMessage += (message, flag) => { lock (output) output.Add(message); };
            int mark = OutputMark();
            Server.Start();
            WaitOutput(mark, "load sync config success");
        }

        public static void CreateZone(LogicControl lc, string zone, params string[] axfrIPs)
        {
            lc.CreateDomain(zone, "dnstest", axfrIPs);
            // SOA with serial 1, which clients read as ns1.<zone> admin.<zone> 1.
            Add(lc, "@", zone, cc::DNS_TYPE.TYPE_SOA, "ns1." + zone, "default", new BsonDocument { { "primary", "ns1." + zone }, { "authority", "admin." + zone }, { "sn", 1 }, { "refresh", 3600 }, { "retry", 600 }, { "expire", 86400 }, { "minttl", 300 } });
        }

        public static void Add(LogicControl lc, string host, string zone, cc::DNS_TYPE type, string value, string netmark = "default", BsonDocument parameters = null)
        {
            // Every record gets TTL 600; any result other than SUCCESS stops setup, naming the
            // host and zone.
            if (lc.CreateRecord(host, zone, type, netmark, value, 600, cc::RECORD_STATE_TYPE.OK, parameters) != cc::STATECODE.SUCCESS) throw new Exception("record not created: " + host + "." + zone);
        }

        public int OutputMark()
        {
            // WaitOutput searches only from this count on, so older lines with the same text do
            // not end a wait.
            lock (output) return output.Count;
        }

        /// <summary>
        /// Waits for a server output line, written after the mark, that holds the text.
        /// </summary>
        public void WaitOutput(int mark, string text)
        {
            // Lines are read under the same lock the output handler writes under.
            Wait(() => { lock (output) return output.FindIndex(mark, line => line.Contains(text)) >= 0; });
        }

        /// <summary>
        /// Sends a command as the web does and waits until the server has run it.
        /// </summary>
        public void SendCommand(string command, string doneText)
        {
            // The mark is taken before sending, so only lines written after the send can end the
            // wait.
            int mark = OutputMark();
            Helper.SendCommandToAllServer(command);
            WaitOutput(mark, doneText);
        }

        /// <summary>
        /// Sets a shared setting as the web's settings page does, then reloads the server.
        /// </summary>
        public void SetShared(string key, bool value)
        {
            // The setting goes to the database, and reloadall makes the running server take it up.
            using (LogicControl lc = new LogicControl()) lc.UpdateSharedParam(key, value);
            SendCommand("reloadall", "load sync config success");
        }

        public static void Wait(Func<bool> done)
        {
            // Up to 300 tries 100 ms apart, about 30 seconds, then one last check before
            // TimeoutException.
            for (int i = 0; i < 300 && !done(); i++) Thread.Sleep(100);
            if (!done()) throw new TimeoutException();
        }

        public void Dispose()
        {
            Server.Stop();
            mongod.Kill();
        }
    }
}
