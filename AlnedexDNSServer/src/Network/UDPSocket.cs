/*
 * Listens for DNS over UDP on port 53 on every address the host name resolves to, plus both
 * loopback addresses. Start marks the service running and binds one socket per address. Each
 * socket keeps one asynchronous receive pending, and the callback re-arms it before handling the
 * datagram. Datagrams beginning with three zero bytes go to the event manager as commands. Others
 * go to the query engine, and its answer is sent back to the sender. Stop closes every recorded
 * socket.
 */
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System;
using Alnedex;
using Alnedex.DNS.Server.Common;
using Alnedex.MyAlnedex;

namespace Alnedex.DNS.Server.Network
{
    public class UdpSocket : IRunningAble, IDisposable
    {
        GBC g;
        /// <summary>
        /// Every created socket is recorded here, including ones whose bind failed, so
        /// shutdownsocket can close them.
        /// </summary>
        List<Socket> sockets = new List<Socket>();
        RunningState _runningState = RunningState.Stopped;

        /// <summary>
        /// Construct UdpSocket class, initialzed the service.
        /// </summary>
        /// <param name="_g">The Service DNS object.</param>
        public UdpSocket(GBC _g)
        {
            g = _g;
        }

        #region Async Operation

        void startsocket()
        {
            // The setting is a string converted to bool; when it is false no socket is created,
            // but Start still reports the service as running.
            if (!(g.configure.server_net_udp.StringToBool()))
            {
                g.onOutputText("dns udp socket disabled...", MyAlnedex.OutputType.Comment);
                return;
            }

            IPAddress[] lookupRes = Dns.GetHostAddresses(Dns.GetHostName());
            IPAddress[] localAddrs = new IPAddress[lookupRes.Length + 2];
            Array.Copy(lookupRes, localAddrs, lookupRes.Length);
            localAddrs[localAddrs.Length - 2] = IPAddress.Parse("127.0.0.1");
            localAddrs[localAddrs.Length - 1] = IPAddress.Parse("::1");

            foreach (IPAddress localAddr in localAddrs)
            {
                // A failure on one address, such as port 53 already being bound there, is logged
                // and the loop moves on to the next address.
                try
                {
                    AddressFamily af = localAddr.AddressFamily;
                    Socket socket = new Socket(af, SocketType.Dgram, ProtocolType.Udp);
                    // The socket is added before Bind so that Stop closes it even if binding
                    // throws.
                    sockets.Add(socket);
                    setoptsocket(ref socket);
                    IPEndPoint ep = new IPEndPoint(localAddr, 53);
                    socket.Bind(ep);
                    g.onOutputText("[udp] udp socket bind endpoint..." + ep.ToString(), MyAlnedex.OutputType.OK);
                    startSocketAsyncRecv(socket, af);
                }
                catch (Exception ex)
                {
                    g.onOutputText("[udp] udp socket(" + localAddr.ToString() + ") bind error...(" + ex.Message + ")", -1);
                }
            }
        }
        void startSocketAsyncRecv(Socket socket, AddressFamily af)
        {
            try
            {
                // A fresh 1024-byte buffer per receive lets the callback resize and hand off the
                // previous buffer while the next receive is already pending. Datagrams larger than
                // this cannot be received whole.
                SocketObject obj = new SocketObject(new byte[1024], af);
                obj.Socket = socket;
                socket.BeginReceiveFrom(obj.Buffer, 0, obj.Buffer.Length, SocketFlags.None, ref obj.EndPoint, new AsyncCallback(recvAsyncCallBack), obj);
            }
            catch { }
        }
        void recvAsyncCallBack(IAsyncResult iar)
        {
            SocketObject so = iar.AsyncState as SocketObject;
            Socket socket = so.Socket;
            int count = 0;
            try
            {
                // This call also fills so.EndPoint with the sender's address, which is used for
                // the reply; an exception leaves count at 0.
                count = socket.EndReceiveFrom(iar, ref so.EndPoint);
            }
            catch { }
            // Re-arming before processing keeps the socket listening while this datagram is
            // handled, and it happens even after a failed receive.
            startSocketAsyncRecv(socket, so.AF);

            if (count == 0) return;
            // Datagrams starting with three zero bytes are passed on as commands, with the
            // received length, instead of being answered as DNS queries.
            if (so.Buffer[0] == 0 && so.Buffer[1] == 0 && so.Buffer[2] == 0)
            {
                g.eventManager.ReceiveCmdFromNetwork(so, count);
                return;
            }

            byte[] respData = null;
            if (count != 0)
            {
                try
                {
                    // Shrinks the buffer to the received bytes, so a 40-byte query becomes a
                    // 40-element array and DoQuery sees only the datagram. The next receive has
                    // its own buffer.
                    Array.Resize(ref so.Buffer, count);
                    respData = g.query.DoQuery(so.Buffer, false, false, true, ((IPEndPoint)so.EndPoint).Address);
                }
                catch (Exception ex)
                {
                    g.onOutputText(ex.ToString(), -1);
                }
                if (respData != null && respData.Length > 0)
                {
                    try
                    {
                        // The reply goes to the endpoint captured by EndReceiveFrom, through the
                        // same socket that received the query.
                        socket.SendTo(respData, so.EndPoint);
                    }
                    catch (Exception ex)
                    {
                        g.onOutputText(ex.Message, -1);
                    }
                }
            }
        }
        void shutdownsocket()
        {
            foreach (Socket socket in sockets)
            {
                try
                {
                    if (socket != null)
                    {
                        g.onOutputText("shutdown UDP socket...", OutputType.OK);
                        socket.Close();
                    }
                }
                catch { }
            }
        }
        #endregion

        #region SetSocketOptions
        void setoptsocket(ref Socket socket)
        {
            try
            {
                // Builds the SIO_UDP_CONNRESET control code. Passing false turns off Windows'
                // reporting of ICMP port-unreachable as a connection reset, which would otherwise
                // make later receives on this socket fail. Errors are ignored.
                const uint IOC_VENDOR = 0x18000000;
                const uint IOC_IN = 0x80000000;
                const uint SIO_UDP_CONNRESET = 12 | IOC_VENDOR | IOC_IN;
                socket.IOControl(unchecked((int)SIO_UDP_CONNRESET), new byte[] { Convert.ToByte(false) }, null);
            }
            catch { }
        }
        #endregion

        #region IRunningable
        /// <summary>
        /// Suspending and resuming are not supported; both report failure.
        /// </summary>
        public bool Resume()
        {
            return false;
        }
        public RunningState RunningState
        {
            get { return _runningState; }
            private set { _runningState = value; }
        }
        public bool Start()
        {
            // Returns false if the service is already running; the state is set before any sockets
            // are opened.
            if (_runningState == RunningState.Running) return false;
            this._runningState = RunningState.Running;
            startsocket();
            return true;
        }
        public void StartA()
        {
            Start();
        }
        public bool Stop()
        {
            // Stop in the stopped state returns false and closes nothing.
            if (_runningState == RunningState.Stopped) return false;
            this._runningState = RunningState.Stopped;
            shutdownsocket();
            return true;
        }
        public bool Suspend()
        {
            return false;
        }
        #endregion

        /// <summary>
        /// Disposing stops the service, which closes the sockets.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }
    }
}
