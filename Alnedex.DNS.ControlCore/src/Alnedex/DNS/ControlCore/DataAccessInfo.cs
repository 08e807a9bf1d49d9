/*
 * Process-wide static settings for the MySql and MongoDB connections plus a HashString. The
 * strings start as null; only the two MongoDB flags have defaults, both true.
 */
namespace Alnedex.DNS.ControlCore
{
    public class DataAccessInfo
    {
        #region database

        public static string MySql_Server;
        public static string MySql_UID;
        public static string MySql_Pwd;
        public static string MySql_Database;

        public static string MongoDB_database;
        public static string MongoDB_monitor_database;
        public static string MongoDB_username;
        public static string MongoDB_password;
        public static string MongoDB_server;


        public static bool MongoDB_AutoConnect = true;
        public static bool MongoDB_IsMaster = true;

        public static string HashString;
        #endregion
    }
}
