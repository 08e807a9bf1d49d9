/*
 * An Answer subtype that holds a signed data length and an NS string.
 */
using Alnedex.Data;
using Alnedex.DNS.Server.Common;
using Alnedex.DNS.Server.Data.ZoneData;

namespace Alnedex.DNS.Server.Core
{
    public class NSAnswer :Answer
    {
        public int DataLength;
        public string NS;
    }
}
