/*
 * Plain data holders for DNS resource records: a base with owner name, type, class and TTL,
 * extended by an SOA record carrying its timing fields and by a CNAME record carrying a target
 * name.
 */
using System;

namespace Alnedex.DNS.Server.Core
{
    public class Answer
    {
        public string DomainName; //长度为0-252
        public DNS_TYPE Type; //RFC 1035 рр 3.2.2
        public DNS_CLASS Class; //RFC 1035 рр 3.2.4
        public UInt32 TTL; //RFC 1035 рр 3.2.1
    }
    public class SoAAnswer : Answer
    {
        public uint DataLength;

        public string Primary;
        public string Authority;
        public uint SN;
        public uint Refresh;
        public uint Retry;
        public uint Expire;
        public uint DefaultTtl;
    }
    public class CNAMEAnswer : Answer
    {
        public int DataLength;
        public string FQDN;
    }
}
