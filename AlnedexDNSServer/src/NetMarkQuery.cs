/*
 * Loads tagged address ranges from the "netmarks" collection into an in-memory array and answers
 * which tags cover a given address. LoadNetmark reads every document sorted by level. It swaps in
 * the new array only after every document has parsed. GetNetmark walks that array in level order
 * and always ends its result with "default".
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Alnedex.DNS.Server.Common;
using Alnedex.MyAlnedex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Alnedex.DNS.Server
{
    public class NetMarkQuery
    {
        GBC g;
        public NetMarkQuery(GBC g)
        {
            this.g = g;
        }
        /// <summary>
        /// Blocks until a load succeeds, trying every 5 seconds. The first attempt comes only after
        /// the first 5-second sleep.
        /// </summary>
        public void RetryLoadNetmark()
        {
            do
                System.Threading.Thread.Sleep(5000);
            while (!LoadNetmark());
        }
        public bool LoadNetmark()
        {
            try
            {
                MongoCollection collectionNetmark = g.mongo.database.GetCollection("netmarks");
                // Creates the "level" index on the first load if it does not exist, so the sort
                // below can use it.
                if (!collectionNetmark.IndexExists("level"))
                {
                    collectionNetmark.CreateIndex("level");
                    g.onOutputText("create netmarks collection index.", OutputType.OK);
                }
                MongoCursor<BsonDocument> query = collectionNetmark.FindAllAs<BsonDocument>().SetSortOrder("level");
                List<Netmark> netmarksListBuffer = new List<Netmark> { };
                foreach (BsonDocument dom in query)
                {
                    Netmark netMarkBuffer = new Netmark();
                    netMarkBuffer.Mark = dom["mark"].ToString();
                    // A missing field or an unparsable IP throws. The whole load then ends with
                    // false and the previous array stays in use.
                    netMarkBuffer.IP = IPAddress.Parse(dom["ip"].ToString());
                    netMarkBuffer.Mask = dom["mask"].ToInt32();
                    // Offset and address are read as 64-bit values and cast to uint, which keeps
                    // their low 32 bits.
                    netMarkBuffer.Offset = (uint)dom["offset"].ToInt64();
                    netMarkBuffer.Address = (uint)dom["address"].ToInt64();
                    netmarksListBuffer.Add(netMarkBuffer);
                }
                // The array is replaced in one assignment, so readers see either the old array or
                // the new one, never a partly filled list.
                netMarksBuffer = netmarksListBuffer.ToArray();
                g.onOutputText("load Netmarks success, " + netmarksListBuffer.Count + " Netmarks loaded.", OutputType.OK);
                return true;
            }
            catch (Exception e)
            {
                g.onOutputText("load Netmarks error." + "(" + e.Message + ")", -1);
                return false;
            }
        }
        Netmark[] netMarksBuffer = null;
        public string[] GetNetmark(IPAddress ip)
        {
            List<string> netMarks = new List<string>();
            uint addrbit = 0;
            byte[] buffer = ip.GetAddressBytes();
            Array.Reverse(buffer);
            addrbit = BitConverter.ToUInt32(buffer, 0);
            if (netMarksBuffer == null) netMarks.Add("default");
            else
            {
                foreach (Netmark item in netMarksBuffer)
                {
                    if (addrbit >= item.Address & addrbit <= item.Address + item.Offset)
                    {
                        netMarks.Add(item.Mark);
                    }
                }
                netMarks.Add("default");
            }
            return netMarks.ToArray();
        }
    }
    /// <summary>
    /// One tagged address range. GetNetmark reads only Mark, Address and Offset; IP and Mask are
    /// stored from the document but not used in matching.
    /// </summary>
    public class Netmark
    {
        public string Mark;
        public IPAddress IP;
        public uint Address;
        public int Mask;
        public uint Offset;
    }
}
