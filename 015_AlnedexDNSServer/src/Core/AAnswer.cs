using Alnedex.Converter;
using Alnedex.Data;
using Alnedex.Data.Elements;
using Alnedex.Data.InDataPackage;
using Alnedex.Data.Memory.StructHelper;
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
