using System;
using System.Collections.Generic;
using Alnedex.DNS.Server.Common;
using Alnedex.MyAlnedex;
using MongoDB.Bson;

namespace Alnedex.DNS.Server.Memory
{
    /// <summary>
    /// In-memory copy of the top-level domains (Mongo collection "tlds", with trailing dots),
    /// used to find the zone of a queried name.
    /// </summary>
    public class MemoryData
    {
        GBC g;
        public string[] TopLevel = new string[0];

        public MemoryData(GBC g)
        {
            this.g = g;
        }

        public bool loadTLDs()
        {
            try
            {
                List<string> tlds = new List<string>();
                foreach (BsonDocument doc in g.mongo.database.GetCollection("tlds").FindAllAs<BsonDocument>())
                    tlds.Add(doc["tld", ""].ToString());
                TopLevel = tlds.ToArray();
                g.onOutputText("load TLDs success, " + TopLevel.Length + " TLDs loaded.", OutputType.OK);
                return true;
            }
            catch (Exception e)
            {
                g.onOutputText("load TLDs error." + "(" + e.Message + ")", -1);
                return false;
            }
        }
    }

    public class Memory
    {
        /// <summary>
        /// Appends src[offset .. offset+count) to dest.
        /// </summary>
        public static void MemCat(ref List<byte> dest, ref byte[] src, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++) dest.Add(src[i]);
        }
    }
}
