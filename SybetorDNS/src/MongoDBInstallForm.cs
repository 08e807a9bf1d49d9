/*
 * Runs a five-page wizard that sets up a local MongoDB server as a Windows service in either a
 * master or a slave role. Next and Previous move through the tab pages. On the way they check the
 * paths and account fields and save them to InstallInfo.ini beside the executable. The Install
 * button can first empty the data folder, then hands set_th_master or set_th_slave to
 * Threads.ExecAsync. Unless existing data is reused, each worker runs a temporary mongod with
 * --auth, creates accounts, shuts it down and writes credentials to the server config; it then
 * registers and starts the mongodb service. Workers update controls through Invoke, and Next on
 * the install page stays disabled until a worker enables it.
 */
using System;
using Alnedex.Service;
using Alnedex.Configure;
using System.Windows.Forms;
using Alnedex.Security;
using Alnedex.Threading;
using System.Diagnostics;
using System.IO;
using Alnedex.Windows.Win32.API;

using MongoDB.Driver;

namespace SybetorDNS
{
    public class MongoDBInstallForm : Form
    {
        private TabControl tabControl1;
        private TabPage tabPage3;
        private Label label11;
        private Label label10;
        private Label label9;
        private TextBox ctlSourceMongoDBTextBox;
        private TextBox ctlMongoDBPasswordTextBox;
        private Label label8;
        private TextBox ctlMongoDBUsernameTextBox;
        private TabPage tabPage4;
        private TabPage tabPage5;
        private TabPage tabPage6;
        private TabPage tabPage7;
        private Button ctlNextstepButton;
        private Button ctlPervstepButton;
        private Button ctlSelectDirButton;
        private TextBox ctlMongoDirPathTextBox;
        private Button ctlSelectMongodButton;
        private TextBox ctlMongodPathTextBox;
        private CheckBox ctlIsMasterCheckBox;
        private Label label3;
        private Label label2;
        private Label label4;
        private Label label5;
        private Button ctlInstallButton;
        private Label ctlInstallLogLabel;
        private Label label1;
        private Label label6;
        private Panel panel1;
        private Label label12;
        private Label label7;
        private CheckBox ctlNotRemoveFileCheckBox;
        private Panel panel2;
        /// <summary>
        /// Wizard settings file InstallInfo.ini beside the executable; paths and account fields go
        /// to its [mongodb] section.
        /// </summary>
        private IniFile ini = null;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The settings file is opened before the controls are built, so the Load handler can read
        /// saved paths from it.
        /// </summary>
        public MongoDBInstallForm()
        {
            ini = new IniFile(System.Windows.Forms.Application.StartupPath + "\\InstallInfo.ini");
            InitializeComponent();
        }

        /// <summary>
        /// Called on leaving the check-results page; writes the account page's fields, with master
        /// stored as bool text, for example "True" or "False".
        /// </summary>
        private void saveDbAccountInfo()
        {
            ini.WriteInivalue("mongodb", "username", ctlMongoDBUsernameTextBox.Text);
            ini.WriteInivalue("mongodb", "password", ctlMongoDBPasswordTextBox.Text);
            ini.WriteInivalue("mongodb", "source", ctlSourceMongoDBTextBox.Text);
            ini.WriteInivalue("mongodb", "master", ctlIsMasterCheckBox.Checked.ToString());
        }

        private void savePathInfo()
        {
            // When existing data is reused the paths are not written, so values saved by an
            // earlier run stay in the file and Load keeps offering them.
            if (ctlNotRemoveFileCheckBox.Checked) return;
            ini.WriteInivalue("mongodb", "mongod", ctlMongodPathTextBox.Text);
            ini.WriteInivalue("mongodb", "mongodir", ctlMongoDirPathTextBox.Text);
        }

        private bool checkPath()
        {
            string mongodpath = ctlMongodPathTextBox.Text;
            string mongodbpath = ctlMongoDirPathTextBox.Text;
            // The executable is checked before the folder, so with both wrong only the mongod.exe
            // error appears; either failure keeps the wizard on page 0.
            if (!System.IO.File.Exists(mongodpath))
            {
                MessageBox.Show("错误，mongod.exe文件不存在。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            else if (!System.IO.Directory.Exists(mongodbpath))
            {
                MessageBox.Show("错误，指定的mongodb数据库文件夹不存在。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            else
                return true;
        }

        private bool checkAccountInfo()
        {
            // When existing data is reused, no accounts are created, so the credential fields are
            // not required; a secondary still needs its source address.
            string username = ctlMongoDBUsernameTextBox.Text;
            string password = ctlMongoDBPasswordTextBox.Text;
            if (!ctlNotRemoveFileCheckBox.Checked && (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password)))
            {
                MessageBox.Show("错误，用户名密码不能为空。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            else if (!ctlIsMasterCheckBox.Checked && string.IsNullOrEmpty(ctlSourceMongoDBTextBox.Text))
            {
                MessageBox.Show("错误，如果是辅服务器需要指定主服务器地址（ip或者域名）。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Jumps straight to the install page, index 2, without the checks that Next runs.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            tabControl1.SelectedIndex = 2;
        }

        /// <summary>
        /// Jumps to the accounts page, index 1.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            tabControl1.SelectedIndex = 1;
        }

        private void ctlSelectMongodButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            // The filter pattern matches only files named mongod.exe, so no other executable is
            // offered.
            ofd.Filter = "mongod.exe (MongoDB服务器守护程序)|mongod.exe";
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                string filepath = ofd.FileName;
                if (System.IO.File.Exists(filepath))
                {
                    ctlMongodPathTextBox.Text = filepath;
                }
            }
        }

        private void ctlSelectDirButton_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.Description = "请指定一个存放MongoDB数据库的文件夹";
            fbd.ShowNewFolderButton = true;
            // The chosen folder is checked again before it is taken; a cancelled dialog leaves the
            // text unchanged.
            if (fbd.ShowDialog() == DialogResult.OK)
            {
                string dirpath = fbd.SelectedPath;
                if (System.IO.Directory.Exists(dirpath))
                {
                    ctlMongoDirPathTextBox.Text = dirpath;
                }
            }

        }

        private void ctlNextstepButton_Click(object sender, EventArgs e)
        {
            // Tab indexes follow the order the pages were added: 0 paths, 1 accounts, 2 install, 3
            // check, 4 finish. Leaving page 1 disables Next, so the install page can only be left
            // forward after a worker thread enables it again; Previous enables it.
            switch (tabControl1.SelectedIndex)
            {
                case 0:
                    // Stays on page 0 if either path fails; paths are saved only after both pass.
                    ctlNextstepButton.Enabled = true;
                    if (!checkPath()) return;
                    savePathInfo();
                    break;
                case 1:
                    if (!checkAccountInfo()) return;
                    ctlNextstepButton.Enabled = false;
                    break;
                case 3:
                    ctlNextstepButton.Enabled = true;
                    // Account fields are stored only on leaving the check page, which comes after
                    // the install step.
                    saveDbAccountInfo();
                    break;
                case 4:
                    // After Close the index is still TabCount - 1 (page 4 of 0..4), so the advance
                    // below does nothing.
                    Close();
                    break;
            }

            // Cases 0, 1 and 3 reach here after their checks and move one page on; the install
            // page, index 2, has no case of its own.
            if (tabControl1.SelectedIndex != tabControl1.TabCount - 1)
                tabControl1.SelectedIndex += 1;

        }

        private void ctlPervstepButton_Click(object sender, EventArgs e)
        {
            ctlNextstepButton.Enabled = true;
            if (tabControl1.SelectedIndex != 0)
                tabControl1.SelectedIndex -= 1;
        }

        private void ctlIsMasterCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // A master copies from no other server, so its source box is disabled and cleared;
            // switching back to secondary leaves it empty until checkAccountInfo forces an entry.
            ctlSourceMongoDBTextBox.Enabled = !ctlIsMasterCheckBox.Checked;
            if (ctlIsMasterCheckBox.Checked) ctlSourceMongoDBTextBox.Text = "";
        }

        private void ctlMongoDBPasswordTextBox_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Double-clicking replaces the password with the lowercased result of
            // SmHash.GenerateCheckCode(16), as the hint label beside the field tells the user.
            ctlMongoDBPasswordTextBox.Text = SmHash.GenerateCheckCode(16).ToLower();
        }

        private void ctlInstallButton_Click(object sender, EventArgs e)
        {
            // Only emptiness is tested here; existence was tested when leaving page 0.
            if (string.IsNullOrEmpty(ctlMongodPathTextBox.Text) || ctlMongoDirPathTextBox.Text == "")
                MessageBox.Show("mongodb服务器路径或者数据库路径没设置", "喂喂", MessageBoxButtons.OK, MessageBoxIcon.Error);
            else
            {
                if (!ctlNotRemoveFileCheckBox.Checked)
                {
                    // The folder is listed before the prompt, so an empty folder goes straight on;
                    // after Yes, each subfolder is removed recursively and then each top-level
                    // file.
                    string[] ds = Directory.GetDirectories(ctlMongoDirPathTextBox.Text);
                    string[] fs = Directory.GetFiles(ctlMongoDirPathTextBox.Text);
                    if (ds.Length != 0 || fs.Length != 0)
                    {
                        if (MessageBox.Show("数据库目录必须为空，如果继续会清空以下路径的所有文件(可能包含已经存在的mongodb数据)，是否继续。\r\n" +
                            ctlMongoDirPathTextBox.Text + "\r\n以上文件可能是已经存在的数据库！请谨慎选择是与否！",
                            "警告", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                        {
                            return;
                        }
                    }
                    foreach (string d in ds)
                        Directory.Delete(d, true);
                    foreach (string f in fs)
                        File.Delete(f);
                }

                // Stays disabled for the rest of the run so a second worker cannot start; the
                // workers change only its text.
                ctlInstallButton.Enabled = false;
                // The master checkbox picks the worker; both share the temporary start and service
                // registration and differ in accounts and replication flags.
                if (ctlIsMasterCheckBox.Checked)
                    Threads.ExecAsync(new System.Threading.ThreadStart(set_th_master));
                else
                    Threads.ExecAsync(new System.Threading.ThreadStart(set_th_slave));
            }
        }

        private void set_th_master()
        {
            // Holds the temporary mongod once started so the catch block can kill it; it stays
            // null when existing data is reused, since no temporary server runs then.
            System.Diagnostics.Process started = null;
            try
            {
                if (!ctlNotRemoveFileCheckBox.Checked)
                {
                    //启动服务并连接登陆设置管理员账户和密码
                    System.Diagnostics.Process process_mongod = new System.Diagnostics.Process();
                    process_mongod.StartInfo.FileName = ctlMongodPathTextBox.Text;
                    process_mongod.StartInfo.WorkingDirectory = Path.GetDirectoryName(ctlMongodPathTextBox.Text);
                    // The data path is quoted so folders with spaces stay one argument, for
                    // example --dbpath="C:\My Data".
                    process_mongod.StartInfo.Arguments = "--dbpath=\"" + ctlMongoDirPathTextBox.Text + "\"" + " --auth";
                    process_mongod.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process_mongod.Start();
                    started = process_mongod;
                    writeProgress("数据库已经启动...等待5秒后连接");
                    // A fixed 5000 ms wait gives mongod time to open its port; a slower start
                    // makes Connect below throw, which ends in the catch.
                    System.Threading.Thread.Sleep(5000);
                    this.Invoke(new EventHandler((sender, args) =>
                    {
                        // Runs on the UI thread through Invoke and passes the form's handle to
                        // USER32.setForegroundWindow after the hidden server has started.
                        USER32.setForegroundWindow(this.Handle);
                    }), this, EventArgs.Empty);


                    // This first connection carries no credentials, which on a fresh --auth server
                    // with no users is accepted only from the local host.
                    MongoConnectionStringBuilder scsb = new MongoConnectionStringBuilder();
                    scsb.Server = new MongoServerAddress("127.0.0.1");
                    MongoServer server = MongoServer.Create(scsb);
                    server.Connect();
                    // A repl user is added in local with the entered password, as master/slave
                    // replication under --auth logs in with it, then the entered user in zone,
                    // monitor and admin; admin comes last because a user there ends
                    // unauthenticated local access.
                    writeProgress("已经连接上数据库...");
                    //local
                    server.GetDatabase("local").AddUser(new MongoCredentials("repl", ctlMongoDBPasswordTextBox.Text));
                    //zone
                    server.GetDatabase("zone").AddUser(new MongoCredentials(ctlMongoDBUsernameTextBox.Text, ctlMongoDBPasswordTextBox.Text));
                    //monitor
                    server.GetDatabase("monitor").AddUser(new MongoCredentials(ctlMongoDBUsernameTextBox.Text, ctlMongoDBPasswordTextBox.Text));
                    //admin
                    server.GetDatabase("admin").AddUser(new MongoCredentials(ctlMongoDBUsernameTextBox.Text, ctlMongoDBPasswordTextBox.Text));
                    writeProgress("账户设置完毕...");
                    server.Disconnect();
                    // Reconnects as the new user, so an account that cannot log in shows up here
                    // as an exception before the shutdown.
                    scsb.Username = ctlMongoDBUsernameTextBox.Text;
                    scsb.Password = ctlMongoDBPasswordTextBox.Text;
                    server = MongoServer.Create(scsb);
                    server.Connect();
                    writeProgress("重新登录服务器成功...");
                    //连接成功后开启线程,发送关闭数据库的命令
                    System.Threading.Thread th = new System.Threading.Thread(delegate()
                    {
                        try
                        {
                            server.RunAdminCommand("shutdown");
                        }
                        catch
                        {

                        }
                    });
                    th.Start();
                    // Waiting on the process, not the command, makes sure the server has stopped
                    // and released the data folder before the service is registered on it.
                    process_mongod.WaitForExit();
                    server.Disconnect();
                    writeProgress("设置完毕，已经关闭数据库...");
                    // The shutdown thread may still be inside the driver call after the process
                    // exits, so it is aborted here.
                    th.Abort();
                    // Runs only when accounts were created; reusing data leaves the server config
                    // file untouched.
                    saveMongoUserToConfig();
                }

                //--注册服务
                System.Diagnostics.Process process_mongod_install = new System.Diagnostics.Process();
                // A second mongod run with --install registers the mongodb service and exits; the
                // flags add journaling (--dur), --auth, --master and a log beside the executable,
                // for example C:\db\bin\log.txt for C:\db\bin\mongod.exe.
                process_mongod_install.StartInfo.FileName = ctlMongodPathTextBox.Text;
                process_mongod_install.StartInfo.WorkingDirectory = Path.GetDirectoryName(ctlMongodPathTextBox.Text);
                process_mongod_install.StartInfo.Arguments = "--dbpath=\"" + ctlMongoDirPathTextBox.Text + "\"" +
                    " --install --dur --auth --serviceName=mongodb --serviceDisplayName=\"MongoDB Server\"" +
                    " --logpath=\"" + Path.GetDirectoryName(ctlMongodPathTextBox.Text) + "\\log.txt\"" +
                    " --master";
                process_mongod_install.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process_mongod_install.Start();
                writeProgress("注册服务中...");
                process_mongod_install.WaitForExit();

                writeProgress("完成数据库服务的注册...");
                //--启动服务
                ServiceControl sc = new ServiceControl();
                // The name matches --serviceName above and the service Load looks for with
                // ServiceControl.IsExisted.
                sc.StartService("mongodb");

                writeProgress("设置完毕，数据库已经启动...");
                this.Invoke(new EventHandler((sender, args) =>
                {
                    // Install keeps its disabled state; Next becomes the way on to the check page.
                    ctlInstallButton.Text = "完成。点击下一步";
                    ctlNextstepButton.Enabled = true;
                }), this, EventArgs.Empty);


            }
            catch (Exception ex)
            {
                // The temporary mongod would otherwise keep the port and the data folder.
                if (started != null && !started.HasExited) started.Kill();
                // After an error the wizard stays on the install page with Next still disabled, so
                // Previous is the way out.
                MessageBox.Show(this, "错误，\r\n" + ex.ToString(), "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Follows set_th_master except that only the repl account in local is created and the
        /// service is registered as a slave of the entered source.
        /// </summary>
        private void set_th_slave()
        {
            System.Diagnostics.Process started = null;
            try
            {
                if (!ctlNotRemoveFileCheckBox.Checked)
                {
                    System.Diagnostics.Process process_mongod = new System.Diagnostics.Process();
                    process_mongod.StartInfo.FileName = ctlMongodPathTextBox.Text;
                    process_mongod.StartInfo.WorkingDirectory = Path.GetDirectoryName(ctlMongodPathTextBox.Text);
                    process_mongod.StartInfo.Arguments = "--dbpath=\"" + ctlMongoDirPathTextBox.Text + "\"" + " --auth";
                    process_mongod.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process_mongod.Start();
                    started = process_mongod;
                    writeProgress("数据库已经启动...等待5秒后连接");
                    System.Threading.Thread.Sleep(5000);
                    this.Invoke(new EventHandler((sender, args) =>
                    {
                        USER32.setForegroundWindow(this.Handle);
                    }), this, EventArgs.Empty);

                    MongoConnectionStringBuilder scsb = new MongoConnectionStringBuilder();
                    scsb.Server = new MongoServerAddress("127.0.0.1");
                    MongoServer server = MongoServer.Create(scsb);
                    server.Connect();
                    writeProgress("已经连接上数据库...");
                    //local
                    server.GetDatabase("local").AddUser(new MongoCredentials("repl", ctlMongoDBPasswordTextBox.Text));
                    // No login with the entered user follows, since this server gets no such
                    // account; the repl password must match the master's for replication to
                    // authenticate.
                    writeProgress("账户设置完毕...");
                    //连接成功后开启线程,发送关闭数据库的命令
                    System.Threading.Thread th = new System.Threading.Thread(delegate()
                    {
                        try
                        {
                            server.RunAdminCommand("shutdown");
                        }
                        catch
                        {

                        }
                    });
                    th.Start();
                    process_mongod.WaitForExit();
                    server.Disconnect();
                    writeProgress("设置完毕，已经关闭数据库...");
                    th.Abort();
                    saveMongoUserToConfig();
                }

                //--注册服务
                System.Diagnostics.Process process_mongod_install = new System.Diagnostics.Process();
                process_mongod_install.StartInfo.FileName = ctlMongodPathTextBox.Text;
                process_mongod_install.StartInfo.WorkingDirectory = Path.GetDirectoryName(ctlMongodPathTextBox.Text);
                // Double quotes are stripped from the source before it is quoted into --source, so
                // an entry like a"b becomes ab and cannot close the argument early.
                process_mongod_install.StartInfo.Arguments = "--dbpath=\"" + ctlMongoDirPathTextBox.Text + "\"" +
                    " --install --dur --auth --serviceName=mongodb --serviceDisplayName=\"MongoDB Server\"" +
                    " --logpath=\"" + Path.GetDirectoryName(ctlMongodPathTextBox.Text) + "\\log.txt\"" +
                    " --slave --source=\"" + ctlSourceMongoDBTextBox.Text.Replace("\"", "") + "\"";
                process_mongod_install.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process_mongod_install.Start();
                writeProgress("注册服务中...");
                process_mongod_install.WaitForExit();

                writeProgress("完成数据库服务的注册...");
                //--启动服务
                ServiceControl sc = new ServiceControl();
                sc.StartService("mongodb");

                writeProgress("设置完毕，数据库已经启动...");
                this.Invoke(new EventHandler((sender, args) =>
                {
                    ctlInstallButton.Text = "完成。点击下一步";
                    ctlNextstepButton.Enabled = true;
                }), this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                // The temporary mongod would otherwise keep the port and the data folder.
                if (started != null && !started.HasExited) started.Kill();
                MessageBox.Show(this, "错误，\r\n" + ex.ToString(), "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        /// <summary>
        /// Control.Invoke blocks until the label is set on the UI thread, so messages appear in
        /// order and the worker waits for each one.
        /// </summary>
        private void writeProgress(string s)
        {
            this.Invoke(new EventHandler((sender, args) =>
            {
                ctlInstallLogLabel.Text = s;
            }), this, EventArgs.Empty);
        }

        private void saveMongoUserToConfig()
        {
            // A local IniFile that hides the field and targets the server's config under the
            // startup folder instead of InstallInfo.ini.
            IniFile ini = new IniFile(Application.StartupPath + "\\SybetorDNS\\Server\\cookydns.conf");

            ini.WriteInivalue("mongodb", "db_mongodb_username", ctlMongoDBUsernameTextBox.Text);
            ini.WriteInivalue("mongodb", "db_mongodb_password", ctlMongoDBPasswordTextBox.Text);

            // The role comes from the master checkbox at save time; unchecked writes
            // server_setting_type=slave.
            if (ctlIsMasterCheckBox.Checked)
                ini.WriteInivalue("server", "server_setting_type", "master");
            else
                ini.WriteInivalue("server", "server_setting_type", "slave");
        }

        private void MongoDBInstallForm_Load(object sender, EventArgs e)
        {
            // An existing mongodb service ends the wizard at once; otherwise the defaults point
            // under the startup folder and any paths saved in InstallInfo.ini replace them.
            if (!ServiceControl.IsExisted("mongodb"))
            {
                //--设置默认的数据库路径
                string startup_path = Application.StartupPath;
                ctlMongodPathTextBox.Text = startup_path + "\\SybetorDNS\\MongoDB\\bin\\mongod.exe";
                ctlMongoDirPathTextBox.Text = startup_path + "\\SybetorDNS\\MongoDB\\data";
                string mongod = ini.ReadInivalue("mongodb", "mongod");
                string mongodir = ini.ReadInivalue("mongodb", "mongodir");
                // An empty or missing saved value keeps the default.
                if (!string.IsNullOrEmpty(mongod)) ctlMongodPathTextBox.Text = mongod;
                if (!string.IsNullOrEmpty(mongodir)) ctlMongoDirPathTextBox.Text = mongodir;
            }
            else
            {
                MessageBox.Show("本机已经安装了Mongodb数据库服务器，请先删除，在进行此向导。", "OK", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
            }
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 4 is the last page, where Next closes the form, so the caption changes to
            // match.
            if (tabControl1.SelectedIndex == 4) ctlNextstepButton.Text = "完成设置";
        }

        private void ctlNotRemoveFileCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Reusing data disables panel2, which holds the user, password, master and source
            // controls, so none of them can be edited.
            if (ctlNotRemoveFileCheckBox.Checked)
            {
                panel2.Enabled = false;
                ctlSourceMongoDBTextBox.Enabled = !ctlIsMasterCheckBox.Checked;
            }
            else
            {
                panel2.Enabled = true;
                ctlSourceMongoDBTextBox.Enabled = ctlIsMasterCheckBox.Checked;
            }
            // This call sets the source box's Enabled to the opposite of the master checkbox,
            // replacing what either branch above set, and clears the source when master is
            // checked.
            ctlIsMasterCheckBox_CheckedChanged(sender, e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Pages are added in wizard order 7, 3, 4, 5, 6; the username box is read-only with
        /// "zone", the master checkbox starts checked and the source box starts disabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl1 = new TabControl();
            this.tabPage7 = new TabPage();
            this.label12 = new Label();
            this.label3 = new Label();
            this.label2 = new Label();
            this.ctlSelectDirButton = new Button();
            this.ctlMongoDirPathTextBox = new TextBox();
            this.ctlSelectMongodButton = new Button();
            this.ctlMongodPathTextBox = new TextBox();
            this.tabPage3 = new TabPage();
            this.panel2 = new Panel();
            this.label8 = new Label();
            this.ctlMongoDBUsernameTextBox = new TextBox();
            this.ctlMongoDBPasswordTextBox = new TextBox();
            this.label4 = new Label();
            this.ctlSourceMongoDBTextBox = new TextBox();
            this.ctlIsMasterCheckBox = new CheckBox();
            this.label9 = new Label();
            this.label11 = new Label();
            this.label10 = new Label();
            this.ctlNotRemoveFileCheckBox = new CheckBox();
            this.label7 = new Label();
            this.tabPage4 = new TabPage();
            this.ctlInstallLogLabel = new Label();
            this.ctlInstallButton = new Button();
            this.tabPage5 = new TabPage();
            this.label1 = new Label();
            this.tabPage6 = new TabPage();
            this.label6 = new Label();
            this.ctlNextstepButton = new Button();
            this.ctlPervstepButton = new Button();
            this.label5 = new Label();
            this.panel1 = new Panel();
            this.tabControl1.SuspendLayout();
            this.tabPage7.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.panel2.SuspendLayout();
            this.tabPage4.SuspendLayout();
            this.tabPage5.SuspendLayout();
            this.tabPage6.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Appearance = TabAppearance.Buttons;
            this.tabControl1.Controls.Add(this.tabPage7);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Controls.Add(this.tabPage4);
            this.tabControl1.Controls.Add(this.tabPage5);
            this.tabControl1.Controls.Add(this.tabPage6);
            this.tabControl1.Dock = DockStyle.Top;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(624, 317);
            this.tabControl1.TabIndex = 0;
            this.tabControl1.SelectedIndexChanged += new EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // tabPage7
            // 
            this.tabPage7.Controls.Add(this.label12);
            this.tabPage7.Controls.Add(this.label3);
            this.tabPage7.Controls.Add(this.label2);
            this.tabPage7.Controls.Add(this.ctlSelectDirButton);
            this.tabPage7.Controls.Add(this.ctlMongoDirPathTextBox);
            this.tabPage7.Controls.Add(this.ctlSelectMongodButton);
            this.tabPage7.Controls.Add(this.ctlMongodPathTextBox);
            this.tabPage7.Location = new System.Drawing.Point(4, 25);
            this.tabPage7.Name = "tabPage7";
            this.tabPage7.Padding = new Padding(3);
            this.tabPage7.Size = new System.Drawing.Size(616, 288);
            this.tabPage7.TabIndex = 6;
            this.tabPage7.Text = "设置路径";
            this.tabPage7.UseVisualStyleBackColor = true;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Font = new System.Drawing.Font("黑体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label12.Location = new System.Drawing.Point(8, 3);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(189, 19);
            this.label12.TabIndex = 27;
            this.label12.Text = "数据库文件路径设定";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(43, 128);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(137, 12);
            this.label3.TabIndex = 5;
            this.label3.Text = "需要指定的数据库的路径";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(79, 80);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(101, 12);
            this.label2.TabIndex = 4;
            this.label2.Text = "mongod.exe的路径";
            // 
            // ctlSelectDirButton
            // 
            this.ctlSelectDirButton.Location = new System.Drawing.Point(496, 123);
            this.ctlSelectDirButton.Name = "ctlSelectDirButton";
            this.ctlSelectDirButton.Size = new System.Drawing.Size(55, 23);
            this.ctlSelectDirButton.TabIndex = 3;
            this.ctlSelectDirButton.Text = "...(&D)";
            this.ctlSelectDirButton.UseVisualStyleBackColor = true;
            this.ctlSelectDirButton.Click += new EventHandler(this.ctlSelectDirButton_Click);
            // 
            // ctlMongoDirPathTextBox
            // 
            this.ctlMongoDirPathTextBox.Location = new System.Drawing.Point(186, 123);
            this.ctlMongoDirPathTextBox.Name = "ctlMongoDirPathTextBox";
            this.ctlMongoDirPathTextBox.Size = new System.Drawing.Size(304, 21);
            this.ctlMongoDirPathTextBox.TabIndex = 2;
            // 
            // ctlSelectMongodButton
            // 
            this.ctlSelectMongodButton.Location = new System.Drawing.Point(496, 75);
            this.ctlSelectMongodButton.Name = "ctlSelectMongodButton";
            this.ctlSelectMongodButton.Size = new System.Drawing.Size(55, 23);
            this.ctlSelectMongodButton.TabIndex = 1;
            this.ctlSelectMongodButton.Text = "...(&B)";
            this.ctlSelectMongodButton.UseVisualStyleBackColor = true;
            this.ctlSelectMongodButton.Click += new EventHandler(this.ctlSelectMongodButton_Click);
            // 
            // ctlMongodPathTextBox
            // 
            this.ctlMongodPathTextBox.Location = new System.Drawing.Point(186, 77);
            this.ctlMongodPathTextBox.Name = "ctlMongodPathTextBox";
            this.ctlMongodPathTextBox.Size = new System.Drawing.Size(304, 21);
            this.ctlMongodPathTextBox.TabIndex = 0;
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.panel2);
            this.tabPage3.Controls.Add(this.ctlNotRemoveFileCheckBox);
            this.tabPage3.Controls.Add(this.label7);
            this.tabPage3.Location = new System.Drawing.Point(4, 25);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new Padding(3);
            this.tabPage3.Size = new System.Drawing.Size(616, 288);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "设置数据库账户";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.label8);
            this.panel2.Controls.Add(this.ctlMongoDBUsernameTextBox);
            this.panel2.Controls.Add(this.ctlMongoDBPasswordTextBox);
            this.panel2.Controls.Add(this.label4);
            this.panel2.Controls.Add(this.ctlSourceMongoDBTextBox);
            this.panel2.Controls.Add(this.ctlIsMasterCheckBox);
            this.panel2.Controls.Add(this.label9);
            this.panel2.Controls.Add(this.label11);
            this.panel2.Controls.Add(this.label10);
            this.panel2.Location = new System.Drawing.Point(36, 68);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(523, 185);
            this.panel2.TabIndex = 28;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(61, 6);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(41, 12);
            this.label8.TabIndex = 18;
            this.label8.Text = "用户名";
            // 
            // ctlMongoDBUsernameTextBox
            // 
            this.ctlMongoDBUsernameTextBox.Location = new System.Drawing.Point(124, 3);
            this.ctlMongoDBUsernameTextBox.Name = "ctlMongoDBUsernameTextBox";
            this.ctlMongoDBUsernameTextBox.ReadOnly = true;
            this.ctlMongoDBUsernameTextBox.Size = new System.Drawing.Size(299, 21);
            this.ctlMongoDBUsernameTextBox.TabIndex = 17;
            this.ctlMongoDBUsernameTextBox.Text = "zone";
            // 
            // ctlMongoDBPasswordTextBox
            // 
            this.ctlMongoDBPasswordTextBox.Location = new System.Drawing.Point(124, 43);
            this.ctlMongoDBPasswordTextBox.Name = "ctlMongoDBPasswordTextBox";
            this.ctlMongoDBPasswordTextBox.Size = new System.Drawing.Size(299, 21);
            this.ctlMongoDBPasswordTextBox.TabIndex = 19;
            this.ctlMongoDBPasswordTextBox.MouseDoubleClick += new MouseEventHandler(this.ctlMongoDBPasswordTextBox_MouseDoubleClick);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.ForeColor = System.Drawing.SystemColors.ButtonShadow;
            this.label4.Location = new System.Drawing.Point(262, 67);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(161, 12);
            this.label4.TabIndex = 25;
            this.label4.Text = "双击文本框随机生成一个密码";
            // 
            // ctlSourceMongoDBTextBox
            // 
            this.ctlSourceMongoDBTextBox.Enabled = false;
            this.ctlSourceMongoDBTextBox.Location = new System.Drawing.Point(124, 109);
            this.ctlSourceMongoDBTextBox.Name = "ctlSourceMongoDBTextBox";
            this.ctlSourceMongoDBTextBox.Size = new System.Drawing.Size(299, 21);
            this.ctlSourceMongoDBTextBox.TabIndex = 20;
            // 
            // ctlIsMasterCheckBox
            // 
            this.ctlIsMasterCheckBox.AutoSize = true;
            this.ctlIsMasterCheckBox.Checked = true;
            this.ctlIsMasterCheckBox.CheckState = CheckState.Checked;
            this.ctlIsMasterCheckBox.Location = new System.Drawing.Point(124, 79);
            this.ctlIsMasterCheckBox.Name = "ctlIsMasterCheckBox";
            this.ctlIsMasterCheckBox.Size = new System.Drawing.Size(114, 16);
            this.ctlIsMasterCheckBox.TabIndex = 24;
            this.ctlIsMasterCheckBox.Text = "本机主DNS服务器";
            this.ctlIsMasterCheckBox.UseVisualStyleBackColor = true;
            this.ctlIsMasterCheckBox.CheckedChanged += new EventHandler(this.ctlIsMasterCheckBox_CheckedChanged);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(61, 46);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(29, 12);
            this.label9.TabIndex = 21;
            this.label9.Text = "密码";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.ForeColor = System.Drawing.SystemColors.AppWorkspace;
            this.label11.Location = new System.Drawing.Point(122, 133);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(347, 12);
            this.label11.TabIndex = 23;
            this.label11.Text = "主服务器只用于从主服务器复制数据库并且本服务器是辅DNS使用";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(61, 111);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(53, 12);
            this.label10.TabIndex = 22;
            this.label10.Text = "主服务器";
            // 
            // ctlNotRemoveFileCheckBox
            // 
            this.ctlNotRemoveFileCheckBox.AutoSize = true;
            this.ctlNotRemoveFileCheckBox.Location = new System.Drawing.Point(137, 46);
            this.ctlNotRemoveFileCheckBox.Name = "ctlNotRemoveFileCheckBox";
            this.ctlNotRemoveFileCheckBox.Size = new System.Drawing.Size(336, 16);
            this.ctlNotRemoveFileCheckBox.TabIndex = 27;
            this.ctlNotRemoveFileCheckBox.Text = "使用已有的数据，不尝试空数据库文件夹和设置账户信息。";
            this.ctlNotRemoveFileCheckBox.UseVisualStyleBackColor = true;
            this.ctlNotRemoveFileCheckBox.CheckedChanged += new EventHandler(this.ctlNotRemoveFileCheckBox_CheckedChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("黑体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label7.Location = new System.Drawing.Point(8, 3);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(149, 19);
            this.label7.TabIndex = 26;
            this.label7.Text = "数据库帐号设定";
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.ctlInstallLogLabel);
            this.tabPage4.Controls.Add(this.ctlInstallButton);
            this.tabPage4.Location = new System.Drawing.Point(4, 25);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Padding = new Padding(3);
            this.tabPage4.Size = new System.Drawing.Size(616, 288);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "注册安装数据库";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // ctlInstallLogLabel
            // 
            this.ctlInstallLogLabel.AutoSize = true;
            this.ctlInstallLogLabel.Font = new System.Drawing.Font("黑体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.ctlInstallLogLabel.Location = new System.Drawing.Point(134, 188);
            this.ctlInstallLogLabel.Name = "ctlInstallLogLabel";
            this.ctlInstallLogLabel.Size = new System.Drawing.Size(120, 16);
            this.ctlInstallLogLabel.TabIndex = 3;
            this.ctlInstallLogLabel.Text = "请点击执行安装";
            // 
            // ctlInstallButton
            // 
            this.ctlInstallButton.Location = new System.Drawing.Point(137, 93);
            this.ctlInstallButton.Name = "ctlInstallButton";
            this.ctlInstallButton.Size = new System.Drawing.Size(151, 59);
            this.ctlInstallButton.TabIndex = 2;
            this.ctlInstallButton.Text = "点击开始执行安装";
            this.ctlInstallButton.UseVisualStyleBackColor = true;
            this.ctlInstallButton.Click += new EventHandler(this.ctlInstallButton_Click);
            // 
            // tabPage5
            // 
            this.tabPage5.Controls.Add(this.label1);
            this.tabPage5.Location = new System.Drawing.Point(4, 25);
            this.tabPage5.Name = "tabPage5";
            this.tabPage5.Padding = new Padding(3);
            this.tabPage5.Size = new System.Drawing.Size(616, 288);
            this.tabPage5.TabIndex = 4;
            this.tabPage5.Text = "检查安装结果";
            this.tabPage5.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(275, 139);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(77, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "请点击下一步";
            // 
            // tabPage6
            // 
            this.tabPage6.Controls.Add(this.label6);
            this.tabPage6.Location = new System.Drawing.Point(4, 25);
            this.tabPage6.Name = "tabPage6";
            this.tabPage6.Padding = new Padding(3);
            this.tabPage6.Size = new System.Drawing.Size(616, 288);
            this.tabPage6.TabIndex = 5;
            this.tabPage6.Text = "完成";
            this.tabPage6.UseVisualStyleBackColor = true;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(243, 132);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(149, 12);
            this.label6.TabIndex = 0;
            this.label6.Text = "已经完成，请关闭本窗口。";
            // 
            // ctlNextstepButton
            // 
            this.ctlNextstepButton.Location = new System.Drawing.Point(497, 323);
            this.ctlNextstepButton.Name = "ctlNextstepButton";
            this.ctlNextstepButton.Size = new System.Drawing.Size(115, 31);
            this.ctlNextstepButton.TabIndex = 1;
            this.ctlNextstepButton.Text = "下一步 ->";
            this.ctlNextstepButton.UseVisualStyleBackColor = true;
            this.ctlNextstepButton.Click += new EventHandler(this.ctlNextstepButton_Click);
            // 
            // ctlPervstepButton
            // 
            this.ctlPervstepButton.Location = new System.Drawing.Point(415, 323);
            this.ctlPervstepButton.Name = "ctlPervstepButton";
            this.ctlPervstepButton.Size = new System.Drawing.Size(79, 31);
            this.ctlPervstepButton.TabIndex = 2;
            this.ctlPervstepButton.Text = "<- 上一步";
            this.ctlPervstepButton.UseVisualStyleBackColor = true;
            this.ctlPervstepButton.Click += new EventHandler(this.ctlPervstepButton_Click);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.label5.Location = new System.Drawing.Point(139, 327);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(257, 24);
            this.label5.TabIndex = 3;
            this.label5.Text = "整个过程中的参数和密码您不需要特意的去记住\r\n会被自动保存到CookyDNS/InstallInfo.ini中。";
            // 
            // panel1
            // 
            this.panel1.Location = new System.Drawing.Point(2, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(563, 23);
            this.panel1.TabIndex = 4;
            // 
            // MongoDBInstallForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(624, 360);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.ctlPervstepButton);
            this.Controls.Add(this.ctlNextstepButton);
            this.Controls.Add(this.tabControl1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MongoDBInstallForm";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "MongoDB安装和配置向导";
            this.Load += new EventHandler(this.MongoDBInstallForm_Load);
            this.tabControl1.ResumeLayout(false);
            this.tabPage7.ResumeLayout(false);
            this.tabPage7.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.tabPage4.ResumeLayout(false);
            this.tabPage4.PerformLayout();
            this.tabPage5.ResumeLayout(false);
            this.tabPage5.PerformLayout();
            this.tabPage6.ResumeLayout(false);
            this.tabPage6.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
