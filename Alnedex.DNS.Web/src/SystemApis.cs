/*
 * Serves as an HTTP handler that dispatches on the action query value to three operations, each
 * replying with text starting with '#' or, for rejected founder calls, a 403 status. Record state
 * changes and server messages are accepted only from addresses IsDNSIP recognises, and founder
 * commands only from addresses a fixed host name resolves to. An unknown or missing action writes
 * an empty response. Request objects live in fields set by ProcessRequest, so one instance serves
 * one request.
 */
using Alnedex;
using Alnedex.DNS.ControlCore;
using Alnedex.Web;
using System;
using System.Web;

public class SystemApis : IHttpHandler
{
    /// <summary>
    /// HttpContext.Request
    /// </summary>
    private HttpRequest Request = null;
    private HttpResponse Response = null;
    private HttpContext Context = null;
    public SystemApis()
    {
    }
    void StartAPI()
    {
        string action = Request.QueryString["action"];
        switch (action)
        {
            case "changerecordstate":
                changeRecordState();
                break;
            case "reportmessage":
                reportMessage();
                break;
            case "foundercmd":
                foundercmd();
                break;
        }
    }

    void foundercmd()
    {
        #region verify
        // Resolved on every call, so the trusted set follows DNS changes; the client is matched
        // against the string form of each address.
        var arrIp = System.Net.Dns.GetHostAddresses("trustedip.example");
        string[] arrIpStr = new string[arrIp.Length];
        for (int i = 0; i < arrIpStr.Length; i++) arrIpStr[i] = arrIp[i].ToString();
        string cIp = HttpHelper.GetClientIPAddress().ToString();
        if (SmString.FindFormStringArray(arrIpStr, cIp))
        {
            #region cmd
            // The HttpRequest indexer searches query string, form, cookies and server variables,
            // so cmd may arrive by GET or POST.
            if (!string.IsNullOrEmpty(Request["cmd"]))
            {
                string cmd = Request["cmd"];
                switch (cmd)
                {
                    case "updateuserlevel":
                        founder_cmd_updateuserpermission();
                        break;
                    default:
                        Response.Write("#error not found cmd");
                        break;
                }
            }
            else Response.Write("#error on cmd");
            #endregion
        }
        else
        {
            Response.StatusCode = 403;
            Response.StatusDescription = "Client ip not trusted";
        }
        #endregion
    }

    void founder_cmd_updateuserpermission()
    {

        try
        {

            using (LogicControl lc = new LogicControl())
            {
                // A missing or non-numeric userlevel makes int.Parse throw, which is reported as
                // #error_exception.
                var result = lc.ChangeUserLevel(Request["username"], int.Parse(Request["userlevel"]));
                Response.Write("#" + result);
            }
        }
        catch (Exception ex)
        {
            Response.Write("#error_exception:" + ex.Message);
        }

    }

    void reportMessage()
    {
        try
        {
            string reportIP = HttpHelper.GetClientIPAddress().ToString();
            string title = Request["title"];
            string subtype = Request["subtype"];
            string content = Request["content"];
            // Parsed before the address check, so a bad level yields #error even from a permitted
            // server.
            int level = int.Parse(Request["level"]);

            using (LogicControl lc = new LogicControl())
            {
                if (lc.IsDNSIP(reportIP))
                {
                    lc.WriteServerMessage("ip=" + reportIP, title, subtype, content, level);
                    Response.Write("#success");
                }
                else
                {
                    Response.Write("#refused " + reportIP);
                }
            }
        }
        catch (Exception ex)
        {
            Response.Write("#error " + ex.Message);
        }
    }

    void changeRecordState()
    {
        string reportIP = HttpHelper.GetClientIPAddress().ToString();
        // This first LogicControl is disposed right after the check; the update below opens its
        // own.
        using (LogicControl lc = new LogicControl())
            if (!lc.IsDNSIP(reportIP)) { Response.Write("#refused " + reportIP); return; }

        string _id = Request.QueryString["_id"];
        MongoDB.Bson.ObjectId oid;
        // An unparsable _id becomes null, which, like a non-numeric statecode, leads to #failed.
        var id_mongo = MongoDB.Bson.ObjectId.TryParse(_id, out oid) ? new MongoDB.Bson.BsonObjectId(oid) : null;
        int statecode;
        if (id_mongo == null || !int.TryParse(Request.QueryString["statecode"], out statecode)) Response.Write("#failed");
        else
        {
            string state = Request.QueryString["state"];

            bool b = false;

            using (LogicControl lc = new LogicControl())
            {
                b = lc.UpdateMonitorState(id_mongo, state, statecode) == STATECODE.SUCCESS;
            }

            if (b)
            {
                Response.Write("#success");
            }
            else
            {
                Response.Write("#failed");
            }
        }
    }

    /// <summary>
    /// False because the handler keeps per-request objects in fields.
    /// </summary>
    public bool IsReusable
    {
        get { return false; }
    }

    public void ProcessRequest(HttpContext context)
    {
        Request = context.Request;
        Response = context.Response;
        Context = context;

        StartAPI();
    }
}
