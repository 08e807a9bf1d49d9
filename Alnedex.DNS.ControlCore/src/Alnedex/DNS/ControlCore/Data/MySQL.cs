/*
 * Opens the project's MySQL source with a connection string that is rebuilt from the static
 * DataAccessInfo fields on every read, so changes to those fields reach instances created later.
 */
using Alnedex.Data.SqlClient;
using Alnedex.DNS.ControlCore;
using MySql.Data.MySqlClient;

namespace Alnedex.DNS.ControlCore.Data
{
    public class MySQL : SmMySqlClientSource
    {
        public MySQL()
        {
            InitData(true, Connectionstring);
        }

        public static string Connectionstring
        {
            get
            {
                MySqlConnectionStringBuilder mysql = new MySqlConnectionStringBuilder()
                {
                    Server = DataAccessInfo.MySql_Server,
                    UserID = DataAccessInfo.MySql_UID,
                    Password = DataAccessInfo.MySql_Pwd,
                    Database = DataAccessInfo.MySql_Database,

                    AllowZeroDateTime = false,
                    CharacterSet = "utf8"
                };
                // Passing true keeps the password in the returned string, which the connection
                // needs in order to log in.
                return mysql.GetConnectionString(true);
            }
        }
    }
}
