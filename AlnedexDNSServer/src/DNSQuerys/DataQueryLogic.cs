/*
 * Subscribes to the query engine's start and completion events. For UDP only, it reruns a query
 * whose encoded answer is longer than the configured UDP limit. The start handler is subscribed
 * but does nothing.
 */
using Alnedex.DNS.Server.Common;
using Alnedex.DNS.Server.Core;
using Alnedex.DNS.Server.Data.ZoneData;
using System.Net;

namespace Alnedex.DNS.Server.DNSQuerys
{
    public class DataQueryLogic
    {
        GBC g;
        public DataQueryLogic(GBC g)
        {
            this.g = g;
            g.query.QueryStartEvent += new QueryStartEventHandler(query_QueryStartEvent);
            g.query.QueryCompletedEvent += new QueryCompletedEventHandler(query_QueryCompletedEvent);
        }

        void query_QueryStartEvent(ref byte[] rawData, ref DNSPacket questionPacket, ref RawDataUnit[] answer, bool truncation, bool queryAuthority, bool isUDP, IPAddress clientIP, ref string topDomain)
        {

        }

        void query_QueryCompletedEvent(ref byte[] rawData, ref byte[] answerData, ref RawDataUnit[] answer, bool truncation, bool queryAuthority, bool isUDP, IPAddress clientIP, ref string topDomain)
        {
            if (isUDP)
            {
                // The limit is a configuration string parsed on every call. With a limit of "512",
                // a 600-byte answer takes this branch and a 512-byte answer does not.
                if (answerData.Length > int.Parse(g.configure.server_setting_max_udp_packet))
                {
                    if (g.configure.server_setting_debug) g.onOutputText("udp packet too large, (" + answerData.Length + ")bit.(" + answer[0].fqdn + ")(" + answer[0].type + ")", -1);
                    try
                    {
                        // Reruns the query from the raw request with the two flags set to true.
                        // answerData is a ref parameter, so the new answer replaces the one held
                        // by the code that raised the event. If the rerun throws, the oversized
                        // answer stays.
                        answerData = g.query.DoQuery(rawData, true, true, isUDP, clientIP);
                    }
                    catch { }
                }
            }
        }
    }
}
