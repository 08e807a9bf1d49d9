using System.Collections.Generic;

namespace Alnedex.DNS.Server.Data.ZoneData
{
    /// <summary>
    /// One record as stored in the Mongo collection "records"; parameters holds every field of
    /// the document as text (SOA: primary, authority, sn, refresh, retry, expire, minttl; MX:
    /// mxlevel).
    /// </summary>
    public class RawDataUnit
    {
        public string fqdn;
        public DNS_TYPE type;
        public string value;
        public int ttl;
        public Dictionary<string, string> parameters = new Dictionary<string, string>();
    }
}
