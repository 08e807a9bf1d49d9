/*
 * Runs end-to-end checks against the one DNS server that ServerFixture starts for the class,
 * asking over UDP and TCP through DnsClient and asserting on the decoded replies. Replies are
 * compared with the zones and records the fixture wrote. Some tests change server state on the
 * way: shared settings and forwarding are switched on and reset in finally blocks, and the TCP
 * listener is stopped and restarted. Since all tests share that server, settings other tests
 * depend on are put back even when an assertion fails.
 */
extern alias cc;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using cc::Alnedex.DNS.ControlCore;
using Xunit;
using static DnsServer.Tests.DnsClient;

namespace DnsServer.Tests
{
    public class DnsServerTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture f;
        public DnsServerTests(ServerFixture fixture)
        {
            f = fixture;
        }

        [Theory]
        [InlineData("www.alpha.test.", A, "192.0.2.10")]
        [InlineData("www.alpha.test.", AAAA, "2001:db8::10")]
        [InlineData("alias.alpha.test.", CNAME, "www.alpha.test.")]
        [InlineData("alpha.test.", MX, "10 mail.alpha.test.")]
        [InlineData("alpha.test.", TXT, "v=spf1 -all")]
        [InlineData("alpha.test.", NS, "ns1.alpha.test.")]
        public void AnswersTheRecordOfTheAskedType(string name, int type, string data)
        {
            Reply reply = Udp(name, type);
            Assert.Equal(0, reply.RCode);
            var answer = Assert.Single(reply.Answers);
            // Name, type and data are compared as one array, so a failure shows all three.
            Assert.Equal(new object[] { name, type, data }, new object[] { answer.Name, answer.Type, answer.Data });
        }

        [Fact]
        public void CnameAnswersANameWithoutTheAskedType()
        {
            // The alias name holds only a CNAME, so an A question returns just that record; the
            // target's A record is not added.
            var answer = Assert.Single(Udp("alias.alpha.test.", A).Answers);
            Assert.Equal(CNAME, answer.Type);
            Assert.Equal("www.alpha.test.", answer.Data);
        }

        [Fact]
        public void ZoneSoaAnswersItsQueryAndAnEmptyAnswer()
        {
            // www exists but has no MX, so the reply is success with no answers and the zone SOA
            // in authority.
            Reply reply = Udp("www.alpha.test.", MX);
            Assert.Equal(0, reply.RCode);
            Assert.Empty(reply.Answers);
            var soa = Assert.Single(reply.Authority);
            Assert.Equal("alpha.test.", soa.Name);
            Assert.StartsWith("ns1.alpha.test. admin.alpha.test. ", soa.Data);
            // The SOA asked for directly must carry the same text (names and serial) as the one in
            // the authority section.
            var direct = Assert.Single(Udp("alpha.test.", SOA).Answers);
            Assert.Equal(new object[] { "alpha.test.", SOA, soa.Data }, new object[] { direct.Name, direct.Type, direct.Data });
        }

        [Fact]
        public void WildcardAndHijackRecordsAnswerUnderTheAskedName()
        {
            // The *.wild record matches x.wild, and the $hijack record in beta.test. matches a
            // name with no record of its own; both answers carry the asked name.
            var wildcard = Assert.Single(Udp("x.wild.alpha.test.", A).Answers);
            Assert.Equal(new[] { "x.wild.alpha.test.", "192.0.2.20" }, new[] { wildcard.Name, wildcard.Data });
            var hijack = Assert.Single(Udp("nothere.beta.test.", A).Answers);
            Assert.Equal(new[] { "nothere.beta.test.", "192.0.2.40" }, new[] { hijack.Name, hijack.Data });
        }

        [Fact]
        public void NetmarkRecordAnswersClientsInItsRange()
        {
            Assert.Equal("192.0.2.31", Assert.Single(Udp("nm.alpha.test.", A, "127.0.0.2").Answers).Data);
            Assert.Equal("192.0.2.30", Assert.Single(Udp("nm.alpha.test.", A, "127.0.0.1").Answers).Data);
        }

        [Fact]
        public void UnknownNameIsNxdomainUnlessNoNxdomainIsSet()
        {
            // RCode 3 means the name does not exist; the zone SOA is the single authority record.
            Reply reply = Udp("nothere.alpha.test.", A);
            Assert.Equal(3, reply.RCode);
            Assert.Single(reply.Authority);
            // The setting is shared by all tests, so finally turns it off again even when the
            // assertion fails.
            f.SetShared("nonxdomain", true);
            try
            {
                Assert.Equal(0, Udp("nothere.alpha.test.", A).RCode);
            }
            finally
            {
                f.SetShared("nonxdomain", false);
            }
        }

        [Fact]
        public void DisabledRecordAndZoneAreNotAnswered()
        {
            // delta.test. holds an enabled www record and an off record created disabled; only the
            // enabled one is answered.
            Assert.Single(Udp("www.delta.test.", A).Answers);
            Assert.Empty(Udp("off.delta.test.", A).Answers);
            // Once the whole zone is disabled through the control core, its name gets RCode 3 with
            // no answers. The zone stays disabled, and no other test here uses delta.test.
            using (LogicControl lc = new LogicControl()) lc.DisableDomain("delta.test.");
            Reply reply = Udp("www.delta.test.", A);
            Assert.Equal(3, reply.RCode);
            Assert.Empty(reply.Answers);
        }

        [Fact]
        public void ZoneTransferFollowsTheZonesAllowList()
        {
            var anyone = Tcp("alpha.test.", AXFR, "127.0.0.2");
            Assert.All(anyone, m => Assert.Equal(0, m.RCode));
            Assert.Contains(anyone, m => m.Answers.Any(r => r.Type == SOA));
            Assert.Contains(anyone, m => m.Answers.Any(r => r.Name == "www.alpha.test." && r.Data == "192.0.2.10"));
            Assert.Contains(Tcp("gamma.test.", AXFR, "127.0.0.1"), m => m.Answers.Any(r => r.Data == "192.0.2.50"));
            Reply refused = Assert.Single(Tcp("gamma.test.", AXFR, "127.0.0.2"));
            Assert.Equal(5, refused.RCode);
            Assert.Empty(refused.Answers);
        }

        [Fact]
        public void TcpQueryIsAnsweredWithALengthPrefix()
        {
            // A plain TCP query gets exactly one length-prefixed reply before the server closes.
            Assert.Equal("192.0.2.10", Assert.Single(Assert.Single(Tcp("www.alpha.test.", A)).Answers).Data);
        }

        [Fact]
        public void ForceTcpEchoesUdpQueriesTruncated()
        {
            // With forcetcp on, a UDP query comes back as the query bytes with new flags. Length
            // and ID stay the same, and the third byte becomes 0x87, which sets the response,
            // authoritative, truncated and recursion-desired bits with opcode 0.
            f.SetShared("forcetcp", true);
            try
            {
                byte[] query = Query("www.alpha.test.", A);
                byte[] reply = UdpRaw(query);
                Assert.Equal(query.Length, reply.Length);
                Assert.Equal(new[] { query[0], query[1], (byte)0x87 }, reply.Take(3).ToArray());
            }
            finally
            {
                f.SetShared("forcetcp", false);
            }
        }

        [Fact]
        public void UdpReplyOverTheLimitIsTruncatedToTheSoa()
        {
            // big.alpha.test. holds three TXT records of 250 characters, well over the 512-byte
            // UDP limit in the fixture config. UDP therefore gets the truncation flag with only
            // the SOA in authority, while TCP carries all three records.
            Reply reply = Udp("big.alpha.test.", TXT);
            Assert.True(reply.TC);
            Assert.Empty(reply.Answers);
            Assert.Equal(SOA, Assert.Single(reply.Authority).Type);
            Assert.Equal(3, Assert.Single(Tcp("big.alpha.test.", TXT)).Answers.Count);
        }

        [Fact]
        public void InfoQueryGivesProductAndVersion()
        {
            // The fixed info name is answered with a TXT that begins with the product and version
            // prefix.
            Assert.StartsWith("core:AlnedexDNS, version:", Assert.Single(Udp("cookydnsinfo.", TXT).Answers).Data);
        }

        [Fact]
        public void ForwardsUnknownZonesToTheConfiguredResolverWhileSwitchedOn()
        {
            using (Resolver(2, false))
            {
                // Forwarding is switched by console text given to the running product, and
                // switched off in finally so later tests see unknown zones go unanswered.
                f.Server.Product.onInputText("start forward");
                try
                {
                    Assert.Equal("198.51.100.1", Assert.Single(Udp("www.example.org.", A).Answers).Data);
                    Assert.Equal("198.51.100.1", Assert.Single(Assert.Single(Tcp("www.example.org.", A)).Answers).Data);
                }
                finally
                {
                    f.Server.Product.onInputText("stop forward");
                }
                // With forwarding off, the same name is NXDOMAIN again.
                Assert.Equal(3, Udp("www.example.org.", A).RCode);
            }
        }

        [Fact]
        public void ForwardingTakesOnlyTheReplyToItsOwnQuery()
        {
            // With late set, the resolver first sends a reply under another ID carrying .9, then
            // the matching reply carrying .1; the client must still get .1.
            using (Resolver(1, true))
            {
                f.Server.Product.onInputText("start forward");
                try
                {
                    Assert.Equal("198.51.100.1", Assert.Single(Udp("www.example.org.", A).Answers).Data);
                }
                finally
                {
                    f.Server.Product.onInputText("stop forward");
                }
            }
        }

        /// <summary>
        /// A resolver on 127.0.0.77:53 that answers queries with A 198.51.100.1 (the name by a
        /// pointer to the question); with late, a late reply to another query (another ID, A
        /// 198.51.100.9) comes first.
        /// </summary>
        static Socket Resolver(int queries, bool late)
        {
            // The socket is bound before the thread starts, so a query forwarded after this method
            // returns already finds it listening; the caller's using block closes it.
            Socket resolver = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            resolver.Bind(new IPEndPoint(IPAddress.Parse("127.0.0.77"), 53));
            new Thread(() =>
            {
                for (int i = 0; i < queries; i++)
                {
                    byte[] buffer = new byte[512];
                    EndPoint client = new IPEndPoint(IPAddress.Any, 0);
                    // The received query becomes the start of its reply, so the ID and question
                    // are echoed back.
                    int n = resolver.ReceiveFrom(buffer, ref client);
                    foreach (byte last in late ? new byte[] { 9, 1 } : new byte[] { 1 })
                    {
                        // One answer record: pointer C0 0C to the question name at offset 12, type
                        // A, class IN, TTL 60, then four data bytes 198.51.100.last.
                        byte[] answer = { 0xC0, 12, 0, 1, 0, 1, 0, 0, 0, 60, 0, 4, 198, 51, 100, last };
                        byte[] reply = buffer.Take(n).Concat(answer).ToArray();
                        // Flags 0x81 0x80 set response, recursion desired and recursion available;
                        // byte 7 is the low byte of the answer count, set to 1.
                        reply[2] = 0x81; reply[3] = 0x80; reply[7] = 1;
                        // Flipping the low ID byte gives the early reply a different ID, e.g.
                        // 0x1234 becomes 0x12CB.
                        if (last == 9) reply[1] ^= 0xFF;
                        resolver.SendTo(reply, client);
                    }
                }
            }).Start();
            return resolver;
        }

        [Fact]
        public void TcpServesIPv4WhenTheIPv6PortIsTaken()
        {
            // The server's TCP listener is stopped, an IPv6-only socket takes port 53 on IPv6, and
            // the listener starts again; it must still answer over IPv4.
            var tcp = f.Server.Product.tcpSocket;
            Socket v6 = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                tcp.Stop();
                // IPv6Only keeps this socket off IPv4, so only the IPv6 port is taken.
                v6.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, true);
                v6.Bind(new IPEndPoint(IPAddress.IPv6Any, 53));
                v6.Listen(1);
                tcp.Start();
                Assert.Equal("192.0.2.10", Assert.Single(Assert.Single(Tcp("www.alpha.test.", A)).Answers).Data);
            }
            finally
            {
                // The blocking socket is closed before the listener restarts, so the listener gets
                // the port back for the tests that follow.
                v6.Close();
                tcp.Stop();
                tcp.Start();
            }
        }

        [Fact]
        public void ReloadallLoadsAnAddedTld()
        {
            using (LogicControl lc = new LogicControl())
            {
                // A new top-level domain with one zone and one record is written to the database
                // while the server runs.
                lc.AddTopLevelDomain("zz");
                ServerFixture.CreateZone(lc, "one.zz.");
                ServerFixture.Add(lc, "www", "one.zz.", cc::DNS_TYPE.TYPE_A, "192.0.2.70");
            }
            // Before reloadall the server answers RCode 3 for the new zone; once the reload
            // message appears, the record is served.
            Assert.Equal(3, Udp("www.one.zz.", A).RCode);
            f.SendCommand("reloadall", "load sync config success");
            Assert.Equal("192.0.2.70", Assert.Single(Udp("www.one.zz.", A).Answers).Data);
        }

        [Fact]
        public void CollectipReportsTheClientAddressesToTheWeb()
        {
            using (HttpListener web = new HttpListener())
            {
                // The listener takes the API address the fixture stored with UpdateAPIUrl, so the
                // server's report arrives here.
                web.Prefixes.Add("http://127.0.0.1:18103/");
                web.Start();
                f.SendCommand("collectip alpha.test 10 2", "collect ip of alpha.test.");
                Udp("www.alpha.test.", A, "127.0.0.1");
                Udp("www.alpha.test.", A, "127.0.0.2");
                Udp("www.gamma.test.", A, "127.0.0.3");
                var context = web.BeginGetContext(null, null);
                // Waits up to ten seconds for the report request.
                Assert.True(context.AsyncWaitHandle.WaitOne(10000));
                HttpListenerContext request = web.EndGetContext(context);
                var query = request.Request.QueryString;
                Assert.Equal(new[] { "system", "reportmessage", "127.0.0.1,127.0.0.2" }, new[] { query["apitype"], query["action"], query["content"] });
                request.Response.Close();
            }
        }
    }
}
