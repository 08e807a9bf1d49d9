using System.Collections.Generic;
using Alnedex.DNS.Server.Common;
using Alnedex.DNS.Server.Data.ZoneData;
using MongoDB.Bson;
using MongoDB.Driver;

namespace Alnedex.DNS.Server.Data
{
    /// <summary>
    /// Lookups in the zone collections "records" and "domains", in the shapes the control core
    /// writes. Only records whose state is "ok" are served.
    /// </summary>
    public class ZoneDataQuery
    {
        GBC g;
        public ZoneDataQuery(GBC g)
        {
            this.g = g;
        }

        /// <summary>
        /// Returns null when no record has this name, an empty array when the name has no record
        /// of this type; otherwise the records of the first netmark in the client's list that has
        /// any ("default" comes last).
        /// </summary>
        public RawDataUnit[] QueryRawData(string fqdn, string[] netmark, DNS_TYPE type)
        {
            List<BsonDocument> found = findRecords(new QueryDocument { { "fqdn", fqdn }, { "state", "ok" } });
            if (found == null || found.Count == 0) return null;
            foreach (string mark in netmark)
            {
                List<RawDataUnit> units = new List<RawDataUnit>();
                foreach (BsonDocument doc in found)
                {
                    if (doc["type"].ToInt32() == (int)type && doc["netmark", "default"].ToString() == mark) units.Add(toRawDataUnit(doc));
                }
                if (units.Count != 0) return units.ToArray();
            }
            return new RawDataUnit[0];
        }

        /// <summary>
        /// Every enabled record of the zone whose apex is fqdn, between two copies of its SOA, as a
        /// zone transfer must be; null or empty when the zone has no SOA.
        /// </summary>
        public RawDataUnit[] QueryAXFRRawData(string fqdn)
        {
            List<BsonDocument> found = findRecords(new QueryDocument { { "domain", fqdn }, { "state", "ok" } });
            if (found == null) return null;
            BsonDocument soa = found.Find(doc => doc["type"].ToInt32() == (int)DNS_TYPE.TYPE_SOA && doc["fqdn"].ToString() == fqdn);
            if (soa == null) return new RawDataUnit[0];
            found.Remove(soa);
            found.Insert(0, soa);
            found.Add(soa);
            return found.ConvertAll(toRawDataUnit).ToArray();
        }

        public string[] GetAXFRIPs(string domain)
        {
            MongoCollection domains = g.mongo.GetDomainsCollection();
            if (domains == null) return null;
            BsonDocument doc = domains.FindOneAs<BsonDocument>(new QueryDocument("domain", domain));
            if (doc == null || !doc.Contains("axfrips")) return null;
            List<string> ips = new List<string>();
            foreach (BsonValue ip in doc["axfrips"].AsBsonArray) ips.Add(ip.ToString());
            return ips.ToArray();
        }

        /// <summary>
        /// Whether the zone exists with this state (1 is enabled).
        /// </summary>
        public bool topDomainExist(string topDomain, int state)
        {
            MongoCollection domains = g.mongo.GetDomainsCollection();
            if (domains == null) return false;
            return domains.FindOneAs<BsonDocument>(new QueryDocument { { "domain", topDomain }, { "state", state } }) != null;
        }

        List<BsonDocument> findRecords(QueryDocument query)
        {
            MongoCollection records = g.mongo.GetRecordsCollection();
            if (records == null) return null;
            return new List<BsonDocument>(records.FindAs<BsonDocument>(query));
        }

        RawDataUnit toRawDataUnit(BsonDocument doc)
        {
            RawDataUnit unit = new RawDataUnit();
            unit.fqdn = doc["fqdn"].ToString();
            unit.type = (DNS_TYPE)doc["type"].ToInt32();
            unit.value = doc["value", ""].ToString();
            unit.ttl = doc["ttl", 0].ToInt32();
            foreach (BsonElement element in doc) unit.parameters[element.Name] = element.Value.ToString();
            return unit;
        }
    }
}
