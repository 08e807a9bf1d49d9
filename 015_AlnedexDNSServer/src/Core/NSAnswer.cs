using Alnedex.Converter;
using Alnedex.Data;
using Alnedex.Data.Elements;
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
