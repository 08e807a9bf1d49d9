/*
 * Drives LogicControl through users, domains, records, netmarks, top-level domains, configuration,
 * messages, monitors and the licence. Each step checks the returned STATECODE, then often reads
 * MariaDB or MongoDB directly to confirm what was stored. User, netmark and domain names begin
 * with ct_ or end in .cttest, the patterns CoreFixture deletes before the class runs, so reruns
 * start clean. Several tests depend on call order within them: record serials and counts build up
 * step by step, and a repeated call is expected to fail once the first has succeeded.
 */
using System.Linq;
using System.Net;
using Alnedex.DNS.ControlCore;
using Alnedex.DNS.ControlCore.Data;
using MongoDB.Bson;
using MongoDB.Driver;
using MySql.Data.MySqlClient;
using Xunit;

namespace ControlCore.Tests
{
    /// <summary>
    /// The control core's jobs through the web's LogicControl, as the pages call them.
    /// </summary>
    public class LogicControlTests : IClassFixture<CoreFixture>
    {
        /// <summary>
        /// Reads the stored record straight from the zone database, matching the type by its
        /// integer value, so tests can check fields LogicControl sets; the Records test expects
        /// null here once the domain is deleted.
        /// </summary>
        static BsonDocument Record(string domain, string host, DNS_TYPE type)
        {
            using (Mongo mongo = new Mongo())
                return mongo.GetDatabase().GetCollection("records").FindOneAs<BsonDocument>(
                    new QueryDocument { { "domain", domain }, { "host", host }, { "type", (int)type } });
        }

        /// <summary>
        /// Creates the owner and the domain, asserting that both succeed so a setup failure shows
        /// at its cause. Returns the name with a trailing dot, the form that the other calls and
        /// stored records use.
        /// </summary>
        static string NewDomain(LogicControl logic, string user, string domain)
        {
            Assert.Equal(STATECODE.SUCCESS, logic.CreateUser(user, "pw", "", user + "@mail.cttest", "", "", "ok", 1, 1));
            Assert.Equal(STATECODE.SUCCESS, logic.CreateDomain(domain, user));
            return domain + ".";
        }

        [Fact]
        public void Users()
        {
            using (var logic = new LogicControl())
            {
                // The password holds a single quote, so creating and validating it checks that
                // such characters survive storage.
                Assert.Equal(STATECODE.SUCCESS, logic.CreateUser("ct_user", "secret'1", "Real", "u@mail.cttest", "", "", "ok", 1, 1));
                // A second user with the same name is refused with PARAM_ERROR rather than
                // CONFLICT.
                Assert.Equal(STATECODE.PARAM_ERROR, logic.CreateUser("ct_user", "x", "", "u@mail.cttest", "", "", "ok", 1, 1));
                Assert.Equal(STATECODE.SUCCESS, logic.ValidateUserPassword("ct_user", "secret'1"));
                // A prefix of the password must not validate.
                Assert.Equal(STATECODE.ERROR, logic.ValidateUserPassword("ct_user", "secret"));

                Assert.Equal(STATECODE.ERROR, logic.ChangeUserPassword("ct_user", "wrong", "new"));
            }
        }

        [Fact]
        public void Domains()
        {
            using (var logic = new LogicControl())
            {
                string domain = NewDomain(logic, "ct_owner", "example.cttest");
                // The dotted form names the same domain, so creating it again conflicts.
                Assert.Equal(STATECODE.CONFLICT, logic.CreateDomain(domain, "ct_owner"));
                Assert.Equal(STATECODE.PARAM_ERROR, logic.CreateDomain("example.unknowntld", "ct_owner"));
                // With only cttest registered, a name with two labels before it is refused as a
                // parameter error.
                Assert.Equal(STATECODE.PARAM_ERROR, logic.CreateDomain("www.example.cttest", "ct_owner"));
                // This user differs from the others only in the 0 passed second to last, and the
                // test expects that user to be refused a domain with USER_LIMIT.
                Assert.Equal(STATECODE.SUCCESS, logic.CreateUser("ct_nograde", "pw", "", "n@mail.cttest", "", "", "ok", 0, 1));
                Assert.Equal(STATECODE.USER_LIMIT, logic.CreateDomain("other.cttest", "ct_nograde"));

                Assert.Equal(STATECODE.SUCCESS, logic.CreateUser("ct_buyer", "pw", "", "b@mail.cttest", "", "", "ok", 1, 1));
                Assert.Equal(STATECODE.SUCCESS, logic.ChangeDomainOwner(domain, "ct_buyer"));
                Assert.Equal(STATECODE.ERROR, logic.ValidateDomainForUser(domain, "ct_owner"));
                // After the move, the former owner no longer validates against the domain and
                // cannot move it back, even with a call that also names ct_owner as the third
                // argument.
                Assert.Equal(STATECODE.ERROR, logic.ChangeDomainOwner(domain, "ct_owner", "ct_owner"));
                // Rows come ordered ct_buyer then ct_owner, so "1 0" means the buyer's domains
                // count is 1 and the former owner's is 0.
                using (MySQL mysql = new MySQL())
                    Assert.Equal("1 0", string.Join(" ", mysql.DataSource.GetDataTable("SELECT domains FROM `users` WHERE username IN ('ct_buyer', 'ct_owner') ORDER BY username").Rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString())));

                Assert.Equal(STATECODE.SUCCESS, logic.DeleteDomain(domain));
                // Deleting a domain that is already gone returns ERROR.
                Assert.Equal(STATECODE.ERROR, logic.DeleteDomain(domain));
            }
            using (Mongo mongo = new Mongo())
            {
                // mDomainData is driven directly with the Mongo connection, and DeleteDomain is
                // expected to report true for the zone it has just added.
                var zones = new mDomainData();
                zones.SetMongo(mongo);
                zones.AddDomain("zone.cttest.", "ct_owner");
                Assert.True(zones.DeleteDomain("zone.cttest."));
            }
        }

        [Fact]
        public void Records()
        {
            using (var logic = new LogicControl())
            {
                string domain = NewDomain(logic, "ct_records", "records.cttest");
                // The SOA data starts the serial at 1, and the later asserts count up from that.
                var soa = new BsonDocument { { "primary", "ns1.records.cttest." }, { "authority", "admin.records.cttest." },
                    { "sn", 1 }, { "refresh", 3600 }, { "retry", 600 }, { "expire", 86400 }, { "minttl", 300 } };
                Assert.Equal(STATECODE.SUCCESS, logic.CreateRecord("@", domain, DNS_TYPE.TYPE_SOA, "default", "ns1.records.cttest.", 3600, RECORD_STATE_TYPE.OK, soa));
                Assert.Equal(1, Record(domain, "@", DNS_TYPE.TYPE_SOA)["sn"].AsInt32);

                Assert.Equal(STATECODE.SUCCESS, logic.CreateRecord("www", domain, DNS_TYPE.TYPE_A, "default", "127.0.0.10", 600, RECORD_STATE_TYPE.OK, null));
                Assert.Equal(STATECODE.CONFLICT, logic.CreateRecord("www", domain, DNS_TYPE.TYPE_A, "default", "127.0.0.10", 600, RECORD_STATE_TYPE.OK, null));
                Assert.Equal(STATECODE.SUCCESS, logic.CreateRecord("ftp", domain, DNS_TYPE.TYPE_CNAME, "default", "www.records.cttest.", 600, RECORD_STATE_TYPE.OK, null));
                Assert.Equal(STATECODE.SUCCESS, logic.CreateRecord("@", domain, DNS_TYPE.TYPE_MX, "default", "mail.records.cttest.", 600, RECORD_STATE_TYPE.OK, new BsonDocument("mxlevel", 10)));
                Assert.Equal(STATECODE.SUCCESS, logic.CreateRecord("@", domain, DNS_TYPE.TYPE_TXT, "default", "v=spf1 -all", 600, RECORD_STATE_TYPE.DISABLE, null));
                Assert.Equal(STATECODE.SUCCESS, logic.CreateRecord("@", domain, DNS_TYPE.TYPE_NS, "default", "ns1.records.cttest.", 600, RECORD_STATE_TYPE.OK, null));
                // From the serial of 1, the five successful non-SOA creates above (www A, ftp
                // CNAME, MX, TXT, NS) lead to the 6 asserted next; the CONFLICT above and this
                // rejection must leave the serial unchanged.
                Assert.Equal(STATECODE.PERMISSION_REJECT, logic.CreateRecord("url", domain, DNS_TYPE.TYPE_CNAME, "default", "u.records.cttest.", 600, RECORD_STATE_TYPE.OK, new BsonDocument("additiontype", -2)));

                // Every record but the SOA bumps the serial.
                Assert.Equal(6, Record(domain, "@", DNS_TYPE.TYPE_SOA)["sn"].AsInt32);
                Assert.True(logic.ExistRecord("www", domain, DNS_TYPE.TYPE_A, "default", "127.0.0.10"));

                var id = (BsonObjectId)Record(domain, "www", DNS_TYPE.TYPE_A)["_id"];
                // Passing the record's own id excludes it from the check, so an update that keeps
                // a record's values does not count as a clash with itself.
                Assert.False(logic.ExistRecord("www", domain, DNS_TYPE.TYPE_A, "default", "127.0.0.10", id));
                Assert.Equal(STATECODE.SUCCESS, logic.CreateRecord("www2", domain, DNS_TYPE.TYPE_A, "default", "127.0.0.11", 600, RECORD_STATE_TYPE.OK, null));
                // Giving www the values of www2 clashes with that other record, so the update is
                // refused.
                Assert.Equal(STATECODE.CONFLICT, logic.UpdateRecord(id, "www2", domain, DNS_TYPE.TYPE_A, "default", "127.0.0.11", 60, RECORD_STATE_TYPE.DISABLE, null));
                Assert.Equal(STATECODE.SUCCESS, logic.UpdateRecord(id, "www", domain, DNS_TYPE.TYPE_A, "default", "127.0.0.12", 60, RECORD_STATE_TYPE.DISABLE, null));
                // An update without a state keeps the record's state.
                Assert.Equal(STATECODE.SUCCESS, logic.UpdateRecord(id, "www", domain, DNS_TYPE.TYPE_A, "default", "127.0.0.12", 60, default(RECORD_STATE_TYPE), null));
                // The state is stored as lower-case text, so the DISABLE from the earlier update
                // reads back as "disable".
                Assert.Equal("disable", Record(domain, "www", DNS_TYPE.TYPE_A)["state"].AsString);

                Assert.Equal(STATECODE.SUCCESS, logic.RemoveRecord(id, domain));
                Assert.Equal(STATECODE.ERROR, logic.RemoveRecord(id, domain));
                // Serial trace: 6, then the www2 create makes 7, the two successful updates make 9
                // and the remove makes 10; the refused update and the failed remove add nothing.
                Assert.Equal(10, Record(domain, "@", DNS_TYPE.TYPE_SOA)["sn"].AsInt32);
                using (MySQL mysql = new MySQL())
                {
                    // The records column counts what the domain holds: SOA, www, ftp, MX, TXT, NS
                    // and www2 make 7, and removing www leaves 6, so the SOA and the disabled TXT
                    // are counted too.
                    var count = new MySqlCommand("SELECT records FROM `domains` WHERE domain = @domain", mysql.DataSource.Connection);
                    count.Parameters.AddWithValue("@domain", domain);
                    Assert.Equal("6", count.ExecuteScalar().ToString());
                }

                Assert.Equal(STATECODE.SUCCESS, logic.DeleteDomain(domain));
                // Deleting the domain also removes its records from MongoDB, the SOA included.
                Assert.Null(Record(domain, "@", DNS_TYPE.TYPE_SOA));
            }
        }

        [Fact]
        public void Netmarks()
        {
            using (var logic = new LogicControl())
            {
                // The result of CreateNetmark is not checked, so its success is shown by the id
                // query below finding the row.
                logic.CreateNetmark("ct_north", "North", 1, 1);
                // A mark that does not exist yields a fixed placeholder text rather than null or
                // an error.
                Assert.Equal("*不存在", logic.GetNetmarkNoteName("ct_none"));
                int id;
                using (MySQL mysql = new MySQL())
                    id = int.Parse(mysql.DataSource.GetDataTable("SELECT id FROM `netmarks` WHERE netmark = 'ct_north'").Rows[0][0].ToString());
                Assert.Equal(STATECODE.SUCCESS, logic.RemoveNetmark(id));
                Assert.Equal(STATECODE.ERROR, logic.RemoveNetmark(id));

                var range = new Netmark { Mark = "ct_north", IP = IPAddress.Parse("10.1.0.0"), Mask = 16, Offset = Alnedex.Net.NetworkAddressFormat.GetNetmaskSubnetHostTotal(16), Address = 0x0A010000, Level = 2 };
                logic.SetNetmarks(new[] { range, new Netmark { Mark = "ct_north", IP = IPAddress.Parse("10.2.0.0"), Mask = 24, Offset = 256, Address = 0x0A020000 } }, "ct_north");
                logic.SetNetmarks(new[] { new Netmark { Mark = "ct_south", IP = IPAddress.Parse("10.3.0.0"), Mask = 24, Offset = 256, Address = 0x0A030000 } }, "ct_south");
                // Trace: ct_north gets two ranges and ct_south one, then ct_north is set back to
                // the single /16, which leaves one north and one south range, the 2 counted below.
                logic.SetNetmarks(new[] { range }, "ct_north");
                // Setting a mark's ranges replaces that mark's own ranges only.
                Assert.Single(logic.GetNetmarks("ct_north"));
                Assert.Equal(new[] { "ct_north", "ct_south" }, logic.GetNetmarkNames().OrderBy(n => n));
                Assert.Equal(2, logic.GetNetmarks().Length);
            }
        }

        [Fact]
        public void TopLevelDomains()
        {
            using (var logic = new LogicControl())
            {
                // Surrounding spaces are trimmed and a trailing dot is added, as the next assert
                // expects ctold. in the list.
                logic.AddTopLevelDomain(" ctold ");
                Assert.Contains("ctold.", logic.GetTopLevelDomains());
                Assert.Equal(STATECODE.SUCCESS, logic.UpdateTopLevelDomain("ctold", "ctnew"));
                // Once renamed, ctold no longer exists, so renaming it again fails.
                Assert.Equal(STATECODE.ERROR, logic.UpdateTopLevelDomain("ctold", "ctother"));
                // A blank new name is refused, and the blank add below is expected to change
                // nothing.
                Assert.Equal(STATECODE.ERROR, logic.UpdateTopLevelDomain("ctnew", " "));
                logic.AddTopLevelDomain(" ");
                // The list must equal the sorted pair exactly, so GetTopLevelDomains returns its
                // names in order and holds nothing besides the fixture's cttest. and ctnew.
                Assert.Equal(new[] { "cttest.", "ctnew." }.OrderBy(t => t), logic.GetTopLevelDomains());
                Assert.Equal(STATECODE.SUCCESS, logic.DeleteTopLevelDomain("ctnew."));
                Assert.Equal(STATECODE.ERROR, logic.DeleteTopLevelDomain("ctnew."));

                // A longer tld that the name cannot end in is not its tld.
                logic.AddTopLevelDomain("co.ct.cttest");
                // NewDomain asserts success, which is all this checks; the longer tld is deleted
                // afterwards so later runs do not find it.
                NewDomain(logic, "ct_tld", "short.cttest");
                Assert.Equal(STATECODE.SUCCESS, logic.DeleteTopLevelDomain("co.ct.cttest."));
            }
        }

        [Fact]
        public void SharedConfigAndSiteConfig()
        {
            using (var logic = new LogicControl())
            {
                // An empty API URL is rejected as a parameter error.
                Assert.Equal(STATECODE.PARAM_ERROR, logic.UpdateAPIUrl(""));
                Assert.Equal(STATECODE.SUCCESS, logic.UpdateTrustIPs(new[] { "127.0.0.2", "127.0.0.3" }));
                Assert.Equal(STATECODE.SUCCESS, logic.UpdateDNSIPs(new[] { "127.0.0.4" }));
                Assert.True(logic.IsTrustIP("127.0.0.3"));
                Assert.False(logic.IsTrustIP("127.0.0.4"));
                Assert.True(logic.IsDNSIP("127.0.0.4"));

                Assert.Equal(STATECODE.SUCCESS, logic.WriteConfig("smtp_enabletls", "False"));
                Assert.Equal(STATECODE.SUCCESS, logic.WriteConfig("smtp_enabletls", "True"));
                // Writing a value equal to the stored one still reports SUCCESS.
                Assert.Equal(STATECODE.SUCCESS, logic.WriteConfig("smtp_enabletls", "True"));
                Assert.Equal(STATECODE.SUCCESS, logic.WriteConfig("smtp_host", "127.0.0.5"));
                // Config is reloaded so its static properties show the values just written. These
                // keys lack the ct_ prefix, so the fixture leaves them in place and each run
                // overwrites them.
                Config.LoadConfig();
                Assert.True(Config.Smtp_EnableTls);
                Assert.Equal("127.0.0.5", Config.Smtp_Host);
            }
        }

        [Fact]
        public void Messages()
        {
            using (var logic = new LogicControl())
            {
                // The message is stored with a fixed type text, while the second and fourth
                // arguments become its title and content; the apostrophe in the content checks
                // quoting.
                logic.WriteServerMessage("ip=127.0.0.4", "磁盘", "warn", "it's full", 2);
                using (MySQL mysql = new MySQL())
                {
                    // Ordering by id descending picks the row just written.
                    var row = mysql.DataSource.GetDataTable("SELECT * FROM `messages` ORDER BY id DESC").Rows[0];
                    Assert.Equal("DNS服务器报告", row["type"]);
                    Assert.Equal("磁盘", row["title"]);
                    Assert.Equal("it's full", row["content"]);
                }
                Assert.True(logic.ClearMessages() >= 1);
                // ClearMessages returns how many rows it removed, so a second call finds none.
                Assert.Equal(0, logic.ClearMessages());
            }
        }

        [Fact]
        public void Monitors()
        {
            using (var logic = new LogicControl())
            using (Mongo mongo = new Mongo())
            {
                string domain = NewDomain(logic, "ct_monitor", "monitor.cttest");
                Assert.Equal(STATECODE.SUCCESS, logic.CreateRecord("web", domain, DNS_TYPE.TYPE_A, "default", "127.0.0.20", 600, RECORD_STATE_TYPE.OK, null));
                var id = (BsonObjectId)Record(domain, "web", DNS_TYPE.TYPE_A)["_id"];
                var ip = IPAddress.Parse("127.0.0.20");
                // Until the domain's grade is raised to 5, the same monitor is refused with
                // PERMISSION_REJECT.
                Assert.Equal(STATECODE.PERMISSION_REJECT, logic.CreateMonitor(domain, "web", "web.monitor.cttest.", ip, 80, id, "/", MONITOR_TYPE.HTTPGET, "200", new[] { "127.0.0.21" }, ""));
                Assert.Equal(STATECODE.SUCCESS, logic.ChangeDomainGrade(domain, 5));
                // Passing "same" in place of "200" and as the only listed address is refused as a
                // parameter error.
                Assert.Equal(STATECODE.PARAM_ERROR, logic.CreateMonitor(domain, "web", "web.monitor.cttest.", ip, 80, id, "/", MONITOR_TYPE.HTTPGET, "same", new[] { "same" }, ""));

                // With monitorsync on, each successful monitor change below adds an entry to
                // syncqueue; SharedConfig is reloaded so this process sees the flag.
                Assert.Equal(STATECODE.SUCCESS, logic.UpdateSharedParam("monitorsync", true));
                SharedConfig.LoadConfig();
                Assert.Equal(STATECODE.SUCCESS, logic.CreateMonitor(domain, "web", "web.monitor.cttest.", ip, 80, id, "/", MONITOR_TYPE.HTTPGET, "200", new[] { "127.0.0.21" }, ""));
                Assert.True(logic.ExistMonitor(id));
                // A second monitor for the same record id fails.
                Assert.Equal(STATECODE.ERROR, logic.CreateMonitor(domain, "web", "web.monitor.cttest.", ip, 80, id, "/", MONITOR_TYPE.HTTPGET, "200", new[] { "127.0.0.21" }, ""));
                // A new monitor sets the record's monitorstatecode to -999 before any state is
                // reported.
                Assert.Equal(-999, Record(domain, "web", DNS_TYPE.TYPE_A)["monitorstatecode"].AsInt32);

                Assert.Equal(STATECODE.SUCCESS, logic.UpdateMonitor(id, "web.monitor.cttest.", domain, 8080, "/health", MONITOR_TYPE.TCPCONNECT, new[] { "127.0.0.22" }, ""));
                // Reporting a state copies its text onto the record, as the next assert reads
                // back.
                Assert.Equal(STATECODE.SUCCESS, logic.UpdateMonitorState(id, "正常", 200));
                Assert.Equal("正常", Record(domain, "web", DNS_TYPE.TYPE_A)["monitorstate"].AsString);
                Assert.Equal(STATECODE.SUCCESS, logic.DisableMonitor(id));
                var monitors = mongo.GetDatabase(DataAccessInfo.MongoDB_monitor_database).GetCollection("monitorlist");
                BsonDocument monitor = monitors.FindOneAs<BsonDocument>(new QueryDocument("recordoid", id));
                // After disabling, the monitor's state is 0, and the port from the update, 8080,
                // is kept.
                Assert.Equal(0, monitor["state"].AsInt32);
                Assert.Equal(8080, monitor["port"].AsInt32);
                Assert.Equal(STATECODE.SUCCESS, logic.EnableMonitor(id));
                Assert.Equal(STATECODE.SUCCESS, logic.RemoveMonitor(id));
                Assert.False(logic.ExistMonitor(id));
                // Removing the monitor also strips monitorstate from the record.
                Assert.False(Record(domain, "web", DNS_TYPE.TYPE_A).Contains("monitorstate"));
                Assert.Equal(STATECODE.ERROR, logic.RemoveMonitor(id));

                var queue = mongo.GetDatabase(DataAccessInfo.MongoDB_monitor_database).GetCollection("syncqueue");
                // There is one queue entry per successful change, in call order: create, update,
                // disable, enable and remove. The state report and the refused calls add none.
                Assert.Equal(new[] { "ADD", "UPDATE", "DISALBE", "ENABLE", "REMOVE" },
                    queue.FindAllAs<BsonDocument>().Select(d => d["action"].AsString).ToArray());
                Assert.True(logic.ClearMonitorSyncQueues());
                Assert.Equal(0, queue.FindAllAs<BsonDocument>().Count());
                // monitorsync is switched back off and reloaded so that later tests run without
                // queuing.
                Assert.Equal(STATECODE.SUCCESS, logic.UpdateSharedParam("monitorsync", false));
                SharedConfig.LoadConfig();
            }
        }

        [Fact]
        public void LicenceStaysUnregistered()
        {
            // With no licence stored, since the fixture empties the license collection, reading
            // fails and LimitLevel is -1.
            Assert.False(License.ReadLicense());
            Assert.Equal(-1, License.LimitLevel);

            // An invalid licence string is refused and nothing is stored, as the next assert
            // checks.
            Assert.False(License.inputLicense("anything"));
            using (Mongo mongo = new Mongo())
            {
                var license = mongo.GetDatabase().GetCollection("license");
                Assert.Null(license.FindOneAs<BsonDocument>());

                // This is a stored licence document that ReadLicense is expected to reject.
                var doc = new BsonDocument { { "Guid", "0f8fad5b-d9cb-469f-a165-70867728950e" }, { "Username", "u" }, { "ProductName", "p" },
                    { "VersionName", "v" }, { "LimitLevel", "4" }, { "Key", "AAAA$$AAAA" }, { "UseEndDate", "" }, { "SupportEndDate", "" },
                    { "PublicKey", "<RSAKeyValue><Modulus>w1p2n4BoXjYpB1uJh1cJz8gYkAnrXbJmUhA0Y7ZBxV9c7oF+L3sP0B0jFq1g2mHqK4Gm0wH3Kq9o0c8b5zF5cQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>" } };
                License.write(doc);
                Assert.NotNull(license.FindOneAs<BsonDocument>());
                Assert.False(License.ReadLicense());
                Assert.Equal(-1, License.LimitLevel);
                // Rejecting the stored licence also deletes it from the collection.
                Assert.Null(license.FindOneAs<BsonDocument>());
            }
        }
    }
}
