/*
 * Each helper builds a short JavaScript statement and passes it to Script. Text and URLs are
 * escaped with JavaScriptStringEncode so they fit inside single quotes. On a Web Forms page the
 * statement is registered as a startup script; otherwise it is written straight into the response
 * inside a script tag.
 */
using System.Web;
using System.Web.UI;

namespace Alnedex.Web.UI
{
    /// <summary>
    /// Client scripts for the current response: message box, redirect, refresh and close.
    /// </summary>
    public static class WebForms
    {
        static void Script(string script)
        {
            HttpContext context = HttpContext.Current;
            Page page = context.Handler as Page;
            if (page != null)
            {
                // A per-request counter in Items gives each script its own key (script0, script1,
                // ...). RegisterStartupScript keeps only one script per type and key, so this lets
                // several calls in one request all emit.
                int n = context.Items["Alnedex.WebForms"] is int ? (int)context.Items["Alnedex.WebForms"] + 1 : 0;
                context.Items["Alnedex.WebForms"] = n;
                page.ClientScript.RegisterStartupScript(typeof(WebForms), "script" + n, script, true);
            }
            else context.Response.Write("<script type=\"text/javascript\">" + script + "</script>");
        }

        public static void MessageBox(string text)
        {
            Script("alert('" + HttpUtility.JavaScriptStringEncode(text) + "');");
        }

        public static void ScriptRedirect(string url)
        {
            Script("location.href = '" + HttpUtility.JavaScriptStringEncode(url) + "';");
        }

        public static void RefreshParentWindow()
        {
            Script("if (window.opener) window.opener.location.reload();");
        }

        public static void ClosePage()
        {
            Script("window.close();");
        }

        public static void RefreshPage()
        {
            // Navigates to the current URL again.
            Script("location.href = location.href;");
        }
    }
}
