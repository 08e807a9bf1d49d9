/*
 * Holds site-wide settings in static fields that all callers share, starting from built-in
 * defaults. LoadConfig overwrites them from the MySQL `config` table, so it must run before code
 * such as Helper.SendMail reads the SMTP values; otherwise those readers see the empty defaults.
 */
namespace Alnedex.DNS.ControlCore
{
    public class Config
    {
        public static string Smtp_Host = "";
        public static string Smtp_User = "";
        public static string Smtp_Password = "";
        public static string Smtp_From = "";
        public static string Smtp_Name = "";
        public static bool Smtp_EnableTls = false;

        /// <summary>
        /// 主服务器URL
        /// </summary>
        public static string Set_UrlServer1 = "localhost";
        /// <summary>
        /// 站点名称（默认是程序的名称）
        /// </summary>
        public static string Name = "SybetorDNS";

        /// <summary>
        /// 创建用户后赋予的Grade(了解LibDNSServer的用户系统)
        /// </summary>
        public static string Set_NewUserGrade = "1";

        public static void LoadConfig()
        {
            using (Data.MySQL manager = new Data.MySQL())
            {
                System.Data.DataTable dt = manager.DataSource.GetDataTable("SELECT * FROM `config`");
                foreach (System.Data.DataRow r in dt.Rows)
                {
                    // Keys are matched exactly and case-sensitively. Unknown keys are ignored,
                    // keys absent from the table leave the defaults in place, and Name is never
                    // loaded here. A NULL value fails the (string) cast with InvalidCastException.
                    switch(r["key"].ToString())
                    {
                        case "smtp_host":Smtp_Host = (string) r["value"]; break;
                        case "smtp_user":Smtp_User = (string) r["value"]; break;
                        case "smtp_password":Smtp_Password = (string) r["value"]; break;
                        case "smtp_from":Smtp_From = (string) r["value"]; break;
                        case "smtp_name":Smtp_Name = (string) r["value"]; break;
                        case "smtp_enabletls":Smtp_EnableTls = SmString.StringToBool((string)r["value"]); break;
                        case "set_urlserver1": Set_UrlServer1 = (string)r["value"]; break;
                        case "set_newusergrade": Set_NewUserGrade = (string)r["value"]; break;
                    }
                }
            }
        }
    }

}
