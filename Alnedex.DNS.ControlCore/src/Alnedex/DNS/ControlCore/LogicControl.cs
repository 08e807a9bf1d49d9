/*
 * Coordinates a DNS control panel's operations on users, domains, records, monitors, netmarks and
 * shared settings across two stores: a SQL connection and a MongoDB connection. Construction opens
 * both and hands them to a set of data objects, and Dispose closes them, so one instance owns its
 * connections for its lifetime. Public methods check their inputs, delegate to a data object and
 * turn its bool or row-count result into a STATECODE. Record, monitor and domain changes then run
 * follow-up steps in a set order: adjusting record counts, bumping the SOA serial, writing monitor
 * sync-queue entries and raising static events.
 */
using System;
using System.Collections.Specialized;
using System.Data.SqlClient;
using MongoDB.Driver;
using System.Dynamic;
using MongoDB.Bson;
using Alnedex.Data;
using System.Net;

namespace Alnedex.DNS.ControlCore
{
    public class LogicControl : IDisposable
    {
        /// <summary>
        /// Created with the instance but usable only after OpenDataConnection wires them. mdd, mrd,
        /// md, dd, nd and mcd get the Mongo handle, and dd, ud, nd, msgd and cd get the SQL
        /// connection, so dd and nd see both stores.
        /// </summary>
        protected internal Data.mDomainData mdd = new Data.mDomainData();
        protected internal Data.mRecordData mrd = new Data.mRecordData();
        protected internal Data.DomainData dd = new Data.DomainData();
        protected internal Data.RecordData rd = new Data.RecordData();
        protected internal Data.MonitorData md = new Data.MonitorData();
        protected internal Data.UserData ud = new Data.UserData();
        protected internal Data.NetData nd = new Data.NetData();
        protected internal Data.mConfigData mcd = new Data.mConfigData();
        protected internal Data.MessageData msgd = new Data.MessageData();
        protected internal Data.ConfigData cd = new Data.ConfigData();

        /// <summary>
        /// Owned by this instance: created in OpenDataConnection and disposed in
        /// CloseDataConnection. onRecordAdd and onRecordRemove also use sql directly for their
        /// counter updates.
        /// </summary>
        Data.MySQL sql = null;
        Data.Mongo mongo = null;

        /// <summary>
        /// Static, so handlers attached here fire for record and domain changes made through every
        /// instance; the instance doing the work is passed as sender.
        /// </summary>
        public static event GeneralRecordHandler OnRecordOperation;
        public static event GeneralDomainHandler OnDomainDeleted;



        /// <summary>
        /// Opening happens in the constructor, so an instance is ready at once and should be
        /// disposed, for example in a using block, to release both connections.
        /// </summary>
        public LogicControl()
        {
            OpenDataConnection();
        }

        /// <summary>
        /// New handles are assigned to sql and mongo on each call. Only the Mongo handle is opened
        /// explicitly before being passed on; the SQL side shares a single Connection object among
        /// five data objects.
        /// </summary>
        public void OpenDataConnection()
        {
            sql = new Data.MySQL();
            mongo = new Data.Mongo();
            mongo.OpenMongoDB();

            mdd.SetMongo(mongo);
            mrd.SetMongo(mongo);
            md.SetMongo(mongo);
            dd.SetMongo(mongo);
            nd.SetMongo(mongo);
            mcd.SetMongo(mongo);

            dd.Connection = sql.Connection;
            ud.Connection = sql.Connection;
            nd.Connection = sql.Connection;
            msgd.Connection = sql.Connection;
            cd.Connection = sql.Connection;
        }
        /// <summary>
        /// Each handle is disposed only if it was created; the fields keep their references
        /// afterwards.
        /// </summary>
        public void CloseDataConnection()
        {
            if (mongo != null) mongo.Dispose();
            if (sql != null) sql.Dispose();
        }

        public STATECODE CreateRecord(string host, string domain, DNS_TYPE type, string netmark, string value, int ttl, RECORD_STATE_TYPE state, 
            BsonDocument domainParams)
        {
            // Passes the string "none" as the flag, which converts implicitly to a BsonValue.
            return CreateRecord(host, domain, type, netmark, value, ttl, state, domainParams, "none");
        }
        public STATECODE CreateRecord(string host, string domain, DNS_TYPE type, string netmark, string value, int ttl, RECORD_STATE_TYPE state, 
            BsonDocument domainParams, BsonValue flag)
        {
            // The duplicate check runs before netmark validation, so a duplicate with a bad
            // netmark reports CONFLICT rather than PARAM_ERROR.
            if (ExistRecord(host, domain, type, netmark, value)) return STATECODE.CONFLICT;
            if (!nd.ValidationNetmark(netmark)) return STATECODE.PARAM_ERROR;

            if (domainParams != null)
            {
                // The BsonDocument indexer with a default returns 0 when "additiontype" is absent,
                // so only a present value equal to TYPE_URL triggers the permission check. AsInt32
                // throws if the stored value is not a 32-bit integer.
                int additiontype = domainParams["additiontype", 0].AsInt32;
                if (additiontype != 0 && additiontype == (int)DNS_TYPE.TYPE_URL)
                {
                    // A URL record needs a domain grade of at least PermissionOfUrlRecord; any
                    // lower grade returns PERMISSION_REJECT before anything is written.
                    int grade = GetDomainGrade(domain);
                    if (grade < Web.PermissionList.PermissionOfUrlRecord) return STATECODE.PERMISSION_REJECT;
                }
            }

            // Follow-up work (record count, SOA serial, event) runs only when the Mongo insert
            // reports success.
            if (mrd.AddRecord(host, domain, type, netmark, value, ttl, state, domainParams, flag))
            {
                onRecordAdd(type, host, domain, value, netmark);
                return STATECODE.SUCCESS;
            }
            else
                return STATECODE.ERROR;
        }
        public STATECODE UpdateRecord(BsonObjectId _id, string host, string domain, DNS_TYPE type, string netmark, string value, int ttl, RECORD_STATE_TYPE state, 
            BsonDocument domainParams)
        {
            // Passing _id excludes the record being edited from the duplicate search, so saving a
            // record with its own unchanged values is not a conflict.
            if (ExistRecord(host, domain, type, netmark, value, _id)) return STATECODE.CONFLICT; 

            if (mrd.UpdateRecord(_id, host, domain, type, netmark, value, ttl, state, domainParams))
            {
                onRecordUpdate(_id, type, host, domain, value, netmark, ttl, state);
                return STATECODE.SUCCESS;
            }
            else
                return STATECODE.ERROR;
        }
        /// <summary>
        /// The domain argument is not used to find the record; it feeds only the follow-up counter
        /// and SOA updates in onRecordRemove.
        /// </summary>
        public STATECODE RemoveRecord(BsonObjectId _id, string domain)
        {
            if (mrd.DeleteRecord(_id))
            {
                onRecordRemove(_id, domain);
                return STATECODE.SUCCESS;
            }
            else
                return STATECODE.ERROR;
        }
        public STATECODE SetRecordState(BsonObjectId _id, RECORD_STATE_TYPE state)
        {
            // Changes only the stored state: no SOA bump, sync-queue entry or event follows.
            if (mrd.SetRecordState(_id, state)) return STATECODE.SUCCESS; else return STATECODE.ERROR;
        }
        public bool ExistRecord(string host, string domain, DNS_TYPE type, string netmark, string value)
        {
            return mrd.ExistRecord(host, domain, type, netmark, value);
        }
        public bool ExistRecord(string host, string domain, DNS_TYPE type, string netmark, string value, BsonObjectId notInclude)
        {
            return mrd.ExistRecord(host, domain, type, netmark, value, notInclude);
        }
        public bool UpdateSOASN(string domain)
        {
            return mrd.UpdateSOASN(domain);
        }

        /// <summary>
        /// Creates the monitor with state 1.
        /// </summary>
        public STATECODE CreateMonitor(string domain, string host, string fqdn, IPAddress ip, int port, BsonObjectId _id ,string param, MONITOR_TYPE type, string sourcevalue, string[] backvalue, string senddata)
        {
            return CreateMonitor(domain, host, fqdn, ip, port, _id, param, type, sourcevalue, backvalue, senddata, 1);
        }
        public STATECODE CreateMonitor(string domain, string host, string fqdn, IPAddress ip, int port, BsonObjectId _id, string param, MONITOR_TYPE type, string sourcevalue, string[] backvalue, string senddata, int state)
        {
            // The domain's grade must reach PermissionOfMonitoring, or no other check runs.
            int grade = GetDomainGrade(domain);
            if (grade < Web.PermissionList.PermissionOfMonitoring) return STATECODE.PERMISSION_REJECT;

            // Only the first backup value is compared with the source value. A null or empty
            // backup array skips the check.
            if (backvalue != null && backvalue.Length > 0 && sourcevalue == backvalue[0]) return STATECODE.PARAM_ERROR;
            // The sync-queue "ADD" entry is written only after the monitor is stored, keyed by the
            // same _id.
            if (md.CreateMonitor(domain, host, fqdn, ip, port, _id, param, type, sourcevalue, backvalue, senddata, state))
            {
                WriteMonitorSyncQueues("ADD", _id, fqdn, domain);

                return STATECODE.SUCCESS;
            }
            else
                return STATECODE.ERROR;
        }
        public STATECODE UpdateMonitor(BsonObjectId _id, string fqdn, string domain, int port, string param, MONITOR_TYPE type, string[] backvalue, string senddata)
        {
            // A nonzero return from md.UpdateMonitor counts as success. fqdn and domain are not
            // passed to the store; they only describe the queue entry.
            if (md.UpdateMonitor(_id, port, param, type, backvalue, senddata) != 0)
            {
                WriteMonitorSyncQueues("UPDATE", _id, fqdn, domain);
                return STATECODE.SUCCESS;
            }
            else
                return STATECODE.ERROR;
        }
        public STATECODE RemoveMonitor(BsonObjectId _id)
        {
            // The queue entry for a removal carries only the id, with fqdn and domain left null.
            if (md.RemoveMonitor(_id) != 0)
            {
                WriteMonitorSyncQueues("REMOVE", _id, null, null);
                return STATECODE.SUCCESS;
            }
            else
                return STATECODE.ERROR;
        }
        public STATECODE RemoveDomainMonitor(string domain)
        {
            // Returns ERROR when md.RemoveDomainMonitor reports 0, for example when the domain has
            // no monitors; DeleteDomain calls this and ignores that result.
            if (md.RemoveDomainMonitor(domain) != 0)
            {
                WriteMonitorSyncQueues("REMOVE_DOMAIN", null, null, domain);
                return STATECODE.SUCCESS;
            }
            else
                return STATECODE.ERROR;
        }
        public STATECODE DisableMonitor(BsonObjectId _id)
        {
            if (md.DisableMonitor(_id) != 0)
            {
                // The action string is written to the queue verbatim, so whatever reads the queue
                // must match this exact spelling.
                WriteMonitorSyncQueues("DISALBE", _id, null, null);
                return STATECODE.SUCCESS;
            }
            else
                return STATECODE.ERROR;
        }
        public STATECODE EnableMonitor(BsonObjectId _id)
        {
            if (md.EnableMonitor(_id) != 0)
            {
                WriteMonitorSyncQueues("ENABLE", _id, null, null);
                return STATECODE.SUCCESS;
            }
            else
                return STATECODE.ERROR;
        }
        public bool ExistMonitor(BsonObjectId _id)
        {
            return md.ExistMonitor(_id);
        }
        public STATECODE UpdateMonitorState(BsonObjectId _id, string state, int statecode)
        {
            if (md.UpdateMonitorState(_id, state, statecode, MONITOR_TYPE.UNDEFINE)) return STATECODE.SUCCESS; else return STATECODE.ERROR;
        }
        /// <summary>
        /// Returns false without writing when SharedConfig.EnableMonitorSyncQueues is off. The
        /// monitor methods above ignore this result, so they still report SUCCESS when the queue is
        /// disabled or the write fails.
        /// </summary>
        public bool WriteMonitorSyncQueues(string action, BsonObjectId _rID, string fqdn, string domain)
        {
            if (SharedConfig.EnableMonitorSyncQueues)
                return md.WriteSyncQueues(action, _rID, fqdn, domain);
            else
                return false;
        }
        /// <summary>
        /// Clears the queue whether or not queuing is enabled.
        /// </summary>
        public bool ClearMonitorSyncQueues()
        {
            return md.ClearSyncQueues();
        }


        public STATECODE CreateDomain(string domain, string username)
        {
            // An empty array means no AXFR addresses are stored for the new domain.
            return CreateDomain(domain, username, new string[0]);
        }
        public STATECODE CreateDomain(string domain, string username, string[] axfrIPs)
        {
            // A user grade of 0 blocks domain creation entirely with USER_LIMIT.
            if (GetUserGrade(username) == 0) return STATECODE.USER_LIMIT;

            // Normalising before the top-domain check means the check and both stores see the same
            // FQDN form of the name.
            domain = Helper.GetFQDN(domain);
            if (!dd.IsTopDomain(domain)) return STATECODE.PARAM_ERROR;

            // The SQL insert decides the outcome. The Mongo entry and the user's domain count
            // follow only on SUCCESS, and their own results are not checked.
            STATECODE state = dd.AddDomain(username, domain);
            if (state == STATECODE.SUCCESS)
            {
                mdd.AddDomain(domain, username, axfrIPs);
                ud.ChangeUserDomainQuantity(1, username);
            }
            return state;
        }
        /// <summary>
        /// Reads the grade from the SQL-side data object; ChangeDomainGrade keeps it in step with
        /// the Mongo side.
        /// </summary>
        public int GetDomainGrade(string domain)
        {
            return dd.GetDomainGrade(domain);
        }
        public STATECODE EnableDomain(string domain)
        {
            // SQL is updated first. If it fails, Mongo is left untouched; if Mongo then fails,
            // ERROR is returned with the SQL state already changed.
            if (!dd.ChangeState(domain, DOMAIN_STATE.ENABLED)) return STATECODE.ERROR;
            if (mdd.EnableDomain(domain)) return STATECODE.SUCCESS; else return STATECODE.ERROR;
        }
        public STATECODE DisableDomain(string domain)
        {
            if (!dd.ChangeState(domain, DOMAIN_STATE.DISABLED)) return STATECODE.ERROR;
            if (mdd.DisableDomain(domain)) return STATECODE.SUCCESS; else return STATECODE.ERROR;
        }
        /// <summary>
        /// The Mongo domain and its records are deleted first and unconditionally, so they are gone
        /// even when the SQL delete below fails.
        /// </summary>
        public STATECODE DeleteDomain(string domain)
        {
            mdd.DeleteDomain(domain);
            mrd.DeleteDomain(domain);

            // The owner must be read before the SQL row is deleted, because the lookup depends on
            // that row.
            string user = dd.GetDomainUsername(domain);

            if (dd.DeleteDomain(domain))
            {
                // The owner's domain count is decremented only when an owner was found, and the
                // monitor cleanup result is not checked.
                if (user != null) ud.ChangeUserDomainQuantity(-1, user);
                RemoveDomainMonitor(domain);
                // The username is passed to onDomainDelete, but the event itself receives only the
                // domain.
                onDomainDelete(domain, user);
                return STATECODE.SUCCESS;
            }
            else
                return STATECODE.ERROR;
        }
        public STATECODE AdminDisableDomain(string domain)
        {
            // Uses the same SQL-then-Mongo order as EnableDomain, with the same partial outcome if
            // the second step fails.
            if (!dd.ChangeState(domain, DOMAIN_STATE.ADMIN_DISABLE)) return STATECODE.ERROR;
            if (mdd.AdminDisableDomain(domain)) return STATECODE.SUCCESS; else return STATECODE.ERROR;
        }
        public STATECODE ChangeDomainGrade(string domain, int grade)
        {
            // Unlike the state changes, the grade is written to Mongo first; a SQL failure
            // afterwards leaves the Mongo grade already changed.
            if (!mdd.ChangeDomainGrade(domain, grade)) return STATECODE.ERROR;
            if (dd.ChangeDomainGrade(domain, grade)) return STATECODE.SUCCESS; else return STATECODE.ERROR;
        }
        public int GetDomainState(string domain)
        {
            // Reads state from the Mongo side as a raw int, not as DOMAIN_STATE.
            return mdd.GetDomainState(domain);
        }
        public string[] GetTopLevelDomains()
        {
            return dd.GetTopLevelDomains();
        }
        public void AddTopLevelDomain(string tld)
        {
            dd.AddTopLevelDomain(tld);
        }
        public STATECODE UpdateTopLevelDomain(string tld, string newTld)
        {
            if (dd.UpdateTopLevelDomain(tld, newTld)) return STATECODE.SUCCESS; else return STATECODE.ERROR;
        }
        public STATECODE DeleteTopLevelDomain(string tld)
        {
            if (dd.DeleteTopLevelDomain(tld)) return STATECODE.SUCCESS; else return STATECODE.ERROR;
        }
        public STATECODE UpdateDomain(string domain, string username, string[] axfrIPs)
        {
            // Updates only the Mongo-side domain; the SQL side is not touched.
            return mdd.UpdateDomain(domain, username, axfrIPs);
        }

        public STATECODE ValidateDomainForUser(string domain, string username)
        {
            if (dd.ValidateDomainForUser(domain, username)) return STATECODE.SUCCESS; else return STATECODE.ERROR;
        }
        public STATECODE ChangeDomainOwner(string domain, string newUsername, string oldUsername)
        {
            // The SQL ownership change gates the rest. Mongo and both counters follow only on
            // success; when new and old users are the same, +1 and -1 cancel out.
            if (dd.ChangeDomainOwner(domain, newUsername, oldUsername))
            {
                mdd.ChangeDomainOwner(domain, newUsername, oldUsername);
                ud.ChangeUserDomainQuantity(1, newUsername);
                ud.ChangeUserDomainQuantity(-1, oldUsername);
                return STATECODE.SUCCESS;
            }
            else
                return STATECODE.ERROR;
        }
        public STATECODE ChangeDomainOwner(string domain, string newUsername)
        {
            // The old owner is captured before the change, since it is needed afterwards to
            // decrement that user's domain count.
            string oldUsername = GetDomainUsername(domain);
            if (dd.ChangeDomainOwner(domain, newUsername))
            {
                mdd.ChangeDomainOwner(domain, newUsername);
                ud.ChangeUserDomainQuantity(1, newUsername);
                ud.ChangeUserDomainQuantity(-1, oldUsername);
                return STATECODE.SUCCESS;
            }
            else
                return STATECODE.ERROR;
        }
        public string GetDomainUsername(string domain)
        {
            return dd.GetDomainUsername(domain);
        }



        public STATECODE UpdateUserInfo(string username, string realname, string email, string homepage, string idinfo)
        {
            return ud.UpdateUserInfo(username, realname, email, homepage, idinfo);
        }
        public STATECODE ChangeUserLevel(string username, int level)
        {
            if (ud.ChangeUserLevel(username, level)) return STATECODE.SUCCESS; else return STATECODE.ERROR;
        }
        public STATECODE ChangeUserGrade(string username, int level)
        {
            if (ud.ChangeUserGrade(username, level)) return STATECODE.SUCCESS; else return STATECODE.ERROR;
        }
        public STATECODE CreateUser(string username, string password, string realname, string email, string homepage, string idinfo, string status, int grade, int userlevel)
        {
            return ud.CreateUser(username, password, realname, email, homepage, idinfo, status, grade, userlevel);
        }
        public STATECODE ChangeUserPassword(string username, string oldPassword, string newPassword)
        {
            // A null or empty new password is rejected before the store is consulted.
            if (string.IsNullOrEmpty(newPassword)) return STATECODE.ERROR;

            if (ud.ChangeUserPassword(username, oldPassword, newPassword))
                return STATECODE.SUCCESS;
            else
                return STATECODE.ERROR;
        }
        public STATECODE ChangeUserPassword(string username, string newPassword)
        {
            if (string.IsNullOrEmpty(newPassword)) return STATECODE.ERROR;

            if (ud.ChangeUserPassword(username, newPassword))
                return STATECODE.SUCCESS;
            else
                return STATECODE.ERROR;
        }
        public STATECODE ValidateUserPassword(string username, string password)
        {
            if (ud.ValidateUserPassword(username, password))
                return STATECODE.SUCCESS;
            else
                return STATECODE.ERROR;
        }
        public int GetUserlevel(string username)
        {
            return ud.GetUserlevel(username);
        }
        public int GetUserGrade(string username)
        {
            return ud.GetUserGrade(username);
        }
        public STATECODE RemoveUser(string username)
        {
            // Each owned domain goes through DeleteDomain, so its records, monitors, counts and
            // deletion event are all handled. Individual failures are ignored, and the user is
            // removed regardless.
            string[] domains = dd.GetUserDomains(username);
            foreach (string domain in domains) DeleteDomain(domain);

            // ud.RemoveUser returns a count; any nonzero value is SUCCESS.
            if (ud.RemoveUser(username) != 0)
                return STATECODE.SUCCESS;
            else
                return STATECODE.ERROR;
        }
        public bool UserIsExist(string username)
        {
            return ud.UserIsExist(username);
        }

        public NameValueCollection GetNetmarkNoteNames()
        {
            return nd.GetNetmarkNoteNames();
        }
        public void CreateNetmark(string netmark, string notename, int grade, int state)
        {
            nd.CreateNetmark(netmark, notename, grade, state);
        }
        public STATECODE UpdateNetmark(int id, string netmark, string notename, int grade, int state)
        {
            // Maps the affected row count: 1 gives SUCCESS, a larger count such as 3 gives
            // MULTI_SUCCESS, and 0 or less gives ERROR.
            int line = nd.UpdateNetmark(id, netmark, notename, grade, state);
            if (line == 1)
                return STATECODE.SUCCESS;
            else if (line > 1)
                return STATECODE.MULTI_SUCCESS;
            else
                return STATECODE.ERROR;
        }
        public STATECODE RemoveNetmark(int id)
        {
            // Same row-count mapping as UpdateNetmark.
            int line = nd.RemoveNetmark(id);
            if (line == 1)
                return STATECODE.SUCCESS;
            else if (line > 1)
                return STATECODE.MULTI_SUCCESS;
            else
                return STATECODE.ERROR;
        }
        public string GetNetmarkNoteName(string netmark)
        {
            return nd.GetNetmarkNoteName(netmark);
        }

        public Netmark[] GetNetmarks(string mark)
        {
            return nd.GetNetmarks(mark);
        }
        public Netmark[] GetNetmarks()
        {
            return nd.GetNetmarks();
        }
        public string[] GetNetmarkNames()
        {
            return nd.GetNetmarkNames();
        }
        public void SetNetmarks(Netmark[] netmarks)
        {
            nd.SetNetmarks(netmarks);
        }
        public void SetNetmarks(Netmark[] netmarks, string updateMark)
        {
            nd.SetNetmarks(netmarks, updateMark);
        }

        public STATECODE UpdateAPIUrl(string url)
        {
            // A null or empty URL returns PARAM_ERROR without touching the store.
            if (string.IsNullOrEmpty(url)) return STATECODE.PARAM_ERROR;
            if (mcd.UpdateAPIUrl(url)) return STATECODE.SUCCESS; else return STATECODE.ERROR;
        }
        public STATECODE UpdateTrustIPs(string[] ips)
        {
            // Only null is rejected; an empty array is passed on and stored.
            if (ips == null) return STATECODE.PARAM_ERROR;
            if (mcd.UpdateTrustIPs(ips)) return STATECODE.SUCCESS; else return STATECODE.ERROR;
        }
        public string[] GetTrustIPList()
        {
            return mcd.GetTrustIPList();
        }
        public STATECODE UpdateDNSIPs(string[] ips)
        {
            // Only null is rejected, as in UpdateTrustIPs.
            if (ips == null) return STATECODE.PARAM_ERROR;
            if (mcd.UpdateDNSIPs(ips)) return STATECODE.SUCCESS; else return STATECODE.ERROR;

        }
        public string[] GetDNSIPList()
        {
            return mcd.GetDNSIPList();
        }

        public STATECODE UpdateSharedParam(string key, BsonValue value)
        {
            if (mcd.UpdateParam(key, value))
            {
                return STATECODE.SUCCESS;
            }
            else
            {
                return STATECODE.ERROR;
            }
        }
        /// <summary>
        /// defaultValue is handed to the config store for missing keys and is null when omitted.
        /// </summary>
        public BsonValue GetParam(string key, BsonValue defaultValue = null)
        {
            return mcd.GetParam(key, defaultValue);
        }

        public void WriteServerMessage(string from, string title, string subtype, string content, int level)
        {
            msgd.WriteDNSServerMessage(from, title, subtype, content, level);
        }
        public int ClearMessages()
        {
            return msgd.ClearMessages();
        }

        public STATECODE WriteConfig(string key, string value)
        {
            return cd.WriteConfig(key, value);
        }

        public bool IsTrustIP(string ip)
        {
            // Fetches the trust list from the store on every call instead of caching it.
            return SmString.FindFormStringArray(GetTrustIPList(), ip);
        }
        public bool IsDNSIP(string ip)
        {
            // Like IsTrustIP, reloads the DNS server list on every call.
            return SmString.FindFormStringArray(GetDNSIPList(), ip);
        }
        void onDomainDelete(string domain, string username)
        {
            // Only the domain is passed to handlers; the username parameter is not forwarded.
            if (OnDomainDeleted != null) OnDomainDeleted(this, domain);
        }
        void onRecordRemove(BsonObjectId _id, string domain)
        {
            // Decrements the SQL record counter for the domain. The domain is passed through
            // InjectFieldReplace before being placed in the quoted literal.
            sql.DataSource.ExecNonQuery("UPDATE `domains` SET records = records - 1 WHERE domain = '" + sql.DataSource.InjectFieldReplace(domain) + "'");

            // Monitors are created with a record's _id, so removing the monitor with the same id
            // drops any monitor tied to the deleted record.
            RemoveMonitor(_id);
            UpdateSOASN(domain);
            

            if (OnRecordOperation != null)
            {
                // A delete event carries only the action and the record id.
                RecordLogicArgs args = new RecordLogicArgs(RECORD_ACTION.DELETE, _id);
                OnRecordOperation(this, args);
            }
        }
        void onRecordUpdate(BsonObjectId _id, DNS_TYPE type, string host, string domain, string value, string netmark, int ttl, RECORD_STATE_TYPE state)
        {
            // The record count is unchanged by an update, so only the SOA serial is bumped before
            // the event.
            UpdateSOASN(domain);

            if (OnRecordOperation != null)
            {
                RecordLogicArgs args = new RecordLogicArgs(RECORD_ACTION.UPDATE, _id, host, domain, value, type, netmark);
                OnRecordOperation(this, args);
            }
        }
        void onRecordAdd(DNS_TYPE type, string host, string domain, string value, string netmark)
        {
            // Increments the SQL record counter for the domain, mirroring the decrement in
            // onRecordRemove.
            sql.DataSource.ExecNonQuery("UPDATE `domains` SET records = records + 1 WHERE domain = '" + sql.DataSource.InjectFieldReplace(domain) + "'");

            // Adding an SOA record skips the serial bump; any other type bumps the domain's SOA
            // serial.
            if (type != DNS_TYPE.TYPE_SOA) UpdateSOASN(domain);

            if (OnRecordOperation != null)
            {
                // The new record's id is not known here, so the create event carries null for it.
                RecordLogicArgs args = new RecordLogicArgs(RECORD_ACTION.CREATE, null,host, domain, value, type, netmark);
                OnRecordOperation(this, args);
            }
        }

        public void Dispose()
        {
            // Closing through Dispose lets using blocks release both connections.
            CloseDataConnection();
        }
    }
}
