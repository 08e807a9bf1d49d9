using System.Net;
using Alnedex.DNS.Server.Data;
using Alnedex.DNS.Server.Core;

namespace Alnedex.DNS.Server
{
    #region arguments
    /// <summary>
    /// Runs before the answer is built; the ref parameters let a handler replace the packet, the
    /// answer records or the top domain.
    /// </summary>
    public delegate void QueryStartEventHandler(ref byte[] rawData, ref DNSPacket questionPacket, ref ZoneData.RawDataUnit[] answer, bool truncation, bool queryAuthority, bool isUDP, IPAddress clientIP, ref string topDomain);
    /// <summary>
    /// Runs once the answer bytes exist, so a handler can still swap them before they are sent.
    /// </summary>
    public delegate void QueryCompletedEventHandler(ref byte[] rawData, ref byte[] answerData, ref ZoneData.RawDataUnit[] answer, bool truncation, bool queryAuthority, bool isUDP, IPAddress clientIP, ref string topDomain);
    #endregion
}
