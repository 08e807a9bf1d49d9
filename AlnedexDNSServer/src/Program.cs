using Alnedex.Data;
using Alnedex.DNS.Server.Common;
using Alnedex.DNS.Server.Core;
using Alnedex.DNS.Server.Data.ZoneData;
using Alnedex.DNS.Server.Memory;
using Alnedex.DNS.Server.Network;
using Alnedex.MyAlnedex;
using System.Net.Sockets;
using System.Xml.Serialization;

namespace Alnedex.DNS.Server
{
    class Program
    {
        static void Main(string[] args)
        {
            new Startup().Start();
            // The server's threads run in the background, so the program waits for them.
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
