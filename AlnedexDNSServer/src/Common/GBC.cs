using System;
using System.Threading;
using Alnedex.DNS.Server.Data;
using Alnedex.DNS.Server.DNSQuerys;
using Alnedex.DNS.Server.Memory;
using Alnedex.DNS.Server.Network;
using Alnedex.MyAlnedex;
using Alnedex.Threading;

namespace Alnedex.DNS.Server.Common
{
    /// <summary>
    /// The server's central object: creates the parts in the order they need each other, starts
    /// and stops them, and carries text output and typed input between them and the host.
    /// </summary>
    public class GBC
    {
        public event OutputTextMessageHandler OnOutputTextMessage;
        public event OutputTextMessageHandler OnInputTextMessage;

        public string ProductString = "AlnedexDNS";
        public string ReleaseVersion = typeof(GBC).Assembly.GetName().Version.ToString();

        public Configure configure;
        public MemoryData memoryData;
        public ZoneDataQuery zoneData;
        public NetMarkQuery netMarkQuery;
        public EventManager eventManager;
        public Mongo mongo;
        public Recursion recursion;
        public DNSQuery query;
        public LicenseManager licenseManager;
        public UdpSocket udpSocket;
        public TcpSocket tcpSocket;

        /// <summary>
        /// The settings come first: the Mongo connection string, DNSQuery and the sockets read
        /// them when they are made or started.
        /// </summary>
        public GBC()
        {
            configure = new Configure(this);
            memoryData = new MemoryData(this);
            zoneData = new ZoneDataQuery(this);
            netMarkQuery = new NetMarkQuery(this);
            eventManager = new EventManager(this);
            mongo = new Mongo(this);
            recursion = new Recursion(this);
            query = new DNSQuery(this);
            new DataQueryLogic(this);
            licenseManager = new LicenseManager(this);
            udpSocket = new UdpSocket(this);
            tcpSocket = new TcpSocket(this);
        }

        #region Output & Input
        public void onOutputText(string message)
        {
            onOutputText(message, 0);
        }
        public void onOutputText(string message, OutputType flag)
        {
            onOutputText(message, (int)flag);
        }
        public void onOutputText(string message, int flag)
        {
            if (OnOutputTextMessage != null) OnOutputTextMessage(message, flag);
        }
        public void onInputText(string text)
        {
            if (OnInputTextMessage != null) OnInputTextMessage(text, 0);
        }
        public void onThreadException(object sender, ThreadExceptionEventArgs e)
        {
            onOutputText(sender.GetType().Name + ": " + e.Exception.Message, -1);
        }
        #endregion

        #region Start & Stop
        RunningState _runningState = RunningState.Stoped;
        public RunningState RunningState
        {
            get { return this._runningState; }
            private set { this._runningState = value; }
        }

        /// <summary>
        /// The database connection is made on a worker thread (it retries until the database is
        /// reachable and then loads TLDs, netmarks and shared settings), so the host keeps taking
        /// input meanwhile.
        /// </summary>
        public bool Start()
        {
            if (RunningState == RunningState.Running) return false;
            onOutputText(ProductString + " " + ReleaseVersion + " starting...", 3);
            Threads.ExecAsync(new ThreadStart(mongo.OpenMongoDBA));
            recursion.Start();
            licenseManager.Start();
            udpSocket.Start();
            tcpSocket.Start();
            RunningState = RunningState.Running;
            return true;
        }

        public bool Stop()
        {
            if (RunningState == RunningState.Stoped) return false;
            udpSocket.Stop();
            tcpSocket.Stop();
            recursion.Stop();
            licenseManager.Stop();
            mongo.Dispose();
            RunningState = RunningState.Stoped;
            return true;
        }
        #endregion
    }
}
