/*
 * Writes report rows into the MySQL messages table through the inherited ExecNonQuery, and can
 * delete all of them.
 */
using Alnedex.Data.SqlClient;
using System;
using System.Linq;

namespace Alnedex.DNS.ControlCore.Data
{
    public class MessageData : SmMySqlClient
    {
        public void WriteDNSServerMessage(string from, string title, string subtype, string content, int level)
        {
            // Each string argument passes through InjectFieldReplace before it is joined into the
            // SQL text; type is a fixed literal, and date is the local current time formatted by
            // Helper.GetMySqlDateTime.
            ExecNonQuery("INSERT INTO `messages` (type, `from`, title, subtype, content, level, date) VALUES ('DNS服务器报告', '" + InjectFieldReplace(from) + "', '" + InjectFieldReplace(title) + "', '" + InjectFieldReplace(subtype) + "', '" + InjectFieldReplace(content) + "', '" + level + "', '" + Helper.GetMySqlDateTime(DateTime.Now) + "')");
        }

        public int ClearMessages()
        {
            // Deletes every row with no filter and returns the count that ExecNonQuery reports.
            return ExecNonQuery("DELETE FROM `messages`");
        }

        public MessageData()
        {

        }
    }
}
