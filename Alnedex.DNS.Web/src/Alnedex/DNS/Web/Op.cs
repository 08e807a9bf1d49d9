/*
 * Builds a password-recovery token for a user whose stored email matches the one given.
 */
using Alnedex.DNS.ControlCore.Data;
using Alnedex.Security;
using System.Data;

namespace Alnedex.DNS.Web
{
    public class Op
    {
        /// <summary>
        /// Returns null if the username matches no row or several rows, and "err" if the email
        /// differs by exact comparison. Otherwise it returns ControlCore.Helper.Encrypt applied to
        /// the Get32MD5 hash of the stored password followed by the username.
        /// </summary>
        public static string MakePasswordRecoverSecret(string username, string email)
        {
            string r = null;
            using (MySQL mysql = new MySQL())
            {
                DataTable dt = mysql.DataSource.GetDataTable("SELECT * FROM `users` WHERE username = '" + mysql.DataSource.InjectFieldReplace(username) + "'");
                if (dt.Rows.Count == 1)
                {
                    if (email == (string)dt.Rows[0]["email"])
                    {
                        string p = (string)dt.Rows[0]["password"];
                        p = SmHash.Get32MD5(p);

                        r = ControlCore.Helper.Encrypt(p + username);
                    }
                    else
                    {
                        r = "err";
                    }
                }
            }
            return r;
        }
    }
}
