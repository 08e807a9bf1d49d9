/*
 * Static helpers for the DNS web pages cover config lookup, admin and browser checks, the site
 * root URL, a monitoring gate and an outbound install notice. Three variants check that a user
 * owns a domain, given either a domain name or a record id. A record id is first resolved to its
 * domain through the records collection in MongoDB, and ownership is then checked in MySQL. The
 * variants differ in how they report failure: a StateFlag with a message, HTML text followed by
 * ending the response, or a StateFlag with short API messages.
 */
using System;
using System.Linq;
using Alnedex.Web;
using System.Configuration;
using Alnedex.DNS.ControlCore.Data;
using Alnedex.DNS.ControlCore;
using System.Net.Mail;
using Alnedex;
using System.Security.Cryptography;
using Alnedex.Data.SqlClient;

namespace Alnedex.DNS.Web
{
    public class SysHelper:Alnedex.DNS.ControlCore.Helper
    {
        public static string getConfigAppSetting(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
        /// <summary>
        /// Levels above 9 count as admin, so 10 passes and 9 does not; a null session throws.
        /// </summary>
        public static bool IsAdmin(UserSession us)
        {
            return us.UserLevel > 9;
        }
        /// <summary>
        /// Sends action, the current request's referrer and message as query values in a GET, then
        /// logs the response text through LogicControl.WriteServerMessage. If anything throws,
        /// including a missing HttpContext.Current, the exception text is logged instead and the
        /// caller continues.
        /// </summary>
        public static void Notify(string action, string message)
        {
            using (global::LogicControl lc = new global::LogicControl())
            {
                using (System.Net.WebClient wc = new System.Net.WebClient())
                {
                    try
                    {
                        wc.Encoding = System.Text.Encoding.UTF8;
                        string result = wc.DownloadString("https://vendor.example/system/api.ashx?action=software_client_log&softname=SybetorDNS_1&softaction=" + action + "&url=" + System.Web.HttpContext.Current.Request.ServerVariables["HTTP_REFERER"] + "&message=" + message);
                        lc.WriteServerMessage("local", "安装完成通知", "systemlog", "完成安装，通知结果(" + result + ")。", 5);
                    }
                    catch (Exception ex) { lc.WriteServerMessage("local", "安装完成通知", "systemlog", "错误(" + ex.ToString() + ")，但不影响系统运行。", 5); }
                }
            }
        }
        /// <summary>
        /// True when the user agent contains msie in any letter case; a missing user agent is
        /// treated as empty and gives false.
        /// </summary>
        public static bool IsIE()
        {
            return (System.Web.HttpContext.Current.Request.UserAgent ?? "").ToLower().Contains("msie");
        }
        public static string GetWebRootUri()
        {
            string result = "http";
            if (System.Web.HttpContext.Current.Request.ServerVariables["HTTPS"] != null && SmString.StringToBool(System.Web.HttpContext.Current.Request.ServerVariables["HTTPS"])) result = "https";

            result += "://" + System.Web.HttpContext.Current.Request.ServerVariables["HTTP_HOST"] + Alnedex.Web.HttpHelper.WebRoot;
            return result;
        }


        /// <summary>
        /// Needs both a license limit level of at least 3 and a domain grade of at least
        /// PermissionList.PermissionOfMonitoring, so level 3 with a grade equal to that threshold
        /// gives true, while level 2 gives false for any grade.
        /// </summary>
        public static bool GetMonitorAvailable(int domainGrade)
        {
            if (License.LimitLevel < 3) return false;
            else if (domainGrade < PermissionList.PermissionOfMonitoring) return false;
            else return true;
        }

        public class PageUtilites
        {
            /// <summary>
            /// With notID the given domain name is checked; otherwise the domain is taken from the
            /// record with this id. Admins pass without an owner check only when adminPass is set
            /// (by id, only when the record and its domain exist).
            /// On failure Message is replaced by the owner error, so earlier lookup errors are
            /// lost.
            /// </summary>
            public static StateFlag ValidateInputRecordOwner(string domain, MongoDB.Bson.BsonObjectId id, UserSession session, bool notID, bool adminPass)
            {
                // StringFlag carries the resolved domain; Success starts false and is set only by
                // the admin or owner check below.
                StateFlag sf = new StateFlag();
                sf.StringFlag = domain;
                sf.Success = false;
                if (notID)
                {
                    if (String.IsNullOrEmpty(sf.StringFlag))
                    {
                        sf.Message += "ERR:Not specified domain name.\r\n";
                        return sf;
                    }
                }
                else
                {
                    // Exactly one record matching the _id yields its domain field; any other count
                    // sets the domain to null.
                    using (Mongo m = new Mongo())
                    {
                        mDomainData md = new mDomainData();
                        md.SetMongo(m);
                        var database = m.GetDatabase();
                        var records = database.GetCollection("records");
                        var query = new MongoDB.Driver.QueryDocument();
                        query.Add("_id", id);
                        var queryans = records.FindAs<MongoDB.Bson.BsonDocument>(query).ToArray();
                        if (queryans.Count() == 1)
                            sf.StringFlag = queryans[0]["domain"].ToString();
                        else
                        {
                            sf.StringFlag = null;
                            sf.Message += "ERR:Specified record does not exist.\r\n";
                        }


                        if(!md.DomainExist( sf.StringFlag))
                        { 
                            sf.Message += "ERR:Specified domain does not exist.\r\n";
                            // The dot marks an unresolved domain so that the admin branch below
                            // refuses it.
                            sf.StringFlag = ".";
                        }
                    }
                }
                // In the notID path an admin passes here with any non-empty name and no existence
                // check.
                if (adminPass && IsAdmin(session))
                    sf.Success = sf.StringFlag != ".";
                else
                {
                    using (MySQL mysql = new MySQL())
                    {
                        DomainData sysData = new DomainData();
                        sysData.Connection = mysql.Connection;
                        // Non-admins, or admins without adminPass, pass only when MySQL confirms
                        // the session user owns the domain.
                        if (sysData.ValidateDomainForUser(sf.StringFlag, session.UserName)) sf.Success = true;
                    }
                }

                if (!sf.Success)
                {
                    sf.Message = "ERR:Domain name owner verification failed.\r\n";
                }

                return sf;
            }
            /// <summary>
            /// Runs the same checks as ValidateInputRecordOwner, but writes each failure to the
            /// response as HTML and calls Response.End, which stops the request; on success it
            /// returns the resolved domain.
            /// </summary>
            public static string ValidateInputRecordOwnerStop(string domain, MongoDB.Bson.BsonObjectId id, UserSession session, bool notID, bool adminPass)
            {
                if (notID)
                {
                    if (String.IsNullOrEmpty(domain))
                    {
                        System.Web.HttpContext.Current.Response.Write("ERR:Not specified domain name.<br />\r\n");
                        System.Web.HttpContext.Current.Response.End();
                    }
                }
                else
                {
                    using (Mongo m = new Mongo())
                    {
                        mDomainData md = new mDomainData();
                        md.SetMongo(m);
                        var database = m.GetDatabase();
                        var records = database.GetCollection("records");
                        var query = new MongoDB.Driver.QueryDocument();
                        query.Add("_id", id);
                        var queryans = records.FindAs<MongoDB.Bson.BsonDocument>(query).ToArray();
                        if (queryans.Count() == 1)
                            domain = queryans[0]["domain"].ToString();
                        else
                        {
                            domain = null;
                            System.Web.HttpContext.Current.Response.Write("ERR:Specified record does not exist.<br />\r\n");
                        }


                        if(!md.DomainExist( domain))
                        { 
                            System.Web.HttpContext.Current.Response.Write("ERR:Specified domain does not exist.<br />\r\n");
                            domain = ".";
                        }
                    }
                }
                // Stops the request when the id lookup left the domain null or marked it with a
                // dot, after its message was written.
                if (domain == "." || domain == null) System.Web.HttpContext.Current.Response.End();

                bool pass = false;
                // Unlike the StateFlag variant, admins reach this point only with a resolved
                // domain.
                if (adminPass && IsAdmin(session))
                    pass = true;
                else
                {
                    using (MySQL mysql = new MySQL())
                    {
                        DomainData sysData = new DomainData();
                        sysData.Connection = mysql.Connection;
                        if (sysData.ValidateDomainForUser(domain, session.UserName)) pass = true;
                    }
                }

                if (!pass)
                {
                    System.Web.HttpContext.Current.Response.Write("ERR:Domain name owner verification failed.<br />\r\n");
                    System.Web.HttpContext.Current.Response.End();
                }

                return domain;
            }
            /// <summary>
            /// Variant for API callers, identified by username instead of a session; it gives no
            /// admin bypass, and its messages are short lowercase texts without the ERR prefix.
            /// </summary>
            public static StateFlag ValidateInputRecordOwnerAPI(string domain, MongoDB.Bson.BsonObjectId id, string username)
            {
                StateFlag result = new StateFlag();
                result.Success = false;
                result.StringFlag = domain;
                using (MySQL mysql = new MySQL())
                {
                    DomainData sysData = new DomainData();
                    sysData.Connection = mysql.Connection;

                    // When both a domain and an id are given, a domain unknown to MySQL is
                    // rejected before the id is used; with no id, a given domain skips this
                    // existence check and goes straight to the ownership test.
                    if (!String.IsNullOrEmpty(result.StringFlag) && !sysData.ExistDomain(result.StringFlag) && id != null) { result.Message = "specified domain does not exist."; return result; }
                    if (id == null && String.IsNullOrEmpty(domain)) { result.Message = "not specified domain name."; return result; }



                    // An id overrides the given domain with the record's domain from MongoDB, and
                    // that domain must also exist there.
                    if (id != null)
                    {
                        using (Mongo m = new Mongo())
                        {
                            var database = m.GetDatabase();
                            var records = database.GetCollection("records");
                            mDomainData md = new mDomainData();
                            md.SetMongo(m);

                            var query = new MongoDB.Driver.QueryDocument();
                            query.Add("_id", id);
                            var queryans = records.FindAs<MongoDB.Bson.BsonDocument>(query).ToArray();
                            if (queryans.Count() == 1)
                                result.StringFlag = queryans[0]["domain"].ToString();
                            else
                            {
                                result.StringFlag = null;
                                result.Message = "specified record does not exist."; return result;
                            }
                            if(!md.DomainExist( result.StringFlag))
                            { 
                                result.StringFlag = null;
                                result.Message = "specified domain does not exist."; return result;
                            }
                        }
                    }
                    result.Success = sysData.ValidateDomainForUser(result.StringFlag, username);
                }
                // Only the ownership failure sets its message here; earlier returns keep their own
                // more specific messages.
                if (!result.Success)
                {
                    result.Message = "domain name owner verification failed.";
                    return result;
                }
                else
                    return result;
            }
        }
    }
}
