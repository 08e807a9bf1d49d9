/*
 * Runs the site's user flows over HTTP against one installed site and checks the results in the
 * pages, in MySQL, in MongoDB and in files. The shared SiteFixture has already run the setup
 * wizard and kept each wizard page, so the first test only inspects those pages and the state they
 * left. The other tests reach the site through Browser sessions that carry cookies between
 * requests. Users the web cannot register are made through the control core, and later tests read
 * the database through SiteFixture.Sql to confirm what a form changed.
 */
using System.IO;
using System.Text.RegularExpressions;
using Alnedex.DNS.ControlCore.Data;
using MongoDB.Driver;
using Xunit;
using Core = Alnedex.DNS.ControlCore.LogicControl;

namespace Web.Tests
{
    /// <summary>The setup wizard, sign-in, sign-up and the user pages, over HTTP.</summary>
    [Collection("site")]
    public class UserTests
    {
        /// <summary>
        /// xUnit hands in one fixture for the whole "site" collection, so every test here shares
        /// its installed site, databases and admin account.
        /// </summary>
        readonly SiteFixture site;
        public UserTests(SiteFixture site) { this.site = site; }

        /// <summary>A user made by the control core directly, behind the web's licence check.</summary>
        static void CoreUser(string name, string password, string email)
        {
            // The existence check lets the helper run again against the shared database without
            // creating the user twice.
            using (var core = new Core())
                if (!core.UserIsExist(name)) core.CreateUser(name, password, "", email, "", "", "ok", 1, 1);
        }

        [Fact]
        public void SetupWizard_FromEmptyDatabases_MakesTablesConfigDataAndAdmin()
        {
            Assert.Contains("ctldbnametextbox", site.WizardPages[0]);
            Assert.Contains("创建数据表。", site.WizardPages[1]);
            Assert.Contains("保存数据库配置", site.WizardPages[2]);
            // All five tables must exist in the configured schema; the schema name goes in as @p0
            // rather than as the database argument, because the query reads information_schema.
            Assert.Equal(5L, SiteFixture.Sql("SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = @p0 AND table_name IN ('users','domains','messages','netmarks','config')", null, SiteFixture.Database));
            Assert.Contains("初始化MongoDB数据", site.WizardPages[3]);
            Assert.Contains("database=" + SiteFixture.Database, site.WebConfigMySql);
            Assert.Contains("管理员用户名", site.WizardPages[4]);
            using (Mongo mongo = new Mongo())
            {
                Assert.True(mongo.GetDatabase().GetCollection("tlds").Count() > 0);
                Assert.True(mongo.GetDatabase().GetCollection("netmarks").Count() > 0);
            }
            Assert.Contains("安装完毕", site.WizardPages[5]);
            Assert.DoesNotContain("Wizard1", site.WizardPages[6]);
            Assert.True(File.Exists(Path.Combine(site.Site, "setup/install.lock")));
            Assert.Equal(100, SiteFixture.Sql("SELECT userlevel FROM `users` WHERE username = @p0", SiteFixture.Database, SiteFixture.Admin));
            // Once setup/install.lock exists, even a fresh GET of the installer answers with the
            // lock notice instead of the wizard.
            Assert.Contains("install.lock", new Browser(site.Root).Get("setup/install.aspx"));
            // The wizard's first page, left open in a browser, is posted after the installation.
            var open = new Browser(site.Root) { Html = site.WizardPages[0], Url = site.Root + "setup/install.aspx" };
            // Replaying the stored first page, with its hidden form state and the real database
            // credentials, must still be refused by the lock rather than starting a second
            // install.
            Assert.Contains("install.lock", open.Post("StartNextButton", "ctldbnametextbox", SiteFixture.Database, "ctldbusernametextbox", "alnedexdns", "ctldbpasswordtextbox", "alnedexdns"));
        }

        [Fact]
        public void SignIn_RightPasswordOnly_AndSignOut()
        {
            // A wrong password and an empty username give the same error text.
            Assert.Contains("用户名密码错误", site.SignIn(SiteFixture.Admin, "wrong").Text("ctlMsgLabel"));
            Assert.Contains("用户名密码错误", site.SignIn("", SiteFixture.AdminPassword).Text("ctlMsgLabel"));

            Browser b = site.SignIn(SiteFixture.Admin, SiteFixture.AdminPassword);
            Assert.EndsWith("/dns/domains.aspx", b.Url);
            b.Get("user/user.aspx");
            Assert.EndsWith("/user/user.aspx", b.Url);
            b.Post("ctlLogoutLinkButton");
            Assert.EndsWith("/user/signin.aspx", b.Url);
            b.Get("user/user.aspx");
            // After sign-out the user page sends the browser back to sign-in, with a message in
            // the query string.
            Assert.Contains("/user/signin.aspx?message=", b.Url);
        }

        [Fact]
        public void SignUp_Unregistered_OnlyOneUserMayExist()
        {
            var b = new Browser(site.Root);
            // Requesting the image first puts a code into this browser's session before the form
            // is posted.
            b.Get("ValidateCode.ashx");
            b.Get("user/signup.aspx");
            string[] fields = { "ctlUsernameTextBox", "newuser", "ctlPasswordTextBox", "pw", "ctlRepasswordTextBox", "pw", "ctlEmailTextBox", "new@localhost",
                "ctlConfirm1RadioButtonList", "1", "ctlConfirm2RadioButtonList", "1", "ctlValidateCodeTextBox", "0" };
            string wrong = b.Post("ctlSubmitButton", fields);
            // The code as the user reads it off the image: the session's value, by a handler of the test's own.
            File.WriteAllText(Path.Combine(site.Site, "vcode.ashx"), "<%@ WebHandler Language=\"C#\" Class=\"VCode\" %>\npublic class VCode : System.Web.IHttpHandler, System.Web.SessionState.IRequiresSessionState"
                + " { public void ProcessRequest(System.Web.HttpContext c) { c.Response.Write(c.Session[\"vcode\"]); } public bool IsReusable { get { return false; } } }");
            // Writing the .ashx into the site folder lets ASP.NET compile it on first request;
            // because it runs in the same session cookie, it returns the code the image showed,
            // which replaces the last field value.
            fields[fields.Length - 1] = b.Get("vcode.ashx");
            Assert.Contains("验证码错误", wrong);
            // The error page for the wrong code must not reveal the real one.
            Assert.DoesNotContain(fields[fields.Length - 1], wrong);
            b.Get("user/signup.aspx");
            b.Post("ctlSubmitButton", fields);
            // Even with the right code, sign-up fails and no row is made, since the admin already
            // exists.
            Assert.Contains("注册失败", b.Html);
            using (var core = new Core()) Assert.False(core.UserIsExist("newuser"));
        }

        [Fact]
        public void UserInfo_EditProfileAndChangePassword()
        {
            CoreUser("infouser", "pw1", "info@localhost");
            Browser b = site.SignIn("infouser", "pw1");
            b.Get("user/userinfo.aspx");
            b.Post("ctlSubmitButton", "ctlRealNameTextBox", "张三", "ctlHomePageTextBox", "http://127.0.0.1/");
            Assert.Contains("信息修改成功", b.Text("ctlUserMsgLabel"));
            // The posted real name must reach the users table, not just the page label.
            Assert.Equal("张三", SiteFixture.Sql("SELECT realname FROM `users` WHERE username = 'infouser'", SiteFixture.Database));

            b.Post("ctlSubmitChangePasswordButton", "ctlOldPasswordTextBox", "wrong", "ctlNewPasswordTextBox", "pw2", "ctlRepasswordTextBox", "pw2");
            Assert.Contains("密码修改失败", b.Text("ctlPasswordMsgLabel"));
            b.Post("ctlSubmitChangePasswordButton", "ctlOldPasswordTextBox", "pw1", "ctlNewPasswordTextBox", "pw2", "ctlRepasswordTextBox", "pw2");
            Assert.Contains("密码修改成功", b.Text("ctlPasswordMsgLabel"));
            // Only the new password signs in after the change.
            Assert.EndsWith("/dns/domains.aspx", site.SignIn("infouser", "pw2").Url);
        }

        [Fact]
        public void PasswordRecovery_MailedLinkSetsNewPassword()
        {
            // This user's secret holds a "+", mailed as %2b.
            CoreUser("recuser", "old1", "rec@localhost");
            var b = new Browser(site.Root);
            string mail;
            // The sink listens on the SMTP port only while the recovery request runs; Receive
            // returns the raw conversation, envelope included.
            using (var smtp = new SmtpSink(SiteFixture.SmtpPort))
            {
                b.Get("User/PasswordRecovery.aspx");
                b.Post("ctlSubmitButton", "ctlUsernameTextBox", "recuser", "ctlEmailTextBox", "other@localhost");
                Assert.Contains("用户名和邮箱有问题", b.Text("ctlMsgLabel"));
                b.Post("ctlSubmitButton", "ctlUsernameTextBox", "recuser", "ctlEmailTextBox", "rec@localhost");
                Assert.Contains("已经发送找回密码邮件", b.Text("ctlMsgLabel"));
                mail = smtp.Receive();
            }
            // The envelope recipient is the user's stored address, not the one from the failed
            // attempt.
            Assert.Contains("RCPT TO:<rec@localhost>", mail);
            // The link runs from http up to the first quote, angle bracket or whitespace, and must
            // carry a secret parameter.
            string link = Regex.Match(mail, @"http://[^""<\s]*secret=[^""<\s]*").Value;
            Assert.Contains("/user/passwordrecovery.aspx?secret=T%2b", link);
            // A link cut short, as a mail program may wrap it, is not a secret.
            b.Get(link.Substring(0, link.IndexOf("secret=") + 24));
            // Keeping 24 characters after the start of "secret=" leaves 17 of the secret; the page
            // must answer with status OK and an error label, not fail.
            Assert.Equal(System.Net.HttpStatusCode.OK, b.Status);
            Assert.Contains("错误！", b.Text("ctlUpdateMsgLabel"));
            b.Get(link);
            // The update form on the recovery page takes the username again along with the new
            // password.
            b.Post("ctlUpdatePasswordButton", "ctlUsernameTextBox2", "recuser", "ctlPasswordTextBox", "new1", "ctlRepasswordTextBox", "new1");
            Assert.Contains("修改成功", b.Text("ctlUpdateMsgLabel"));
            Assert.EndsWith("/dns/domains.aspx", site.SignIn("recuser", "new1").Url);
        }

        [Fact]
        public void DomainTransmission_ToAnotherUserAfterPassword()
        {
            CoreUser("touser", "pw", "to@localhost");
            // The domain starts out owned by the admin; the finally block removes it so a rerun
            // starts clean.
            using (var core = new Core()) core.CreateDomain("transfer.com.", SiteFixture.Admin);
            try
            {
                Browser b = site.SignIn(SiteFixture.Admin, SiteFixture.AdminPassword);
                b.Get("user/domaintransmission.aspx?domain=transfer.com.");
                b.Post("ctlSubmitButton", "ctlToUsernameTextBox", "nobody");
                Assert.Contains("转移的用户不存在", b.Text("ctlMsgLabel"));
                // A known target only moves the form on to its password step, so nothing is
                // asserted here.
                b.Post("ctlSubmitButton", "ctlToUsernameTextBox", "touser");
                b.Post("ctlSubmitButton", "ctlPasswordTextBox", "wrong");
                Assert.Contains("密码错误", b.Text("ctlMsgLabel"));
                b.Post("ctlSubmitButton", "ctlPasswordTextBox", SiteFixture.AdminPassword);
                Assert.Contains("转移成功", b.Text("ctlMsgLabel"));
                // The domains row itself must now name the new owner.
                Assert.Equal("touser", SiteFixture.Sql("SELECT username FROM `domains` WHERE domain = 'transfer.com.'", SiteFixture.Database));
            }
            finally { using (var core = new Core()) core.DeleteDomain("transfer.com."); }
        }
    }
}
