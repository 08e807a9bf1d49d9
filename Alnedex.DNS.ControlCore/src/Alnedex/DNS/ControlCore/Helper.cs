/*
 * Collects static helpers for the control core: trailing-dot formatting for DNS names, finding the
 * registrable domain from a TLD list, string encryption keyed by DataAccessInfo.HashString, a UDP
 * command sent to each configured DNS server, SMTP mail built from Config, and text mappings for
 * record types and states. getTopLevelDomain(tlds, fqdn) chains getTopLevel into the string
 * overload. SendMail reads Config's static SMTP fields, so Config.LoadConfig should have run
 * first.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Data;
using System.Net.Mail;

namespace Alnedex.DNS.ControlCore
{
    public class Helper
    {
        /// <summary>
        /// 增加DNS解析主机记录的尾部的.
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        public static string GetFQDN(string hostString)
        {
            // Every "@." is removed, but the trailing-dot test looks at the original string. So
            // "@.example.com" becomes "example.com.", while "@." alone becomes "" because the
            // original already ends in a dot. An empty input throws IndexOutOfRangeException.
            string host = hostString.Replace("@.", "");
            if (hostString[hostString.Length - 1] != char.Parse(".")) host += ".";
            return host;
        }

        /// <summary>
        /// 加密字符串
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string Encrypt(string source)
        {
            // A new encrypter is built and disposed on each call; Encrypt and Decrypt both take
            // their key from DataAccessInfo.HashString.
            using(Alnedex.Security.CSEncrypt encrypter = new Alnedex.Security.CSEncrypt(DataAccessInfo.HashString))
            {
                return encrypter.Encrypt(source);
            }
        }
        public static string Decrypt(string secert)
        {
            using (Alnedex.Security.CSEncrypt encrypter = new Alnedex.Security.CSEncrypt(DataAccessInfo.HashString))
            {
                return encrypter.Decrypt(secert);
            }
        }

        /// <summary>
        /// 排序TLD，生成顶级域名（Top Level）
        /// </summary>
        /// <param name="tlds"></param>
        /// <param name="fqdn"></param>
        /// <returns></returns>
        public static string getTopLevel(string[] tlds, string fqdn)
        {
            string tld = "";
            if (string.IsNullOrEmpty(fqdn)) return "";
            // RemoveEmptyEntries drops the empty label after a trailing dot, so "example.com."
            // still matches a "com" entry label by label.
            string[] fqdn_parts = fqdn.Split(new String[] { "." }, StringSplitOptions.RemoveEmptyEntries);
            int level = 0;
            foreach (string _tld in tlds)
            {
                // An entry equal to the whole fqdn string returns at once, before any longer match
                // is considered.
                if (_tld == fqdn) return _tld;
                bool isThis = true;
                string[] _tld_parts = _tld.Split(new String[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < _tld_parts.Length; i++)
                {
                    // Checking the length first keeps the index into fqdn_parts from going
                    // negative.
                    if (fqdn_parts.Length < _tld_parts.Length)
                    {
                        // 不可能是高级域名。
                        isThis = false;
                    }
                    else if (fqdn_parts[fqdn_parts.Length - i - 1] != _tld_parts[_tld_parts.Length - i - 1])
                    {
                        isThis = false;
                    }
                }
                // The strict comparison keeps the first entry among equally long matches; with no
                // match at all the result stays "".
                if (isThis && level < _tld_parts.Length)
                {
                    level = _tld_parts.Length;
                    tld = _tld;
                }
            }
            return tld;
        }

        /// <summary>
        /// 取即顶域名之上级域名
        /// </summary>
        /// <param name="topLevel"></param>
        /// <param name="fullDomain"></param>
        /// <returns></returns>
        public static string getTopLevelDomain(string tld, string fqdn)
        {
            if (tld == "" || fqdn.Length <= tld.Length) return "";
            string[] holdlevel = fqdn.Substring(0, fqdn.Length - tld.Length).Split(new String[] { "." }, StringSplitOptions.RemoveEmptyEntries);
            return holdlevel[holdlevel.Length - 1] + "." + tld;
        }

        /// <summary>
        /// 获取根据TLDS资料库中的域名，得出顶级域名。
        /// </summary>
        /// <param name="tlds">TLDS的域名列表</param>
        /// <param name="fqdn">完全域名（查询用）</param>
        /// <returns></returns>
        public static string getTopLevelDomain(string[] tlds, string fqdn)
        {
            // When fqdn is itself a listed entry, getTopLevel returns it unchanged, and the length
            // test in the other overload then yields "".
            string topLevel = getTopLevel(tlds, fqdn);
            return getTopLevelDomain(topLevel, fqdn);
        }

        /// <summary>
        /// DateTime快速转换到MySql兼容字符串
        /// </summary>
        /// <param name="datetime"></param>
        /// <returns></returns>
        public static string GetMySqlDateTime(DateTime datetime)
        {
            // HH gives 24-hour hours, so 2 PM is written as 14.
            return datetime.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// 判断是否一个域名的尾标是点。
        /// </summary>
        /// <param name="domain"></param>
        /// <returns></returns>
        public static string FQDNFormat(string domain)
        {
            // A dot is appended only when missing, so repeating the call leaves the result
            // unchanged. An empty string throws IndexOutOfRangeException.
            if (domain[domain.Length - 1] != char.Parse(".")) domain += ".";
            return domain;
        }

        /// <summary>
        /// 发送一个指令到所有的DNS服务器。
        /// </summary>
        /// <param name="command"></param>
        public static void SendCommandToAllServer(string command)
        {
            using (LogicControl control = new LogicControl())
            {
                // Entries that do not parse as an IP address are skipped without notice.
                string[] dnsIPList = control.GetDNSIPList();
                foreach (string dnsIP in dnsIPList)
                {
                    IPAddress ipAddress = null;
                    if (IPAddress.TryParse(dnsIP, out ipAddress))
                    {
                        try
                        {
                            // The socket is IPv4 only, so an IPv6 entry fails at SendTo and is
                            // swallowed by the outer catch, like any other send error.
                            Socket sendSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                            // The IOControl call sits in its own try so that a platform refusing
                            // it does not stop the send.
                            try
                            {
                                uint IOC_IN = 0x80000000;
                                uint IOC_VENDOR = 0x18000000;
                                uint SIO_UDP_CONNRESET = IOC_IN | IOC_VENDOR | 12;
                                sendSocket.IOControl((int)SIO_UDP_CONNRESET, new Byte[] { Convert.ToByte(false) }, null);
                                sendSocket.ReceiveTimeout = 2000;
                            }
                            catch { }

                            // Commands always go to UDP port 53 of each address, and no reply is
                            // read, so delivery is not confirmed.
                            EndPoint remoteEP = new IPEndPoint(ipAddress, 53);
                            
                            byte[] cmd_byte = Encoding.UTF8.GetBytes(command);

                            // The payload is three zero bytes followed by the UTF-8 command, so a
                            // 6-byte command becomes a 9-byte datagram.
                            byte[] sendbuffer = new byte[cmd_byte.Length + 3];
                            Array.Copy(cmd_byte, 0, sendbuffer, 3, cmd_byte.Length);

                            sendSocket.SendTo(sendbuffer, remoteEP);
                            sendSocket.Close();
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// 邮件
        /// </summary>
        /// <param name="to"></param>
        /// <param name="subject"></param>
        /// <param name="body"></param>
        /// <param name="isHtml"></param>
        /// <returns></returns>
        public static string SendMail(string to, string subject, string body, bool isHtml = false)
        {
            // Failures are returned as text instead of thrown: the result is "success." or "error,
            // " plus the exception message. With Config's empty defaults, building the sender
            // address throws and comes back this way.
            try
            {
                using SmtpClient smtp = new SmtpClient(Config.Smtp_Host);
                smtp.EnableSsl = Config.Smtp_EnableTls;
                NetworkCredential NetworkCred = new NetworkCredential(Config.Smtp_User, Config.Smtp_Password);
                smtp.Credentials = NetworkCred;

                using MailMessage mailMessage = new MailMessage(new MailAddress(Config.Smtp_From, Config.Smtp_Name), new MailAddress(to));
                mailMessage.Subject = subject;
                mailMessage.Body = body;
                mailMessage.IsBodyHtml = isHtml;
                smtp.Send(mailMessage);
                return "success.";
            }
            catch (Exception err)
            {
                return "error, " + err.Message;
            }
        }

        /// <summary>
        /// 验证是否为IDN域名
        /// </summary>
        /// <param name="domain"></param>
        /// <returns></returns>
        public static bool IsIDN(string domain)
        {
            // Any character above 127 counts, so an ASCII form beginning with "xn--" returns
            // false.
            foreach (Char c in domain)
            {
                if (c > 127) return true;
            }
            return false;
        }

        public class TextAndField
        {
            public static string DOMAIN_TYPE_TO_STRING(DNS_TYPE type)
            {
                // Known types map to their record names; any other value falls back to the enum's
                // own name through ToString.
                switch (type)
                {
                    case DNS_TYPE.TYPE_A: return "A";
                    case DNS_TYPE.TYPE_CNAME: return "CNAME";
                    case DNS_TYPE.TYPE_NS: return "NS";
                    case DNS_TYPE.TYPE_MX: return "MX";
                    case DNS_TYPE.TYPE_TXT: return "TXT";
                    case DNS_TYPE.TYPE_SOA: return "SOA";
                    case DNS_TYPE.TYPE_AAAA: return "AAAA";
                    case DNS_TYPE.TYPE_URL: return "URL";
                }
                return type.ToString();
            }

            public static DNS_TYPE STRING_TO_DOMAIN_TYPE(string type)
            {
                // Matching ignores case through ToLower, so "Aaaa" gives TYPE_AAAA. Unknown text
                // gives TYPE_NULL, and a null argument throws NullReferenceException.
                switch (type.ToLower())
                {
                    case "a": return DNS_TYPE.TYPE_A;
                    case "cname": return DNS_TYPE.TYPE_CNAME;
                    case "ns": return DNS_TYPE.TYPE_NS;
                    case "mx": return DNS_TYPE.TYPE_MX;
                    case "txt": return DNS_TYPE.TYPE_TXT;
                    case "soa": return DNS_TYPE.TYPE_SOA;
                    case "aaaa": return DNS_TYPE.TYPE_AAAA;
                    case "url": return DNS_TYPE.TYPE_URL;
                }
                return DNS_TYPE.TYPE_NULL;
            }

            public static string DOMAIN_STATE_TO_TEXT(DOMAIN_STATE domainState)
            {
                switch (domainState)
                {
                    case DOMAIN_STATE.ENABLED: return "正常";
                    case DOMAIN_STATE.DISABLED: return "禁用";
                    case DOMAIN_STATE.ADMIN_DISABLE: return "*禁用*";
                }
                return "不存在";
            }
            public static string DOMAIN_MONITORSTATE_TO_TEXT(string monitorState)
            {
                // Both null and empty mean not monitored; any other value is shown unchanged.
                switch (monitorState)
                {
                    case null:
                    case "": return "未监控";
                }
                return monitorState;
            }

            public static string STATECODE_TO_STRING(STATECODE state)
            {
                // Unlisted codes fall back to the enum name.
                switch (state)
                {
                    case STATECODE.CONFLICT: return "冲突或者已经存在";
                    case STATECODE.SOFT_LIMIT: return "软件授权限制";
                    case STATECODE.PARAM_ERROR: return "参数错误";
                    case STATECODE.ERROR: return "一般错误";
                    case STATECODE.PERMISSION_REJECT: return "权限限制";
                    case STATECODE.NOT_LOGIN: return "未登录";
                    case STATECODE.UNKNOWN: return "未知的";
                    case STATECODE.SUCCESS: return "成功";
                    case STATECODE.MULTI_SUCCESS: return "成功，多行响应";
                    case STATECODE.USER_LIMIT: return "用户或者等级限制";
                }
                return state.ToString();
            }
        }
    }
}
