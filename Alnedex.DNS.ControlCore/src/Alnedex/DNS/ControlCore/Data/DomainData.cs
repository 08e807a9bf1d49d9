/*
 * Stores per-user domains in a SQL `domains` table through the base class's query helpers, and a
 * list of top-level domains in a Mongo "tlds" collection. Each SQL method builds its statement by
 * concatenating the arguments, each string passed through base.InjectFieldReplace. Results come
 * back as a status code, a bool from the affected-row count, or a sentinel when nothing matches.
 * The top-level-domain methods and IsTopDomain use the mongo field, so SetMongo must be called
 * before them or they throw a NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Web.Configuration;

using Alnedex.Data.SqlClient;

using MongoDB.Bson;
using MongoDB.Driver;

namespace Alnedex.DNS.ControlCore.Data
{
	public class DomainData : SmMySqlClient
	{
		
		/// <summary>
		/// Stays null until SetMongo is called; only the top-level-domain methods read it.
		/// </summary>
		private Mongo mongo = null;

		public DomainData() { }
		public void SetMongo(Mongo mongo) { this.mongo = mongo; }

        /// <summary>
        /// New domains get grade 1 unless the overload below is given another grade.
        /// </summary>
        public STATECODE AddDomain(string username, string domain)
        {
            return AddDomain(username, domain, 1);
        }
        public STATECODE AddDomain(string username, string domain, int grade)
        {
            if (string.IsNullOrEmpty(username)) return STATECODE.PARAM_ERROR;
            else if (string.IsNullOrEmpty(domain)) return STATECODE.PARAM_ERROR;
            else if (this.ExistDomain(domain)) return STATECODE.CONFLICT;
            else
            {
                // A new row starts with a records counter of 0 and the ENABLED state; RecordChange
                // keeps the counter up to date afterwards.
                int add = base.ExecNonQuery("INSERT INTO `domains` (username, domain, records, state, grade, created_on) VALUES ('" + base.InjectFieldReplace(username) + "', '" + base.InjectFieldReplace(domain) + "', '" + 0 + "', '" + (int)DOMAIN_STATE.ENABLED + "', '" + grade + "', '" + Helper.GetMySqlDateTime(DateTime.Now) + "')");
                // Anything but exactly one inserted row is reported as ERROR.
                if (add == 1) return STATECODE.SUCCESS;
                else return STATECODE.ERROR;
            }
        }
        public bool ValidateDomainForUser(string domain, string username)
        {
            if (string.IsNullOrEmpty(domain)) return false;
            else if (string.IsNullOrEmpty(username)) return false;
            else
            {
                int count = base.GetRecordCount("SELECT * FROM `domains` WHERE username = '" + base.InjectFieldReplace(username) + "' AND domain = '" + base.InjectFieldReplace(domain) + "'");
                if (count == 0) return false;
                else return true;
            }
        }
        /// <summary>
        /// Moves the domain only if oldUsername still owns it; returns false when no row matched.
        /// </summary>
        public bool ChangeDomainOwner(string domain, string newUsername, string oldUsername)
        {
            int update = base.ExecNonQuery("UPDATE `domains` SET username = '" + base.InjectFieldReplace(newUsername) + "' WHERE username = '" + base.InjectFieldReplace(oldUsername) + "' AND domain = '" + base.InjectFieldReplace(domain) + "'");
            if (update == 0) return false;
            else return true;
        }
        /// <summary>
        /// Moves the domain whatever its current owner; true if at least one row changed.
        /// </summary>
        public bool ChangeDomainOwner(string domain, string newUsername)
        {
            int update = base.ExecNonQuery("UPDATE `domains` SET username = '" + base.InjectFieldReplace(newUsername) + "' WHERE domain = '" + base.InjectFieldReplace(domain) + "'");
            if (update == 0) return false;
            else return true;
        }

        public bool ExistDomain(string domain)
        {
            return base.ExistRecord("SELECT * FROM `domains` WHERE domain = '" + base.InjectFieldReplace(domain) + "'");
        }
        public int GetDomainsTotal()
        { return GetRecordCount("SELECT * FROM `domains`"); }

        public string[] GetTopLevelDomains()
        {
            MongoDatabase db = mongo.GetDatabase();
            MongoCollection collection = db.GetCollection("tlds");
            // Results are sorted by the "tld" field, not by the "sort" field that the add and
            // update methods write.
            var query = collection.FindAllAs<BsonDocument>().SetSortOrder("tld");
            ArrayList arr = new ArrayList();
            foreach (BsonDocument doc in query)
            { arr.Add(doc["tld", ""].ToString()); }
            return arr.ToArray(typeof(string)) as string[];
        }
        public void AddTopLevelDomain(string tld)
        {
            // Trim runs before the empty check, so a whitespace-only tld adds nothing; a null tld
            // throws here.
            tld = tld.Trim();
            if (string.IsNullOrEmpty(tld)) return;
            tld = Helper.FQDNFormat(tld);
            MongoDatabase db = mongo.GetDatabase();
            MongoCollection collection = db.GetCollection("tlds");
            BsonDocument doc = new BsonDocument();
            doc.Add("tld", tld);
            // Every entry is stored with sort 0.
            doc.Add("sort", BsonInt32.Create(0));
            collection.Insert(doc);
        }
        public bool UpdateTopLevelDomain(string tld, string newTld)
        {
            newTld = newTld.Trim();
            if (string.IsNullOrEmpty(newTld)) return false;
            newTld = Helper.FQDNFormat(newTld);
            // The old name is trimmed and formatted the same way as stored values so the query can
            // match them.
            tld = Helper.FQDNFormat(tld.Trim());
            MongoDatabase db = mongo.GetDatabase();
            MongoCollection collection = db.GetCollection("tlds");
            BsonDocument doc = new BsonDocument();
            doc.Add("tld", newTld);
            // An update also resets sort to 0.
            doc.Add("sort", BsonInt32.Create(0));
            var query = new QueryDocument("tld", tld);
            var update = new UpdateDocument("$set", doc);
            SafeModeResult result = collection.Update(query, update, SafeMode.True);

            if (result.DocumentsAffected == 0) return false;
            else return true;
        }
        public bool DeleteTopLevelDomain(string domain)
        {
            MongoCollection collection = mongo.GetDatabase().GetCollection("tlds");
            // The argument is matched exactly as given, without the Trim and Helper.FQDNFormat
            // that add and update apply.
            var query = new QueryDocument("tld", domain);
            SafeModeResult result = collection.Remove(query, SafeMode.True);

            if (result.DocumentsAffected == 0) return false;
            else return true;
        }

        /// <summary>
        /// The change flag has no effect here. If add and remove are both true, both updates run
        /// and the counter ends unchanged, for example 5 becomes 6 and then 5 again.
        /// </summary>
        public void RecordChange(string domain, bool add, bool remove, bool change)
        {
            if (add) base.ExecNonQuery("UPDATE `domains` SET records = records + 1 WHERE domain = '" + base.InjectFieldReplace(domain) + "'");
            if (remove) base.ExecNonQuery("UPDATE `domains` SET records = records - 1 WHERE domain = '" + base.InjectFieldReplace(domain) + "'");
        }

        public bool DeleteDomain(string domain)
        {
            // True only when exactly one row was deleted.
            if (base.ExecNonQuery("DELETE FROM `domains` WHERE domain = '" + base.InjectFieldReplace(domain) + "'") == 1) return true;
            else return false;
        }
        public int DeleteDomainByUser(string username)
        {
            // Returns the number of rows deleted, which is 0 when the user owns no domains.
            return base.ExecNonQuery("DELETE FROM `domains` WHERE username = '" + base.InjectFieldReplace(username) + "'");
        }

        public bool IsTopDomain(string domain)
        {
            // Reads the whole TLD list on every call. The check is true only when
            // Helper.getTopLevelDomain, given that list, returns the domain unchanged.
            return Helper.getTopLevelDomain(GetTopLevelDomains(), domain) == domain;
        }

        public int GetDomainGrade(string domain)
        {
            // -1 means no row was found for the domain.
            int grade = -1;
            DataTable gradetable = GetDataTable("SELECT * FROM `domains` WHERE domain = '" + base.InjectFieldReplace(domain) + "'");
            // Reads only the first matching row; int.Parse throws if the stored grade is not an
            // integer.
            if (gradetable.Rows.Count != 0) grade = int.Parse(gradetable.Rows[0]["grade"].ToString());
            return grade;
        }

        public string GetDomainUsername(string domain)
        {
            // Stays null when the domain has no row.
            string username = null;
            DataTable table = GetDataTable("SELECT * FROM `domains` WHERE domain = '" + base.InjectFieldReplace(domain) + "'");
            if (table.Rows.Count != 0) username = table.Rows[0]["username"].ToString();
            return username;
        }

        public bool ChangeDomainGrade(string domain, int grade)
        {return base.ExecNonQuery("UPDATE `domains` SET grade = '" + grade + "' WHERE domain = '" + base.InjectFieldReplace(domain) + "'") == 1; }

        public bool ChangeState(string domain, DOMAIN_STATE state)
        { return base.ExecNonQuery("UPDATE `domains` SET state = " + (int)state + " WHERE domain = '" + base.InjectFieldReplace(domain) + "'") == 1; }

        /// <summary>
        /// Returns an empty array when the user owns no domains.
        /// </summary>
        public string[] GetUserDomains(string username)
        {
            ArrayList arrDomains = new ArrayList();
            DataTable GetUserDomainsTable = GetDataTable("SELECT * FROM `domains` WHERE username = '" + base.InjectFieldReplace(username) + "'");
            foreach (DataRow row in GetUserDomainsTable.Rows)
            {
                arrDomains.Add(row["domain"].ToString());
            }
            return arrDomains.ToArray(typeof(string)) as string[];
        }
    }
}
