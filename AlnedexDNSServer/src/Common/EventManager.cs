using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using Alnedex.DNS.Server.Core;
using Alnedex.DNS.Server.Data.ZoneData;
using Alnedex.DNS.Server.Network;
using Alnedex.Threading;
using Alnedex.MyAlnedex;

namespace Alnedex.DNS.Server.Common
{
    /// <summary>
    /// Commands that the web sends by UDP to port 53: three zero bytes, then the UTF-8 text.
    /// "reloadall" reloads the memory copies; "collectip domain total seconds" collects the
    /// addresses of clients that query the domain and reports them to the web's API; any other
    /// text is handled as typed input.
    /// </summary>
    public class EventManager
    {
        GBC g;
        public EventManager(GBC g)
        {
            this.g = g;
        }

        public void ReceiveCmdFromNetwork(SocketObject so, int count)
        {
            string command = Encoding.UTF8.GetString(so.Buffer, 3, count - 3);
            g.onOutputText("[cmd] " + ((IPEndPoint)so.EndPoint).Address + ": " + command, 3);
            string[] args = command.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (command == "reloadall")
            {
                g.memoryData.loadTLDs();
                g.netMarkQuery.LoadNetmark();
                g.configure.syncConfig.LoadAllSyncConfig();
            }
            else if (args.Length == 4 && args[0] == "collectip")
                collectIP(args[1], int.Parse(args[2]), int.Parse(args[3]));
            else g.onInputText(command);
        }

        /// <summary>
        /// Takes up to total distinct client addresses that query the domain or a name under it
        /// during the given seconds, then sends them to the web as a message.
        /// </summary>
        void collectIP(string domain, int total, int seconds)
        {
            string fqdn = domain.TrimEnd('.') + ".";
            List<string> ips = new List<string>();
            QueryStartEventHandler collector = delegate (ref byte[] rawData, ref DNSPacket questionPacket, ref RawDataUnit[] answer, bool truncation, bool queryAuthority, bool isUDP, IPAddress clientIP, ref string topDomain)
            {
                string name = questionPacket.Questions[0].DomainName;
                if (name != fqdn && !name.EndsWith("." + fqdn)) return;
                lock (ips)
                {
                    if (ips.Count < total && !ips.Contains(clientIP.ToString())) ips.Add(clientIP.ToString());
                }
            };
            g.query.QueryStartEvent += collector;
            g.onOutputText("collect ip of " + fqdn + " for " + seconds + " seconds...", 3);
            Threads.ExecAsync(new ThreadStart(delegate
            {
                Thread.Sleep(seconds * 1000);
                g.query.QueryStartEvent -= collector;
                string content;
                lock (ips) content = string.Join(",", ips.ToArray());
                g.onOutputText("collectip " + fqdn + ": " + content, 3);
                reportMessage("collectip " + fqdn, "collectip", content, 0);
            }));
        }

        /// <summary>
        /// Sends a message to the web's API (apitype=system, action=reportmessage) at the apiurl of
        /// the shared settings.
        /// </summary>
        void reportMessage(string title, string subtype, string content, int level)
        {
            string apiUrl = g.configure.syncConfig.ApiUrl;
            try
            {
                string url = apiUrl + (apiUrl.Contains("?") ? "&" : "?") + "apitype=system&action=reportmessage&title=" + Uri.EscapeDataString(title) + "&subtype=" + Uri.EscapeDataString(subtype) + "&content=" + Uri.EscapeDataString(content) + "&level=" + level;
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    g.onOutputText("report message to " + apiUrl + "..." + client.DownloadString(url), OutputType.OK);
                }
            }
            catch (Exception e)
            {
                g.onOutputText("report message to " + apiUrl + " error.(" + e.Message + ")", -1);
            }
        }
    }
}
