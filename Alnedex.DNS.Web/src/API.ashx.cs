/*
 * Routes each request by the apitype query value: "system" goes to SystemApis, "dns" goes to
 * Interfaces, and anything else, including no value, gets the fixed text ___API_OK, which serves
 * as a reachability answer.
 */
using System.Web;
using System.Web.SessionState;
using Alnedex.DNS.ControlCore;
using Alnedex.DNS.ControlCore.Data;
using System.Web.Services;
using Alnedex.Web;

public class API : IHttpHandler, IRequiresSessionState
{
    /// <summary>
    /// These fields hold per-request state, which works because IsReusable returns false and
    /// ASP.NET then creates a new handler for each request.
    /// </summary>
    private HttpRequest Request = null;
    private HttpResponse Response = null;
    private HttpContext Context = null;

    public API()
    {
    }

    public void ProcessRequest(HttpContext context)
    {
        Request = context.Request;
        Response = context.Response;
        Context = context;

        if (Request.QueryString["apitype"] == "system")
        {
            SystemApis api = new SystemApis();
            api.ProcessRequest(context);
        }
        else if (Request.QueryString["apitype"] == "dns")
        {
            System.Web.IHttpHandler api = new Interfaces();
            api.ProcessRequest(context);
        }
        else
        {
            Response.Write("___API_OK");
        }
    }
    public bool IsReusable
    {
        get
        {
            return false;
        }
    }
}
