/*
 * Adds, edits, deletes, counts and looks up DNS record documents in the records collection of the
 * default Mongo database, and raises a domain's SOA serial. SetMongo must be called first. Records
 * are matched by _id, or by domain for work that covers a whole domain, and state is stored as the
 * lowercase enum name.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Alnedex.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alnedex.DNS.ControlCore.Data
{
    public class mRecordData:SmMySqlClient
    {
        Mongo mongo = null;
        public mRecordData()
        { }

        public void SetMongo(Mongo mongo)
        {
            this.mongo = mongo;
        }

        public bool AddRecord(string host,string domain,DNS_TYPE type,string netmark, string value, int ttl, RECORD_STATE_TYPE state, BsonDocument domainParams,BsonValue flag)
        {
            MongoDatabase md = mongo.GetDatabase();
            MongoCollection mc = md.GetCollection("records");
            BsonDocument bdoc = new BsonDocument();
            bdoc["fqdn"] = Helper.GetFQDN(host + "." + domain);
            bdoc["domain"] = domain;
            bdoc["host"] = host;
            bdoc["type"] = (int)type;
            bdoc["value"] = value;
            bdoc["netmark"] = netmark;
            bdoc["ttl"] = ttl;
            bdoc["state"] = state.ToString().ToLower();
            bdoc["flag"] = flag;

            if (domainParams != null)
            {
                // These are copied after the fixed fields, so a parameter with the same name, such
                // as ttl, replaces that value.
                foreach (var domainParam in domainParams)
                {
                    bdoc[domainParam.Name] = domainParam.Value;
                }
            }

            SafeModeResult smr = mc.Save(bdoc, SafeMode.True);
            return smr.Ok;
        }
        /// <summary>
        /// Uses $set, so fields not written here, including flag, keep their values, and state is
        /// kept when UNDEFINED is passed. Returns true when the update touched at least one
        /// document.
        /// </summary>
        public bool UpdateRecord(BsonObjectId _id, string host, string domain, DNS_TYPE type, string netmark, string value, int ttl,RECORD_STATE_TYPE state, BsonDocument domainParams)
        {
            MongoDatabase md = mongo.GetDatabase();
            MongoCollection mc = md.GetCollection("records");
            QueryDocument qd = new QueryDocument();
            qd.Add("_id", _id);

            BsonDocument bdoc = new BsonDocument();
            bdoc["fqdn"] = Helper.GetFQDN(host + "." + domain);
            bdoc["domain"] = domain;
            bdoc["host"] = host;
            bdoc["type"] = (int)type;
            bdoc["value"] = value;
            bdoc["netmark"] = netmark;
            bdoc["ttl"] = ttl;
            if(state!=RECORD_STATE_TYPE.UNDEFINED) bdoc["state"] = state.ToString().ToLower();

            if (domainParams != null)
            {
                foreach (var domainParam in domainParams)
                {
                    bdoc[domainParam.Name] = domainParam.Value;
                }
            }

            UpdateDocument udoc = new UpdateDocument("$set", bdoc);
            SafeModeResult smr = mc.Update(qd, udoc, SafeMode.True);
            return !(smr.DocumentsAffected == 0);
        }
        public bool DeleteRecord(BsonObjectId _id)
        {
            MongoDatabase md = mongo.GetDatabase();
            MongoCollection mc = md.GetCollection("records");
            QueryDocument qd = new QueryDocument("_id",_id);

            SafeModeResult smr = mc.Remove(qd, SafeMode.True);
            // True when a document with that _id was removed.
            return !(smr.DocumentsAffected == 0);
        }
        public bool SetRecordState(BsonObjectId _id, RECORD_STATE_TYPE state)
        {
            MongoDatabase md = mongo.GetDatabase();
            MongoCollection mc = md.GetCollection("records");
            QueryDocument qd = new QueryDocument("_id",_id);
            UpdateDocument ud = new UpdateDocument("$set", new BsonDocument("state", state.ToString().ToLower()));
            SafeModeResult smr = mc.Update(qd,ud, SafeMode.True);
            return !(smr.DocumentsAffected == 0);
        }
        public int GetRecordQuantity()
        {
            MongoDatabase md = mongo.GetDatabase();
            MongoCollection mc = md.GetCollection("records");
            // Counts every document and narrows the long result to int.
            return (int)mc.Count();
        }

        /// <summary>
        /// Requires an exact match on all five fields; fqdn and ttl are not compared.
        /// </summary>
        public bool ExistRecord(string host, string domain, DNS_TYPE type, string netmark, string value)
        {
            MongoDatabase md = mongo.GetDatabase();
            MongoCollection mc = md.GetCollection("records");
            QueryDocument qd = new QueryDocument();
            qd["domain"] = domain;
            qd["host"] = host;
            qd["type"] = (int)type;
            qd["value"] = value;
            qd["netmark"] = netmark;
            if (mc.FindOneAs<BsonDocument>(qd) == null) return false;
            else return true;
        }
        public bool ExistRecord(string host, string domain, DNS_TYPE type, string netmark, string value, BsonObjectId notInclude)
        {
            MongoDatabase md = mongo.GetDatabase();
            MongoCollection mc = md.GetCollection("records");
            QueryDocument qd = new QueryDocument();
            qd["domain"] = domain;
            qd["host"] = host;
            qd["type"] = (int)type;
            qd["value"] = value;
            qd["netmark"] = netmark;
            // Leaves out the document notInclude, so a record's own document does not count as a
            // match.
            qd["_id"] = new BsonDocument("$ne", notInclude);
            if (mc.FindOneAs<BsonDocument>(qd) == null) return false;
            else return true;
        }

        /// <summary>
        /// Reads the first SOA document of the domain and raises its sn by one: 41 becomes 42, and
        /// a missing sn becomes 1. Returns false when the domain has no SOA document or the update
        /// changed nothing.
        /// </summary>
        public bool UpdateSOASN(string domain)
        {
            MongoCollection mc = mongo.GetDatabase().GetCollection("records");
            QueryDocument qd = new QueryDocument("domain", domain);
            qd.Add("type", (int)DNS_TYPE.TYPE_SOA);
            BsonDocument bdoc = mc.FindOneAs<BsonDocument>(qd);
            if (bdoc != null)
            {
                // int.Parse throws FormatException when the stored sn is not an integer.
                bdoc["sn"] = int.Parse(bdoc["sn", 0].ToString()) + 1;
                ObjectId id = bdoc["_id"].AsObjectId;
                // _id must be taken out of the document because $set cannot modify _id; the rest
                // of the document is then set back onto the same id.
                bdoc.Remove("_id");
                UpdateDocument udoc = new UpdateDocument("$set", bdoc);
                SafeModeResult smr = mc.Update(new QueryDocument("_id", id), udoc, SafeMode.True);
                return smr.DocumentsAffected == 1;
            }
            return false;
        }

        public bool DeleteDomain(string domain)
        {
            QueryDocument qd = new QueryDocument("domain", domain);
            MongoCollection mc = mongo.GetDatabase().GetCollection("records");
            SafeModeResult smr = mc.Remove(qd, SafeMode.True);
            // Removes every record of the domain and returns Ok, which is true even when nothing
            // matched.
            return smr.Ok;
        }
    }
}
