using System.IO;
using System.Net;
using System.Web;

namespace Alnedex.Web
{
    public static class HttpHelper
    {
        /// <summary>
        /// Physical folder of the site, ending with a path separator.
        /// </summary>
        public static string PathRoot
        {
            get
            {
                string path = HttpRuntime.AppDomainAppPath;
                return path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// Virtual root of the site without the trailing slash ("" at the server root).
        /// </summary>
        public static string WebRoot
        {
            get { return HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/'); }
        }

        public static IPAddress GetClientIPAddress()
        {
            return IPAddress.Parse(HttpContext.Current.Request.UserHostAddress);
        }
    }
}
