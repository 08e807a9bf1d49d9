/*
 * Handler signatures for query events, each passing the raw request bytes, the answer record array
 * and the top domain by ref, so any reassignment a subscriber makes is visible to the code that
 * raised the event.
 */
using System.Net;
using Alnedex.DNS.Server.Data;
using Alnedex.DNS.Server.Core;

namespace Alnedex.DNS.Server
{
    #region arguments
    /// <summary>
    /// Gets the parsed question packet, while truncation, authority, transport and client address
    /// are passed by value and stay read-only.
    /// </summary>
    public delegate void QueryStartEventHandler(ref byte[] rawData, ref DNSPacket questionPacket, ref Data.ZoneData.RawDataUnit[] answer, bool truncation, bool queryAuthority, bool isUDP, IPAddress clientIP, ref string topDomain);
    public delegate void QueryCompletedEventHandler(ref byte[] rawData, ref byte[] answerData, ref Data.ZoneData.RawDataUnit[] answer, bool truncation, bool queryAuthority, bool isUDP, IPAddress clientIP, ref string topDomain);
    /// <summary>
    /// Runs when a lookup in a known zone ends with no answer.
    /// </summary>
    public delegate void DNSQueryEventHandler(ref byte[] rawData, ref Data.ZoneData.RawDataUnit[] answers, ref DNSPacket questions, ref PacketMaker packetMaker, ref bool truncation, ref bool queryAuthority, ref string fqdn, ref string[] netmark, ref DNS_TYPE type, ref bool isUDP, ref IPAddress clientIP, ref string topDomain);
    #endregion
}
