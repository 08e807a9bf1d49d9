/*
 * Drives the API handler over HTTP through Browser and checks its replies: a bare request, the XML
 * user API called with the admin's name and password, and the plain-text server API, whose callers
 * are filtered by source address. Dns builds each query string and parses the reply, and State
 * turns its success flag and message into one string that the tests compare with the expected
 * text. Results are also checked by reading MongoDB, the SQL database or the control core
 * directly. Each test makes its own domains and removes them before it ends, so the shared site
 * keeps no leftovers between tests.
 */
using System;
using System.Linq;
using System.Net;
using System.Xml;
using Alnedex.DNS.ControlCore.Data;
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;
using Core = Alnedex.DNS.ControlCore.LogicControl;

namespace Web.Tests
{
    /// <summary>API.ashx: the plain reply, the user DNS API (apitype=dns) and the server API (apitype=system).</summary>
    [Collection("site")]
    public class ApiTests
    {
        /// <summary>
        /// The running site, shared by every class in the "site" collection and passed in by xUnit
        /// through the constructor.
        /// </summary>
        readonly SiteFixture site;
        public ApiTests(SiteFixture site) { this.site = site; }

        /// <summary>
        /// Calls one user-API action as the admin (or with another password). query is appended as
        /// it is, so it must be empty or start with '&amp;'. A reply that is not XML is thrown
        /// again with the action and the raw reply, so a failing test shows what the site sent
        /// instead.
        /// </summary>
        XmlDocument Dns(string action, string query, string password = SiteFixture.AdminPassword)
        {
            var xml = new XmlDocument();
            // Values are joined into the URL without escaping, so test inputs must not contain
            // '&', '=' or spaces.
            string reply = new Browser(site.Root).Get("API.ashx?apitype=dns&username=" + SiteFixture.Admin + "&password=" + password + "&action=" + action + query);
            try { xml.LoadXml(reply); }
            catch (XmlException) { throw new Exception(action + query + ":\n" + reply); }
            return xml;
        }

        static string State(XmlDocument xml)
        {
            // Both nodes must exist; a reply without them makes SelectSingleNode return null and
            // the call throw. Example: a refused login gives "False user validate failed.".
            return xml.SelectSingleNode("/SybetorDNS/State/Success").InnerText + " " + xml.SelectSingleNode("/SybetorDNS/State/Message").InnerText;
        }

        [Fact]
        public void PlainRequest_AnswersApiOk()
        {
            // Without apitype the handler answers a fixed marker string rather than XML, so
            // Browser.Get is used directly instead of Dns.
            Assert.Equal("___API_OK", new Browser(site.Root).Get("API.ashx"));
        }

        [Fact]
        public void DnsApi_DomainAndRecordActions_WithTheUsersPassword()
        {
            // A wrong password must fail validation and send no Data element at all, not an empty
            // one.
            XmlDocument refused = Dns("getuserinfo", "", "wrong");
            Assert.Equal("False user validate failed.", State(refused));
            Assert.Null(refused.SelectSingleNode("/SybetorDNS/Data"));

            // With the right password, getuserinfo returns the caller's own record.
            Assert.Equal(SiteFixture.Admin, Dns("getuserinfo", "").SelectSingleNode("//Data/Username").InnerText);
            Assert.Equal("True add domain success.", State(Dns("createdomain", "&domain=apitest.com")));
            // A second create of the same name checks the duplicate rule: it is refused as already
            // existing.
            Assert.Equal("False domain existed.", State(Dns("createdomain", "&domain=apitest.com")));
            // The domain is sent without a trailing dot but listed with one, so names are stored
            // fully qualified; the record calls below pass the dotted form.
            Assert.NotNull(Dns("getdomainlist", "").SelectSingleNode("//Domain[DomainName='apitest.com.']"));

            // Type 1 is an A record; a value that is not an IPv4 address is refused before
            // anything is stored.
            Assert.Equal("False ip address format error.", State(Dns("createrecord", "&domain=apitest.com.&host=www&type=1&value=nohost&ttl=600")));
            // The new record's id comes back in Data/_ID and is reused by every following record
            // call.
            string id = Dns("createrecord", "&domain=apitest.com.&host=www&type=1&value=127.0.0.5&ttl=600").SelectSingleNode("//Data/_ID").InnerText;
            // One XPath predicate requires id, host and value on the same Record element.
            Assert.NotNull(Dns("getrecordlist", "&domain=apitest.com.").SelectSingleNode("//Record[_ID='" + id + "'][Host='www'][Value='127.0.0.5']"));
            Assert.Equal("True update record success.", State(Dns("updaterecord", "&id=" + id + "&host=www&type=1&value=127.0.0.6&ttl=300")));
            Assert.Equal("127.0.0.6", Dns("getrecord", "&id=" + id).SelectSingleNode("//Record/Value").InnerText);
            // Disable and enable share one reply message; the stored state switches between
            // "disable" and "ok".
            Assert.Equal("True set record state success.", State(Dns("disablerecord", "&id=" + id)));
            Assert.Equal("disable", Dns("getrecord", "&id=" + id).SelectSingleNode("//Record/State").InnerText);
            Assert.Equal("True set record state success.", State(Dns("enablerecord", "&id=" + id)));
            Assert.Equal("ok", Dns("getrecord", "&id=" + id).SelectSingleNode("//Record/State").InnerText);
            Assert.Equal("True remove record success.", State(Dns("removerecord", "&id=" + id)));
            // After removal, getrecord reports failure instead of an empty record.
            Assert.Equal("False specified record does not exist.", State(Dns("getrecord", "&id=" + id)));
            // Without a ttl, a record takes the default.
            string noTtl = Dns("createrecord", "&domain=apitest.com.&host=nottl&type=1&value=127.0.0.5").SelectSingleNode("//Data/_ID").InnerText;
            // Neither the create nor this update passes ttl, and the record still holds 3600 after
            // the update.
            Assert.Equal("True update record success.", State(Dns("updaterecord", "&id=" + noTtl + "&host=nottl&type=1&value=127.0.0.6")));
            Assert.Equal("3600", Dns("getrecord", "&id=" + noTtl).SelectSingleNode("//Record/TTL").InnerText);

            // MX and SOA take their own parameters; getrecord shows no SOA field, so the stored record is read.
            string mx = Dns("createrecord", "&domain=apitest.com.&type=15&value=mail.apitest.com.&ttl=600&mxlevel=5").SelectSingleNode("//Data/_ID").InnerText;
            Assert.Equal("5", Dns("getrecord", "&id=" + mx).SelectSingleNode("//Record/MXLevel").InnerText);
            // Type 6 is SOA; its seven extra values (primary, authority, sn, refresh, retry,
            // expire, minttl) are passed as their own parameters.
            string soa = Dns("createrecord", "&domain=apitest.com.&type=6&value=ns1.apitest.com.&ttl=600&primary=ns1.apitest.com.&authority=admin.apitest.com.&sn=7&refresh=1800&retry=600&expire=86400&minttl=300").SelectSingleNode("//Data/_ID").InnerText;
            using (Mongo mongo = new Mongo())
            {
                // The stored record is read from the records collection by the ObjectId parsed
                // from the returned _ID string.
                BsonDocument record = mongo.GetDatabase().GetCollection("records").FindOneAs<BsonDocument>(new QueryDocument("_id", ObjectId.Parse(soa)));
                // The seven SOA fields are joined with spaces in a fixed order, so one string
                // comparison checks each stored value and its position.
                Assert.Equal("ns1.apitest.com. admin.apitest.com. 7 1800 600 86400 300", string.Join(" ", new[] { "primary", "authority", "sn", "refresh", "retry", "expire", "minttl" }.Select(n => record[n])));
            }

            // Only the reply state of the netmark list is checked, not its content.
            Assert.Equal("True get netmarks list success.", State(Dns("getnetmarklist", "")));
            Assert.Equal("True disable domain success.", State(Dns("disabledomain", "&domain=apitest.com")));
            Assert.Equal("True enable domain success.", State(Dns("enabledomain", "&domain=apitest.com")));
            // Removal is both the cleanup of this test and a check: the domain must then be gone
            // from the list.
            Assert.Equal("True remove domain success.", State(Dns("removedomain", "&domain=apitest.com")));
            Assert.Null(Dns("getdomainlist", "").SelectSingleNode("//Domain[DomainName='apitest.com.']"));
        }

        [Fact]
        public void DnsApi_OtherUsersDomain_IsRefused()
        {
            // The other user and their domain are made through the control core, not the API, so
            // the only API call is the one under test.
            using (var core = new Core())
            {
                // The user is created only when missing, so reruns reuse it; the domain is made on
                // each run and deleted in the finally block.
                if (!core.UserIsExist("apiother")) core.CreateUser("apiother", "pw", "", "o@localhost", "", "", "ok", 1, 1);
                core.CreateDomain("apiother.com.", "apiother");
            }
            // The admin's credentials are valid but apiother owns the domain, so removal must fail
            // the owner check. The finally block deletes the domain whether or not the assertion
            // holds.
            try { Assert.Equal("False domain name owner verification failed.", State(Dns("removedomain", "&domain=apiother.com"))); }
            finally { using (var core = new Core()) core.DeleteDomain("apiother.com."); }
        }

        [Fact]
        public void SystemApi_ReportMessageOnlyFromListedDnsAddress_ChangeRecordState()
        {
            using (Mongo mongo = new Mongo())
            {
                MongoCollection config = mongo.GetDatabase().GetCollection("config");
                // SafeMode.True makes the driver wait for the server to acknowledge the removal
                // before the insert.
                config.Remove(new QueryDocument(), SafeMode.True);
                config.Insert(new BsonDocument("dnsiplist", new BsonArray { "127.0.0.1" }));
            }
            Assert.Equal("#success", new Browser(site.Root).Get("API.ashx?apitype=system&action=reportmessage&title=apitest&subtype=t&content=c&level=1"));
            Assert.Equal("ip=127.0.0.1", SiteFixture.Sql("SELECT `from` FROM `messages` WHERE title = 'apitest'", SiteFixture.Database));
            Assert.Equal("#refused 127.0.0.2", new Browser(site.Root).GetFrom(IPAddress.Parse("127.0.0.2"), "API.ashx?apitype=system&action=reportmessage&title=apitest2&subtype=t&content=c&level=1"));

            // The id is made first so the record and its monitor can both be created with it.
            BsonObjectId id = BsonObjectId.GenerateNewId();
            using (var core = new Core())
            {
                core.CreateDomain("monitor.com.", SiteFixture.Admin);
                // The domain's grade is raised to 5 before a monitor is attached, as the monitor
                // page test also does.
                core.ChangeDomainGrade("monitor.com.", 5);
                // The pre-made id is passed in the extra document as _id, so the record is stored
                // under it.
                core.CreateRecord("www", "monitor.com.", DNS_TYPE.TYPE_A, "default", "127.0.0.7", 600, RECORD_STATE_TYPE.OK, new BsonDocument("_id", id));
                core.CreateMonitor("monitor.com.", "www", "www.monitor.com.", IPAddress.Parse("127.0.0.7"), 80, id, "/", MONITOR_TYPE.HTTPGET, "", new[] { "200" }, "");
            }
            try
            {
                // From the listed address, changerecordstate sets the record's monitorstate to
                // "down".
                Assert.Equal("#success", new Browser(site.Root).Get("API.ashx?apitype=system&action=changerecordstate&_id=" + id + "&state=down&statecode=-1"));
                using (Mongo mongo = new Mongo())
                    Assert.Equal("down", mongo.GetDatabase().GetCollection("records").FindOneAs<BsonDocument>(new QueryDocument("_id", id))["monitorstate"].AsString);
                Assert.Equal("#refused 127.0.0.2", new Browser(site.Root).GetFrom(IPAddress.Parse("127.0.0.2"), "API.ashx?apitype=system&action=changerecordstate&_id=" + id + "&state=up&statecode=200"));
                using (Mongo mongo = new Mongo())
                    Assert.Equal("down", mongo.GetDatabase().GetCollection("records").FindOneAs<BsonDocument>(new QueryDocument("_id", id))["monitorstate"].AsString);
                // A freshly made id with no record behind it gives "#failed".
                Assert.Equal("#failed", new Browser(site.Root).Get("API.ashx?apitype=system&action=changerecordstate&_id=" + BsonObjectId.GenerateNewId() + "&state=down&statecode=-1"));
            }
            finally { using (var core = new Core()) core.DeleteDomain("monitor.com."); }
        }
    }
}
