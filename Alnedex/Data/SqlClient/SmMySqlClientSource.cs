using System;
using MySql.Data.MySqlClient;

namespace Alnedex.Data.SqlClient
{
    /// <summary>
    /// Owns a MySQL connection and a client bound to it; Dispose closes the connection.
    /// </summary>
    public class SmMySqlClientSource : IDisposable
    {
        public MySqlConnection Connection { get; private set; }
        public SmMySqlClient DataSource { get; private set; }

        protected void InitData(bool open, string connectionString)
        {
            Connection = new MySqlConnection(connectionString);
            if (open) Connection.Open();
            DataSource = new SmMySqlClient();
            DataSource.Connection = Connection;
        }

        public void Dispose()
        {
            if (Connection != null) Connection.Dispose();
        }
    }
}
