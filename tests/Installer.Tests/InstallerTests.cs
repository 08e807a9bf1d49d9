/*
 * Runs installer scenarios, each one in an isolated child process. An InstallerTests fact calls
 * Run with a job name, which starts this same assembly under unshare and xvfb-run. There,
 * Jobs.Main invokes the public static Jobs method of that name; the child's exit code decides the
 * test and its output becomes the failure message. Each job calls Prepare for fresh folders and
 * files, then Open to show the install form with a timer that records and answers message boxes.
 * It then drives controls by name and checks the service file, both config files and the mongod on
 * port 27017.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MongoDB.Driver;
using Xunit;

namespace SybetorDNS.Tests
{
    // Each test runs its job in a child process, `mono Installer.Tests.dll <job>`, started in new
    // network, pid and mount namespaces (with its own /tmp) under its own Xvfb: the installer's
    // folder (Application.StartupPath) is then this one, the mongod it starts has 127.0.0.1:27017
    // to itself beside the shared stand-in, and what it leaves running or in /tmp ends with it.
    // MONO_PATH, as in the README's start: a mongod started by a backslashed path finds its dlls.
    public class InstallerTests
    {
        // A checkout under /tmp is mounted again on the child's own /tmp.
        const string PrivateTmp = "R=$(cd ../../../../.. && pwd -P); case $R in /tmp/*) mkdir -p /run/oldtmp && mount --bind /tmp /run/oldtmp;; esac; "
            + "mount -t tmpfs tmpfs /tmp && case $R in /tmp/*) mkdir -p $R && mount --bind /run/oldtmp/${R#/tmp/} $R;; esac";

        static void Run(string job)
        {
            // unshare -f forks into new pid, network and mount namespaces, and --mount-proc mounts
            // a matching /proc. lo must be brought up in the new network namespace before anything
            // uses 127.0.0.1. xvfb-run gives the forms a display, and 2>&1 puts errors into the
            // captured output.
            var start = new ProcessStartInfo("unshare", "-fpnm --mount-proc sh -c \"" + PrivateTmp + " && ip link set lo up && xvfb-run env MONO_IOMAP=all MONO_PATH=$PWD mono Installer.Tests.dll " + job + " 2>&1\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            // The working directory is the assembly folder; $PWD in MONO_PATH and the relative
            // checkout path in PrivateTmp are both taken from it.
            start.WorkingDirectory = Jobs.Dir;
            using (var child = Process.Start(start))
            {
                // Output is read to the end before WaitForExit, so a full pipe cannot block the
                // child.
                string output = child.StandardOutput.ReadToEnd();
                child.WaitForExit();
                // Exit code 0 means the job returned, 1 that it threw, 2 that it timed out; the
                // output holds the details.
                Assert.True(child.ExitCode == 0, output);
            }
        }

        /// <summary>
        /// Each fact passes its own name, which must match a public static method of Jobs.
        /// </summary>
        [Fact] public void MissingMongodOrDataFolderIsRefused() { Run("MissingMongodOrDataFolderIsRefused"); }
        [Fact] public void EmptyAccountFieldsAreRefused() { Run("EmptyAccountFieldsAreRefused"); }
        [Fact] public void PrimaryInstallOnAnEmptyFolder() { Run("PrimaryInstallOnAnEmptyFolder"); }
        [Fact] public void SecondaryInstallWithSourceAddress() { Run("SecondaryInstallWithSourceAddress"); }
        [Fact] public void ReuseOfExistingData() { Run("ReuseOfExistingData"); }
        [Fact] public void AnInstalledServiceStopsTheWizard() { Run("AnInstalledServiceStopsTheWizard"); }
    }

    public static class Jobs
    {
        /// <summary>
        /// Folder of this assembly; the mongod, InstallInfo.ini and server config the jobs use lie
        /// beside it or below it.
        /// </summary>
        public static readonly string Dir = Path.GetDirectoryName(typeof(Jobs).Assembly.Location);
        static readonly string mongod = Path.Combine(Dir, "mongod.exe");
        static readonly string installInfo = Path.Combine(Dir, "InstallInfo.ini");
        static readonly string cookydns = Path.Combine(Dir, "SybetorDNS/Server/cookydns.conf");
        /// <summary>
        /// Set by Prepare for each job: serviceDir is where mongodb.service is read from, dataDir
        /// is the MongoDB data folder.
        /// </summary>
        static string serviceDir, dataDir;
        static MongoDBInstallForm form;
        /// <summary>
        /// Text of each message box shown, in order, used by asserts and by failure output.
        /// </summary>
        static readonly List<string> messages = new List<string>();

        /// <summary>
        /// The forms need a single-threaded apartment on the main thread.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // Watchdog: after two minutes it prints the boxes seen so far and exits with code 2.
            // As a background thread it does not keep the process alive once Main returns.
            new Thread(() => { Thread.Sleep(120000); Console.WriteLine("timed out: " + string.Join(" | ", messages)); Environment.Exit(2); }) { IsBackground = true }.Start();
            try
            {
                // An exception inside the job arrives wrapped in TargetInvocationException; its
                // inner exception is printed and the process returns 1.
                typeof(Jobs).GetMethod(args[0]).Invoke(null, null);
                return 0;
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException);
                return 1;
            }
        }

        // A fresh service registry, data folder, InstallInfo.ini and server settings.
        static void Prepare()
        {
            // GUIDs give each job new empty folders.
            serviceDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "inst-svc-" + Guid.NewGuid())).FullName;
            dataDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "inst-data-" + Guid.NewGuid())).FullName;
            Environment.SetEnvironmentVariable("ALNEDEX_SERVICE_DIR", serviceDir);
            // InstallInfo.ini starts empty. The config starts with old credentials and type
            // master, so the jobs can see what the install changed.
            File.WriteAllText(installInfo, "");
            Directory.CreateDirectory(Path.GetDirectoryName(cookydns));
            File.WriteAllText(cookydns, "[mongodb]\ndb_mongodb_server=127.0.0.1\ndb_mongodb_username=old\ndb_mongodb_password=old\n[server]\nserver_setting_type=master\n");
        }

        // Opens the installer as its program does and answers each message box it shows with its
        // first button (OK or Yes).
        static void Open()
        {
            // The timer ticks on the UI thread while Click and InstallAndFinish pump messages, so
            // boxes the form opens are answered during those calls.
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += delegate
            {
                // The boxes are copied to an array first, because a click closes its box and
                // changes Application.OpenForms.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible).ToArray())
                {
                    // Text and buttons are private fields of the box, read by reflection.
                    messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    ((Button[])box.GetType().GetField("buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box))[0].PerformClick();
                }
            };
            timer.Start();
            form = new MongoDBInstallForm();
            form.Show();
            // DoEvents lets the form finish opening; a box shown at that point is handled by the
            // timer.
            Application.DoEvents();
        }

        /// <summary>
        /// Find with true searches nested containers such as tab pages, and the first control of
        /// that name is taken.
        /// </summary>
        static T Get<T>(string name) where T : Control { return (T)form.Controls.Find(name, true)[0]; }

        static void Click(string name)
        {
            Get<Button>(name).PerformClick();
            Application.DoEvents();
        }

        /// <summary>
        /// Index of the tab shown: the jobs expect 0 for paths, 1 for accounts and 2 for install.
        /// </summary>
        static int Page { get { return Get<TabControl>("tabControl1").SelectedIndex; } }

        static void SetPaths()
        {
            Get<TextBox>("ctlMongodPathTextBox").Text = mongod;
            Get<TextBox>("ctlMongoDirPathTextBox").Text = dataDir;
            Click("ctlNextstepButton");
        }

        // Clicks Install and waits until the install page lets the user go on, then goes through
        // the check and finish pages.
        static void InstallAndFinish()
        {
            Click("ctlInstallButton");
            Button next = Get<Button>("ctlNextstepButton");
            // Up to 600 rounds of 100 ms, about a minute, pumping messages so the install's
            // progress and its boxes are handled.
            for (int i = 0; i < 600 && !next.Enabled; i++)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }
            // On failure, the install log label and the box texts explain why.
            Assert.True(next.Enabled, Get<Label>("ctlInstallLogLabel").Text + " " + string.Join(" | ", messages));
            // Three more Next clicks go from the install page through the check and finish pages,
            // and the last one closes the form.
            Click("ctlNextstepButton");
            Click("ctlNextstepButton");
            Click("ctlNextstepButton");
            Assert.True(form.IsDisposed);
        }

        /// <summary>
        /// Line index 1 of this file is where the jobs look for the mongod arguments.
        /// </summary>
        static string[] Service() { return File.ReadAllLines(Path.Combine(serviceDir, "mongodb.service")); }

        static void WaitForService()
        {
            // Tries port 27017 every 100 ms and rethrows the connection error on the 101st
            // failure, about ten seconds in.
            for (int i = 0; ; i++)
            {
                try { using (new TcpClient("127.0.0.1", 27017)) return; }
                catch (SocketException) { if (i == 100) throw; Thread.Sleep(100); }
            }
        }

        public static void MissingMongodOrDataFolderIsRefused()
        {
            Prepare();
            Open();
            // First a mongod path that does not exist, then a data folder that does not exist;
            // each gets its own refusal box in that order, and the wizard stays on page 0.
            Get<TextBox>("ctlMongodPathTextBox").Text = Path.Combine(Dir, "none/mongod.exe");
            Get<TextBox>("ctlMongoDirPathTextBox").Text = dataDir;
            Click("ctlNextstepButton");
            Get<TextBox>("ctlMongodPathTextBox").Text = mongod;
            Get<TextBox>("ctlMongoDirPathTextBox").Text = Path.Combine(dataDir, "none");
            Click("ctlNextstepButton");
            Assert.Equal(new[] { "错误，mongod.exe文件不存在。", "错误，指定的mongodb数据库文件夹不存在。" }, messages);
            Assert.Equal(0, Page);
        }

        public static void EmptyAccountFieldsAreRefused()
        {
            Prepare();
            Open();
            SetPaths();
            // Next on the accounts page as it opens gives the first refusal. Filling only a
            // password, clearing the master box and giving no source address gives the second.
            Click("ctlNextstepButton");
            Get<TextBox>("ctlMongoDBPasswordTextBox").Text = "secret";
            Get<CheckBox>("ctlIsMasterCheckBox").Checked = false;
            Click("ctlNextstepButton");
            Assert.Equal(new[] { "错误，用户名密码不能为空。", "错误，如果是辅服务器需要指定主服务器地址（ip或者域名）。" }, messages);
            Assert.Equal(1, Page);
        }

        // The wizard's own default paths, under its folder (SybetorDNS/MongoDB/bin links to this one).
        public static void PrimaryInstallOnAnEmptyFolder()
        {
            Prepare();
            // The default data folder is emptied so the install starts from nothing.
            string data = Path.Combine(Dir, "SybetorDNS/MongoDB/data");
            if (Directory.Exists(data)) Directory.Delete(data, true);
            Directory.CreateDirectory(data);
            Open();
            // The form proposes its default folder joined to the assembly folder with backslashes.
            Assert.Equal(Dir + "\\SybetorDNS\\MongoDB\\data", Get<TextBox>("ctlMongoDirPathTextBox").Text);
            Click("ctlNextstepButton");
            TextBox password = Get<TextBox>("ctlMongoDBPasswordTextBox");
            // Invoking the protected OnMouseDoubleClick through reflection acts as a double click,
            // after which the field holds a 16-character password.
            password.GetType().GetMethod("OnMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(password, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0) });
            string pw = password.Text;
            Assert.Equal(16, pw.Length);
            Click("ctlNextstepButton");
            InstallAndFinish();

            Assert.Contains("--master", Service()[1]);
            // The install rewrites username and password in the server config and keeps its other
            // lines.
            Assert.Equal(new[] { "[mongodb]", "db_mongodb_server=127.0.0.1", "db_mongodb_username=zone", "db_mongodb_password=" + pw, "[server]", "server_setting_type=master" }, File.ReadAllLines(cookydns));
            Assert.Equal(new[] { "[mongodb]", "mongod=" + Dir + "\\SybetorDNS\\MongoDB\\bin\\mongod.exe", "mongodir=" + Dir + "\\SybetorDNS\\MongoDB\\data", "username=zone", "password=" + pw, "source=", "master=True" }, File.ReadAllLines(installInfo));
            // The service serves the accounts just made: the DNS server's credentials are let in, a wrong password is not.
            WaitForService();
            // The new account reads an empty domains collection; with a wrong password the count
            // throws.
            Assert.Equal(0, MongoServer.Create("server=127.0.0.1;username=zone;password=" + pw + ";database=zone").GetDatabase("zone").GetCollection("domains").Count());
            Assert.Throws<InvalidOperationException>(() => MongoServer.Create("server=127.0.0.1;username=zone;password=wrong;database=zone").GetDatabase("zone").GetCollection("domains").Count());
            Assert.Empty(messages);
        }

        public static void SecondaryInstallWithSourceAddress()
        {
            Prepare();
            // A file in the data folder makes the installer ask about existing data; the timer
            // answers Yes, and the file is gone afterwards.
            File.WriteAllText(Path.Combine(dataDir, "old.bson"), "");
            Open();
            SetPaths();
            Get<TextBox>("ctlMongoDBPasswordTextBox").Text = "secret";
            Get<CheckBox>("ctlIsMasterCheckBox").Checked = false;
            Get<TextBox>("ctlSourceMongoDBTextBox").Text = "127.0.0.2";
            Click("ctlNextstepButton");
            // Back to the accounts page before the install, and on again.
            Click("ctlPervstepButton");
            Click("ctlNextstepButton");
            Assert.Equal(2, Page);
            InstallAndFinish();

            Assert.Contains("以上文件可能是已经存在的数据库", Assert.Single(messages));
            Assert.False(File.Exists(Path.Combine(dataDir, "old.bson")));
            // The service arguments carry slave mode and the source address as quoted words.
            Assert.Contains("'--slave' '--source=127.0.0.2'", Service()[1]);
            Assert.Contains("server_setting_type=slave", File.ReadAllLines(cookydns));
            Assert.Contains("source=127.0.0.2", File.ReadAllLines(installInfo));
            WaitForService();
        }

        public static void ReuseOfExistingData()
        {
            Prepare();
            // InstallInfo.ini is pre-filled with paths, which the form takes as its defaults, and
            // zone.bson sits in the data folder.
            File.WriteAllText(Path.Combine(dataDir, "zone.bson"), "");
            File.WriteAllText(installInfo, "[mongodb]\nmongod=" + mongod + "\nmongodir=" + dataDir + "\n");
            Open();
            Assert.Equal(dataDir, Get<TextBox>("ctlMongoDirPathTextBox").Text);
            Click("ctlNextstepButton");
            // With keep-files checked, no box appears and zone.bson survives. The config read
            // before the install must match it byte for byte afterwards.
            Get<CheckBox>("ctlNotRemoveFileCheckBox").Checked = true;
            Click("ctlNextstepButton");
            string conf = File.ReadAllText(cookydns);
            InstallAndFinish();

            Assert.Empty(messages);
            Assert.True(File.Exists(Path.Combine(dataDir, "zone.bson")));
            Assert.Contains("--master", Service()[1]);
            Assert.Equal(conf, File.ReadAllText(cookydns));
            WaitForService();
        }

        public static void AnInstalledServiceStopsTheWizard()
        {
            Prepare();
            // A service file already present makes the wizard show one box at opening and then
            // close itself.
            File.WriteAllText(Path.Combine(serviceDir, "mongodb.service"), mongod + "\n--dbpath=" + dataDir + "\n");
            Open();
            Assert.Equal(new[] { "本机已经安装了Mongodb数据库服务器，请先删除，在进行此向导。" }, messages);
            Assert.True(form.IsDisposed);
        }
    }
}
