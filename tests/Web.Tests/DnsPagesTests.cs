/*
 * Exercises the domain, record, monitor and utility pages over HTTP, signing in through the site
 * fixture and posting WebForms with Browser. Test data is set up through the control core or
 * direct SQL updates. Results are checked in MongoDB, in SQL and in the returned HTML, which is
 * matched against the site's own status texts. Tests that make domains give them their own names
 * and delete them at the end, through the page or Remove, while users are created only when
 * missing so reruns reuse them.
 */
using System.Linq;
using System.Net;
using Alnedex.DNS.ControlCore;
using Alnedex.DNS.ControlCore.Data;
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;
using Core = Alnedex.DNS.ControlCore.LogicControl;

namespace Web.Tests
{
    /// <summary>The domain, record, monitor and utility pages (dns/, monitor/, utilities/), over HTTP.</summary>
    [Collection("site")]
    public class DnsPagesTests
    {
        readonly SiteFixture site;
        public DnsPagesTests(SiteFixture site) { this.site = site; }

        /// <summary>
        /// Returns a Browser signed in as the admin through the fixture.
        /// </summary>
        Browser Admin() { return site.SignIn(SiteFixture.Admin, SiteFixture.AdminPassword); }

        /// <summary>A domain of the admin, made by the control core directly.</summary>
        static void CoreDomain(string domain, string user = SiteFixture.Admin)
        {
            // The creation result is asserted, so the test stops at once if the core refuses the
            // domain.
            using (var core = new Core()) Assert.Equal(STATECODE.SUCCESS, core.CreateDomain(domain, user));
        }

        static void Remove(string domain)
        {
            // Deletion goes through the core, not the pages, and its result is not checked.
            using (var core = new Core()) core.DeleteDomain(domain);
        }

        static BsonDocument Find(string collection, string name, BsonValue value)
        {
            // Returns the first document whose field equals value, or null if there is none.
            using (var mongo = new Mongo())
                return mongo.GetDatabase().GetCollection(collection).FindOneAs<BsonDocument>(new QueryDocument(name, value));
        }

        static BsonDocument Record(string fqdn, int type)
        {
            using (var mongo = new Mongo())
                return mongo.GetDatabase().GetCollection("records").FindAs<BsonDocument>(new QueryDocument { { "fqdn", fqdn }, { "type", type } }).ToArray().SingleOrDefault();
        }

        static void Grade(string domain, int grade)
        {
            // Writes the grade straight into the SQL domains table, with @p0 and @p1 bound to
            // grade and domain.
            SiteFixture.Sql("UPDATE `domains` SET grade = @p0 WHERE domain = @p1", SiteFixture.Database, grade, domain);
        }

        [Fact]
        public void DomainPage_AddsADomain_RefusesAnUnknownTld_IgnoresAnEmptyName()
        {
            Browser b = Admin();
            b.Get("/dns/domain.aspx");
            // The unchecked AXFR box is not in the rendered form, so it is added under its full
            // WebForms name.
            b.Post("ctlAddDomainButton", "ctlDomainTextBox", "w2add.com", "ctl00$ContentPlaceHolder1$ctlEnableAxfrCheckBox", "on");
            Assert.Contains("添加成功", b.Html);
            Assert.Equal(1, Find("domains", "domain", "w2add.com.")["state"].ToInt32());
            Assert.Equal(new BsonArray { "0.0.0.0" }, Find("domains", "domain", "w2add.com.")["axfrips"]);
            Assert.Equal(SiteFixture.Admin, SiteFixture.Sql("SELECT username FROM `domains` WHERE domain = 'w2add.com.'", SiteFixture.Database));

            b.Get("/dns/domain.aspx");
            // An unknown top-level domain gets the page's parameter-error text and nothing is
            // stored.
            b.Post("ctlAddDomainButton", "ctlDomainTextBox", "w2add.nosuchtld");
            Assert.Contains("错误(参数错误)", b.Html);
            Assert.Null(Find("domains", "domain", "w2add.nosuchtld."));

            b.Get("/dns/domain.aspx");
            // An empty name gives neither an error nor a success text, and the page still answers
            // 200.
            b.Post("ctlAddDomainButton", "ctlDomainTextBox", "");
            Assert.Equal(HttpStatusCode.OK, b.Status);
            Assert.DoesNotContain("错误(", b.Html);
            Assert.DoesNotContain("添加成功", b.Html);
            Remove("w2add.com.");
        }

        [Fact]
        public void DomainPage_EditsTheAxfrFlag()
        {
            CoreDomain("w2axfr.com.");
            Browser b = Admin();
            // With ?domain= the page loads the existing domain into the form for editing.
            b.Get("/dns/domain.aspx?domain=w2axfr.com.");
            Assert.Equal("w2axfr.com.", b.Text("ctlDomainTextBox"));
            // With a domain loaded, the same button updates instead of adding.
            b.Post("ctlAddDomainButton", "ctl00$ContentPlaceHolder1$ctlEnableAxfrCheckBox", "on");
            Assert.Contains("更新成功", b.Html);
            Assert.Equal(new BsonArray { "0.0.0.0" }, Find("domains", "domain", "w2axfr.com.")["axfrips"]);

            b.Get("/dns/domain.aspx?domain=w2axfr.com.");
            // The checkbox tag, cut at its first '>', must now carry checked.
            Assert.Contains("checked", b.Html.Substring(b.Html.IndexOf("ctlEnableAxfrCheckBox")).Split('>')[0]);
            // Posting null drops the box from the form, unchecking it, and the stored axfrips list
            // becomes empty.
            b.Post("ctlAddDomainButton", "ctlEnableAxfrCheckBox", null);
            Assert.Equal(0, Find("domains", "domain", "w2axfr.com.")["axfrips"].AsBsonArray.Count);
            Remove("w2axfr.com.");
        }

        [Fact]
        public void DomainsList_Mine_AnotherUsers_All_ForAdminsOnly()
        {
            using (var core = new Core())
                if (!core.UserIsExist("w2u1")) core.CreateUser("w2u1", "u1pw", "", "u1@localhost", "", "", "ok", 1, 1);
            CoreDomain("w2mine.com.");
            CoreDomain("w2u1s.com.", "w2u1");
            Browser b = Admin();
            // With no parameters the list holds only the signed-in user's domains.
            b.Get("/dns/domains.aspx");
            Assert.Contains("w2mine.com.", b.Html);
            Assert.DoesNotContain("w2u1s.com.", b.Html);
            // username= lists that user's domains instead of the admin's own.
            b.Get("/dns/domains.aspx?username=w2u1");
            Assert.Contains("w2u1s.com.", b.Html);
            Assert.DoesNotContain("w2mine.com.", b.Html);
            // For the admin, listtype=adminall lists every user's domains.
            b.Get("/dns/domains.aspx?listtype=adminall");
            Assert.Contains("w2u1s.com.", b.Html);
            Assert.Contains("w2mine.com.", b.Html);

            Browser other = site.SignIn("w2u1", "u1pw");
            // For a non-admin, listtype=adminall still lists only their own domains.
            other.Get("/dns/domains.aspx?listtype=adminall");
            Assert.Contains("w2u1s.com.", other.Html);
            Assert.DoesNotContain("w2mine.com.", other.Html);
            Remove("w2mine.com.");
            Remove("w2u1s.com.");
        }

        [Fact]
        public void DomainsList_DisablesEnablesAndDeletesADomain()
        {
            using (var core = new Core())
                if (!core.UserIsExist("w2u2")) core.CreateUser("w2u2", "u2pw", "", "u2@localhost", "", "", "ok", 1, 1);
            CoreDomain("w2state.com.", "w2u2");
            Browser b = Admin();
            b.Get("/dns/domains.aspx?username=w2u2");
            // The first row's state link is read through its _0 row suffix.
            Assert.Equal("禁用", b.Text("ctlChangStateLinkButton_0"));
            // Post with the bare id follows the first __doPostBack target ending in it, that is,
            // the first row's link.
            b.Post("ctlChangStateLinkButton");
            // State 0 is disabled and the link text changes; the second post sets it back to 1.
            Assert.Equal(0, Find("domains", "domain", "w2state.com.")["state"].ToInt32());
            Assert.Equal("启用", b.Text("ctlChangStateLinkButton_0"));
            b.Post("ctlChangStateLinkButton");
            Assert.Equal(1, Find("domains", "domain", "w2state.com.")["state"].ToInt32());
            // Deleting through the page removes the domain from MongoDB, from the SQL table and
            // from the refreshed list.
            b.Post("ctlDeleteLinkButton");
            Assert.Null(Find("domains", "domain", "w2state.com."));
            Assert.Null(SiteFixture.Sql("SELECT username FROM `domains` WHERE domain = 'w2state.com.'", SiteFixture.Database));
            Assert.DoesNotContain("w2state.com.", b.Html);
        }

        [Fact]
        public void RecordPage_AddsAndEditsA_AAAA_CNAME_TXT_NS_AndRefusesABadAddress()
        {
            CoreDomain("w2rec.com.");
            Browser b = Admin();
            // Each case is host, type number, typed value, expected stored value and edited value,
            // for A, AAAA, CNAME, TXT and NS (types 1, 28, 5, 16, 2). The stored forms show the
            // IPv6 address written short and names given a trailing dot, while TXT stays as typed.
            var cases = new[]
            {
                new[] { "www", "1", "192.0.2.1", "192.0.2.1", "192.0.2.2" },
                new[] { "v6", "28", "2001:db8:0:0::1", "2001:db8::1", "2001:db8::2" },
                new[] { "alias", "5", "www.w2rec.com", "www.w2rec.com.", "v6.w2rec.com." },
                new[] { "txt", "16", "hello world", "hello world", "bye" },
                new[] { "sub", "2", "ns1.w2rec.com", "ns1.w2rec.com.", "ns2.w2rec.com." },
            };
            foreach (string[] c in cases)
            {
                b.Get("/dns/record.aspx?domain=w2rec.com.");
                // The posted type replaces the one from the selected option, and TTL 600 replaces
                // the rendered value.
                b.Post("ctlSubmitButton", "ctlHostTextBox", c[0], "ctlTypeDropDownList", c[1], "ctlValueTextBox", c[2], "ctlTTLTextBox", "600");
                Assert.Contains("添加记录成功", b.Html);
                // The record is found by host plus domain as fqdn, and by its type number.
                BsonDocument r = Record(c[0] + ".w2rec.com.", int.Parse(c[1]));
                Assert.Equal(c[3], r["value"].AsString);
                Assert.Equal(600, r["ttl"].ToInt32());
                Assert.Equal("ok", r["state"].AsString);

                // Opening by _id loads the record for editing; the value box shows the stored
                // form.
                b.Get("/dns/record.aspx?_id=" + r["_id"]);
                Assert.Equal(c[3], b.Text("ctlValueTextBox"));
                // Leaving out ctlStateCheckBox unchecks it, so the edit also disables the record.
                b.Post("ctlSubmitButton", "ctlValueTextBox", c[4], "ctlStateCheckBox", null);
                Assert.Contains("修改记录成功", b.Html);
                r = Record(c[0] + ".w2rec.com.", int.Parse(c[1]));
                Assert.Equal(c[4], r["value"].AsString);
                Assert.Equal("disable", r["state"].AsString);
            }

            b.Get("/dns/record.aspx?domain=w2rec.com.");
            // An IPv6 value for an A record is refused with the IPv4 format text and nothing is
            // stored.
            b.Post("ctlSubmitButton", "ctlHostTextBox", "bad", "ctlTypeDropDownList", "1", "ctlValueTextBox", "2001:db8::1");
            Assert.Contains("IPv4地址格式错误。", b.Html);
            Assert.Null(Record("bad.w2rec.com.", 1));
            Remove("w2rec.com.");
        }

        [Fact]
        public void MxAndSoaPages_AddAndEdit_AndTheRecordPageSendsThemOnInOtherCase()
        {
            CoreDomain("w2mx.com.");
            Browser b = Admin();
            b.Get("/dns/mxrecord.aspx?domain=w2mx.com.");
            // An empty host puts the MX record on the domain itself, so its fqdn is w2mx.com.; the
            // value gains a trailing dot.
            b.Post("ctlSubmitButton", "ctlHostTextBox", "", "ctlValueTextBox", "mail.w2mx.com", "ctlMXLevelTextBox", "5");
            Assert.Contains("添加记录成功", b.Html);
            BsonDocument mx = Record("w2mx.com.", 15);
            Assert.Equal("mail.w2mx.com.", mx["value"].AsString);
            Assert.Equal(5, mx["mxlevel"].ToInt32());

            b.Get("/dns/record.aspx?_id=" + mx["_id"]);
            // The generic record page links an MX record on to MXRecord.aspx, written in other
            // case than the page posted to above; that link is then opened.
            Assert.Contains("MXRecord.aspx?_id=" + mx["_id"], b.Html);
            b.Get("/dns/MXRecord.aspx?_id=" + mx["_id"]);
            Assert.Equal("5", b.Text("ctlMXLevelTextBox"));
            b.Post("ctlSubmitButton", "ctlMXLevelTextBox", "20");
            Assert.Contains("修改记录成功", b.Html);
            Assert.Equal(20, Record("w2mx.com.", 15)["mxlevel"].ToInt32());

            b.Get("/dns/soarecord.aspx?domain=w2mx.com.");
            // The authority is typed as an address with '@' and stored as admin.w2mx.com., the '@'
            // replaced by a dot.
            b.Post("ctlSubmitButton", "ctlValueTextBox", "ns1.w2mx.com.", "ctlPrimaryTextBox", "ns1.w2mx.com", "ctlAuthorityTextBox", "admin@w2mx.com", "ctlSNTextBox", "7");
            Assert.Contains("添加记录成功", b.Html);
            BsonDocument soa = Record("w2mx.com.", 6);
            Assert.Equal("admin.w2mx.com.", soa["authority"].AsString);
            Assert.Equal(7, soa["sn"].ToInt32());

            b.Get("/dns/record.aspx?_id=" + soa["_id"]);
            // An SOA record is likewise linked on to SoARecord.aspx.
            Assert.Contains("SoARecord.aspx?_id=" + soa["_id"], b.Html);
            b.Get("/dns/SoARecord.aspx?_id=" + soa["_id"]);
            // Only refresh is changed; every other field is posted back as the edit page rendered
            // it.
            b.Post("ctlSubmitButton", "ctlRefreshTextBox", "1800");
            Assert.Contains("修改记录成功", b.Html);
            Assert.Equal(1800, Record("w2mx.com.", 6)["refresh"].ToInt32());
            Remove("w2mx.com.");
        }

        [Fact]
        public void RecordsList_ListsSortsAndDisablesEnablesDeletesRecords()
        {
            CoreDomain("w2list.com.");
            using (var core = new Core())
            {
                // a is TXT and b is A, so name order puts a first while type order puts b (1)
                // before a (16).
                core.CreateRecord("a", "w2list.com.", DNS_TYPE.TYPE_TXT, "default", "text", 3600, RECORD_STATE_TYPE.OK, null);
                core.CreateRecord("b", "w2list.com.", DNS_TYPE.TYPE_A, "default", "192.0.2.9", 3600, RECORD_STATE_TYPE.OK, null);
            }
            Browser b = Admin();
            b.Get("/dns/records.aspx?domain=w2list.com.");
            Assert.Contains("192.0.2.9", b.Html);
            // Hosts render in bold, so comparing where each bold name occurs checks the row order.
            Assert.True(b.Html.IndexOf("<b>a</b>") < b.Html.IndexOf("<b>b</b>"));
            b.Get("/dns/records.aspx?domain=w2list.com.&sort=type");
            Assert.True(b.Html.IndexOf("<b>b</b>") < b.Html.IndexOf("<b>a</b>"));

            b.Get("/dns/records.aspx?domain=w2list.com.");
            // ctl01$ctlStateButton is the first row's button under its naming container, so both
            // state posts act on record a.
            b.Post("ctl01$ctlStateButton");
            Assert.Equal("disable", Record("a.w2list.com.", 16)["state"].AsString);
            Assert.Equal("停止", b.Text("ctlStateLabel_0"));
            b.Post("ctl01$ctlStateButton");
            Assert.Equal("ok", Record("a.w2list.com.", 16)["state"].AsString);
            // Deleting removes a from MongoDB and from the refreshed list.
            b.Post("ctl01$ctlDeleteButton");
            Assert.Null(Record("a.w2list.com.", 16));
            Assert.DoesNotContain("<b>a</b>", b.Html);
            Remove("w2list.com.");
        }

        [Fact]
        public void RecordPages_RefuseAUserOnAnotherUsersDomainAndRecord()
        {
            using (var core = new Core())
                if (!core.UserIsExist("w2u3")) core.CreateUser("w2u3", "u3pw", "", "u3@localhost", "", "", "ok", 1, 1);
            CoreDomain("w2own.com.");
            using (var core = new Core()) core.CreateRecord("www", "w2own.com.", DNS_TYPE.TYPE_A, "default", "192.0.2.7", 3600, RECORD_STATE_TYPE.OK, null);
            // w2u3 does not own w2own.com., which the admin made.
            Browser b = site.SignIn("w2u3", "u3pw");
            b.Get("/dns/records.aspx?domain=w2own.com.");
            // Both the list and the edit page answer with a plain error text instead of the page,
            // for the domain and for one of its records.
            Assert.StartsWith("ERR:Domain name owner verification failed.", b.Html);
            b.Get("/dns/record.aspx?_id=" + Record("www.w2own.com.", 1)["_id"]);
            Assert.StartsWith("ERR:Domain name owner verification failed.", b.Html);
            Remove("w2own.com.");
        }

        [Fact]
        public void UrlRecordPage_Unregistered_Refuses_ARecordPastItIsListedAndLinked()
        {
            CoreDomain("w2url.com.");
            Browser b = Admin();
            b.Get("/dns/urlrecord.aspx?domain=w2url.com.");
            // Without a licence the page renders only the SOFT_LIMIT text, built by the same
            // helper the site uses.
            Assert.Equal(Helper.TextAndField.STATECODE_TO_STRING(STATECODE.SOFT_LIMIT), b.Html);

            // What the page does past its licence check: a CNAME to the URL server carrying the URL.
            var options = new BsonDocument { { "url", "http://example.com/" }, { "accuredirect", false }, { "additionvalue", "http://example.com/" }, { "additiontype", -2 } };
            // The domain's grade is set to 3 before the core creates the URL record, whose options
            // hold the URL while the CNAME points at localhost.
            Grade("w2url.com.", 3);
            using (var core = new Core())
                Assert.Equal(STATECODE.SUCCESS, core.CreateRecord("go", "w2url.com.", DNS_TYPE.TYPE_CNAME, "default", "localhost.", 3600, RECORD_STATE_TYPE.OK, options));
            BsonDocument url = Record("go.w2url.com.", 5);
            b.Get("/dns/records.aspx?domain=w2url.com.");
            // The record list shows the URL from the options.
            Assert.Contains("http://example.com/", b.Html);
            b.Get("/dns/record.aspx?_id=" + url["_id"]);
            // The generic record page links a URL record on to UrlRecord.aspx.
            Assert.Contains("UrlRecord.aspx?_id=" + url["_id"], b.Html);
            Remove("w2url.com.");
        }

        [Fact]
        public void MonitorPages_Unregistered_TheFormRefuses_DetailShowsAndDeletes()
        {
            CoreDomain("w2mon.com.");
            BsonObjectId id;
            using (var core = new Core())
            {
                core.CreateRecord("www", "w2mon.com.", DNS_TYPE.TYPE_A, "default", "127.0.0.1", 3600, RECORD_STATE_TYPE.OK, null);
                // The record's _id links it to the monitor created below.
                id = Record("www.w2mon.com.", 1)["_id"].AsObjectId;
            }
            Browser b = Admin();
            b.Get("/monitor/recordmonitor.aspx?_id=" + id);
            // The monitor form is refused with the SOFT_LIMIT text, and the record list offers no
            // monitor link.
            Assert.Equal(Helper.TextAndField.STATECODE_TO_STRING(STATECODE.SOFT_LIMIT), b.Html);
            b.Get("/dns/records.aspx?domain=w2mon.com.");
            Assert.DoesNotContain("RecordMonitor.aspx", b.Html);

            // What the form does past its licence check.
            Grade("w2mon.com.", 5);
            using (var core = new Core())
            {
                Assert.Equal(STATECODE.SUCCESS, core.CreateMonitor("w2mon.com.", "www", "www.w2mon.com.", IPAddress.Parse("127.0.0.1"), 80, id, "/", MONITOR_TYPE.HTTPGET, "127.0.0.1", new[] { "200" }, ""));
                Assert.Equal(STATECODE.SUCCESS, core.UpdateMonitorState(id, "OK", 200));
            }

            b.Get("/Monitor/RecordDetail.aspx?_id=" + id);
            // The detail page shows the state and its code together, as OK(200).
            Assert.Equal("OK(200)", b.Text("ctlMonitorStatusLabel"));
            // Deleting from the detail page removes the monitor, which ExistMonitor then confirms.
            b.Post("ctlDeleteMonitorButton");
            Assert.Contains("删除成功", b.Html);
            using (var core = new Core()) Assert.False(core.ExistMonitor(id));
            Remove("w2mon.com.");
        }

        [Fact]
        public void FqdnToIp_ResolvesLocalhost_AndRefusesAnEmptyName()
        {
            Browser b = Admin();
            b.Get("/utilities/fqdntoip.aspx?fqdn=localhost");
            Assert.Contains("<li>127.0.0.1</li>", b.Html);
            b.Get("/utilities/fqdntoip.aspx?fqdn=");
            // An empty fqdn is reported in Label1 with the page's empty-name text.
            Assert.Equal("提交的域名为空。", b.Text("Label1"));
        }
    }
}
