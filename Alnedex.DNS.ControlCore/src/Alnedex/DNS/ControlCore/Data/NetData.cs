/*
 * Handles netmarks in two stores. IP range entries are documents in the MongoDB "netmarks"
 * collection, while note names, grade and state are rows of the MySQL `netmarks` table, reached
 * through the base class. SetMongo must be called before any MongoDB method, because mongo starts
 * null and each of those methods dereferences it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Data;
using MongoDB.Bson;
using MongoDB.Driver;
using System.Collections.Specialized;

namespace Alnedex.DNS.ControlCore.Data
{
    public class NetData : Alnedex.Data.SqlClient.SmMySqlClient
    {
        public NetData() { }
        Mongo mongo = null;
        public void SetMongo(Mongo mongo)
        {
            this.mongo = mongo;
        }

        public Netmark[] GetNetmarks()
        {
            ArrayList resultAry = new ArrayList();

            MongoDatabase database = mongo.GetDatabase();
            MongoCollection collection = database.GetCollection("netmarks");

            // In both GetNetmarks overloads the indexer throws when mark, ip, mask, offset or
            // address is missing, and only level falls back to 0. IPAddress.Parse throws on a
            // malformed ip string.
            MongoCursor<BsonDocument> docCol = collection.FindAllAs<BsonDocument>();
            foreach (BsonDocument doc in docCol)
            {
                Netmark nmark = new Netmark();

                nmark.Mark = doc["mark"].ToString();
                nmark.IP = IPAddress.Parse(doc["ip"].ToString());
                nmark.Mask = doc["mask"].ToInt32();
                // Offset and address are read as Int64 and narrowed to uint, so values above
                // int.MaxValue, such as 4294967295, come back intact.
                nmark.Offset = (uint)doc["offset"].ToInt64();
                nmark.Address = (uint)doc["address"].ToInt64();
                nmark.Level = doc["level",0].ToInt32();

                resultAry.Add(nmark);
            }

            return (Netmark[])resultAry.ToArray(typeof(Netmark));
        }
        public Netmark[] GetNetmarks(string markName)
        {
            ArrayList resultAry = new ArrayList();

            MongoDatabase database = mongo.GetDatabase();
            MongoCollection collection = database.GetCollection("netmarks");

            // Only documents whose mark equals markName exactly are returned; an unknown name
            // yields an empty array.
            QueryDocument query = new QueryDocument("mark", markName);
            MongoCursor<BsonDocument> docCol = collection.FindAs<BsonDocument>(query);
            foreach (BsonDocument doc in docCol)
            {
                Netmark nmark = new Netmark();
                
                nmark.Mark = doc["mark"].ToString();
                nmark.IP = IPAddress.Parse(doc["ip"].ToString());
                nmark.Mask = doc["mask"].ToInt32();
                nmark.Offset = (uint)doc["offset"].ToInt64();
                nmark.Address = (uint)doc["address"].ToInt64();
                nmark.Level = doc["level",0].ToInt32();

                resultAry.Add(nmark);
            }

            return (Netmark[])resultAry.ToArray(typeof(Netmark));
        }

        public void SetNetmarks(Netmark[] netmarks)
        {
        }
        public void SetNetmarks(Netmark[] netmarks, string updateMark)
        {
            MongoDatabase database = mongo.GetDatabase();
            MongoCollection collection = database.GetCollection("netmarks");

            // Every document carrying updateMark is removed before the inserts, so the call
            // replaces that mark's set. Each new document takes its mark from netmark.Mark, not
            // from updateMark. If an insert throws, the documents already removed are not
            // restored.
            collection.Remove(new QueryDocument("mark", updateMark));
            foreach (Netmark netmark in netmarks)
            {
                BsonDocument doc = new BsonDocument();
                doc["mark"] = netmark.Mark;
                doc["ip"] = netmark.IP.ToString();
                doc["mask"] = netmark.Mask;
                // Written as Int64 to match the ToInt64 reads above, since that type holds the
                // full uint range.
                doc["offset"] = (long)netmark.Offset;
                doc["address"] = (long)netmark.Address;
                doc["level"] = netmark.Level;
                collection.Insert(doc);
            }
        }

        public string[] GetNetmarkNames()
        {
            MongoDatabase database = mongo.GetDatabase();
            MongoCollection collection = database.GetCollection("netmarks");

            // Returns each distinct mark value once, as text.
            return collection.Distinct("mark").Select(a => a.ToString()).ToArray();
        }
        public NameValueCollection GetNetmarkNoteNames()
        {
            NameValueCollection nvc = new NameValueCollection();
            DataTable dt = base.GetDataTable("SELECT * FROM `netmarks`");
            foreach (DataRow r in dt.Rows)
            {
                // NameValueCollection.Add appends instead of replacing, so two rows with the same
                // netmark make Get return both note names joined by a comma.
                nvc.Add(r["netmark"].ToString(), r["notename"].ToString());
            }
            return nvc;
        }

        public bool CreateNetmark(string netmark, string notename, int grade, int state)
        {
            // A duplicate needs both the same notename and the same netmark; a match on only one
            // of them still inserts. True is returned after the insert without checking its
            // affected-row count.
            if(ExistRecord("SELECT * FROM `netmarks` WHERE notename = '"+InjectFieldReplace(notename)+"' AND netmark = '"+InjectFieldReplace(netmark)+"'"))return false;
            base.ExecNonQuery("INSERT INTO `netmarks` (notename, netmark, grade, state) VALUES ('"+InjectFieldReplace(notename)+"', '"+InjectFieldReplace(netmark)+"', '"+grade+"', '"+state+"')");
            return true;
        }
        public int UpdateNetmark(int id, string netmark, string notename, int grade, int state)
        {
            // Returns the affected-row count, which is 0 when no row has this id.
            return base.ExecNonQuery("UPDATE `netmarks` SET netmark = '" + InjectFieldReplace(netmark) + "', notename = '"+InjectFieldReplace(notename)+"', grade = '" + grade + "', state = '" + state + "' WHERE id = " + id);
        }
        public int RemoveNetmark(int id)
        {
            return base.ExecNonQuery("DELETE FROM `netmarks` WHERE id = "+id);
        }

        public string GetNetmarkNoteName(string netmark)
        {
            DataTable dt = base.GetDataTable("SELECT `notename` FROM `netmarks` WHERE netmark = '" + InjectFieldReplace(netmark) + "'");
            // Exactly one matching row is required; zero rows and several rows both yield the
            // placeholder text.
            if (dt.Rows.Count == 1)
            {
                return dt.Rows[0][0].ToString();
            }
            else return "*不存在";
        }


        public bool ValidationNetmark(string netmark)
        {
            return true;
        }
    }
}
