// Sign-in is real in every build: the loopback log-in below is compiled in only where this line is taken out.
#define CODE_REDIRECT
using Alnedex.Web;
using Alnedex.Web.Controls;
using System.Web;

namespace Alnedex.DNS.Web
{
    public class UserSession : SingleUserLoginSessionControl
    {
        public UserSession()
        {
            SessionTimeout = 120;
        }

        public bool VaildateLogin()
        {
#if !CODE_REDIRECT
            string ip = HttpHelper.GetClientIPAddress().ToString();
            if (ip == "127.0.0.1" || ip == "::1") DoLogin("alnedex", "#", 100);
#endif


            if (State == LoginState.Logined) return true;
            else
            {
                System.Web.HttpContext.Current.Response.Redirect("../user/signin.aspx?message=" + HttpUtility.UrlEncode("超时或未登录."));
                return false;
            }
        }
        public bool VaildateLogin(int level)
        {
#if !CODE_REDIRECT
            string ip = HttpHelper.GetClientIPAddress().ToString();
            if (ip == "127.0.0.1" || ip == "::1") DoLogin("alnedex", "#", 100);
#endif


            if (State == LoginState.Logined)
            {
                if (level <= UserLevel) return true;
                else
                {
                    System.Web.HttpContext.Current.Response.Redirect("../user/signin.aspx?message=" + HttpUtility.UrlEncode("权限拒绝，需要权限（" + level + "）。"));
                    return false;
                }

            }
            else
            {
                System.Web.HttpContext.Current.Response.Redirect("../user/signin.aspx?message=" + HttpUtility.UrlEncode("超时或未登录."));
                return false;
            }
        }
    }
}
