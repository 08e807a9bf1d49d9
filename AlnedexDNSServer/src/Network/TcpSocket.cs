/*
 * Serves DNS over TCP on port 53, with one socket for IPv4 and one for IPv6. Start binds and
 * listens on both families when the TCP setting is on. Each listening socket then runs a chain of
 * BeginAccept calls, and every accepted client re-arms the accept before its data is read. A
 * client's reads collect a two-byte big-endian length prefix and the message in its own
 * SocketObject. Once enough bytes are held, the collected bytes, prefix included, go to DoQuery
 * with isUDP false. The answer is sent and the client is closed. Stop closes the listeners, after
 * which the pending accept fails silently.
 */
using Alnedex.DNS.Server.Common;
using Alnedex.DNS.Server.DNSQuerys;
using Alnedex.MyAlnedex;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Alnedex.DNS.Server.Network
{
    public class TcpSocket : IRunningAble, IDisposable
    {
        GBC g;
        public TcpSocket(GBC g)
        {
            this.g = g;
        }
        Socket socketv4 = null;
        Socket socketv6 = null;



        void startsocket()
        {
            // When the setting is false, neither socket is created and both stay null.
            if (!g.configure.server_net_tcp.StringToBool())
            {
                g.onOutputText("[tcp] dns tcp socket disabled...", OutputType.Comment);
                return;
            }
            socketv4 = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // The port is fixed at 53 rather than taken from the configuration.
            IPEndPoint IPEP = new IPEndPoint(IPAddress.Any, 53);
            g.onOutputText("[tcp] tcp socket bind endpoint:" + IPEP.ToString(), OutputType.OK);
            try
            {
                socketv4.Bind(IPEP);
            }
            catch (Exception e)
            {
                g.onOutputText("[tcp] tcp socket bind error..." + "(" + e.Message + ")", -1);
                // A failed bind closes and nulls that socket, so the listen step below and
                // shutdownsocket both skip it.
                socketv4.Close();
                socketv4 = null;
            }

            socketv6 = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
            // IPv6 only, as on Windows: on Linux a dual-stack [::]:53 clashes with 0.0.0.0:53.
            socketv6.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, true);

            IPEndPoint IPEP6 = new IPEndPoint(IPAddress.IPv6Any, 53);
            g.onOutputText("[tcp] tcp socket bind endpoint:" + IPEP6.ToString(), OutputType.OK);
            try
            {
                socketv6.Bind(IPEP6);
            }
            catch (Exception e)
            {
                g.onOutputText("[tcp] tcp socket bind error..." + "(" + e.Message + ")", -1);
                socketv6.Close();
                socketv6 = null;
            }

            // Each family that is bound listens, even when the other failed to bind.
            if (socketv4 != null) try
            {
                // Allows a backlog of 100 pending connections. The accept chain starts before the
                // log line is written.
                socketv4.Listen(100);
                startSocketAsyncAccept(socketv4);
                g.onOutputText("[tcp] tcp socket listen up..." + IPEP.ToString(), OutputType.OK);
            }
            catch (Exception e)
            {
                g.onOutputText("[tcp] tcp socket(" + IPEP.ToString() + ") listen error..." + e.Message, -1);
            }
            if (socketv6 != null) try
            {
                socketv6.Listen(100);
                startSocketAsyncAccept(socketv6);
                g.onOutputText("[tcp] tcp socket listen up..." + IPEP6.ToString(), OutputType.OK);
            }
            catch (Exception e)
            {
                g.onOutputText("[tcp] tcp socket(" + IPEP6.ToString() + ") listen error..." + e.Message, -1);
            }
        }
        void startSocketAsyncAccept(Socket socket)
        {
            try
            {
                // The listening socket is passed as the state object, so the callback knows which
                // socket to re-arm. An exception here, for example on a closed socket, is
                // swallowed and ends that socket's chain.
                socket.BeginAccept(acceptAsyncCallBack, socket);
            }
            catch { }
        }

        void acceptAsyncCallBack(IAsyncResult ia)
        {
            try
            {
                Socket acceptSocket = ia.AsyncState as Socket;
                // Re-arms before handling this client, so a slow client never pauses accepting.
                // This also runs when EndAccept below fails.
                startSocketAsyncAccept(acceptSocket);

                try
                {
                    Socket clientSocket = acceptSocket.EndAccept(ia);
                    // Each client gets its own 512-byte read buffer and its own accumulation
                    // state, tagged with the listener's address family.
                    SocketObject clientSocketObj = new SocketObject(new byte[512], acceptSocket.AddressFamily);
                    clientSocketObj.Socket = clientSocket;

                    clientSocket.BeginReceive(clientSocketObj.Buffer, 0, clientSocketObj.Buffer.Length, SocketFlags.None, recvAsyncCallBack, clientSocketObj);
                }
                catch { }
            }
            catch { }
        }
        void recvAsyncCallBack(IAsyncResult ia)
        {
            SocketObject socketObj = ia.AsyncState as SocketObject;
            try
            {
                int bytesReceived = socketObj.Socket.EndReceive(ia);

                // The first read must hold the 2-byte length prefix; a later read may bring a
                // single byte.
                if (bytesReceived == 0 || bytesReceived < 2 && socketObj.NeedRecv == 0)
                {
                    socketObj.Socket.Close();
                    return;
                }
                if (socketObj.NeedRecv == 0)
                {
                    // The prefix is big-endian, so its two bytes are swapped for BitConverter. For
                    // example, 0x00 0x1D gives 29, so 31 bytes are needed in all. The prefix is
                    // read as a signed 16-bit value, so 0x8000 or more turns negative and, like 0,
                    // closes the connection.
                    socketObj.NeedRecv = BitConverter.ToInt16(new byte[] { socketObj.Buffer[1], socketObj.Buffer[0] }, 0);
                    if (socketObj.NeedRecv <= 0)
                    {
                        socketObj.Socket.Close();
                        return;
                    }
                }
                // Appends only the bytes delivered by this read to the accumulated data.
                Memory.Memory.MemCat(ref socketObj.ReceivedData, ref socketObj.Buffer, 0, bytesReceived);

                // The received data holds the length prefix as well as the message.
                if (socketObj.ReceivedData.Count < socketObj.NeedRecv + 2)
                {
                    // Reads again into the same buffer, and this callback runs again with the same
                    // accumulated state.
                    socketObj.Socket.BeginReceive(socketObj.Buffer, 0, socketObj.Buffer.Length, SocketFlags.None, recvAsyncCallBack, socketObj);
                    return;
                }
                // The buffer is replaced by all the collected bytes, which includes the prefix and
                // any bytes beyond NeedRecv + 2 that arrived in the last read.
                socketObj.Buffer = socketObj.ReceivedData.ToArray();

                byte[] answerData = null;
                if (bytesReceived != 0)
                {
                    try
                    {
                        // The client's address comes from RemoteEndPoint. If the query throws, the
                        // error is logged and answerData stays null, so nothing is sent.
                        answerData = g.query.DoQuery(socketObj.Buffer, false, false, false, ((IPEndPoint)socketObj.Socket.RemoteEndPoint).Address);
                    }
                    catch (Exception e)
                    {
                        g.onOutputText(e.ToString(), -1);
                    }
                    if (answerData != null && answerData.Length != 0)
                    {
                        try
                        {
                            // A blocking send of the whole answer. The socket is closed right
                            // after, so each connection serves a single message.
                            socketObj.Socket.Send(answerData, SocketFlags.None);
                        }
                        catch (Exception e) { g.onOutputText(e.ToString(), -1); }
                    }
                }
                socketObj.Socket.Close();
            }
            catch { socketObj.Socket.Close(); }
        }

        void sendAsyncCallBack(IAsyncResult ia)
        {

        }

        /// <summary>
        /// Each listener is closed in its own try, so a failure on one does not stop the other.
        /// Nulling the fields lets a later Start create them again.
        /// </summary>
        void shutdownsocket()
        {
            try
            {
                if (socketv4 != null)
                {
                    g.onOutputText("shutdown TCP socket over IPv4...", OutputType.OK);
                    socketv4.Close();
                    socketv4 = null;
                }
            }
            catch { }
            try
            {
                if (socketv6 != null)
                {
                    g.onOutputText("shutdown TCP socket over IPv6...", OutputType.OK);
                    socketv6.Close();
                    socketv6 = null;
                }
            }
            catch { }
        }
        void setoptsocket(ref Socket socket)
        {
            try
            {
                socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.KeepAlive, 5000);
            }
            catch { }
        }
        RunningState _runningState = RunningState.Stoped;
        public bool Resume()
        {
            return false;
        }

        public RunningState RunningState
        {
            get { return this._runningState; }
            private set { this._runningState = value; }
        }

        /// <summary>
        /// The state becomes Running before binding, so a Start whose binds fail still counts as
        /// running, and a second Start returns false until Stop is called.
        /// </summary>
        public bool Start()
        {
            if (RunningState == RunningState.Running) return false;
            RunningState = RunningState.Running;

            startsocket();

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

            shutdownsocket();
            return true;
        }

        public bool Suspend()
        {
            return false;
        }

        /// <summary>
        /// Goes through Stop, so it closes nothing when the state is already Stoped.
        /// </summary>
        public void Dispose()
        {
            this.Stop();
            this.socketv4 = null;
        }
    }
}
