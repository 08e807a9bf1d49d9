/*
 * Brings up a private running copy of the site for the "site" test collection: it finds the
 * repository by walking up from the test binaries to start-web.sh, copies web/ into a run
 * directory named after the port, points the copy's web.config at a generated configuration file
 * and the test SMTP port, empties the MySQL database and the MongoDB collections, and starts nginx
 * and the FastCGI server through start-web.sh. Once API.ashx answers it walks the setup wizard,
 * inserting SMTP settings between steps and waiting out the restart the wizard causes, and keeps
 * each page in WizardPages. It also fills the static DataAccessInfo fields in the test process
 * with the same servers and database names. Dispose stops the site.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Alnedex.DNS.ControlCore;
using Alnedex.DNS.ControlCore.Data;
using MongoDB.Driver;
using MySql.Data.MySqlClient;
using Xunit;

namespace Web.Tests
{
    /// <summary>
    /// Starts a copy of the site (web/, with web/bin built) the README's way, start-web.sh:
    /// fastcgi-mono-server4 behind nginx on 127.0.0.1:WEB_PORT (default 8080) and FASTCGI_PORT
    /// (default 9001), with MariaDB (README's user, database alnedexdns_webtest, made empty) and the
    /// MongoDB stand-in at ALNEDEXDNS_MONGO (default 127.0.0.1; databases webtests_zone and
    /// webtests_monitor, made empty) running. It then goes through the setup wizard (admin
    /// "admin"/"admin123") and keeps what each step showed for the tests. The SMTP host of the
    /// site is 127.0.0.1, port SMTP_PORT (default 2525).
    /// </summary>
    public class SiteFixture : IDisposable
    {
        public const string Database = "alnedexdns_webtest", Admin = "admin", AdminPassword = "admin123";
        public static readonly int Port = Env("WEB_PORT", 8080), FastCgiPort = Env("FASTCGI_PORT", 9001), SmtpPort = Env("SMTP_PORT", 2525);
        public readonly string Root = "http://127.0.0.1:" + Port + "/", Repo, Site, RunDir;
        /// <summary>
        /// Slot 0 holds the install page and slots 1 to 6 the pages returned by the wizard's six
        /// posts.
        /// </summary>
        public readonly string[] WizardPages = new string[7];
        /// <summary>
        /// The MySql connection setting as the wizard wrote it into web.config.
        /// </summary>
        public readonly string WebConfigMySql;

        /// <summary>
        /// An unset variable gives the default; a set value that is not a number makes int.Parse
        /// throw.
        /// </summary>
        static int Env(string name, int value) { return int.Parse(Environment.GetEnvironmentVariable(name) ?? value.ToString()); }

        public SiteFixture()
        {
            Repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(Repo, "start-web.sh"))) Repo = Path.GetDirectoryName(Repo);
            // The run directory includes the port, so runs on different ports keep separate copies
            // and process files.
            RunDir = "/tmp/alnedexdns-webtest-" + Port;
            Site = Path.Combine(RunDir, "site");
            // Stops any site still running on this port before its copy is deleted and replaced.
            Shell("stop");
            if (Directory.Exists(Site)) Directory.Delete(Site, true);
            Copy(Path.Combine(Repo, "web"), Site);

            string conf = Path.Combine(RunDir, "cookydns.conf");
            // The site reads MongoDB server, zone and monitor database names and its master role
            // from this file.
            File.WriteAllText(conf, "[mongodb]\ndb_mongodb_server=" + (Environment.GetEnvironmentVariable("ALNEDEXDNS_MONGO") ?? "127.0.0.1")
                + "\ndb_mongodb_database=webtests_zone\ndb_mongodb_monitor_database=webtests_monitor\ndb_mongodb_username=\ndb_mongodb_password=\n[server]\nserver_setting_type=master\n");
            var xml = new XmlDocument();
            xml.Load(Path.Combine(Site, "web.config"));
            ((XmlElement)xml.SelectSingleNode("//appSettings/add[@key='configureFile']")).SetAttribute("value", conf);
            XmlElement net = (XmlElement)xml.SelectSingleNode("//system.net");
            // Adds the SMTP port to the existing system.net element; the host comes from the
            // config table inserted during the wizard.
            net.InnerXml += "<mailSettings><smtp><network port=\"" + SmtpPort + "\" /></smtp></mailSettings>";
            xml.Save(Path.Combine(Site, "web.config"));

            DataAccessInfo.MySql_Server = "127.0.0.1";
            DataAccessInfo.MySql_UID = DataAccessInfo.MySql_Pwd = "alnedexdns";
            DataAccessInfo.MySql_Database = Database;
            DataAccessInfo.MongoDB_server = Environment.GetEnvironmentVariable("ALNEDEXDNS_MONGO") ?? "127.0.0.1";
            DataAccessInfo.MongoDB_database = "webtests_zone";
            DataAccessInfo.MongoDB_monitor_database = "webtests_monitor";
            // The test process takes the hashString setting from the copied web.config.
            DataAccessInfo.HashString = xml.SelectSingleNode("//appSettings/add[@key='hashString']/@value").Value;
            // No default database is named here, because the database itself is being dropped and
            // created.
            Sql("DROP DATABASE IF EXISTS `" + Database + "`; CREATE DATABASE `" + Database + "` CHARACTER SET utf8mb4", null);
            using (Mongo mongo = new Mongo())
            {
                foreach (string c in new[] { "domains", "records", "tlds", "netmarks", "config", "license" })
                    mongo.GetDatabase().GetCollection(c).Remove(new QueryDocument(), SafeMode.True);
                foreach (string c in new[] { "monitorlist", "monitorinfo", "syncqueue" })
                    mongo.GetDatabase(DataAccessInfo.MongoDB_monitor_database).GetCollection(c).Remove(new QueryDocument(), SafeMode.True);
            }

            Shell("start");
            var b = new Browser(Root);
            // Polls up to 120 times, one second apart, until API.ashx answers "___API_OK".
            for (int i = 0; i < 120 && b.Get("API.ashx") != "___API_OK"; i++) System.Threading.Thread.Sleep(1000);

            // The setup wizard, step by step.
            WizardPages[0] = b.Get("setup/install.aspx");
            // The first step takes the MySQL database name and credentials.
            WizardPages[1] = b.Post("StartNextButton", "ctldbnametextbox", Database, "ctldbusernametextbox", "alnedexdns", "ctldbpasswordtextbox", "alnedexdns");
            WizardPages[2] = b.Post("StepNextButton");
            // Tables made: the SMTP settings of the site (loaded by the wizard's last step).
            Sql("INSERT INTO `config` (`key`, `value`) VALUES ('smtp_host', '127.0.0.1'), ('smtp_from', 'dns@localhost'), ('smtp_name', 'DNS')", Database);
            WizardPages[3] = b.Post("StepNextButton");
            // web.config is read again because the wizard rewrote it.
            WebConfigMySql = new XmlDocument { InnerXml = File.ReadAllText(Path.Combine(Site, "web.config")) }.SelectSingleNode("//appSettings/add[@key='MySql']/@value").Value;
            // The site restarts on the new web.config; requests that come while it unloads get no answer.
            System.Threading.Thread.Sleep(5000);
            // A separate Browser probes, so b keeps its wizard state; up to 30 tries with a
            // 10-second timeout, ignoring WebException while the site reloads.
            var probe = new Browser(Root) { Timeout = 10000 };
            for (int i = 0; i < 30; i++) try { if (probe.Get("API.ashx") == "___API_OK") break; } catch (System.Net.WebException) { }
            WizardPages[4] = b.Post("StepNextButton");
            // Creates the admin account that SignIn uses in the tests.
            WizardPages[5] = b.Post("StepNextButton", "ctlusernametextbox", Admin, "ctlpasswordtextbox", AdminPassword);
            WizardPages[6] = b.Post("FinishButton");
        }

        /// <summary>
        /// Loads the sign-in page before posting the credentials, and returns the Browser whether
        /// or not sign-in succeeded; callers check the URL.
        /// </summary>
        public Browser SignIn(string user, string password)
        {
            var b = new Browser(Root);
            b.Get("user/signin.aspx");
            b.Post("ctlLoginButton", "ctlUsernameTextBox", user, "ctlPasswordTextBox", password);
            return b;
        }

        /// <summary>The first value of sql, which names values[i] @pi.</summary>
        public static object Sql(string sql, string database, params object[] values)
        {
            // A null database leaves the connection with no default schema, as the DROP and CREATE
            // statement needs.
            using (var con = new MySqlConnection("server=127.0.0.1;user id=alnedexdns;password=alnedexdns;charset=utf8" + (database == null ? "" : ";database=" + database)))
            {
                con.Open();
                var command = new MySqlCommand(sql, con);
                // values[0] is bound as @p0, values[1] as @p1, and so on.
                for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
                // Returns the first column of the first row, or null when there is no row.
                return command.ExecuteScalar();
            }
        }

        void Shell(string action)
        {
            // Runs start-web.sh with the action, web port and FastCGI port from the repository
            // directory and waits for it to exit.
            var psi = new ProcessStartInfo("bash", "start-web.sh " + action + " " + Port + " " + FastCgiPort) { WorkingDirectory = Repo, UseShellExecute = false };
            psi.EnvironmentVariables["WEB_ROOT"] = Site;
            psi.EnvironmentVariables["RUN_DIR"] = RunDir;
            using (Process p = Process.Start(psi)) p.WaitForExit();
        }

        /// <summary>
        /// Recursive copy of files and subdirectories; File.Copy is called without overwrite into
        /// the freshly emptied target.
        /// </summary>
        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
        }

        /// <summary>
        /// Stops the nginx and FastCGI servers started for this fixture.
        /// </summary>
        public void Dispose() { Shell("stop"); }
    }

    /// <summary>
    /// xUnit builds one SiteFixture for every class marked [Collection("site")] and disposes it
    /// after they have all run.
    /// </summary>
    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<SiteFixture> { }
}
