using Alnedex.DNS.Server.Common;
using Alnedex.MyAlnedex;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Alnedex.DNS.Server
{
    public class Recursion: IRunningAble
    {
        GBC g;
        public Recursion(GBC _g)
        {
            g = _g;
        }

        Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        IPEndPoint[] RDNSs = null;
        IPEndPoint LocalEndPoint = new IPEndPoint(IPAddress.Any, 0);
        int RecvTimeout = 10000;
        public byte[] RecursionQuery(byte[] rawData)
        {
            // One query at a time: the socket is shared, so concurrent queries would take each
            // other's replies.
            lock (this)
            {
                for (int s = 0; s < RDNSs.Length; s++)
                {
                    EndPoint getEP = RDNSs[s];
                    socket.SendTo(rawData, getEP);
                    // The largest UDP payload, so that a long reply (EDNS) is not cut.
                    byte[] recvData = new byte[65535];
                    // Only the forwarder's reply with this query's transaction ID is taken; any
                    // other datagram (a late reply, another sender) is skipped.
                    int len;
                    do len = socket.ReceiveFrom(recvData, ref getEP);
                    while (!getEP.Equals(RDNSs[s]) || len < 2 || recvData[0] != rawData[0] || recvData[1] != rawData[1]);
                    byte[] result = new byte[len];
                    Array.Copy(recvData, result, len);
                    return result;
                }
                return null;
            }
        }

        RunningState _running = RunningState.Stoped;
        public bool Resume()
        {
            return false;
        }

        public RunningState RunningState
        {
            get { return this._running; }
            private set { this._running = value; }
        }

        public bool Start()
        {
            if (RunningState == RunningState.Running) return false;
            RunningState = RunningState.Running;

            if (!string.IsNullOrEmpty(g.configure.server_setting_forwarders)) RDNSs = new IPEndPoint[] { new IPEndPoint(IPAddress.Parse(g.configure.server_setting_forwarders), 53) };
            else RDNSs = new IPEndPoint[] { new IPEndPoint(IPAddress.Parse("8.8.8.8"), 53) };
            socket.Bind(LocalEndPoint);
            socket.ReceiveTimeout = RecvTimeout;
            return true;
        }

        public void StartA()
        {
            this.Start();
        }

        public bool Stop()
        {
            if (RunningState == RunningState.Stoped) return false;
            RunningState = RunningState.Stoped;

            // A fresh unbound socket, so that a later Start can bind it.
            socket.Close();
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            return true;
        }

        public bool Suspend()
        {
            return false;
        }
    }
}
