/*
 * Drives the site's admin pages over HTTP as a signed-in Browser, posting form fields by control
 * id and then checking both the page text and the stored state, read back through Core, direct
 * MySQL queries or MongoDB. Tests whose pages send commands to DNS servers first register DnsIP as
 * the server list and bind their own UDP listener on port 53 there, then read each datagram with
 * Command. Repeater row actions are reached by pulling the row's __doPostBack target out of the
 * page with RowButton. Every class in the "site" collection shares one SiteFixture site and its
 * databases, so the tests use their own user names, domains and .test. TLDs.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Alnedex.DNS.ControlCore.Data;
using MongoDB.Driver;
using Xunit;
using Core = Alnedex.DNS.ControlCore.LogicControl;

namespace Web.Tests
{
    /// <summary>The admin pages (manage/, Manage/Default.aspx), over HTTP as the wizard's admin.</summary>
    [Collection("site")]
    public class ManagePagesTests
    {
        /// <summary>The DNS server that maintain and diagnostic send to: a listener of the test's own,
        /// on an address of its own for each site port, so that test runs beside each other don't mix.</summary>
        static readonly string DnsIP = "127.0.0." + (SiteFixture.Port % 200 + 20);
        readonly SiteFixture site;
        public ManagePagesTests(SiteFixture site) { this.site = site; }

        /// <summary>
        /// Each call signs in from scratch and returns a new Browser, so one test's admin session
        /// does not carry into another's.
        /// </summary>
        Browser Admin() { return site.SignIn(SiteFixture.Admin, SiteFixture.AdminPassword); }

        /// <summary>
        /// Creates the user with password "pw" and the given level only when the name is not taken;
        /// an existing user keeps whatever level it already has.
        /// </summary>
        static void CoreUser(string name, int level)
        {
            using (var core = new Core())
                if (!core.UserIsExist(name)) core.CreateUser(name, "pw", "", name + "@localhost", "", "", "ok", 1, level);
        }

        /// <summary>
        /// Runs against the test database and returns ExecuteScalar's result: the first column of
        /// the first row, or null when no row matches.
        /// </summary>
        static object Sql(string sql, params object[] values) { return SiteFixture.Sql(sql, SiteFixture.Database, values); }

        /// <summary>The postback target of the link button id in the repeater row that shows text.</summary>
        static string RowButton(Browser b, string text, string id)
        {
            // The regex below looks for literal quotes around the postback target, which the
            // markup may carry as entities.
            string html = WebUtility.HtmlDecode(b.Html);
            // The match starts at the row's ">text<" cell, so the first postback after it is
            // taken, and the group keeps the last two $-separated names, e.g.
            // "ctl02$ctlDeleteLinkButton". If text is absent, IndexOf gives -1 and Match throws.
            return new Regex(@"__doPostBack\('[^']*\$(\w+\$" + id + @")'").Match(html, html.IndexOf(">" + text + "<")).Groups[1].Value;
        }

        /// <summary>One command as a DNS server gets it: three zero bytes, then the text.</summary>
        static string Command(UdpClient udp)
        {
            IPEndPoint from = null;
            // Blocks until a datagram arrives or the 30-second ReceiveTimeout set in DnsServer
            // expires, which throws a SocketException.
            byte[] data = udp.Receive(ref from);
            Assert.Equal(new byte[3], data.Take(3).ToArray());
            // Example: "reloadall" arrives as 12 bytes, and the 9 after the three zero bytes
            // decode to the command.
            return Encoding.UTF8.GetString(data, 3, data.Length - 3);
        }

        static UdpClient DnsServer()
        {
            // The address is stored as the site's DNS server list before the socket opens, so the
            // pages' sends target this listener.
            using (var core = new Core()) core.UpdateDNSIPs(new[] { DnsIP });
            var udp = new UdpClient(new IPEndPoint(IPAddress.Parse(DnsIP), 53));
            // A missing command then fails the test after 30 seconds instead of hanging it.
            udp.Client.ReceiveTimeout = 30000;
            return udp;
        }

        [Fact]
        public void AdminPages_NeedLevel10_SettingsLicenceDatabaseNeedLevel100()
        {
            // The admin's default page links to the user list, showing it opened rather than
            // redirecting.
            Assert.Contains("../manage/users.aspx", Admin().Get("/Manage/Default.aspx"));
            CoreUser("w3level10", 10);
            Browser b = site.SignIn("w3level10", "pw");
            b.Get("/manage/users.aspx");
            // Level 10 is enough for the user list; the three pages below redirect the same user
            // to sign-in with a message.
            Assert.EndsWith("/manage/users.aspx", b.Url);
            foreach (string page in new[] { "config", "license", "database" })
            {
                b.Get("/manage/" + page + ".aspx");
                Assert.Contains("/user/signin.aspx?message=", b.Url);
            }
            CoreUser("w3level1", 1);
            b = site.SignIn("w3level1", "pw");
            b.Get("/Manage/Default.aspx");
            Assert.Contains("/user/signin.aspx?message=", b.Url);
        }

        [Fact]
        public void Config_SettingsSavedAndReadBack_TestMailToSmtpUser()
        {
            Browser b = Admin();
            b.Get("/manage/config.aspx");
            // Saves an SMTP user, password and new-user grade 3 in one post.
            b.Post("ctlSubmitButton", "ctlSmtpUserTextBox", "admin@localhost", "ctlSmtpPasswordTextBox", "secret", "ctlNewUserGradeDropDownList", "3");
            Assert.Equal("更新成功", b.Text("ctlMsgLabel"));
            // The page is loaded again so the values are read back from storage, not echoed from
            // the post.
            b.Get("/manage/config.aspx");
            Assert.Equal("admin@localhost", b.Text("ctlSmtpUserTextBox"));
            Assert.Equal("secret", b.Text("ctlSmtpPasswordTextBox"));
            Assert.Contains("selected=\"selected\" value=\"3\"", b.Html);
            // SmtpSink listens on SmtpPort, the port the fixture wrote into the site's web.config
            // mail settings.
            using (var smtp = new SmtpSink(SiteFixture.SmtpPort))
            {
                // mail.Result below waits for the sink's session, up to Receive's 120-second
                // limit.
                var mail = System.Threading.Tasks.Task.Run(() => smtp.Receive());
                b.Post("ctlTextMailLinkButton");
                Assert.Equal("测试成功", b.Text("ctlMsgLabel"));
                // The test mail goes to the SMTP user just saved.
                Assert.Contains("RCPT TO:<admin@localhost>", mail.Result);
                // This body text is found only after SmtpSink undoes the body's transfer encoding.
                Assert.Contains("测试邮件主体", mail.Result);
            }
            // Puts the SMTP user and password back to empty and the grade back to 1 on the shared
            // site.
            b.Post("ctlSubmitButton", "ctlSmtpUserTextBox", "", "ctlSmtpPasswordTextBox", "", "ctlNewUserGradeDropDownList", "1");
        }

        [Fact]
        public void Tlds_SeveralAdded_OneRenamed_OneDeleted()
        {
            Browser b = Admin();
            b.Get("/manage/tlds.aspx");
            // Two TLDs in one post, one per line, the first with capitals.
            b.Post("ctlSubmitButton", "ctlTLDTextBox", "Alpha.test.\r\nbeta.test.\r\n");
            Assert.Contains("添加成功", b.Html);
            // The edit link uses the lower-case name, so the site stored "Alpha.test." as
            // "alpha.test.".
            b.Get("/manage/tlds.aspx?modifyTLD=alpha.test.");
            Assert.Equal("alpha.test.", b.Text("ctlTLDTextBox"));
            b.Post("ctlSubmitButton", "ctlTLDTextBox", "gamma.test.");
            Assert.Contains("更新成功", b.Html);
            b.Get("/manage/tlds.aspx");
            Assert.Contains("gamma.test.", b.Html);
            b.Post(RowButton(b, "beta.test.", "ctlDeleteLinkButton"));
            Assert.Contains("删除成功", b.Html);
            using (var core = new Core())
                Assert.Equal(new[] { "gamma.test." }, core.GetTopLevelDomains().Where(t => t.EndsWith(".test.")));
        }

        [Fact]
        public void Netmarks_AddedEditedDeleted_IPRangesSaved_MalformedLineRefused()
        {
            Browser b = Admin();
            b.Get("/manage/netmarks.aspx");
            b.Post("ctlSubmitButton", "ctlNetmarkTextbox", "ctc", "ctlNotenameTextBox", "电信");
            Assert.Contains("添加成功", b.Html);
            // The page shows no id, so it is read straight from the netmarks table.
            object id = Sql("SELECT id FROM `netmarks` WHERE netmark = 'ctc'");
            b.Get("/manage/netmarks.aspx?markid=" + id);
            Assert.Equal("电信", b.Text("ctlNotenameTextBox"));
            b.Post("ctlSubmitButton", "ctlNotenameTextBox", "中国电信");
            Assert.Contains("更新成功", b.Html);
            Assert.Equal("中国电信", Sql("SELECT notename FROM `netmarks` WHERE id = @p0", id));

            b.Get("/manage/ipaddressmarks.aspx?mark=ctc");
            // The third line is a bare address with no prefix length; the page reports it and
            // still saves the two ranges.
            b.Post("ctlSubmitButton", "ctlIPListTextBox", "10.1.0.0/16\r\n10.2.3.0/24\r\n10.9.9.9\r\n", "ctlLevelTextBox", "2");
            Assert.Contains("行出错：10.9.9.9", b.Text("ctlMessageLabel"));
            using (var core = new Core())
            {
                Netmark[] saved = core.GetNetmarks("ctc");
                // Offset is the range's address count: /16 gives 2^16 = 65536 and /24 gives 256;
                // the level is the 2 posted above.
                Assert.Equal(new[] { "10.1.0.0/16/65536/2", "10.2.3.0/24/256/2" }, saved.Select(n => n.IP + "/" + n.Mask + "/" + n.Offset + "/" + n.Level).OrderBy(s => s));
            }
            b.Get("/manage/ipaddressmarks.aspx?mark=ctc");
            Assert.Contains("10.2.3.0/24", b.Text("ctlIPListTextBox"));

            b.Get("/manage/netmarks.aspx");
            b.Post(RowButton(b, "中国电信", "ctlDeleteLinkButton"));
            Assert.Contains("删除成功", b.Html);
            // Sql returns null once no row has that id.
            Assert.Null(Sql("SELECT id FROM `netmarks` WHERE id = @p0", id));
        }

        [Fact]
        public void SharedSettings_ApiUrlCheckedAgainstApiAshx_IPListsAndFlagsSaved()
        {
            Browser b = Admin();
            b.Get("/manage/synconfig.aspx");
            // An API URL carrying "?apitype=system" is refused with the page's
            // verification-failure message.
            b.Post("ctlButtonSubmit", "ctlAPIUrlTextBox", site.Root + "API.ashx?apitype=system");
            Assert.Contains("API地址验证失败", b.Html);
            b.Post("ctlAddTrustIPButton", "ctlAddTrustIPTextBox", "127.0.0.58");
            // The second add button, with suffix 0, feeds the DNS IP list rather than the trust
            // list, as the asserts below show.
            b.Post("ctlAddTrustIPButton0", "ctlAddTrustIPTextBox0", "127.0.0.59");
            // The check boxes are posted under their full form names with the value "on".
            string box = "ctl00$ContentPlaceHolder1$ctl";
            b.Post("ctlButtonSubmit", "ctlAPIUrlTextBox", site.Root + "API.ashx", box + "ForceTcpCheckBox", "on", box + "NoNXDOMAINCheckBox", "on");
            Assert.Equal("修改完成。", b.Text("ctlMsgLabel"));
            using (var core = new Core())
            {
                Assert.Equal(site.Root + "API.ashx", core.GetParam("apiurl").AsString);
                Assert.Contains("127.0.0.58", core.GetTrustIPList());
                Assert.Contains("127.0.0.59", core.GetDNSIPList());
                Assert.True(core.GetParam("forcetcp").AsBoolean && core.GetParam("nonxdomain").AsBoolean);
                // monitorsync was left out of the post, so its check box counts as unchecked and
                // is saved false.
                Assert.False(core.GetParam("monitorsync").AsBoolean);
            }
            b.Get("/manage/synconfig.aspx");
            Assert.Contains(">127.0.0.59</option>", b.Html);
            // The reloaded page renders the force-TCP box checked from the saved flag.
            Assert.Contains("checked", Regex.Match(b.Html, "<input[^>]*ctlForceTcpCheckBox[^>]*>").Value);
        }

        [Fact]
        public void Maintain_ReloadAllAndTypedCommand_SentToDnsServers_ExitNot()
        {
            using (UdpClient dns = DnsServer())
            {
                Browser b = Admin();
                b.Get("/manage/maintain.aspx");
                // If "exit" were sent, the first datagram read below would be "exit" and the
                // equality would fail.
                b.Post("ctlCmdButton", "ctlCmdTextBox", "exit");
                b.Post("ctlCmdButton", "ctlCmdTextBox", "reload zone example.com");
                Assert.Equal("reload zone example.com", Command(dns));
                b.Post("ctlReloadAllButton");
                Assert.Equal("reloadall", Command(dns));
            }
        }

        [Fact]
        public void Diagnostic_CollectIp_ReportListedShownAndCleared()
        {
            Browser b = Admin();
            using (UdpClient dns = DnsServer())
            {
                b.Get("/manage/diagnostic.aspx");
                // 601 seconds is refused, and so is an empty value below, both with the same
                // message.
                b.Post("ctlSendCollectIPButton", "ctlDomainTextBox", "example.com", "ctlSecoundTextBox", "601");
                Assert.Contains("秒数不能小于1", b.Html);
                b.Post("ctlSendCollectIPButton", "ctlDomainTextBox", "example.com", "ctlSecoundTextBox", "");
                Assert.Contains("秒数不能小于1", b.Html);
                b.Post("ctlSendCollectIPButton", "ctlDomainTextBox", "example.com", "ctlSecoundTextBox", "5", "ctlTotalTextBox", "3");
                Assert.Contains("发送成功", b.Html);
                // The command carries the total (3) before the seconds (5).
                Assert.Equal("collectip example.com 3 5", Command(dns));
            }
            // The DNS server's report, from its own address, as it sends it to the API.
            using (var server = new TcpClient(new IPEndPoint(IPAddress.Parse(DnsIP), 0)))
            {
                server.Connect(IPAddress.Loopback, SiteFixture.Port);
                // HTTP/1.0 without keep-alive, so the server closes the connection and ReadToEnd
                // returns the whole response.
                byte[] get = Encoding.ASCII.GetBytes("GET /API.ashx?apitype=system&action=reportmessage&title=collectip%20example.com.&subtype=collectip&content=127.0.0.9&level=0 HTTP/1.0\r\n\r\n");
                server.GetStream().Write(get, 0, get.Length);
                // The body, after the blank line ending the headers, is only "#success".
                Assert.EndsWith("\r\n\r\n#success", new StreamReader(server.GetStream()).ReadToEnd());
            }

            b.Get("/manage/messages.aspx");
            // The message id is taken from the list's link whose text is the report's title.
            string id = Regex.Match(b.Html, @"message\.aspx\?id=(\d+)"">collectip example\.com\.").Groups[1].Value;
            b.Get("/manage/message.aspx?id=" + id);
            Assert.Equal("collectip example.com.", b.Text("ctlTitleLabel"));
            Assert.Equal("ip=" + DnsIP, b.Text("ctlFromLabel"));
            Assert.Contains("127.0.0.9", b.Text("ctlContentLabel"));
            b.Get("/manage/messages.aspx");
            b.Post("ctlClearMessageButton");
            Assert.Contains("删除掉条信息", b.Html);
            b.Get("/manage/messages.aspx");
            // After clearing, the total label shows zero.
            Assert.Equal("0", b.Text("ctlMessageTotalLabel"));
        }

        [Fact]
        public void Users_ListedProfileEditedPasswordSetAndDeleted()
        {
            CoreUser("w3carol", 1);
            Browser b = Admin();
            b.Get("/manage/users.aspx");
            Assert.Contains("user.aspx?username=w3carol", b.Html);
            b.Get("/manage/user.aspx?username=w3carol");
            b.Post("ctlSubmitButton", "ctlRealNameTextBox", "李四", "ctlEmailTextBox", "w3carol@example.test");
            Assert.Contains("用户信息修改成功", b.Html);
            // The profile post reaches the users table directly.
            Assert.Equal("w3carol@example.test", Sql("SELECT email FROM `users` WHERE username = 'w3carol'"));
            b.Post("ctlSubmitChangePasswordButton", "ctlNewPasswordTextBox", "new1", "ctlRepasswordTextBox", "new2");
            // A confirmation that differs from the new password is refused and nothing is changed.
            Assert.Contains("密码确认失败", b.Html);
            b.Post("ctlSubmitChangePasswordButton", "ctlNewPasswordTextBox", "new1", "ctlRepasswordTextBox", "new1");
            Assert.Contains("密码修改成功", b.Html);
            // The new password signs in and lands on the user's domain list.
            Assert.EndsWith("/dns/domains.aspx", site.SignIn("w3carol", "new1").Url);

            b.Get("/manage/users.aspx");
            b.Post(RowButton(b, "w3carol", "ctlDeleteUserLinkButton"));
            Assert.Contains("删除用户成功", b.Html);
            // COUNT(*) comes back from MySQL as a 64-bit value, hence 0L.
            Assert.Equal(0L, Sql("SELECT COUNT(*) FROM `users` WHERE username = 'w3carol'"));
        }

        [Fact]
        public void Permission_UserLevelAfterConfirm_UserGrade_DomainGradeAndState()
        {
            CoreUser("w3dave", 1);
            using (var core = new Core()) core.CreateDomain("permission.com", "w3dave");
            Browser b = Admin();
            b.Get("/manage/permission.aspx");
            b.Post("ctlp1EnterButton", "ctlUsernameTextbox", "w3dave");
            Assert.Equal("1", b.Text("ctlUserlevelTextBox"));
            // Submitting the level only stages it; the table still holds 1 until the confirm
            // button is pressed.
            b.Post("ctlSubmitUserlevelButton", "ctlUserlevelTextBox", "10");
            Assert.Equal(1, Sql("SELECT userlevel FROM `users` WHERE username = 'w3dave'"));
            b.Post("ctlConfirmUserlevelButton");
            Assert.Contains("权限修改成功", b.Html);
            Assert.Equal(10, Sql("SELECT userlevel FROM `users` WHERE username = 'w3dave'"));
            b.Post("ctlSubmitUserGradeButton", "ctlUserGradeTextBox", "3");
            Assert.Contains("等级修改成功", b.Html);
            Assert.Equal(3, Sql("SELECT grade FROM `users` WHERE username = 'w3dave'"));

            b.Post("ctlEnterDomainButton", "ctlDomainTextBox", "permission.com");
            Assert.Equal("1", b.Text("ctlDomainGradeTextBox"));
            b.Post("ctlSubmitDomainGradeButton", "ctlDomainGradeTextBox", "5");
            Assert.Contains("域名等级更改成功", b.Html);
            b.Post("ctlSubmitDomainStateButton", "ctlDomainStateDropDownList", "-1");
            Assert.Contains("操作成功", b.Html);
            using (var core = new Core())
                Assert.Equal(new[] { 5, -1 }, new[] { core.GetDomainGrade("permission.com."), core.GetDomainState("permission.com.") });
        }

        [Fact]
        public void Domains_AllListed_DisabledEnabledDeleted()
        {
            CoreUser("w3erin", 1);
            using (var core = new Core()) core.CreateDomain("alldomains.com", "w3erin");
            Browser b = Admin();
            // The same row button toggles the state: the first press disables, the second enables
            // again.
            foreach (string done in new[] { "禁用成功", "启用成功" })
            {
                b.Get("/manage/domains.aspx");
                b.Post(RowButton(b, "alldomains.com.", "ctlChangStateLinkButton"));
                Assert.Contains(done, b.Html);
            }
            using (var core = new Core()) Assert.Equal(1, core.GetDomainState("alldomains.com."));
            b.Get("/manage/domains.aspx");
            b.Post(RowButton(b, "alldomains.com.", "ctlDeleteLinkButton"));
            Assert.Contains("删除成功", b.Html);
            // Deleting from this page leaves the domain in place with state -2.
            using (var core = new Core()) Assert.Equal(-2, core.GetDomainState("alldomains.com."));
        }

        [Fact]
        public void Database_TldsAndNetmarksReseededFromInitFiles()
        {
            using (var core = new Core())
            {
                // The TLD list is changed both ways so the reseed has to restore a removed entry
                // and drop an added one.
                core.DeleteTopLevelDomain("com.");
                core.AddTopLevelDomain("reseed.");
            }
            Browser b = Admin();
            b.Get("/manage/database.aspx");
            b.Post("ctlStartInitDataButton");
            Assert.Contains("操作完成", b.Html);
            string init = Path.Combine(site.Site, "App_Data/Init/");
            using (var core = new Core())
            {
                string[] tlds = core.GetTopLevelDomains();
                // The reseeded list has one TLD per line of the init file, so the count matches
                // exactly.
                Assert.Equal(File.ReadAllLines(init + "tlds.json").Length, tlds.Length);
                Assert.Contains("com.", tlds);
                // reseed. is gone, so the list is replaced rather than merged.
                Assert.DoesNotContain("reseed.", tlds);
            }
            using (var mongo = new Mongo())
                Assert.Equal(File.ReadAllLines(init + "netmarks.json").Length, mongo.GetDatabase().GetCollection("netmarks").Count());
        }

        [Fact]
        public void Licence_ShowsUnregistered_SerialRefused_NothingToCheckOrRemove()
        {
            Browser b = Admin();
            b.Get("/manage/license.aspx");
            Assert.Equal("未注册", b.Text("Label1"));
            // The serial box appears only after ctlEnterSNButton is pressed.
            Assert.DoesNotContain("TextBox1", b.Html);
            b.Post("ctlEnterSNButton");
            b.Post("ctlSubmitButton", "TextBox1", "AAAA-BBBB-CCCC-DDDD");
            Assert.Contains("软件注册失败", b.Html);
            b.Post("ctlOnlineCheckButton");
            Assert.Contains("没有注册", b.Html);
            b.Post("ctlRemoveSNButton");
            Assert.Contains("删除失败或者没有注册", b.Html);
            // A refused serial leaves no document in the license collection.
            using (var mongo = new Mongo())
                Assert.Equal(0, mongo.GetDatabase().GetCollection("license").Count());
        }
    }
}
