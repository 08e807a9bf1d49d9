/*
 * Holds the state for one pending UDP receive: the socket, a receive buffer, and an endpoint that
 * the receive call overwrites with the sender's address.
 */
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

namespace Alnedex.DNS.Server.Network
{
    public class SocketObject
    {
        public Socket Socket;
        public byte[] Buffer;
        public AddressFamily AF = AddressFamily.InterNetwork;
        public EndPoint EndPoint = null;
        public List<byte> ReceivedData = new List<byte>();
        public int NeedRecv = 0;

        public SocketObject(byte[] buffer, AddressFamily af)
        {
            this.AF = af;
            // The wildcard endpoint must match the socket's address family for ReceiveFrom; any
            // other family leaves EndPoint null.
            if (af == AddressFamily.InterNetwork)
                EndPoint = new IPEndPoint(IPAddress.Any, 0);
            else if (af == AddressFamily.InterNetworkV6)
                EndPoint = new IPEndPoint(IPAddress.IPv6Any, 0);
            this.Buffer = buffer;
        }
    }
}
