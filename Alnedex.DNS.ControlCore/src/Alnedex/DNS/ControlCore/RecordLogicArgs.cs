/*
 * Event data describing one DNS record change: the action, the record's MongoDB ObjectId, and the
 * host, domain, value, type and netmark fields. Each is exposed through a plain get/set property
 * with no checks.
 */
using MongoDB.Bson;
using System;

namespace Alnedex.DNS.ControlCore
{
    public class RecordLogicArgs : EventArgs
    {
        private RECORD_ACTION _Action;
        private BsonObjectId oid;
        private string _FQDN;
        private DNS_TYPE _Type;
        private string _host;
        private string _domain;
        private string _netmark;
        private string _value;

        public RECORD_ACTION RecordAction
        {
            get { return _Action; }
            set { _Action = value; }
        }
        public BsonObjectId ObjectId
        {
            get { return oid; }
            set { oid = value; }
        }
        public string FQDN
        {
            get { return _FQDN; }
            set { _FQDN = value; }
        }
        public DNS_TYPE DnsType
        {
            get { return _Type; }
            set { _Type = value; }
        }
        public string Host
        {
            get { return _host; }
            set { _host = value; }
        }
        public string Domain
        {
            get { return _domain; }
            set { _domain = value; }
        }
        public string Netmark
        {
            get { return _netmark; }
            set { _netmark = value; }
        }
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public RecordLogicArgs() { }
        /// <summary>
        /// Sets only the action and id; the string properties stay null and DnsType keeps its
        /// default enum value.
        /// </summary>
        public RecordLogicArgs(RECORD_ACTION action, BsonObjectId oid)
        {
            RecordAction = action;
            ObjectId = oid;
        }
        /// <summary>
        /// No constructor sets FQDN, so it stays null unless assigned afterwards. Note the
        /// parameter order: value comes before type and netmark.
        /// </summary>
        public RecordLogicArgs(RECORD_ACTION action, BsonObjectId oid, string host, string domain, string value, DNS_TYPE type, string netmark)
        {
            RecordAction = action;
            ObjectId = oid;
            Host = host;
            Domain = domain;
            DnsType = type;
            Netmark = netmark;
            Value = value;
        }

    }
}
