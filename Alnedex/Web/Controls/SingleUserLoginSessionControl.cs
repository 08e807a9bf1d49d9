/*
 * Keeps a login's user name and level in the request's ASP.NET session under two fixed keys, and
 * mirrors them in this object's properties. DoLogin and DoLogout change the session and then call
 * ReadSession, so afterwards the properties match the session. A new instance reports not logged
 * in until ReadSession runs.
 */
using System.Web;
using System.Web.SessionState;

namespace Alnedex.Web.Controls
{
    public enum LoginState
    {
        NotLogin = 0,
        Logined = 1
    }

    /// <summary>
    /// The login of one user, kept in the ASP.NET session of the request.
    /// </summary>
    public class SingleUserLoginSessionControl
    {
        const string KeyUserName = "Alnedex.Login.UserName";
        const string KeyUserLevel = "Alnedex.Login.UserLevel";

        /// <summary>
        /// Minutes of the session once logged in.
        /// </summary>
        public int SessionTimeout { get; set; } = 20;

        public LoginState State { get; private set; } = LoginState.NotLogin;
        public string UserName { get; private set; }
        public int UserLevel { get; private set; }

        /// <summary>
        /// Null when there is no current request or it has no session.
        /// </summary>
        static HttpSessionState Session
        {
            get { return HttpContext.Current == null ? null : HttpContext.Current.Session; }
        }

        public void ReadSession()
        {
            HttpSessionState session = Session;
            // Login depends only on the name key holding a string; the level is then unboxed
            // straight to int.
            if (session != null && session[KeyUserName] is string)
            {
                UserName = (string)session[KeyUserName];
                UserLevel = (int)session[KeyUserLevel];
                State = LoginState.Logined;
            }
            else
            {
                UserName = null;
                UserLevel = 0;
                State = LoginState.NotLogin;
            }
        }

        public string ReadSession(string key)
        {
            // Gives null when there is no session or the stored value is not a string.
            return Session == null ? null : Session[key] as string;
        }

        public void DoLogin(string username, string password, int level)
        {
            HttpSessionState session = Session;
            session[KeyUserName] = username;
            session[KeyUserLevel] = level;
            // The timeout is set only at login, when both keys are stored.
            session.Timeout = SessionTimeout;
            ReadSession();
        }

        public void DoLogout()
        {
            HttpSessionState session = Session;
            if (session != null)
            {
                // Only the two login keys are removed; other session values remain.
                session.Remove(KeyUserName);
                session.Remove(KeyUserLevel);
            }
            ReadSession();
        }
    }
}
