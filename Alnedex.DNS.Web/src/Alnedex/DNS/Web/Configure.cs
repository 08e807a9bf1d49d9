/*
 * Reads name=value settings from the file named by the configureFile app setting into public
 * static fields. It then passes the database settings to ControlCore.DataAccessInfo and loads the
 * license and the shared and local configs. The parsed collection is cached in parameters, so the
 * file is read once per process. Optionally, a background thread fetches version numbers over
 * HTTPS into WebManagerVersion and DNSServerVersion, and UpdateInfoInitOK reports whether that
 * fetch completed.
 */
using MongoDB.Bson;
using Alnedex.Threading;
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml;

namespace Alnedex.DNS.Web
{
    public class Configure
    {
        public static readonly string CurrentVersion = "11";

        /// <summary>
        /// 数据库服务器地址
        /// </summary>
        public static string db_mongodb_server;
        /// <summary>
        /// 数据库
        /// </summary>
        public static string db_mongodb_database;
        /// <summary>
        /// 数据库用户名
        /// </summary>
        public static string db_mongodb_username;
        /// <summary>
        /// 数据库用户密码
        /// </summary>
        public static string db_mongodb_password;
        /// <summary>
        /// 监视器数据库
        /// </summary>
        public static string db_mongodb_monitor_database;

        /// <summary>
        /// 服务器类型
        /// </summary>
        public static string server_setting_type;
        /// <summary>
        /// 服务器上级DNS
        /// </summary>
        public static string server_setting_forwarders;
        /// <summary>
        /// 服务器转发DNS
        /// </summary>
        public static string server_setting_forwarding;
        /// <summary>
        /// 服务器UDP最大数据包
        /// </summary>
        public static string server_setting_max_udp_packet;

        /// <summary>
        /// 服务器启用UDP
        /// </summary>
        public static string server_net_udp;
        /// <summary>
        /// 服务器启用TCP
        /// </summary>
        public static string server_net_tcp;
        /// <summary>
        /// 服务器绑定IP
        /// </summary>
        public static string server_net_bindip;
        /// <summary>
        /// 服务器绑定端口
        /// </summary>
        public static string server_net_port;

        /// <summary>
        /// 外部接口
        /// </summary>
        public static string webapi;

        /// <summary>
        /// 参数集合
        /// </summary>
        public static NameValueCollection parameters = null;

        /// <summary>
        /// Filled only by the background version fetch; null until a fetch succeeds, and kept from
        /// the last success if a later fetch fails.
        /// </summary>
        private static string _webManagerVersion;
        public static string WebManagerVersion { get => _webManagerVersion; private set => _webManagerVersion = value; }

        private static string _dNSServerVersion;
        public static string DNSServerVersion { get => _dNSServerVersion; private set => _dNSServerVersion = value; }


        private static bool ok;
        public static bool UpdateInfoInitOK { get => ok; private set => ok = value; }



        /// <summary>
        /// The synchronous load finishes first, so the fetch thread starts only after the config,
        /// database info and license are in place; the call returns without waiting for the fetch.
        /// </summary>
        public static void loadConfigureFile(bool validationUpdateInfo)
        {
            loadConfigureFile();

            if (validationUpdateInfo) Threads.ExecAsync(new ThreadStart(_th_getUpdateInfo), null);
        }
        /// <summary>
        /// 加载配置文件内容
        /// </summary>
        public static void loadConfigureFile()
        {
            // Installs a process-wide HTTPS certificate check that also governs the update
            // download below, replacing any callback set elsewhere on each call.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);

            // Parsing happens only when nothing is cached, so a second call reuses the first parse
            // and does not see edits to the file.
            if (parameters == null)
            {
                string[] linesConfig = File.ReadAllLines(ConfigurationManager.AppSettings["configureFile"]);
                parameters = SmString.AnalyzeNameValue(linesConfig, "=", "");
            }


            #region 颁发内存变量
            db_mongodb_server = parameters["db_mongodb_server"];
            db_mongodb_database = parameters["db_mongodb_database"];
            db_mongodb_monitor_database = parameters["db_mongodb_monitor_database"];
            db_mongodb_username = parameters["db_mongodb_username"];
            db_mongodb_password = parameters["db_mongodb_password"];
            server_setting_type = parameters["server_setting_type"];
            server_setting_forwarders = parameters["server_setting_forwarders"];
            server_setting_forwarding = parameters["server_setting_forwarding"];
            server_setting_max_udp_packet = parameters["server_setting_max_udp_packet"];
            server_net_udp = parameters["server_net_udp"];
            server_net_tcp = parameters["server_net_tcp"];
            // The bind address and port come from the keys server_setting_bindip and
            // server_setting_port, not server_net_*.
            server_net_bindip = parameters["server_setting_bindip"];
            server_net_port = parameters["server_setting_port"];

            webapi = parameters["webapi"];
            #endregion

            // Must run after the fields above are set, because it copies the MongoDB values from
            // them.
            InitDataAccessInfo();

            ControlCore.License.ReadLicense();
            ControlCore.SharedConfig.LoadConfig();
            // Errors from the local config are swallowed so loading still completes, while
            // failures in the license or shared config propagate to the caller.
            try { ControlCore.Config.LoadConfig(); } catch { }

        }

        /// <summary>
        /// MySQL settings come from the MySql connection string in app settings, split by
        /// MySqlConnectionStringBuilder; MongoDB settings come from the file fields.
        /// </summary>
        private static void InitDataAccessInfo()
        {
            MySql.Data.MySqlClient.MySqlConnectionStringBuilder mssb = new MySql.Data.MySqlClient.MySqlConnectionStringBuilder(ConfigurationManager.AppSettings["MySql"]);

            ControlCore.DataAccessInfo.MySql_Server = mssb.Server;
            ControlCore.DataAccessInfo.MySql_UID = mssb.UserID;
            ControlCore.DataAccessInfo.MySql_Pwd = mssb.Password;
            ControlCore.DataAccessInfo.MySql_Database = mssb.Database;
            ControlCore.DataAccessInfo.MongoDB_database = db_mongodb_database;
            ControlCore.DataAccessInfo.MongoDB_monitor_database = db_mongodb_monitor_database;

            ControlCore.DataAccessInfo.MongoDB_username = db_mongodb_username;
            ControlCore.DataAccessInfo.MongoDB_password = db_mongodb_password;
            ControlCore.DataAccessInfo.MongoDB_server = db_mongodb_server;
            ControlCore.DataAccessInfo.HashString = SysHelper.getConfigAppSetting("hashString");

        }

        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // Accepts a certificate only when no policy errors were reported, such as a name
            // mismatch or an untrusted chain.
            return errors == SslPolicyErrors.None;
        }



        private static void _th_getUpdateInfo()
        {
            // Cleared first so readers see false while the download is under way.
            UpdateInfoInitOK = false;

            using (WebClient wc = new WebClient())
            {
                try
                {
                    wc.Encoding = Encoding.UTF8;
                    string s = wc.DownloadString("https://updates.example/getsoftversion:cookydns");
                    XmlDocument xd = new XmlDocument();
                    xd.LoadXml(s);
                    // Expects a SybetorDNS root with Version/WebManager and Version/DNSServer
                    // children; a missing element causes a null reference that the catch absorbs,
                    // leaving UpdateInfoInitOK false.
                    WebManagerVersion = xd["SybetorDNS"]["Version"]["WebManager"].InnerText;
                    DNSServerVersion = xd["SybetorDNS"]["Version"]["DNSServer"].InnerText;

                    UpdateInfoInitOK = true;
                }
                catch { }
            }
        }
    }
}
