/*
 * Reads and writes rows of the `users` table by building SQL text and passing it to helpers
 * inherited from SmMySqlClient (GetRecordCount, GetDataTable, ExecNonQuery, ExistRecord).
 * Passwords are never stored or compared as given: every method that handles one first passes it
 * through Helper.Encrypt. Login checks, user creation and both password changes therefore depend
 * on Encrypt giving the same output for the same input. Results come back as bools, STATECODE
 * values or raw affected-row counts. Most writes count as successful only when exactly one row is
 * affected.
 */
using System;

using Alnedex.Data.SqlClient;
using System.Data;

namespace Alnedex.DNS.ControlCore.Data
{
    /// <summary>
    /// Declares no fields of its own. Every method builds one statement and hands it to a
    /// base-class method.
    /// </summary>
    public class UserData : SmMySqlClient
    {
        

        public UserData()
        {
        }


        #region Users

        /// <summary>
        /// ValidateUserPassword
        /// </summary>
        public bool ValidateUserPassword(string username, string password)
        {
            // The stored password column is matched against the encrypted form of the given
            // password. A login succeeds only if Helper.Encrypt produces the same text it produced
            // when the password was saved.
            int result = base.GetRecordCount("SELECT * FROM `users` WHERE username = '" + base.InjectFieldReplace(username) + "' AND password = '"
                + base.InjectFieldReplace(Helper.Encrypt(password)) + "'");
            // Any nonzero count is treated as a match, including several rows for one username.
            if (result == 0) return false;
            else return true;
        }
        /// <summary>
        /// GetUserlevel
        /// </summary>
        public int GetUserlevel(string username)
        {
            // Stays 0 when no row matches, so callers cannot tell an unknown user from one whose
            // level is 0.
            int level = 0;
            using (DataTable dt = base.GetDataTable("SELECT * FROM `users` WHERE username = '" + base.InjectFieldReplace(username) + "'"))
            {
                // Only the first matching row is read. int.Parse throws if the userlevel column is
                // null or not numeric text.
                if (dt.Rows.Count != 0)
                    level = int.Parse(dt.Rows[0]["userlevel"].ToString());
                dt.Dispose();
            }
            return level;
        }
        /// <summary>
        /// GetUserGrade
        /// </summary>
        public int GetUserGrade(string username)
        {
            // Same lookup as GetUserlevel but reads the `grade` column. It also returns 0 for an
            // unknown user.
            int level = 0;
            using (DataTable dt = base.GetDataTable("SELECT * FROM `users` WHERE username = '" + base.InjectFieldReplace(username) + "'"))
            {
                if (dt.Rows.Count != 0)
                    level = int.Parse(dt.Rows[0]["grade"].ToString());
                dt.Dispose();
            }
            return level;
        }




        /// <summary>
        /// CreateUser
        /// </summary>
        public STATECODE CreateUser(string username, string password, string realname, string email, string homepage, string idinfo, string status, int grade, int userlevel)
        {
            // A null or empty username, password or email, and an already existing username, all
            // return the same PARAM_ERROR. A duplicate user therefore cannot be told apart from a
            // missing field.
            if (string.IsNullOrEmpty(username)) return STATECODE.PARAM_ERROR;
            if (string.IsNullOrEmpty(password)) return STATECODE.PARAM_ERROR;
            if (string.IsNullOrEmpty(email)) return STATECODE.PARAM_ERROR;
            if (this.UserIsExist(username)) return STATECODE.PARAM_ERROR;


            // The column list and the value list must stay in the same order. grade and userlevel
            // are written as quoted text, domains starts at '0' and is later moved by
            // ChangeUserDomainQuantity, and created_on is stamped from the local clock.
            int result = base.ExecNonQuery("INSERT INTO `users` (username, password, realname, email, homepage, idinfo, status, grade, userlevel, domains, created_on) VALUES (" +
                    "'" + base.InjectFieldReplace(username) + "', " +
                    "'" + base.InjectFieldReplace(Helper.Encrypt(password)) + "', " +
                    "'" + base.InjectFieldReplace(realname) + "', " +
                    "'" + base.InjectFieldReplace(email) + "'," +
                    "'" + base.InjectFieldReplace(homepage) + "', " +
                    "'" + base.InjectFieldReplace(idinfo) + "', " +
                    "'" + base.InjectFieldReplace(status) + "', " +
                    "'" + grade +  "'," +
                    "'" + userlevel +  "'," +
                    "'0'," +
                    "'" + Helper.GetMySqlDateTime(DateTime.Now) + "'" +
                    ")");
            // Any affected-row count other than exactly 1 is reported as ERROR.
            if (result == 1) return STATECODE.SUCCESS;
            else return STATECODE.ERROR;
        }


        /// <summary>
        /// UpdateUserInfo
        /// </summary>
        public STATECODE UpdateUserInfo(string username, string realname, string email, string homepage, string idinfo)
        {
            // Only the four profile columns change here. Password, status, grade and level each
            // have their own method.
            int result = base.ExecNonQuery("UPDATE `users` SET " +
                    "`realname`='" + base.InjectFieldReplace(realname) + "', " +
                    "email = '" + base.InjectFieldReplace(email) + "', " +
                    "homepage ='" + base.InjectFieldReplace(homepage) + "', " +
                    "idinfo = '" + base.InjectFieldReplace(idinfo) + "' WHERE username = '" + base.InjectFieldReplace(username) + "'");
            // An unknown username updates zero rows and gives ERROR.
            if (result == 1) return STATECODE.SUCCESS;
            else return STATECODE.ERROR;
        }


        /// <summary>
        /// UserIsExist
        /// </summary>
        public Boolean UserIsExist(string username)
        {
            // True when at least one row has this username. CreateUser relies on this to refuse
            // duplicates.
            return base.ExistRecord("SELECT * FROM `users` WHERE username = '" + base.InjectFieldReplace(username) + "'");
        }



        /// <summary>
        /// ChangeUserPassword
        /// </summary>
        public bool ChangeUserPassword(string username, string oldPassword, string newPassword)
        {
            // Both passwords are encrypted before being placed in the statement. The row changes
            // only when the stored value equals the encrypted old password, so a wrong old
            // password yields false.
            int result = base.ExecNonQuery("UPDATE `users` SET `password`='" + Helper.Encrypt(newPassword) + "' WHERE username = '" + base.InjectFieldReplace(username) + "' AND password = '" + Helper.Encrypt(oldPassword) + "'");
            return result == 1;
        }
        /// <summary>
        /// Overload without the old-password condition: it overwrites whatever password is stored
        /// for the user.
        /// </summary>
        public bool ChangeUserPassword(string username, string newPassword)
        {
            int result = base.ExecNonQuery("UPDATE `users` SET `password`='" + Helper.Encrypt(newPassword) + "' WHERE username = '" + base.InjectFieldReplace(username) + "'");
            return result == 1;
        }


        /// <summary>
        /// The level is embedded as quoted text. True only when exactly one row changes.
        /// </summary>
        public bool ChangeUserLevel(string username, int level)
        {
            int result = base.ExecNonQuery("UPDATE `users` SET userlevel='" + level + "' WHERE username = '" + base.InjectFieldReplace(username) + "'");
            return result == 1;
        }
        public bool ChangeUserGrade(string username, int grade)
        {
            int result = base.ExecNonQuery("UPDATE `users` SET grade='" + grade + "' WHERE username = '" + base.InjectFieldReplace(username) + "'");
            return result == 1;
        }

        /// <summary>
        /// GetUserQuantity
        /// </summary>
        public int GetUserQuantity()
        {
            // Counts every row in the table through the id column, with no filter.
            return base.GetRecordCount("SELECT `id` FROM `users`");
        }



        /// <summary>
        /// ChangeUserDomainQuantity
        /// </summary>
        /// <param name="changes">增多就是传正数，反之传负</param>
        public int ChangeUserDomainQuantity(int changes, string username)
        {
            
            // The adjustment is made relative to the stored value in a single statement; for
            // example, domains 3 with changes -1 becomes 2. The raw affected-row count is
            // returned, 0 for an unknown username.
            return base.ExecNonQuery("UPDATE `users` SET domains = domains + " + changes + " WHERE username = '" + base.InjectFieldReplace(username) + "'");
        }

        /// <summary>
        /// RemoveUser
        /// </summary>
        public int RemoveUser(string username)
        {
            // Returns the number of deleted rows, 0 for an unknown username. Domains owned by the
            // user in the MongoDB collection are not touched here.
            return base.ExecNonQuery("DELETE FROM `users` WHERE username = '" + base.InjectFieldReplace(username) + "'");
        }

        #endregion
    }
}
