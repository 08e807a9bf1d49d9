/*
 * Keeps monitor entries in the monitorlist collection of the monitor database and copies each
 * entry's status into the records document whose _id equals the entry's recordoid. SetMongo must
 * be called before any other method. Every method that changes monitorlist then calls
 * MonitorInfoChange, which rewrites a tick-based sn in monitorinfo. A separate syncqueue
 * collection receives action entries and can be emptied.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Alnedex.DNS.ControlCore.Data
{
    public class MonitorData
    {
        private Mongo mongo = null;
        public MonitorData()
        {
        }
        public void SetMongo(Mongo mongo)
        {
            this.mongo = mongo;
        }


        /// <summary>
        /// Returns false only when ExistMonitor finds exactly one entry for id. The insert must
        /// come before UpdateMonitorState, because that method returns false when no entry exists;
        /// after the insert it marks the record with statecode -999 and the given type. Only the
        /// insert's Ok flag is returned, and the results of the two follow-up calls are dropped.
        /// </summary>
        public bool CreateMonitor(string domain,string host,string fqdn,IPAddress ip,int port,BsonObjectId id,string param,MONITOR_TYPE type,string sourcevalue,string[] backvalue,string senddata, int state)
        {
            if (ExistMonitor(id)) return false;

            MongoCollection li = mongo.GetDatabase(DataAccessInfo.MongoDB_monitor_database).GetCollection("monitorlist");
            BsonDocument doc = new BsonDocument();
            doc.Add("recordoid",id);
            doc.Add("domain",domain);
            doc.Add("host",host);
            doc.Add("fqdn",fqdn);
            // ip must not be null; it is stored in its text form.
            doc.Add("ip",ip.ToString());
            doc.Add("port",BsonInt32.Create(port));
            doc.Add("type",BsonInt32.Create((int)type));
            doc.Add("param", param);
            doc.Add("sourcevalue", sourcevalue);
            doc.Add("backvalue",BsonArray.Create(backvalue));
            doc.Add("senddata", senddata);
            doc.Add("state",BsonInt32.Create(state));
            SafeModeResult a = li.Insert(doc, SafeMode.True);
            MonitorInfoChange();
            UpdateMonitorState(id,"刷新中",-999,type);
            return a.Ok;   
        }

        /// <summary>
        /// Sets only the listed fields on the entry whose recordoid is id, so domain, host, fqdn,
        /// ip and state keep their values. Returns the count reported by the update, which is 0
        /// when no entry matches; the status write still runs in that case and returns false.
        /// </summary>
        public int UpdateMonitor(BsonObjectId id, int port, string param, MONITOR_TYPE type, string[] backvalue, string senddata)
        {
            MongoCollection li = mongo.GetDatabase(DataAccessInfo.MongoDB_monitor_database).GetCollection("monitorlist");
            BsonDocument value = new BsonDocument();
            value.Add("port", BsonInt32.Create(port));
            value.Add("recordoid", id);
            value.Add("type",BsonInt32.Create((int)type));
            value.Add("param", param);
            value.Add("backvalue",BsonArray.Create(backvalue));
            value.Add("senddata", senddata);
            UpdateDocument upd = new UpdateDocument("$set",value);
            QueryDocument qud = new QueryDocument("recordoid",id);
            SafeModeResult a = li.Update(qud, upd, SafeMode.True);
            MonitorInfoChange();
            UpdateMonitorState(id, "更改中", -999, type);
            return a.DocumentsAffected;
        }

        public bool ExistMonitor(BsonObjectId id)
        {
            MongoCollection li = mongo.GetDatabase(DataAccessInfo.MongoDB_monitor_database).GetCollection("monitorlist");
            QueryDocument doc = new QueryDocument();
            doc.Add("recordoid", id);
            MongoCursor<BsonDocument> result = li.FindAs<BsonDocument>(doc);
            // Only exactly one match counts as existing; zero entries, or several for the same id,
            // give false.
            return result.Count() == 1;
        }

        /// <summary>
        /// First clears the three monitor fields from the record, then removes every monitorlist
        /// entry for id. Returns the number of entries removed, because a1 is overwritten and the
        /// records update result is ignored.
        /// </summary>
        public int RemoveMonitor(BsonObjectId id)
        {

            MongoCollection li1 = mongo.GetDatabase().GetCollection("records");
            QueryDocument qud = new QueryDocument("_id", id);
            BsonDocument value = new BsonDocument();
            // $unset ignores these values; only the field names matter.
            value.Add("monitorstate", 1);
            value.Add("monitorstatecode", 1);
            value.Add("monitortype",1);
            UpdateDocument upd = new UpdateDocument("$unset", value);
            SafeModeResult a1 = li1.Update(qud, upd, SafeMode.True);

            MongoCollection li = mongo.GetDatabase(DataAccessInfo.MongoDB_monitor_database).GetCollection("monitorlist");
            qud = new QueryDocument("recordoid", id);
            a1 = li.Remove(qud, SafeMode.True);
            MonitorInfoChange();
            return a1.DocumentsAffected;
   
        }
        /// <summary>
        /// Removes all entries of the domain but leaves the monitor fields on their records in
        /// place.
        /// </summary>
        public int RemoveDomainMonitor(string domain)
        {
            MongoCollection li = mongo.GetDatabase(DataAccessInfo.MongoDB_monitor_database).GetCollection("monitorlist");
            QueryDocument doc = new QueryDocument("domain",domain);
            SafeModeResult result = li.Remove(doc, SafeMode.True);
            MonitorInfoChange();
            return result.DocumentsAffected;
        }

        public int DisableMonitor(BsonObjectId id)
        {
            return ChangeMonitorState(id, 0);
        }
        public int EnableMonitor(BsonObjectId id)
        {
            return ChangeMonitorState(id, 1);
        }

        /// <summary>
        /// Writes the entry's state field, 0 from DisableMonitor and 1 from EnableMonitor, and
        /// returns how many documents the update touched.
        /// </summary>
        private int ChangeMonitorState(BsonObjectId id, int state)
        {
            MongoCollection li = mongo.GetDatabase(DataAccessInfo.MongoDB_monitor_database).GetCollection("monitorlist");
            QueryDocument doc = new QueryDocument();
            doc.Add("recordoid", id);
            BsonDocument value = new BsonDocument("state", BsonInt32.Create(state));
            UpdateDocument upd = new UpdateDocument("$set", value);
            SafeModeResult result = li.Update(doc, upd, SafeMode.True);
            MonitorInfoChange();
            return result.DocumentsAffected;
        }


        /// <summary>
        /// Writes the status text, the code and, unless type is UNDEFINE, the type into the records
        /// document with _id id. Returns false without writing when ExistMonitor is false, and
        /// never calls MonitorInfoChange.
        /// </summary>
        public bool UpdateMonitorState(BsonObjectId id, string state, int statecode,MONITOR_TYPE type)
        {
            if(!ExistMonitor(id)) return false;
            MongoCollection ms_li = mongo.GetDatabase().GetCollection("records");
            QueryDocument ms_qud = new QueryDocument("_id", id);
            BsonDocument ms_value = new BsonDocument();
            ms_value.Add("monitorstate", state);
            ms_value.Add("monitorstatecode",BsonInt32.Create(statecode));
            if(type != MONITOR_TYPE.UNDEFINE) 
                ms_value.Add("monitortype",BsonInt32.Create((int)type));
            UpdateDocument ms_upd = new UpdateDocument("$set", ms_value);
            SafeModeResult ms_a1 = ms_li.Update(ms_qud, ms_upd, SafeMode.True);
            return ms_a1.DocumentsAffected == 1;
        }


        /// <summary>
        /// The empty query with Upsert updates the first monitorinfo document, or creates one when
        /// the collection is empty. sn becomes DateTime.Now.Ticks in 100-nanosecond units, so a
        /// later call writes a larger number unless the clock moves back.
        /// </summary>
        public bool MonitorInfoChange()
        {
            MongoCollection li = mongo.GetDatabase(DataAccessInfo.MongoDB_monitor_database).GetCollection("monitorinfo");
            BsonDocument value = new BsonDocument();
            value.Add("sn", BsonInt64.Create(DateTime.Now.Ticks));
            UpdateDocument upd = new UpdateDocument("$set", value);
            SafeModeResult result = li.Update(new QueryDocument(),upd,UpdateFlags.Upsert,SafeMode.True);
            return result.DocumentsAffected == 1;
        }

        public bool WriteSyncQueues(string action, BsonObjectId _rID, string fqdn,string domain)
        {
            BsonDocument rdata = new BsonDocument();
            rdata.Add("action", action);
            // This Add overload adds the element only when its condition is true, so a null rid,
            // fqdn or domain is left out of the entry, while action is always written.
            rdata.Add("rid", _rID, _rID != null);
            rdata.Add("fqdn", fqdn, fqdn != null);
            rdata.Add("domain", domain, domain != null);
            MongoCollection mc = mongo.GetDatabase(DataAccessInfo.MongoDB_monitor_database).GetCollection("syncqueue");
            SafeModeResult result = mc.Insert(rdata,SafeMode.True);
            return result.Ok;
        }
        public bool ClearSyncQueues()
        {
            MongoCollection mc = mongo.GetDatabase(DataAccessInfo.MongoDB_monitor_database).GetCollection("syncqueue");
            // Empties the whole queue and returns the write's Ok flag.
            SafeModeResult result = mc.RemoveAll(SafeMode.True);
            return result.Ok;
        }
    }
}
