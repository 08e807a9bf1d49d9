/*
 * Keeps configuration in a single document of the MongoDB "config" collection. Every update uses
 * an empty query with Upsert, so it changes one existing document or creates one, and $set touches
 * only the named field. Every read takes the first document through FindOneAs and falls back to an
 * empty list or the given default when no document or field exists. SetMongo must be called first,
 * since mongo starts null.
 */
using MongoDB.Bson;
using MongoDB.Driver;

namespace Alnedex.DNS.ControlCore.Data
{
    public class mConfigData
    {
        public mConfigData() { }
        Mongo mongo = null;
        public void SetMongo(Mongo mongo)
        {
            this.mongo = mongo;
        }
        public bool UpdateAPIUrl(string url)
        {
            MongoCollection collection = mongo.GetDatabase().GetCollection("config");
            var update = new UpdateDocument("$set", new UpdateDocument { { "apiurl", url } });
            // SafeMode.True makes the call wait for the server's acknowledgement, so Ok reflects
            // the server's reply rather than only a sent request.
            SafeModeResult result = collection.Update(new QueryDocument(), update, UpdateFlags.Upsert, SafeMode.True);
            return result.Ok;
        }

        public bool UpdateTrustIPs(string[] ips)
        {
            MongoCollection collection = mongo.GetDatabase().GetCollection("config");
            BsonDocument bson = new BsonDocument();
            // The whole array replaces the stored trustiplist, and an empty ips array stores an
            // empty list.
            bson.Add("trustiplist", new BsonArray(ips));
            var update = new UpdateDocument("$set", bson);
            SafeModeResult result = collection.Update(new QueryDocument(), update, UpdateFlags.Upsert, SafeMode.True);
            return result.Ok;
        }

        public string[] GetTrustIPList()
        {
            MongoCollection collection = mongo.GetDatabase().GetCollection("config");
            BsonDocument document = collection.FindOneAs<BsonDocument>();
            if (document == null) return new string[0];
            // A missing trustiplist field gives an empty BsonArray, so the result is an empty
            // array rather than an exception.
            BsonArray array = document["trustiplist", new BsonArray(new string[0])].AsBsonArray;
            string[] ipList = new string[array.Count];
            for (int i = 0; i < ipList.Length; i++)
            {
                // ToString on a BsonString element returns its plain text, which gives back the
                // strings written by UpdateTrustIPs.
                ipList[i] = array[i].ToString();
            }
            return ipList;
        }

        public bool UpdateDNSIPs(string[] ips)
        {
            MongoCollection collection = mongo.GetDatabase().GetCollection("config");
            BsonDocument bson = new BsonDocument();
            bson.Add("dnsiplist", new BsonArray(ips));
            var update = new UpdateDocument("$set", bson);
            SafeModeResult result = collection.Update(new QueryDocument(), update, UpdateFlags.Upsert, SafeMode.True);
            return result.Ok;
        }

        public string[] GetDNSIPList()
        {
            MongoCollection collection = mongo.GetDatabase().GetCollection("config");
            BsonDocument document = collection.FindOneAs<BsonDocument>();
            if (document == null) return new string[0];
            BsonArray array = document["dnsiplist", new BsonArray(new string[0])].AsBsonArray;
            string[] ipList = new string[array.Count];
            for (int i = 0; i < ipList.Length; i++)
            {
                ipList[i] = array[i].ToString();
            }
            return ipList;
        }

        public bool UpdateParam(string key, BsonValue value)
        {
            MongoCollection collection = mongo.GetDatabase().GetCollection("config");
            var update = new UpdateDocument("$set", new UpdateDocument { { key, value } });
            SafeModeResult result = collection.Update(new QueryDocument(), update, UpdateFlags.Upsert, SafeMode.True);
            return result.Ok;
        }
        public BsonValue GetParam(string key, BsonValue defaultValue = null)
        {
            MongoCollection collection = mongo.GetDatabase().GetCollection("config");
            BsonDocument document = collection.FindOneAs<BsonDocument>();
            // The indexer returns defaultValue when key is absent, so a missing key with no
            // default yields null.
            if (document != null) return document[key, defaultValue];
            return defaultValue;
        }
    }
}
