/*
 * Builds DNS queries by hand, sends them to port 53 on the loopback address over UDP or TCP from a
 * chosen local address, and decodes the replies into Reply objects. Query makes the wire message,
 * and UdpRaw and Tcp carry it; Tcp adds the two-byte length prefix and later splits the stream on
 * it. Parse walks the header, question, answer and authority sections, handing each record to
 * record and each name to name. All of them read big-endian fields through u16 and resolve
 * compression pointers from the start of the current message.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace DnsServer.Tests
{
    /// <summary>
    /// A minimal DNS client: sends one question over UDP or TCP and decodes the reply.
    /// </summary>
    public static class DnsClient
    {
        /// <summary>
        /// Name keeps its trailing dot; Data is the record data as text, left null for types that
        /// record does not decode.
        /// </summary>
        public class Record { public string Name; public int Type; public string Data; }
        public class Reply
        {
            /// <summary>
            /// Length counts the bytes Parse read, from the header to the end of the authority
            /// section.
            /// </summary>
            public int Id, RCode, Length;
            public bool TC;
            public List<Record> Answers = new List<Record>(), Authority = new List<Record>();
        }

        /// <summary>
        /// Record types as numbered on the wire; AXFR is used only as a query type.
        /// </summary>
        public const int A = 1, NS = 2, CNAME = 5, SOA = 6, MX = 15, TXT = 16, AAAA = 28, AXFR = 252;
        static readonly Random random = new Random();

        public static byte[] Query(string name, int type)
        {
            // Twelve-byte header: the ID is filled in below, flags byte 0x01 sets recursion
            // desired, the question count is 1 and the other three counts are 0.
            List<byte> q = new List<byte> { 0, 0, 0x01, 0, 0, 1, 0, 0, 0, 0, 0, 0 };
            // Next(1, 65535) yields IDs from 1 to 65534, so 0 is never used.
            ushort id = (ushort)random.Next(1, 65535);
            q[0] = (byte)(id >> 8); q[1] = (byte)id;
            foreach (string label in name.TrimEnd('.').Split('.'))
            {
                q.Add((byte)label.Length);
                q.AddRange(Encoding.ASCII.GetBytes(label));
            }
            // A zero byte ends the name, then come the type (big-endian) and class 1.
            q.AddRange(new byte[] { 0, (byte)(type >> 8), (byte)type, 0, 1 });
            return q.ToArray();
        }

        public static byte[] UdpRaw(byte[] query, string source = "127.0.0.1")
        {
            using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                s.Bind(new IPEndPoint(IPAddress.Parse(source), 0));
                // Receive throws a SocketException after five seconds without a reply.
                s.ReceiveTimeout = 5000;
                s.SendTo(query, new IPEndPoint(IPAddress.Loopback, 53));
                byte[] buffer = new byte[4096];
                // One datagram holds the whole reply, and the buffer is cut to its size.
                int n = s.Receive(buffer);
                Array.Resize(ref buffer, n);
                return buffer;
            }
        }

        public static Reply Udp(string name, int type, string source = "127.0.0.1")
        {
            byte[] data = UdpRaw(Query(name, type), source);
            int pos = 0;
            return Parse(data, ref pos);
        }

        /// <summary>
        /// Every length-prefixed message the server sends before it closes the connection.
        /// </summary>
        public static List<Reply> Tcp(string name, int type, string source = "127.0.0.1")
        {
            byte[] query = Query(name, type);
            // Over TCP each DNS message is preceded by its length as two big-endian bytes.
            List<byte> request = new List<byte> { (byte)(query.Length >> 8), (byte)query.Length };
            request.AddRange(query);
            List<byte> received = new List<byte>();
            using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                s.Bind(new IPEndPoint(IPAddress.Parse(source), 0));
                s.ReceiveTimeout = 5000;
                s.Connect(new IPEndPoint(IPAddress.Loopback, 53));
                s.Send(request.ToArray());
                // Reading goes on until the server closes the connection (Receive returns 0), so a
                // transfer spread over several messages is collected whole; a connection left open
                // and silent ends in the five-second timeout.
                byte[] buffer = new byte[4096];
                int n;
                while ((n = s.Receive(buffer)) > 0) for (int i = 0; i < n; i++) received.Add(buffer[i]);
            }
            byte[] data = received.ToArray();
            List<Reply> replies = new List<Reply>();
            for (int pos = 0; pos < data.Length;)
            {
                // After Parse, pos jumps to start + length, so the next message is found from the
                // declared length and not from how far Parse read.
                int length = data[pos] << 8 | data[pos + 1];
                pos += 2;
                int start = pos;
                replies.Add(Parse(data, ref pos));
                pos = start + length;
            }
            return replies;
        }

        public static Reply Parse(byte[] data, ref int pos)
        {
            // start is this message's header offset, which compression pointers count from; in a
            // TCP stream it lies two bytes past the length prefix.
            int start = pos;
            Reply reply = new Reply();
            reply.Id = u16(data, pos);
            // TC is bit 0x02 of the third header byte and RCode the low four bits of the fourth,
            // e.g. 3 for a name that does not exist and 5 for a refused request.
            reply.TC = (data[pos + 2] & 0x02) != 0;
            reply.RCode = data[pos + 3] & 0x0F;
            int qd = u16(data, pos + 4), an = u16(data, pos + 6), ns = u16(data, pos + 8);
            pos += 12;
            // Each question is skipped: its name, then four bytes of type and class.
            for (int i = 0; i < qd; i++) { name(data, start, ref pos); pos += 4; }
            // The first an records go to Answers and the next ns to Authority; the additional
            // count is never read.
            for (int i = 0; i < an + ns; i++) (i < an ? reply.Answers : reply.Authority).Add(record(data, start, ref pos));
            reply.Length = pos - start;
            return reply;
        }

        static Record record(byte[] data, int start, ref int pos)
        {
            // After the owner name come type, class and TTL, so the data length sits at pos + 8
            // and the data starts at pos + 10.
            Record r = new Record { Name = name(data, start, ref pos), Type = u16(data, pos) };
            int length = u16(data, pos + 8), p = pos + 10;
            // pos moves past the data before decoding, so the next record is found by the declared
            // length whatever the decoder reads through p.
            pos = p + length;
            switch (r.Type)
            {
                // Four data bytes give an IPv4 address and sixteen an IPv6 address, e.g.
                // 2001:db8::10.
                case A: case AAAA: byte[] ip = new byte[length]; Array.Copy(data, p, ip, 0, length); r.Data = new IPAddress(ip).ToString(); break;
                case NS: case CNAME: r.Data = name(data, start, ref p); break;
                // Preference, a space, then the exchange name, e.g. 10 mail.alpha.test.
                case MX: int pref = u16(data, p); p += 2; r.Data = pref + " " + name(data, start, ref p); break;
                // Each character-string is a length byte plus its bytes; all strings in the data
                // are joined with no separator.
                case TXT: StringBuilder sb = new StringBuilder(); while (p < pos) { sb.Append(Encoding.UTF8.GetString(data, p + 1, data[p])); p += data[p] + 1; } r.Data = sb.ToString(); break;
                // Only the primary name, the mailbox name and the serial are kept, e.g.
                // ns1.alpha.test. admin.alpha.test. 1; the four timer fields after the serial are
                // ignored.
                case SOA: r.Data = name(data, start, ref p) + " " + name(data, start, ref p) + " " + ((uint)(u16(data, p) << 16 | u16(data, p + 2))); break;
            }
            return r;
        }

        static string name(byte[] data, int start, ref int pos)
        {
            StringBuilder sb = new StringBuilder();
            int p = pos;
            bool jumped = false;
            while (data[p] != 0)
            {
                // The two top bits set mark a pointer whose low 14 bits are an offset from the
                // message start, e.g. C0 0C points to offset 12, the question name.
                if ((data[p] & 0xC0) == 0xC0)
                {
                    // pos moves past the first pointer's two bytes only; labels reached through
                    // the pointer lie elsewhere and must not move it.
                    if (!jumped) pos = p + 2;
                    jumped = true;
                    p = start + ((data[p] & 0x3F) << 8 | data[p + 1]);
                    continue;
                }
                sb.Append(Encoding.ASCII.GetString(data, p + 1, data[p])).Append('.');
                p += data[p] + 1;
            }
            // Without a pointer, pos ends just past the zero byte.
            if (!jumped) pos = p + 1;
            // A name with no labels is the root and comes back as a single dot.
            return sb.Length == 0 ? "." : sb.ToString();
        }

        static int u16(byte[] data, int pos)
        {
            return data[pos] << 8 | data[pos + 1];
        }
    }
}
