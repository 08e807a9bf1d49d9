/*
 * An Answer subtype that holds a data length and a 32-bit unsigned address value.
 */
using Alnedex.Data;
using Alnedex.DNS.Server.Common;
using Alnedex.DNS.Server.Data.ZoneData;

namespace Alnedex.DNS.Server.Core
{
    public class AAnswer : Answer
    {
        public uint DataLength;
        public uint Address;
    }
}
