/*
 * Serves an HTTP API for managing a user's DNS domains and records, answering each request with an
 * XML document whose root holds a State block and, after a successful login, a Data block.
 * ProcessRequest stores the request objects and calls apiStart, which builds the root, fills State
 * with defaults, checks that an action was given, checks the username and password, and only then
 * dispatches the action by name. Each action handler reads or changes data through LogicControl,
 * MySQL or the Mongo records and domains collections, then reports its outcome through the
 * Success, StateCode, Message and Solve properties, which edit State in place. Whenever apiStart
 * returns normally, the document has been written to the response, so a failed check still yields
 * a complete XML reply.
 */
using Alnedex;
using Alnedex.DNS.ControlCore;
using Alnedex.DNS.ControlCore.Data;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Xml;
using Alnedex.Data;
using MongoDB.Bson;
using MongoDB.Driver;
using Alnedex.Data.SqlClient;
using System.Data;
using static Alnedex.DNS.Web.SysHelper;
using System.Net;
using Alnedex.Web;

    /// <summary>
    /// One instance handles one request: all per-request data lives in instance fields, and
    /// IsReusable returning false makes ASP.NET create a fresh handler for each request instead of
    /// sharing these fields.
    /// </summary>
    public class Interfaces : IHttpHandler, System.Web.SessionState.IRequiresSessionState, IDisposable
    {
        /// <summary>
        /// Request, Response and Context are null until ProcessRequest assigns them, so no other
        /// member may run before ProcessRequest.
        /// </summary>
        HttpRequest Request = null;
        HttpResponse Response = null;
        HttpContext Context = null;

        /// <summary>
        /// The response document; every handler appends into it, and apiStart serializes it once at
        /// the end.
        /// </summary>
        XmlDocument xml = new XmlDocument();
        /// <summary>
        /// Root element of the response, set by InitXML; State and Data are both appended under it.
        /// </summary>
        XmlNode mainNode = null;
        /// <summary>
        /// Filled by validateUser and later used by the handlers as the owner for every database
        /// lookup and ownership check.
        /// </summary>
        string username = null;
        string password = null;
        /// <summary>
        /// Becomes true only when LogicControl accepts the credentials; process checks it again
        /// before doing any work.
        /// </summary>
        bool validate = false;

        public Interfaces()
        {
        }


        /// <summary>
        /// Reads and writes the State/Success element, so it needs preprocessState to have created
        /// that element; before then mainNode["State"] is null and any access throws. The setter
        /// stores bool.ToString(), i.e. "True" or "False".
        /// </summary>
        public bool Success
        {
            get
            {
                return SmString.StringToBool(mainNode["State"]["Success"].InnerText);
            }
            set
            {
                mainNode["State"]["Success"].InnerText = value.ToString();
            }
        }
        /// <summary>
        /// Backed by the State/StateCode element text. The getter parses that text with int.Parse,
        /// which works because every writer stores an int. Values in use here: 0 means no action, 1
        /// means validated, and -1 to -4 or a cast STATECODE mean failures.
        /// </summary>
        public int StateCode
        {
            get
            {
                return int.Parse(mainNode["State"]["StateCode"].InnerText);
            }
            set
            {
                mainNode["State"]["StateCode"].InnerText = value.ToString();
            }
        }
        /// <summary>
        /// Human-readable result text in State/Message. Handlers overwrite it on success, so the
        /// last writer wins; it starts as "message not defined." and is set to "validate success."
        /// by validateUser.
        /// </summary>
        public string Message
        {
            get
            {
                return mainNode["State"]["Message"].InnerText;
            }
            set
            {
                mainNode["State"]["Message"].InnerText = value;
            }
        }
        /// <summary>
        /// Hint text in State/Solve telling the caller how to correct a failed request; it stays
        /// "nothing." unless a failure path sets it.
        /// </summary>
        public string Solve
        {
            get
            {
                return mainNode["State"]["Solve"].InnerText;
            }
            set
            {
                mainNode["State"]["Solve"].InnerText = value;
            }
        }


        /// <summary>
        /// Order matters: InitXML must run first because preprocessState appends to mainNode, and
        /// preprocessState must run before validateUser because the state properties write into the
        /// elements it creates. The &amp;&amp; short-circuits, so credentials are not checked when
        /// the action is missing, and process runs only when both checks pass.
        /// </summary>
        void apiStart()
        {
            string action = Request["action"];

            InitXML(action);

            if (preprocessState(action) && validateUser( action))
                process(action);

            // Reached on both success and failure paths, so the client always gets an XML body
            // whose State block describes what happened.
            Response.ContentType = "text/xml";
            xml.Save(Response.OutputStream);
            this.Dispose();
        }

        /// <summary>
        /// Takes credentials from "username"/"password" and falls back to the short names "u"/"p"
        /// when a long name is missing or empty. HttpRequest's indexer searches query string, form,
        /// cookies and server variables, so any of these sources can supply them. An empty value in
        /// either field fails with StateCode -1 before LogicControl is contacted.
        /// </summary>
        private bool validateUser( string action)
        {
            username = Request["username"];
            password = Request["password"];
            if (String.IsNullOrEmpty(username)) username = Request["u"];
            if (String.IsNullOrEmpty(password)) password = Request["p"];

            if (String.IsNullOrEmpty(username) || String.IsNullOrEmpty(password))
            {
                Success = false;
                StateCode = -1;
                Message = "username or password is empty.";
                Solve = "Please specify from the QueryString or Post parameters username and password, to the user name and password.";
                return false;
            }
            else
            {
                using (LogicControl logic = new LogicControl())
                {
                    // Only STATECODE.SUCCESS counts as valid; any other code from
                    // ValidateUserPassword falls into the same failure branch with StateCode -1,
                    // so callers cannot tell a wrong password from an unknown user.
                    if (logic.ValidateUserPassword(username, password)==STATECODE.SUCCESS)
                    {
                        // This success state (Success true, StateCode 1) is what every handler
                        // inherits; handlers override it only on failure, so a successful action
                        // leaves StateCode at 1 and replaces just the Message.
                        Success = true;
                        validate = true;
                        StateCode = 1;
                        Message = "validate success.";
                        return true;
                    }
                    else
                    {
                        Success = false;
                        StateCode = -1;
                        Message = "user validate failed.";
                        Solve = "Make sure the username password is correct.";
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Creates every State child with a default value so that the property accessors always
        /// find their element. Children are added in a fixed order (Action, StateCode, Message,
        /// Success, SN, Hash, Type, Solve, Date), which is the order clients see. Returns false
        /// only when the action is null or empty.
        /// </summary>
        bool preprocessState(string action)
        {
            mainNode.AppendChild(xml.CreateElement("State"));

            mainNode["State"].AppendChild(xml.CreateElement("Action"));
            // A missing action leaves the Action element present but empty rather than omitting
            // it.
            if (!String.IsNullOrEmpty(action)) mainNode["State"]["Action"].InnerText = action;

            mainNode["State"].AppendChild(xml.CreateElement("StateCode"));
            mainNode["State"]["StateCode"].InnerText = "0";

            mainNode["State"].AppendChild(xml.CreateElement("Message"));
            mainNode["State"]["Message"].InnerText = "message not defined.";

            mainNode["State"].AppendChild(xml.CreateElement("Success"));
            mainNode["State"]["Success"].InnerText = "False";

            // The sn request value is echoed back so a client can match replies to requests; a
            // missing or non-numeric value makes TryParse produce 0, e.g. sn=abc gives <SN>0</SN>.
            int sn = 0; int.TryParse(Request["sn"], out sn);
            mainNode["State"].AppendChild(xml.CreateElement("SN"));
            mainNode["State"]["SN"].InnerText = sn.ToString();

            mainNode["State"].AppendChild(xml.CreateElement("Hash"));
            mainNode["State"]["Hash"].InnerText = "#unsafe";

            mainNode["State"].AppendChild(xml.CreateElement("Type"));
            mainNode["State"]["Type"].InnerText = "DNS_ACTION_API";

            mainNode["State"].AppendChild(xml.CreateElement("Solve"));
            mainNode["State"]["Solve"].InnerText = "nothing.";

            mainNode["State"].AppendChild(xml.CreateElement("Date"));
            // Server local time, formatted with a 24-hour clock, e.g. 2:05 pm becomes 14:05:00.
            mainNode["State"]["Date"].InnerText = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            // With no action the reply keeps StateCode 0, not a negative code, which is how this
            // case differs from a credential failure.
            if (String.IsNullOrEmpty(action))
            {
                Message = "no action.";
                Success = false;
                StateCode = 0;
                Solve = "action from the QueryString or Post parameter to specify the API to do what you want.";
                return false;
            }
            else
                return true;
        }
        /// <summary>
        /// Creates the root element that every later step appends to; must be called exactly once
        /// per document, since a second call would try to add a second root element.
        /// </summary>
        void InitXML(string action)
        {
            xml.CreateXmlDeclaration("1.0", "utf-8", null);
            xml.AppendChild(xml.CreateElement("SybetorDNS"));
            mainNode = xml["SybetorDNS"];
        }

        /// <summary>
        /// Appends the Data element before dispatching, because every handler reads
        /// this.mainNode["Data"] and would get null without it. Action names are matched
        /// case-sensitively. An unknown action falls to default, which leaves Data empty and the
        /// reply in the successful "validate success." state.
        /// </summary>
        void process(string action)
        {
            if (!validate) return;

            mainNode.AppendChild(xml.CreateElement("Data"));
            switch (action)
            {
                case "getuserinfo":
                    getuserinfo();
                    break;
                case "getdomainlist":
                    getdomainlist();
                    break;
                case "getrecordlist":
                    getrecordlist();
                    break;
                case "getnetmarklist":
                    getnetmarklist();
                    break;
                case "createrecord":
                    createrecord();
                    break;
                case "updaterecord":
                    updaterecord();
                    break;
                case "removerecord":
                    removerecord();
                    break;
                case "removedomain":
                    removedomain();
                    break;
                case "createdomain":
                    createdomain();
                    break;
                case "getrecord":
                    getrecord();
                    break;
                case "disablerecord":
                    disablerecord();
                    break;
                case "enablerecord":
                    enablerecord();
                    break;
                case "disabledomain":
                    disabledomain();
                    break;
                case "enabledomain":
                    enabledomain();
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Lists the caller's domains from the MySQL domains table and replaces each row's state
        /// column with a text label taken from the Mongo domains collection. Rows with no Mongo
        /// document keep a fixed default label. The result is one Domain element per MySQL row
        /// under Data/Domains.
        /// </summary>
        void getdomainlist()
        {
            using (MySQL mysql = new MySQL())
            {
                // This local shadows the field and points at the Data element, so appends below go
                // under Data rather than the root.
                XmlNode mainNode = this.mainNode["Data"];

                DataTable dt = mysql.DataSource.GetDataTable("SELECT * FROM `domains` WHERE username = '" + mysql.DataSource.InjectFieldReplace(username) + "'");
                // The original state column is dropped and re-added without a type, which makes it
                // a string column able to hold the label text regardless of the stored type.
                dt.Columns.Remove("state");
                dt.Columns.Add("state");
                foreach (DataRow dr in dt.Rows)
                {
                    dr["state"] = "不存在";
                }

                // Maps domain name to state label. When Mongo holds several documents for one
                // domain, NameValueCollection keeps all of them and its indexer returns them
                // joined with commas, e.g. two documents labelled "x" and "y" give "x,y".
                NameValueCollection nvc = new NameValueCollection();
                using (Mongo _mongo = new Mongo())
                {
                    MongoDatabase _db = _mongo.GetDatabase();
                    MongoCollection domains = _db.GetCollection("domains");
                    QueryDocument find = new QueryDocument();
                    find.Add("username", username);
                    var cursor = domains.FindAs<BsonDocument>(find);
                    foreach (BsonDocument doc in cursor)
                    {
                        // The stored integer is cast to DOMAIN_STATE and turned into display text
                        // by the helper, so the reply carries text rather than the number.
                        string state_text = Helper.TextAndField.DOMAIN_STATE_TO_TEXT( (DOMAIN_STATE) doc["state"].ToInt32());
                        nvc.Add(doc["domain"].ToString(), state_text);
                    }
                }

                foreach (DataRow dr in dt.Rows)
                {
                    // A null result means Mongo has no document for this domain, so the default
                    // label set above is kept.
                    string state_text = nvc[dr["domain"].ToString()];
                    if (state_text != null) dr["state"] = state_text;
                }

                var domainsNode = xml.CreateElement("Domains");
                mainNode.AppendChild(domainsNode);

                foreach (DataRow dr in dt.Rows)
                {
                    var domainNode = xml.CreateElement("Domain");
                    domainNode.AppendChild(xml.CreateElement("DomainName"));
                    domainNode.AppendChild(xml.CreateElement("Username"));
                    domainNode.AppendChild(xml.CreateElement("Records"));
                    domainNode.AppendChild(xml.CreateElement("Grade"));
                    domainNode.AppendChild(xml.CreateElement("Status"));
                    domainNode.AppendChild(xml.CreateElement("CreatedDate"));
                    domainNode["DomainName"].InnerText = dr["domain"].ToString();
                    domainNode["Username"].InnerText = dr["username"].ToString();
                    domainNode["Records"].InnerText = dr["records"].ToString();
                    domainNode["Grade"].InnerText = dr["grade"].ToString();
                    domainNode["Status"].InnerText = dr["state"].ToString();
                    domainNode["CreatedDate"].InnerText = dr["created_on"].ToString();

                    domainsNode.AppendChild(domainNode);

                }
                Message = "get domains list success.";

            }
        }
        /// <summary>
        /// Returns the caller's profile from the users table as flat elements directly under Data.
        /// Only an exact single match is rendered; zero or several rows leave Data empty, and the
        /// reply keeps the "validate success." message from validation.
        /// </summary>
        void getuserinfo()
        {
            using (MySQL mysql = new MySQL())
            {
                XmlNode mainNode = this.mainNode["Data"];

                DataTable dt = mysql.DataSource.GetDataTable("SELECT * FROM `users` WHERE username = '" + mysql.DataSource.InjectFieldReplace(username) + "'");
                if (dt.Rows.Count == 1)
                {
                    XmlElement _username = xml.CreateElement("Username");
                    XmlElement _realname = xml.CreateElement("Realname");
                    XmlElement _email = xml.CreateElement("Email");
                    XmlElement _homepage = xml.CreateElement("Homepage");
                    XmlElement _idinfo = xml.CreateElement("IDinfo");
                    XmlElement _status = xml.CreateElement("Status");
                    XmlElement _userlevel = xml.CreateElement("Userlevel");
                    XmlElement _created_on = xml.CreateElement("RegistrationDate");

                    DataRow dr = dt.Rows[0];
                    _username.InnerText = dr["username"].ToString();
                    _realname.InnerText = dr["realname"].ToString();
                    _email.InnerText = dr["email"].ToString();
                    _homepage.InnerText = dr["homepage"].ToString();
                    _idinfo.InnerText = dr["idinfo"].ToString();
                    _status.InnerText = dr["status"].ToString();
                    _userlevel.InnerText = dr["userlevel"].ToString();
                    _created_on.InnerText = dr["created_on"].ToString();

                    mainNode.AppendChild(_username);
                    mainNode.AppendChild(_realname);
                    mainNode.AppendChild(_email);
                    mainNode.AppendChild(_homepage);
                    mainNode.AppendChild(_idinfo);
                    mainNode.AppendChild(_status);
                    mainNode.AppendChild(_userlevel);
                    mainNode.AppendChild(_created_on);

                    Message = "get user information success.";
                }
            }
        }
        /// <summary>
        /// Ownership is checked on the raw domain parameter before any query runs. The Mongo
        /// records query also uses the raw parameter without GetFQDN, so it must match the stored
        /// domain text exactly; the Solve text asks callers to end the domain with a dot. An owned
        /// domain with no records still succeeds, with an empty Records element.
        /// </summary>
        void getrecordlist()
        {


            StateFlag pt = PageUtilites.ValidateInputRecordOwnerAPI(Request["domain"], null, username);
            if (pt.Success)
            {
                using (MySQL mysql = new MySQL())
                {
                    using (Mongo _mongo = new Mongo())
                    {
                        XmlNode mainNode = this.mainNode["Data"];


                        var recordsNode = xml.CreateElement("Records");
                        mainNode.AppendChild(recordsNode);

                        MongoDatabase _db = _mongo.GetDatabase();
                        MongoCollection records = _db.GetCollection("records");
                        QueryDocument find = new QueryDocument("domain", Request["domain"]);
                        var cursor = records.FindAs<BsonDocument>(find);
                        foreach (BsonDocument doc in cursor)
                        {
                            var recordNode = xml.CreateElement("Record");
                            recordNode.AppendChild(xml.CreateElement("_ID"));
                            recordNode.AppendChild(xml.CreateElement("Host"));
                            recordNode.AppendChild(xml.CreateElement("Type"));
                            recordNode.AppendChild(xml.CreateElement("Netmark"));
                            recordNode.AppendChild(xml.CreateElement("Value"));
                            recordNode.AppendChild(xml.CreateElement("MXLevel"));
                            recordNode.AppendChild(xml.CreateElement("TTL"));
                            recordNode.AppendChild(xml.CreateElement("State"));
                            // _id is read as an ObjectId and sent as its hex text, which is the
                            // form updaterecord, removerecord and the other id-based actions pass
                            // to BsonObjectId.Create.
                            recordNode["_ID"].InnerText = doc["_id"].AsObjectId.ToString();
                            recordNode["Host"].InnerText = doc["host"].ToString();
                            recordNode["Type"].InnerText = doc["type"].ToString();
                            recordNode["Netmark"].InnerText = doc["netmark"].ToString();
                            recordNode["Value"].InnerText = doc["value"].ToString();
                            // The two-argument indexer returns the default 0 when a record has no
                            // mxlevel field, so non-MX records report 0 instead of throwing.
                            recordNode["MXLevel"].InnerText = doc["mxlevel", 0].ToString();
                            recordNode["TTL"].InnerText = doc["ttl"].ToString();
                            recordNode["State"].InnerText = doc["state"].ToString();

                            recordsNode.AppendChild(recordNode);
                        }

                        Message = "get records list success.";
                    }
                }
            }
            else
            {
                // StateCode -3 is the shared code for a failed ownership or existence check across
                // the handlers in this class.
                StateCode = -3;
                Message = pt.Message;
                Solve = "Make sure the domain name exists, and determine that he is the rightful owner of the domain name.Domain parameters need to add a point behind the domain name (.)";
                Success = false;
            }
        }
        /// <summary>
        /// Lists the netmark names with their notes as returned by LogicControl, in collection
        /// order. Status is a constant "ok" for every entry, and no ownership check applies because
        /// the list is not tied to a user.
        /// </summary>
        void getnetmarklist()
        {
            using (Alnedex.DNS.ControlCore.LogicControl logic = new Alnedex.DNS.ControlCore.LogicControl())
            {
                XmlNode mainNode = this.mainNode["Data"];


                var netmarksNode = xml.CreateElement("Netmarks");
                mainNode.AppendChild(netmarksNode);

                NameValueCollection nvc = logic.GetNetmarkNoteNames();
                for (int i = 0; i < nvc.Count; i++)
                {
                    XmlElement netmarkNode = xml.CreateElement("Netmark");
                    netmarkNode.AppendChild(xml.CreateElement("Name"));
                    netmarkNode.AppendChild(xml.CreateElement("Note"));
                    netmarkNode.AppendChild(xml.CreateElement("Status"));
                    // The key and the value are read by the same index, which keeps each name
                    // paired with its own note.
                    netmarkNode["Name"].InnerText = nvc.GetKey(i);
                    netmarkNode["Note"].InnerText = nvc[i];
                    netmarkNode["Status"].InnerText = "ok";
                    netmarksNode.AppendChild(netmarkNode);
                }
                Message = "get netmarks list success.";
            }
        }

        /// <summary>
        /// Creates a record under an owned domain. Defaults apply before validation: an empty host
        /// becomes "@", an empty netmark becomes "default", and a TTL of 0 becomes 3600, including
        /// a missing or non-numeric ttl, since TryParse then yields 0; e.g. ttl=abc stores 3600
        /// while ttl=-5 is kept as -5. The type parameter must be an integer, because int.Parse
        /// throws otherwise.
        /// </summary>
        void createrecord()
        {
            StateFlag pt = PageUtilites.ValidateInputRecordOwnerAPI(Request["domain"], null, username);
            if (pt.Success)
            {
                using (MySQL mysql = new MySQL())
                {

                    string host = Request["host"];
                    string domain = Helper.GetFQDN( Request["domain"]);
                    DNS_TYPE type = (DNS_TYPE)int.Parse(Request["type"]);
                    string netmark = Request["netmark"];
                    string value = Request["value"];
                    int ttl = 0; int.TryParse(Request["ttl"], out ttl);
                    if (string.IsNullOrEmpty(host)) host = "@";
                    if (string.IsNullOrEmpty(netmark)) netmark = "default";
                    if (ttl == 0) ttl = 3600;

                    // checkData has already written the failure state, so returning here leaves
                    // the error in the reply with nothing created.
                    if (!checkData(ref value, type)) return;

                    BsonDocument paramDocument = new BsonDocument();
                    checkParamDocument(ref paramDocument, type);
                    // The id is generated here instead of by the store so it can be put into the
                    // parameter document and also returned to the client in Data/_ID.
                    BsonObjectId objId = BsonObjectId.GenerateNewId();
                    paramDocument.Add("_id", objId);

                    using (Alnedex.DNS.ControlCore.LogicControl logic = new Alnedex.DNS.ControlCore.LogicControl())
                    {
                        STATECODE state = logic.CreateRecord(host, domain, type, netmark, value, ttl, RECORD_STATE_TYPE.OK, paramDocument);
                        if (state == STATECODE.SUCCESS)
                        {
                            Message = "add record success.";
                            var idnode = mainNode["Data"];
                            var id = xml.CreateElement("_ID");
                            id.InnerText = objId.ToString();
                            idnode.AppendChild(id);
                        }
                        else
                        {
                            // On failure the STATECODE value is cast to int and reported as
                            // StateCode, so clients see the core's code rather than -3.
                            StateCode = (int)state;
                            Message = "add failed," + Helper.TextAndField.STATECODE_TO_STRING(state);
                            Success = false;
                        }
                    }
                }
            }
            else
            {
                Message = pt.Message;
                StateCode = -3;
                Solve = "Make sure the domain name exists, and determine that he is the rightful owner of the domain name.Domain parameters need to add a point behind the domain name (.)";
                Success = false;
            }
        }
        /// <summary>
        /// Updates an existing record found by the id parameter. Ownership is checked through the
        /// record id instead of a domain, and pt.StringFlag from that check is passed to
        /// UpdateRecord together with the new fields. The same defaults as createrecord apply (host
        /// "@", netmark "default", TTL 0 → 3600). The state argument is the enum's default (zero)
        /// value, and no id is echoed back.
        /// </summary>
        void updaterecord()
        {
            BsonObjectId id = BsonObjectId.Create(Request["id"]);

            StateFlag pt = PageUtilites.ValidateInputRecordOwnerAPI(null, id, username);
            if (pt.Success)
            {
                using (MySQL mysql = new MySQL())
                {
                    string host = Request["host"];
                    DNS_TYPE type = (DNS_TYPE)int.Parse(Request["type"]);
                    string netmark = Request["netmark"];
                    string value = Request["value"];
                    int ttl = 0; int.TryParse(Request["ttl"], out ttl);

                    if (string.IsNullOrEmpty(host)) host = "@";
                    if (string.IsNullOrEmpty(netmark)) netmark = "default";
                    if (ttl == 0) ttl = 3600;

                    // For A and AAAA records this also normalizes value to its canonical text form
                    // before it is stored.
                    if (!checkData(ref value, type)) return;

                    BsonDocument paramDocument = new BsonDocument();
                    checkParamDocument(ref paramDocument, type);

                    using (Alnedex.DNS.ControlCore.LogicControl logic = new Alnedex.DNS.ControlCore.LogicControl())
                    {
                        STATECODE state = logic.UpdateRecord(id, host, pt.StringFlag, type, netmark, value, ttl, default(RECORD_STATE_TYPE), paramDocument);
                        if (state == STATECODE.SUCCESS)
                            Message = "update record success.";
                        else
                        {
                            StateCode = (int)state;
                            Message = "add failed," + Helper.TextAndField.STATECODE_TO_STRING(state);
                            Success = false;
                        }
                    }
                }
            }
            else
            {
                Message = pt.Message;
                StateCode = -3;
                Solve = "Make sure the domain name exists, and determine that he is the rightful owner of the domain name.";
                Success = false;
            }
        }

        /// <summary>
        /// Removes a record by id after the ownership check, passing pt.StringFlag to RemoveRecord.
        /// Any non-success state from RemoveRecord is reported as -3 "no record is removed." rather
        /// than the core's own code.
        /// </summary>
        void removerecord()
        {
            BsonObjectId id = BsonObjectId.Create(Request["id"]);

            StateFlag pt = PageUtilites.ValidateInputRecordOwnerAPI(null, id, username);
            if (pt.Success)
            {
                using (MySQL mysql = new MySQL())
                {
                    using (LogicControl logic = new LogicControl())
                    {
                        STATECODE state = logic.RemoveRecord(id, pt.StringFlag);
                        if (state == STATECODE.SUCCESS)
                        {
                            Message = "remove record success.";

                        }
                        else
                        {
                            StateCode = -3;
                            Message = "no record is removed.";
                            Solve = "Make sure the record exists.";
                            Success = false;
                        }
                    }
                }
            }
            else
            {
                Message = pt.Message;
                StateCode = -3;
                Solve = "Make sure the domain name exists, and determine that he is the rightful owner of the domain name.";
                Success = false;
            }
        }
        /// <summary>
        /// Returns one record by id as a Record element under Data, using the same child layout as
        /// getrecordlist's entries. The count must be exactly 1; otherwise the reply is "record not
        /// found." with StateCode -3, even though the ownership check passed.
        /// </summary>
        void getrecord()
        {
            BsonObjectId id = BsonObjectId.Create(Request["id"]);
            StateFlag pt = PageUtilites.ValidateInputRecordOwnerAPI(null, id, username);
            if (pt.Success)
            {
                using (Mongo _mongo = new Mongo())
                {
                    XmlNode mainNode = this.mainNode["Data"];


                    var recordsNode = xml.CreateElement("Record");

                    MongoDatabase _db = _mongo.GetDatabase();
                    MongoCollection records = _db.GetCollection("records");
                    QueryDocument find = new QueryDocument("_id", id);
                    var cursor = records.FindAs<BsonDocument>(find);

                    if (cursor.Count() == 1)
                    {
                        // The count check guarantees exactly one iteration, so the single Record
                        // element is filled and appended only once.
                        foreach (BsonDocument doc in cursor)
                        {
                            recordsNode.AppendChild(xml.CreateElement("_ID"));
                            recordsNode.AppendChild(xml.CreateElement("Host"));
                            recordsNode.AppendChild(xml.CreateElement("Type"));
                            recordsNode.AppendChild(xml.CreateElement("Netmark"));
                            recordsNode.AppendChild(xml.CreateElement("Value"));
                            recordsNode.AppendChild(xml.CreateElement("MXLevel"));
                            recordsNode.AppendChild(xml.CreateElement("TTL"));
                            recordsNode.AppendChild(xml.CreateElement("State"));
                            recordsNode["_ID"].InnerText = doc["_id"].AsObjectId.ToString();
                            recordsNode["Host"].InnerText = doc["host"].ToString();
                            recordsNode["Type"].InnerText = doc["type"].ToString();
                            recordsNode["Netmark"].InnerText = doc["netmark"].ToString();
                            recordsNode["Value"].InnerText = doc["value"].ToString();
                            recordsNode["MXLevel"].InnerText = doc["mxlevel", 0].ToString();
                            recordsNode["TTL"].InnerText = doc["ttl"].ToString();
                            recordsNode["State"].InnerText = doc["state"].ToString();

                            mainNode.AppendChild(recordsNode);
                        }

                        Message = "get record success.";
                    }
                    else
                    {
                        StateCode = -3;
                        Message = "record not found.";
                        Solve = "Make sure the record exists.";
                        Success = false;
                    }
                }
            }
            else
            {
                Message = pt.Message;
                StateCode = -3;
                Solve = "Make sure the domain name or record exists, and determine that he is the rightful owner of the domain name.";
                Success = false;
            }
        }

        /// <summary>
        /// Sets a record's state to DISABLE after the id-based ownership check; any failure from
        /// SetRecordState is reported as -3 "no record is updated."
        /// </summary>
        void disablerecord()
        {
            BsonObjectId id = BsonObjectId.Create(Request["id"]);

            StateFlag pt = PageUtilites.ValidateInputRecordOwnerAPI(null, id, username);
            if (pt.Success)
            {
                using (LogicControl logic = new LogicControl())
                {
                    STATECODE state = logic.SetRecordState(id, RECORD_STATE_TYPE.DISABLE);
                    if (state == STATECODE.SUCCESS)
                    {
                        Message = "set record state success.";
                    }
                    else
                    {
                        StateCode = -3;
                        Message = "no record is updated.";
                        Success = false;
                    }
                }
            }
            else
            {
                Message = pt.Message;
                StateCode = -3;
                Solve = "Make sure the domain name exists, and determine that he is the rightful owner of the domain name.";
                Success = false;
            }
        }
        /// <summary>
        /// Counterpart of disablerecord: same checks and error handling, setting the state to OK
        /// instead.
        /// </summary>
        void enablerecord()
        {
            BsonObjectId id = BsonObjectId.Create(Request["id"]);

            StateFlag pt = PageUtilites.ValidateInputRecordOwnerAPI(null, id, username);
            if (pt.Success)
            {
                using (LogicControl logic = new LogicControl())
                {
                    STATECODE state = logic.SetRecordState(id, RECORD_STATE_TYPE.OK);
                    if (state == STATECODE.SUCCESS)
                        Message = "set record state success.";
                    else
                    {
                        StateCode = -3;
                        Message = "no record is updated.";
                        Success = false;
                    }
                }
            }
            else
            {
                Message = pt.Message;
                StateCode = -3;
                Solve = "Make sure the domain name exists, and determine that he is the rightful owner of the domain name.";
                Success = false;
            }
        }

        /// <summary>
        /// Deletes an owned domain. The parameter is passed through GetFQDN first, so the same
        /// normalized name is used for the ownership check and for DeleteDomain.
        /// </summary>
        void removedomain()
        {
            string domain = Helper.GetFQDN(Request["domain"]);

            StateFlag pt = PageUtilites.ValidateInputRecordOwnerAPI(domain, null, username);
            if (pt.Success)
            {
                using (LogicControl logic = new LogicControl())
                {
                    STATECODE state = logic.DeleteDomain(domain);
                    if (state == STATECODE.SUCCESS)
                    {
                        Message = "remove domain success.";

                    }
                    else
                    {
                        StateCode = -3;
                        Message = "no domain is removed.";
                        Solve = "Make sure the domain exists.";
                        Success = false;
                    }
                }
            }
            else
            {
                Message = pt.Message;
                StateCode = -3;
                Solve = "Make sure the domain name exists, and determine that he is the rightful owner of the domain name.Domain parameters need to add a point behind the domain name (.)";
                Success = false;
            }
        }

        /// <summary>
        /// Creates a domain for the caller. The only check here is that the normalized name is not
        /// empty; ownership and conflicts are left to CreateDomain. Empty input gives StateCode -2,
        /// and every CreateDomain failure gives -4, with CONFLICT and PARAM_ERROR mapped to their
        /// own messages.
        /// </summary>
        void createdomain()
        {
            string domain = Helper.GetFQDN(Request["domain"]);

            if (String.IsNullOrEmpty(domain))
            {
                Message = "domain is empty.";
                Solve = "Please specify the domain name to be created.";
                StateCode = -2;
                Success = false;
            }
            else
            {
                using (LogicControl logic = new LogicControl())
                {
                    STATECODE state = logic.CreateDomain(domain, username);
                    if (state == STATECODE.SUCCESS)
                        Message = "add domain success.";
                    else
                    {
                        if (state == STATECODE.CONFLICT) Message = "domain existed.";
                        else if (state == STATECODE.PARAM_ERROR) Message = "adding a domain name type not allowed.";
                        else Message = "add domain failed.";
                        StateCode = -4;
                        Success = false;
                    }
                }
            }
        }
        /// <summary>
        /// Disables an owned domain via LogicControl.DisableDomain, with the name normalized by
        /// GetFQDN before both the ownership check and the call.
        /// </summary>
        void disabledomain()
        {
            string domain = Helper.GetFQDN(Request["domain"]);

            StateFlag pt = PageUtilites.ValidateInputRecordOwnerAPI(domain, null, username);
            if (pt.Success)
            {
                using (LogicControl logic = new LogicControl())
                {
                    STATECODE state = logic.DisableDomain(domain);
                    if (state == STATECODE.SUCCESS)
                    {
                        Message = "disable domain success.";

                    }
                    else
                    {
                        StateCode = -3;
                        Message = "no domain updated.";
                        Solve = "Make sure the domain exists.";
                        Success = false;
                    }
                }
            }
            else
            {
                Message = pt.Message;
                StateCode = -3;
                Solve = "Make sure the domain name exists, and determine that he is the rightful owner of the domain name.Domain parameters need to add a point behind the domain name (.)";
                Success = false;
            }
        }
        /// <summary>
        /// Enables an owned domain; mirrors disabledomain except for the call and the success
        /// message.
        /// </summary>
        void enabledomain()
        {
            string domain = Helper.GetFQDN(Request["domain"]);

            StateFlag pt = PageUtilites.ValidateInputRecordOwnerAPI(domain, null, username);
            if (pt.Success)
            {
                using (LogicControl logic = new LogicControl())
                {
                    STATECODE state = logic.EnableDomain(domain);
                    if (state == STATECODE.SUCCESS)
                    {
                        Message = "enable domain success.";

                    }
                    else
                    {
                        StateCode = -3;
                        Message = "no domain is updated.";
                        Solve = "Make sure the domain exists.";
                        Success = false;
                    }
                }
            }
            else
            {
                Message = pt.Message;
                StateCode = -3;
                Solve = "Make sure the domain name exists, and determine that he is the rightful owner of the domain name.Domain parameters need to add a point behind the domain name (.)";
                Success = false;
            }
        }


        /// <summary>
        /// Validates record values for A and AAAA only; other types always pass unchanged. For
        /// those two types, value must parse as an IP address of the matching family, and on
        /// success value is replaced by the parsed address's canonical text, e.g. "::0001" becomes
        /// "::1". Every failure sets StateCode -2 and Success false, so the caller only needs to
        /// return.
        /// </summary>
        bool checkData(ref string value, DNS_TYPE type)
        {
            if (type == DNS_TYPE.TYPE_A || type == DNS_TYPE.TYPE_AAAA)
            {
                IPAddress ipaddress = null;
                if (!IPAddress.TryParse(value, out ipaddress))
                {
                    Message = "ip address format error.";
                    Success = false;
                    Solve = "Make sure the correct IP address, only to accept both IPv4 and IPv6 IP address format.";
                    StateCode = -2;
                    return false;
                }
                else
                {
                    // value is rewritten before the family checks, so the caller's variable is
                    // already normalized even when a check below rejects it; callers return on
                    // false, so the rewritten value is then unused.
                    value = ipaddress.ToString();
                    // IPAddress.TryParse accepts both families, so a type that contradicts the
                    // family must be rejected here; e.g. type A with value "::1" fails with the
                    // IPv6 message.
                    if (type == DNS_TYPE.TYPE_A && ipaddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                    {
                        Message = "ip address family is IPv6, but type is IPv4.";
                        Success = false;
                        Solve = "Please use IPv4 Address.";
                        StateCode = -2;
                        return false;
                    }
                    if (type == DNS_TYPE.TYPE_AAAA && ipaddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        Message = "ip address family is IPv4, but type is IPv6.";
                        Success = false;
                        Solve = "Please use IPv6 Address.";
                        StateCode = -2;
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Collects extra fields that only some record types carry into the document passed to the
        /// core. MX needs an integer mxlevel parameter, since int.Parse throws on a missing or
        /// non-numeric value. SOA copies its seven parameters from the request. Every other type
        /// leaves the document empty.
        /// </summary>
        void checkParamDocument(ref BsonDocument document, DNS_TYPE type)
        {
            switch (type)
            {
                case DNS_TYPE.TYPE_MX:
                    document["mxlevel"] = int.Parse(Request["mxlevel"]);
                    break;
                case DNS_TYPE.TYPE_SOA:
                    document["primary"] = BsonString.Create(Request["primary"]);
                    document["authority"] = BsonString.Create(Request["authority"]);
                    document["sn"] = BsonInt32.Create(Request["sn"]);
                    document["refresh"] = BsonInt32.Create(Request["refresh"]);
                    document["retry"] = BsonInt32.Create(Request["retry"]);
                    document["expire"] = BsonInt32.Create(Request["expire"]);
                    document["minttl"] = BsonInt32.Create(Request["minttl"]);
                    break;
            }
        }

        /// <summary>
        /// false forces ASP.NET to build a new handler per request, which this class needs because
        /// it keeps per-request state in fields and never clears them.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Entry point called by ASP.NET; the request objects must be stored before apiStart, since
        /// every later step reads them through the fields.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            this.Request = context.Request;
            this.Response = context.Response;
            this.Context = context;
            this.apiStart();
        }

        /// <summary>
        /// Holds no resources, so there is nothing to release; apiStart calls it after writing the
        /// response.
        /// </summary>
        public void Dispose()
        {

        }
    }
