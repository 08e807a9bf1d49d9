/*
 * Turns a raw DNS request into response bytes. DoQuery checks the header length, may bounce UDP
 * with a truncated copy when TCP is forced, parses the question and derives the zone name from the
 * longest matching suffix entry. Names outside local zones go upstream when forwarding is on, zone
 * transfers go to axfrQuery, and the rest go to generalQuery, which resolves through standQuery's
 * fallback chain, builds the packet with PacketMaker and adds the TCP length prefix. Listeners on
 * the three events see and can replace the request, records and response through ref parameters.
 * Forwarding is toggled by console text messages and stored back into the configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Alnedex.DNS.Server.Common;
using Alnedex.DNS.Server.Data;
using Alnedex.DNS.Server.Core;
using Alnedex.MyAlnedex;
using RawDataUnit = Alnedex.DNS.Server.Data.ZoneData.RawDataUnit;

namespace Alnedex.DNS.Server
{
    public class DNSQuery
    {
        #region Events
        /// <summary>
        /// 事件在DNS请求开始时触发。
        /// </summary>
        public event QueryStartEventHandler QueryStartEvent;
        /// <summary>
        /// 事件当追溯到域名服务器的记录不存在时触发。
        /// </summary>
        public event DNSQueryEventHandler OnQueryRecordNonExist;
        /// <summary>
        /// 事件当请求结束时触发。
        /// </summary>
        public event QueryCompletedEventHandler QueryCompletedEvent;
        #endregion

        #region Objects

        Alnedex.DNS.Server.Common.GBC g;

        #endregion

        #region Construct
        /// <summary>
        /// Subscribes to text messages so console commands can flip forwarding; the initial state
        /// comes from configure.server_setting_forwarding and is written back through
        /// switchForward, which also prints the status line.
        /// </summary>
        public DNSQuery(Alnedex.DNS.Server.Common.GBC _g)
        {
            g = _g;
            g.OnInputTextMessage += new Alnedex.MyAlnedex.OutputTextMessageHandler(g_OnInputTextMessage);

            EnableForward = g.configure.server_setting_forwarding;
            switchForward(EnableForward);
        }

        /// <summary>
        /// Matches the whole message text exactly; only "start forward" and "stop forward" act, and
        /// the flag argument is ignored.
        /// </summary>
        void g_OnInputTextMessage(string message, int flag)
        {
            switch (message)
            {
                case "start forward": switchForward(true); break;
                case "stop forward": switchForward(false); break;
                default: break;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Mirrors configure.server_setting_forwarding after each switchForward call. The query
        /// paths read the configuration value, not this field, so assigning the field alone does
        /// not change forwarding.
        /// </summary>
        public bool EnableForward = false;

        #region Forwarder
        /// <summary>
        /// Keeps the field and the configuration flag equal by assigning both in one expression,
        /// and reports the new state as an OK message.
        /// </summary>
        private void switchForward(bool enable)
        {
            if (enable)
            {
                g.onOutputText("forward enable...", OutputType.OK);
                EnableForward = g.configure.server_setting_forwarding = true;
            }
            else
            {
                g.onOutputText("forward disable...", OutputType.OK);
                EnableForward = g.configure.server_setting_forwarding = false;
            }
        }
        #endregion

        /// <summary>
        /// Returns the response bytes, or null when the request is shorter than a header or has no
        /// parsable question. For TCP, rawData starts with the two-byte length prefix, which the
        /// reader skips through jump and the responders add back.
        /// </summary>
        public byte[] DoQuery(byte[] rawData, bool truncation, bool queryAuthority, bool isUDP, IPAddress clientIP)
        {
            #region check packet & return truncation

            #region Check Rawdata Length >12
            // A DNS header is 12 bytes; anything shorter cannot hold an ID, flags and counts.
            if (!(rawData.Length >= 12)) return null;
            #endregion

            #region TC & return truncation
            // When ForceTcp is on, every UDP request is bounced before parsing so the client
            // retries over TCP.
            if (g.configure.syncConfig.ForceTcp && isUDP == true)
            {
                return returnTruncation(ref rawData);
            }
            #endregion
            #endregion

            #region Read Packet
            PacketReader packetReader = new PacketReader();
            PacketMaker packetMaker = new PacketMaker();

            // DNS over TCP puts a two-byte length in front of the header, so parsing starts at
            // offset 2.
            int jump = 0;
            if (!isUDP)
            {
                jump += 2;
            }

            DNSPacket questions = packetReader.Reader(rawData, jump);
            #endregion

            #region Check Null
            // Only the first question is used from here on; further questions are ignored.
            if (questions == null) return null;
            if (questions.Questions.Length == 0) return null;
            if (questions.Questions[0].DomainName == null) return null;
            #endregion

            DNS_TYPE questionType = questions.Questions[0].Type;
            string topDomain = getTopLevelDomain(g.memoryData.TopLevel, questions.Questions[0].DomainName);
            // existedTopDomain decides forwarding, NXDOMAIN and whether local records are searched
            // at all.
            bool existedTopDomain = checkDomain(ref questions.Questions[0].DomainName, ref topDomain);

            // Forwarding applies only to domains with no zone here. The request goes upstream by
            // UDP without the TCP length prefix, and a TCP reply gets the prefix back.
            if (!existedTopDomain && g.configure.server_setting_forwarding)
            {
                if (isUDP) return g.recursion.RecursionQuery(rawData);
                byte[] reply = g.recursion.RecursionQuery(rawData.Skip(2).ToArray());
                return PacketMaker.makeInt16Data((ushort)reply.Length).Concat(reply).ToArray();
            }

            // A transfer request is handled as AXFR only when the caller did not ask for authority
            // data; otherwise it goes through generalQuery like any other type.
            if (questionType == DNS_TYPE.TYPE_AXFR && !queryAuthority)
                return axfrQuery(ref packetMaker, ref questions, ref rawData, ref truncation, ref queryAuthority, ref isUDP, ref clientIP, ref existedTopDomain);
            else
                return generalQuery(ref packetMaker, ref questions, ref rawData, ref truncation, ref queryAuthority, ref isUDP, ref clientIP, ref topDomain, ref existedTopDomain);
        }

        #region Sub-Query
        /// <summary>
        /// Turns the request itself into the reply: byte 2 becomes 0x87 (QR, AA, TC and RD set,
        /// opcode 0) and byte 3 becomes 0 (RA clear, response code 0). The question and all counts
        /// stay as received, and the caller's buffer is changed in place.
        /// </summary>
        private byte[] returnTruncation(ref byte[] rawData)
        {

            rawData[2] = 0x87;
            rawData[3] = 0x00;
            return rawData;
        }

        /// <summary>
        /// Builds one response for the first question. Lookups run only for names in a local zone;
        /// other names get NXDOMAIN unless txtCmd recognises them. Authority data is added when the
        /// lookup produced no records or when queryAuthority asks for it.
        /// </summary>
        private byte[] generalQuery(ref PacketMaker packetMaker, ref DNSPacket questions, ref byte[] rawData, ref bool truncation, ref bool queryAuthority, ref bool isUDP, ref IPAddress clientIP, ref string topDomain, ref bool existedTopDomain)
        {
            string fqdn = questions.Questions[0].DomainName;
            DNS_TYPE type = questions.Questions[0].Type;

            // The netmark strings for the client address are passed to every zone lookup, so
            // records can differ per client network.
            string[] netmark = g.netMarkQuery.GetNetmark(clientIP);


            RawDataUnit[] answers = null;

            // Listeners get ref access before lookup; answers they set survive only when
            // standQuery does not run, since standQuery always reassigns answers.
            onQueryStartEvent(ref rawData, ref questions, ref answers, truncation, queryAuthority, isUDP, clientIP, ref topDomain);

            //Debug
            if (g.configure.server_setting_debug)
            {
                if (isUDP)
                    g.onOutputText("query(udp:" + clientIP + ")...type:" + type + ", domain:" + fqdn);
                else g.onOutputText("query(tcp:" + clientIP + ")...type:" + type + ", domain:" + fqdn);
            }
            // With queryAuthority set, nothing is looked up here; answers stays as the start
            // listeners left it and the authority section is added below.
            if (!queryAuthority && existedTopDomain)
            {
                #region Stand Query
                standQuery(ref rawData, ref answers, ref questions, ref packetMaker, ref truncation, ref queryAuthority, ref fqdn, ref netmark, ref type, ref isUDP, ref clientIP, ref topDomain, ref existedTopDomain);
                #endregion
            }

            bool isCommand = false;
            // Only names with no local zone are checked against the built-in TXT name.
            if (!existedTopDomain)
                isCommand = txtCmd(ref rawData, ref answers, ref questions, ref packetMaker, ref truncation, ref queryAuthority, ref fqdn, ref netmark, ref type, ref isUDP, ref clientIP, ref topDomain, ref existedTopDomain);

            // Header flags and the response code are set before StartMake, the order every path in
            // this class follows; standQuery may already have set code 3.
            packetMaker.AuthoritativeAnswers = true;
            packetMaker.RecursionAvailable = g.configure.server_setting_forwarding;
            packetMaker.Truncation = truncation;
            // Code 3 is NXDOMAIN.
            if (!existedTopDomain && !isCommand) packetMaker.ResponseCode = 3;
            
            packetMaker.StartMake(questions.ID);
            packetMaker.AddQuestion(fqdn, type, DNS_CLASS.CLASS_IN);

            if (existedTopDomain || isCommand)
            {
                // For a command, topDomain is still derived from the name, and fillAuthority adds
                // nothing when that name has no SOA record.
                if (answers == null || answers.Length == 0 || queryAuthority)
                {
                    #region Authority
                    fillAuthority(ref fqdn, ref netmark, ref packetMaker, ref topDomain);
                    #endregion
                }

                #region Answer
                // Answers are written even when the authority section was filled because
                // queryAuthority was set.
                fillAnswers(ref answers, ref fqdn, ref packetMaker);
                #endregion
            }


            byte[] answerData = packetMaker.GetDNSPacketBytes;
            // TCP replies get a two-byte length prefix in front of the packet.
            if (!isUDP)
            {
                byte[] newAnswerData = new byte[answerData.Length + 2];
                byte[] u16data = PacketMaker.makeInt16Data((ushort)answerData.Length);
                Array.Copy(u16data, newAnswerData, 2);
                Array.Copy(answerData, 0, newAnswerData, 2, answerData.Length);
                answerData = newAnswerData;
            }

            // answerData is passed by ref and returned afterwards, so a completion listener can
            // replace the bytes sent back.
            onQueryCompletedEvent(ref rawData, ref answerData, ref answers, truncation, queryAuthority, isUDP, clientIP, ref topDomain);

            // The maker is cleared only after the bytes have been taken.
            packetMaker.Clear();

            return answerData;
        }

        /// <summary>
        /// Answers a zone transfer as a sequence of messages, each carrying the question and
        /// exactly one record, joined into one buffer; on TCP every message gets its own length
        /// prefix. A missing zone gives code 3, a client outside the zone's transfer list code 5
        /// (REFUSED), and a zone with no records code 3.
        /// </summary>
        private byte[] axfrQuery(ref PacketMaker packetMaker, ref DNSPacket questions, ref byte[] rawData, ref bool truncation, ref bool queryAuthority, ref bool isUDP, ref IPAddress clientIP, ref bool existedTopDomain)
        {
            #region Base Data
            string fqdn = questions.Questions[0].DomainName;
            // topDomain is recomputed here from the same TopLevel list as in DoQuery.
            string topDomain = getTopLevelDomain(g.memoryData.TopLevel, fqdn);

            packetMaker.Clear();

            packetMaker.AuthoritativeAnswers = true;
            packetMaker.RecursionAvailable = g.configure.server_setting_forwarding;
            packetMaker.Truncation = truncation;

            List<byte> data = new List<byte>();

            RawDataUnit[] answers = null;
            DNS_TYPE type = questions.Questions[0].Type;
            byte[] answerData = null;

            //Debug
            if (g.configure.server_setting_debug)
            {
                if (isUDP)
                    g.onOutputText("query(udp:" + clientIP + ")...type:" + type + ", domain:" + fqdn);
                else g.onOutputText("query(tcp:" + clientIP + ")...type:" + type + ", domain:" + fqdn);
            }
            #endregion

            // This path returns before the completion event, so listeners are not told about
            // transfers of unknown zones.
            if (!existedTopDomain)
            {
                packetMaker.ResponseCode = 3;
                packetMaker.StartMake(questions.ID);
                packetMaker.AddQuestion(fqdn, DNS_TYPE.TYPE_AXFR, DNS_CLASS.CLASS_IN);

                byte[] packetData = packetMaker.GetDNSPacketBytes;
                if (!isUDP) appendData(data, PacketMaker.makeInt16Data((ushort)packetData.Length));
                appendData(data, packetData);
                answerData = data.ToArray();
                return answerData;
            }
            else
            {
                #region axfr accept ip detect

                bool axfrAccept = validateAxfrAccept(topDomain, clientIP);
                if (!axfrAccept)
                {
                    packetMaker.ResponseCode = 5;
                    packetMaker.StartMake(questions.ID);
                    packetMaker.AddQuestion(fqdn, DNS_TYPE.TYPE_AXFR, DNS_CLASS.CLASS_IN);

                    byte[] packetData = packetMaker.GetDNSPacketBytes;
                    if (!isUDP) appendData(data, PacketMaker.makeInt16Data((ushort)packetData.Length));
                    appendData(data, packetData);
                }

                #endregion
                else
                {
                    // The records are fetched by the queried name, while access was checked
                    // against topDomain.
                    answers = g.zoneData.QueryAXFRRawData(fqdn);
                    if (answers != null && answers.Length != 0)
                    {
                        #region Answers
                        // Example: three records give three messages; over TCP the buffer is
                        // prefix, message, prefix, message, prefix, message.
                        for (int i = 0; i < answers.Length; i++)
                        {
                            // Each record starts a fresh message, so the maker is cleared and the
                            // flags applied again before StartMake.
                            packetMaker.Clear();
                            packetMaker.AuthoritativeAnswers = true;
                            packetMaker.RecursionAvailable = g.configure.server_setting_forwarding;
                            packetMaker.Truncation = truncation;

                            packetMaker.StartMake(questions.ID);
                            packetMaker.AddQuestion(fqdn, DNS_TYPE.TYPE_AXFR, DNS_CLASS.CLASS_IN);

                            fillAnswer(ref answers[i], ref packetMaker);
                            byte[] packetData = packetMaker.GetDNSPacketBytes;
                            if (!isUDP) appendData(data, PacketMaker.makeInt16Data((ushort)packetData.Length));
                            appendData(data, packetData);
                        }

                        #endregion
                    }
                    else
                    {
                        packetMaker.ResponseCode = 3;
                        packetMaker.StartMake(questions.ID);
                        packetMaker.AddQuestion(fqdn, DNS_TYPE.TYPE_AXFR, DNS_CLASS.CLASS_IN);

                        byte[] packetData = packetMaker.GetDNSPacketBytes;
                        if (!isUDP) appendData(data, PacketMaker.makeInt16Data((ushort)packetData.Length));
                        appendData(data, packetData);
                        answerData = data.ToArray();
                    }
                }
                // The refused and the no-record branches also end here, so each of them fires the
                // completion event.
                answerData = data.ToArray();
                onQueryCompletedEvent(ref rawData, ref answerData, ref answers, truncation, queryAuthority, isUDP, clientIP, ref topDomain);

                packetMaker.Clear();
                return answerData;
            }
        }

        private bool validateAxfrAccept(string domain, IPAddress ip)
        {
            #region Method2: By Zone Data
            string[] allowedIPs = g.zoneData.GetAXFRIPs(domain);
            if (allowedIPs == null || allowedIPs.Length == 0) return false;

            if (SmString.FindFormStringArray(allowedIPs, "0.0.0.0")) return true;

            // Comparison is by IPAddress.ToString text, so an IPv4 client seen as an IPv4-mapped
            // IPv6 address does not match its dotted form.
            if (SmString.FindFormStringArray(allowedIPs, ip.ToString())) return true;

            return false;

            #endregion

        }

        /// <summary>
        /// Fills answers through a fixed fallback chain, stopping at the first step that yields
        /// records: the requested type, then CNAME at the same name, then a wildcard one level up,
        /// a wildcard two levels up, and finally the zone's $hijack entry. Records found by
        /// wildcard or $hijack get their owner name overwritten with the queried name so the answer
        /// matches the question.
        /// </summary>
        private void standQuery(ref byte[] rawData, ref RawDataUnit[] answers, ref DNSPacket questions, ref PacketMaker packetMaker, ref bool truncation, ref bool queryAuthority, ref string fqdn, ref string[] netmark, ref DNS_TYPE type, ref bool isUDP, ref IPAddress clientIP, ref string topDomain, ref bool existTopDomain)
        {
            answers = g.zoneData.QueryRawData(fqdn, netmark, type);
            // nameExists records whether the first lookup returned an array at all, even an empty
            // one; only a null result there can lead to NXDOMAIN below.
            bool nameExists = !(answers == null);

            if (answers == null || answers.Length == 0)
            {
                answers = g.zoneData.QueryRawData(fqdn, netmark, DNS_TYPE.TYPE_CNAME);
            }

            string parentFqdn = getParentDomain(fqdn);
            if (answers == null || answers.Length == 0)
            {
                // Example: for "a.b.example.com." this tries "*.b.example.com.", and the next
                // block tries "*.example.com.".
                string lookupFqdn = "*." + parentFqdn;

                answers = g.zoneData.QueryRawData(lookupFqdn, netmark, type);
                if (answers != null && answers.Length != 0)
                {
                    for (int i = 0; i < answers.Length; i++)
                    {
                        if (answers[i] == null) continue;
                        // Null entries are skipped when renaming.
                        answers[i].fqdn = fqdn;
                    }
                }
            }
            if (answers == null || answers.Length == 0)
            {
                string lookupFqdn = "*." + getParentDomain(parentFqdn);

                answers = g.zoneData.QueryRawData(lookupFqdn, netmark, type);
                if (answers != null && answers.Length != 0)
                {
                    for (int i = 0; i < answers.Length; i++)
                    {
                        if (answers[i] == null) continue;
                        answers[i].fqdn = fqdn;
                    }
                }
            }

            #region findNetmarkNoQuery

            if (answers == null || answers.Length == 0)
            {
                // $hijack at the zone apex is the last resort for any name in the zone.
                string lookupFqdn = "$hijack." + topDomain;
                answers = g.zoneData.QueryRawData(lookupFqdn, netmark, type);
                // The CNAME retry runs only when the typed lookup returned null, not an empty
                // array, and only for A and AAAA.
                if (answers == null && (type == DNS_TYPE.TYPE_A || type == DNS_TYPE.TYPE_AAAA))
                    answers = g.zoneData.QueryRawData(lookupFqdn, netmark, DNS_TYPE.TYPE_CNAME);
                if (answers != null && answers.Length != 0)
                {
                    for (int i = 0; i < answers.Length; i++)
                    {
                        if (answers[i] == null) continue;
                        answers[i].fqdn = fqdn;
                    }
                }
            }
            #endregion

            if (answers == null || answers.Length == 0)
            {
                // NXDOMAIN needs all three: a null final result, a null first lookup and
                // NoNXDOMAIN off; otherwise the response code is left unchanged and the reply
                // carries no answers.
                if (answers == null && nameExists == false && !g.configure.syncConfig.NoNXDOMAIN) packetMaker.ResponseCode = 3;

                #region "Query Non-Exist" Listeners
                // Listeners get answers and packetMaker by reference, so they can supply records
                // or change the response code before generalQuery builds the packet.
                onQueryRecordNonExist(ref rawData, ref answers, ref questions, ref packetMaker, ref truncation, ref queryAuthority, ref fqdn, ref netmark, ref type, ref isUDP, ref clientIP, ref topDomain);
                #endregion
            }
        }

        /// <summary>
        /// Answers the fixed name "cookydnsinfo." with a single TXT record naming the product and
        /// release, TTL 1 second, only for TXT queries; the returned flag keeps generalQuery from
        /// sending NXDOMAIN.
        /// </summary>
        private bool txtCmd(ref byte[] rawData, ref RawDataUnit[] answers, ref DNSPacket questions, ref PacketMaker packetMaker, ref bool truncation, ref bool queryAuthority, ref string fqdn, ref string[] netmark, ref DNS_TYPE type, ref bool isUDP, ref IPAddress clientIP, ref string topDomain, ref bool existTopDomain)
        {
            if (fqdn == "cookydnsinfo." && type == DNS_TYPE.TYPE_TXT)
            {
                answers = new RawDataUnit[1];
                answers[0] = new RawDataUnit();
                answers[0].fqdn = fqdn;
                answers[0].ttl = 1;
                answers[0].type = DNS_TYPE.TYPE_TXT;
                answers[0].value = "core:" + g.ProductString + ", version:" + g.ReleaseVersion;
                return true;
            }
            else return false;
        }
        #endregion

        #region Query Methods

        #region CheckDomain
        /// <summary>
        /// Zone existence is decided by topDomain alone, as zone data reports it.
        /// </summary>
        private bool checkDomain(ref string fqdn, ref string topDomain)
        {
            return g.zoneData.topDomainExist(topDomain, 1);
        }
        #endregion

        #region GetTop TopLevelDomain fqdn
        /// <summary>
        /// Returns the entry of tlds that is the longest suffix of fqdn counted in labels, or ""
        /// when none matches. Labels are compared from the right, so "example.com." matches "com."
        /// but not "ample.com."; empty labels are dropped, so "com" and "com." compare equal. An
        /// entry identical to fqdn is returned at once.
        /// </summary>
        public string getTopLevel(string[] tlds, string fqdn)
        {
            string selectedTld = "";
            if (String.IsNullOrEmpty(fqdn)) return "";
            string[] fqdnLabels = fqdn.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
            int len = 0;
            foreach (string tld in tlds)
            {
                if (tld == fqdn) return tld;
                bool matches = true;
                string[] tldLabels = tld.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < tldLabels.Length; i++)
                {
                    // When fqdn has fewer labels than the tld, the tld cannot match.
                    if (fqdnLabels.Length < tldLabels.Length)
                    {
                        matches = false;
                        break;
                    }
                    if (fqdnLabels[fqdnLabels.Length - i - 1] != tldLabels[tldLabels.Length - i - 1])
                    {
                        matches = false;
                        break;
                    }
                }
                // The strict comparison keeps the earlier entry on a tie, and an entry with zero
                // labels never wins because len starts at 0.
                if (matches && len < tldLabels.Length)
                {
                    len = tldLabels.Length;
                    selectedTld = tld;
                }
            }
            return selectedTld;
        }

        public string getTopLevelDomain(string tld, string fqdn)
        {
            try
            {
                if (tld == null) g.onOutputText("getTopLevelDomain(): income tld is NULL.", OutputType.OK);
                if (fqdn == null) g.onOutputText("getTopLevelDomain(): income fqdn is NULL.", OutputType.OK);
                if (fqdn == null) return "";
                if (tld == null) return "";
                // A name no longer than tld has no label in front of it, so the result is "",
                // which also happens when getTopLevel returned fqdn itself.
                if (fqdn.Length <= tld.Length) return "";
                string[] frontLabels = fqdn.Substring(0, fqdn.Length - tld.Length).Split(new String[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                return frontLabels[frontLabels.Length - 1] + "." + tld;
            }
            catch (Exception err)
            {
                // Any exception, such as a front part made only of dots leaving no labels, is
                // reported through onThreadException and logged with both inputs, and the method
                // returns ""; a failure while reporting is reported the same way.
                try
                {
                    g.onThreadException(this, new System.Threading.ThreadExceptionEventArgs(err));
                    if (tld == null) tld = "tld is null";
                    if (fqdn == null) fqdn = "fqdn is null";
                    g.onOutputText(tld + ";" + fqdn, OutputType.OK);
                }
                catch (Exception ex)
                {
                    g.onThreadException(this, new System.Threading.ThreadExceptionEventArgs(ex));
                }
                return "";
            }

        }
        /// <summary>
        /// Chains the two steps: the longest matching entry, then one more label in front of it.
        /// </summary>
        public string getTopLevelDomain(string[] tlds, string fqdn)
        {
            return getTopLevelDomain(getTopLevel(tlds, fqdn), fqdn);
        }

        #endregion

        #region Build Methods
        /// <summary>
        /// 取得域名的上一级域名（含特殊域名过程）
        /// 例如取出 www.domain.com 的上级域名，此方法返回由 domain.com 组成的结果。
        /// </summary>
        /// <param name="fqdn">域名</param>
        /// <returns>上一级域名</returns>
        public string getParentDomain(string fqdn)
        {
            // Drops the first label and rebuilds the rest with a trailing dot, so "a.b." gives
            // "b." and a one-label name gives "".
            string[] labels = fqdn.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
            string parentDomain = "";
            for (int i = 0; i < labels.Length - 1; i++)
            {
                parentDomain += labels[i + 1] + ".";
            }
            return parentDomain;
        }
        #endregion

        #region ListenerInvokers

        /// <summary>
        /// Adds the zone's SOA as the authority record, using only the first record returned and
        /// only if it really is an SOA. The numeric SOA fields are held as strings and parsed here;
        /// the result tells whether an SOA was added.
        /// </summary>
        private bool fillAuthority(ref string fqdn, ref string[] netmark, ref PacketMaker packetMaker, ref string topDomain)
        {
            bool filled = false;
            if (!string.IsNullOrEmpty(topDomain))
            {
                RawDataUnit[] authority = g.zoneData.QueryRawData(topDomain, netmark, DNS_TYPE.TYPE_SOA);
                if (authority != null && authority.Length != 0 && authority[0].type == DNS_TYPE.TYPE_SOA)
                {
                    RawDataUnit thisAuth = authority[0];
                    packetMaker.AddAuthority_SOAData(topDomain, thisAuth.type, DNS_CLASS.CLASS_IN, thisAuth.ttl, thisAuth.parameters["primary"], thisAuth.parameters["authority"], int.Parse(thisAuth.parameters["sn"]), int.Parse(thisAuth.parameters["refresh"]), int.Parse(thisAuth.parameters["retry"]), int.Parse(thisAuth.parameters["expire"]), int.Parse(thisAuth.parameters["minttl"]));
                    filled = true;
                }
            }
            return filled;
        }

        /// <summary>
        /// Writes each record with the PacketMaker method for its type: A and AAAA share address
        /// writing, NS and CNAME share name writing, and MX reads its preference from mxlevel. MD,
        /// MF and any type not listed are left out of the packet without notice.
        /// </summary>
        private void fillAnswers(ref RawDataUnit[] answers, ref string fqdn, ref PacketMaker packetMaker)
        {
            if (answers != null && answers.Length != 0)
            {
                foreach (RawDataUnit answer in answers)
                {
                    switch (answer.type)
                    {
                        case DNS_TYPE.TYPE_A: packetMaker.AddAnswer_IPData(answer.fqdn, answer.type, DNS_CLASS.CLASS_IN, answer.ttl, answer.value); break;
                        case DNS_TYPE.TYPE_NS: packetMaker.AddAnswer_FQDNData(answer.fqdn, answer.type, DNS_CLASS.CLASS_IN, answer.ttl, answer.value); break;
                        case DNS_TYPE.TYPE_CNAME: packetMaker.AddAnswer_FQDNData(answer.fqdn, answer.type, DNS_CLASS.CLASS_IN, answer.ttl, answer.value); break;
                        case DNS_TYPE.TYPE_SOA: packetMaker.AddAnswer_SOAData(answer.fqdn, answer.type, DNS_CLASS.CLASS_IN, answer.ttl, answer.parameters["primary"], answer.parameters["authority"], int.Parse(answer.parameters["sn"]), int.Parse(answer.parameters["refresh"]), int.Parse(answer.parameters["retry"]), int.Parse(answer.parameters["expire"]), int.Parse(answer.parameters["minttl"])); break;
                        case DNS_TYPE.TYPE_MX: packetMaker.AddAnswer_MXData(answer.fqdn, answer.type, DNS_CLASS.CLASS_IN, answer.ttl, int.Parse(answer.parameters["mxlevel"]), answer.value); break;
                        case DNS_TYPE.TYPE_TXT: packetMaker.AddAnswer_TXTData(answer.fqdn, answer.type, DNS_CLASS.CLASS_IN, answer.ttl, answer.value); break;
                        case DNS_TYPE.TYPE_AAAA: packetMaker.AddAnswer_IPData(answer.fqdn, answer.type, DNS_CLASS.CLASS_IN, answer.ttl, answer.value); break;

                        case DNS_TYPE.TYPE_MD: break;
                        case DNS_TYPE.TYPE_MF: break;
                    }
                }
            }
        }

        /// <summary>
        /// Single-record form of fillAnswers used by the transfer path; a null record adds nothing.
        /// </summary>
        private void fillAnswer(ref RawDataUnit answer, ref PacketMaker packetMaker)
        {
            if (answer != null)
            {
                switch (answer.type)
                {
                    case DNS_TYPE.TYPE_A: packetMaker.AddAnswer_IPData(answer.fqdn, answer.type, DNS_CLASS.CLASS_IN, answer.ttl, answer.value); break;
                    case DNS_TYPE.TYPE_NS: packetMaker.AddAnswer_FQDNData(answer.fqdn, answer.type, DNS_CLASS.CLASS_IN, answer.ttl, answer.value); break;
                    case DNS_TYPE.TYPE_CNAME: packetMaker.AddAnswer_FQDNData(answer.fqdn, answer.type, DNS_CLASS.CLASS_IN, answer.ttl, answer.value); break;
                    case DNS_TYPE.TYPE_SOA: packetMaker.AddAnswer_SOAData(answer.fqdn, answer.type, DNS_CLASS.CLASS_IN, answer.ttl, answer.parameters["primary"], answer.parameters["authority"], int.Parse(answer.parameters["sn"]), int.Parse(answer.parameters["refresh"]), int.Parse(answer.parameters["retry"]), int.Parse(answer.parameters["expire"]), int.Parse(answer.parameters["minttl"])); break;
                    case DNS_TYPE.TYPE_MX: packetMaker.AddAnswer_MXData(answer.fqdn, answer.type, DNS_CLASS.CLASS_IN, answer.ttl, int.Parse(answer.parameters["mxlevel"]), answer.value); break;
                    case DNS_TYPE.TYPE_TXT: packetMaker.AddAnswer_TXTData(answer.fqdn, answer.type, DNS_CLASS.CLASS_IN, answer.ttl, answer.value); break;
                    case DNS_TYPE.TYPE_AAAA: packetMaker.AddAnswer_IPData(answer.fqdn, answer.type, DNS_CLASS.CLASS_IN, answer.ttl, answer.value); break;

                    case DNS_TYPE.TYPE_MD: break;
                    case DNS_TYPE.TYPE_MF: break;
                }
            }
        }

        /// <summary>
        /// The invokers raise an event only when it has subscribers and pass their arguments by
        /// reference, so changes made by handlers reach the caller.
        /// </summary>
        private void onQueryStartEvent(ref byte[] rawData, ref DNSPacket questionPacket, ref RawDataUnit[] answer, bool truncation, bool queryAuthority, bool isUDP, IPAddress clientIP, ref string topDomain)
        {
            if (QueryStartEvent != null) QueryStartEvent(ref rawData, ref questionPacket, ref answer, truncation, queryAuthority, isUDP, clientIP, ref topDomain);
        }

        private void onQueryRecordNonExist(ref byte[] rawData, ref RawDataUnit[] answers, ref DNSPacket questions, ref PacketMaker packetMaker, ref bool truncation, ref bool queryAuthority, ref string fqdn, ref string[] netmark, ref DNS_TYPE type, ref bool isUDP, ref IPAddress clientIP, ref string topDomain)
        {
            if (OnQueryRecordNonExist != null) OnQueryRecordNonExist(ref rawData, ref answers, ref questions, ref packetMaker, ref truncation, ref queryAuthority, ref fqdn, ref netmark, ref type, ref isUDP, ref clientIP, ref topDomain);
        }

        private void onQueryCompletedEvent(ref byte[] rawData, ref byte[] answerData, ref RawDataUnit[] answer, bool truncation, bool queryAuthority, bool isUDP, IPAddress clientIP, ref string topDomain)
        {
            if (QueryCompletedEvent != null) QueryCompletedEvent(ref rawData, ref answerData, ref answer, truncation, queryAuthority, isUDP, clientIP, ref topDomain);
        }
        #endregion

        #endregion

        /// <summary>
        /// Appends the bytes in order; the transfer path uses it to join length prefixes and
        /// messages.
        /// </summary>
        private void appendData(List<byte> array, byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                array.Add(data[i]);
            }
        }
        #endregion
    }
}
