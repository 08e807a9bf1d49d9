using System.Data;
using MySql.Data.MySqlClient;

namespace Alnedex.Data.SqlClient
{
    /// <summary>
    /// Runs SQL on a MySQL connection that it is given.
    /// </summary>
    public class SmMySqlClient
    {
        public MySqlConnection Connection { get; set; }

        /// <summary>
        /// Runs the command; returns the rows it matched.
        /// </summary>
        public int ExecNonQuery(string sql)
        {
            OpenConnection();
            using (MySqlCommand command = new MySqlCommand(sql, Connection))
                return command.ExecuteNonQuery();
        }

        public DataTable GetDataTable(string sql)
        {
            DataTable table = new DataTable();
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(sql, Connection))
                adapter.Fill(table);
            return table;
        }

        /// <summary>
        /// The number of rows that the select returns.
        /// </summary>
        public int GetRecordCount(string sql)
        {
            using (DataTable table = GetDataTable(sql))
                return table.Rows.Count;
        }

        /// <summary>
        /// Whether the select returns at least one row.
        /// </summary>
        public bool ExistRecord(string sql)
        {
            OpenConnection();
            using (MySqlCommand command = new MySqlCommand(sql, Connection))
            using (MySqlDataReader reader = command.ExecuteReader())
                return reader.Read();
        }

        /// <summary>
        /// Escapes a value to be put between quotes in SQL (null gives "").
        /// </summary>
        public string InjectFieldReplace(string value)
        {
            if (value == null) return "";
            return MySqlHelper.EscapeString(value);
        }

        private void OpenConnection()
        {
            if (Connection.State != ConnectionState.Open) Connection.Open();
        }
    }
}
