/*
 * Collects a DNS response in three byte lists, one each for the question, answer and authority
 * sections, each with its own counter. GetDNSPacketBytes puts a 12-byte header, built from those
 * counters and the public flags, in front of them. Every Add method encodes its record at once
 * through addRecord and the big-endian writers, so add calls may mix sections in any order, while
 * records inside a section keep call order. The additional section is never written. One instance
 * can serve many responses, since StartMake empties the lists and counters.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace Alnedex.DNS.Server.Core
{
    /// <summary>
    /// Builds a response message (RFC 1035 4.1): set the flags, StartMake, one question, then
    /// answers and authority records. Names are written uncompressed, with or without the trailing
    /// dot. The flags survive StartMake; Clear resets everything.
    /// </summary>
    public class PacketMaker
    {
        /// <summary>
        /// These four settings are read only when GetDNSPacketBytes builds header bytes 2 and 3.
        /// </summary>
        public bool AuthoritativeAnswers = false;
        public bool RecursionAvailable = false;
        public bool Truncation = false;
        /// <summary>
        /// Only the low four bits reach the header: 19 &amp; 0x0F gives 3.
        /// </summary>
        public int ResponseCode = 0;

        ushort id = 0;
        /// <summary>
        /// Each counter rises by one per Add call on its section and becomes that section's header
        /// count, so it must match the records in the list beside it.
        /// </summary>
        int questionCount = 0, answerCount = 0, authorityCount = 0;
        List<byte> questions = new List<byte>();
        List<byte> answers = new List<byte>();
        List<byte> authorities = new List<byte>();

        /// <summary>
        /// The id is written back as the first two header bytes, which is how a client pairs the
        /// reply with its request.
        /// </summary>
        public void StartMake(ushort id)
        {
            this.id = id;
            questionCount = answerCount = authorityCount = 0;
            questions.Clear();
            answers.Clear();
            authorities.Clear();
        }

        public void Clear()
        {
            StartMake(0);
            AuthoritativeAnswers = RecursionAvailable = Truncation = false;
            ResponseCode = 0;
        }

        /// <summary>
        /// Nothing limits this to one call; each call appends another question and raises the
        /// count.
        /// </summary>
        public void AddQuestion(string name, DNS_TYPE type, DNS_CLASS cls)
        {
            writeName(questions, name);
            writeUInt16(questions, (int)type);
            writeUInt16(questions, (int)cls);
            questionCount++;
        }

        public void AddAnswer_IPData(string name, DNS_TYPE type, DNS_CLASS cls, int ttl, string ip)
        {
            // IPAddress.Parse throws FormatException on a malformed string; IPv4 text yields 4
            // bytes of rdata and IPv6 text 16, whatever type says.
            addRecord(answers, name, type, cls, ttl, IPAddress.Parse(ip).GetAddressBytes());
            answerCount++;
        }

        public void AddAnswer_FQDNData(string name, DNS_TYPE type, DNS_CLASS cls, int ttl, string target)
        {
            // The target is encoded into its own list first so addRecord can prefix its length;
            // "mail.example.com" gives 18 bytes: 4 mail, 7 example, 3 com, 0.
            List<byte> rdata = new List<byte>();
            writeName(rdata, target);
            addRecord(answers, name, type, cls, ttl, rdata.ToArray());
            answerCount++;
        }

        public void AddAnswer_SOAData(string name, DNS_TYPE type, DNS_CLASS cls, int ttl, string primary, string authority, int sn, int refresh, int retry, int expire, int minttl)
        {
            addRecord(answers, name, type, cls, ttl, soaData(primary, authority, sn, refresh, retry, expire, minttl));
            answerCount++;
        }

        public void AddAuthority_SOAData(string name, DNS_TYPE type, DNS_CLASS cls, int ttl, string primary, string authority, int sn, int refresh, int retry, int expire, int minttl)
        {
            addRecord(authorities, name, type, cls, ttl, soaData(primary, authority, sn, refresh, retry, expire, minttl));
            authorityCount++;
        }

        public void AddAnswer_MXData(string name, DNS_TYPE type, DNS_CLASS cls, int ttl, int preference, string exchange)
        {
            List<byte> rdata = new List<byte>();
            writeUInt16(rdata, preference);
            writeName(rdata, exchange);
            addRecord(answers, name, type, cls, ttl, rdata.ToArray());
            answerCount++;
        }

        /// <summary>
        /// The text (UTF-8) is split into character-strings of at most 255 bytes.
        /// </summary>
        public void AddAnswer_TXTData(string name, DNS_TYPE type, DNS_CLASS cls, int ttl, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            List<byte> rdata = new List<byte>();
            // The i == 0 term makes empty text still give one zero-length string (rdata of a
            // single 0 byte); 300 bytes give strings of 255 and 45, 302 bytes of rdata, and
            // exactly 255 bytes give one string.
            for (int i = 0; i < bytes.Length || i == 0; i += 255)
            {
                int len = Math.Min(255, bytes.Length - i);
                rdata.Add((byte)len);
                for (int j = 0; j < len; j++) rdata.Add(bytes[i + j]);
            }
            addRecord(answers, name, type, cls, ttl, rdata.ToArray());
            answerCount++;
        }

        public byte[] GetDNSPacketBytes
        {
            get
            {
                List<byte> packet = new List<byte>();
                writeUInt16(packet, id);
                // QR (0x80) is always set to mark a response; opcode stays 0 and RD is not copied
                // from the request; AA is 0x04, TC 0x02.
                packet.Add((byte)(0x80 | (AuthoritativeAnswers ? 0x04 : 0) | (Truncation ? 0x02 : 0)));
                // RA is 0x80, the Z bits are 0 and RCODE fills the low nibble.
                packet.Add((byte)((RecursionAvailable ? 0x80 : 0) | (ResponseCode & 0x0F)));
                writeUInt16(packet, questionCount);
                writeUInt16(packet, answerCount);
                writeUInt16(packet, authorityCount);
                // The additional count is always zero, since no additional records are kept.
                writeUInt16(packet, 0);
                // Sections go out in wire order regardless of the order of the Add calls.
                packet.AddRange(questions);
                packet.AddRange(answers);
                packet.AddRange(authorities);
                return packet.ToArray();
            }
        }

        /// <summary>
        /// Two bytes, big-endian.
        /// </summary>
        public static byte[] makeInt16Data(ushort value)
        {
            // Unlike the private writers this returns a new array and takes a ushort; 0x1234 gives
            // 0x12, 0x34.
            return new byte[] { (byte)(value >> 8), (byte)value };
        }

        byte[] soaData(string primary, string authority, int sn, int refresh, int retry, int expire, int minttl)
        {
            List<byte> rdata = new List<byte>();
            writeName(rdata, primary);
            writeName(rdata, authority);
            // The five 32-bit fields follow the two names in this order, the SOA RDATA layout.
            foreach (int value in new int[] { sn, refresh, retry, expire, minttl }) writeUInt32(rdata, value);
            return rdata.ToArray();
        }

        void addRecord(List<byte> section, string name, DNS_TYPE type, DNS_CLASS cls, int ttl, byte[] rdata)
        {
            writeName(section, name);
            writeUInt16(section, (int)type);
            writeUInt16(section, (int)cls);
            writeUInt32(section, ttl);
            writeUInt16(section, rdata.Length);
            section.AddRange(rdata);
        }

        void writeName(List<byte> data, string name)
        {
            // RemoveEmptyEntries makes "a.b" and "a.b." encode alike, and "." or "" give only the
            // root's zero byte; each char is written as one byte, so the length byte counts chars.
            foreach (string label in name.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                data.Add((byte)label.Length);
                foreach (char c in label) data.Add((byte)c);
            }
            data.Add(0);
        }

        void writeUInt16(List<byte> data, int value)
        {
            // Big-endian; only the low 16 bits count, so 0x12345 writes 0x23, 0x45.
            data.Add((byte)(value >> 8));
            data.Add((byte)value);
        }

        void writeUInt32(List<byte> data, int value)
        {
            // High half first: ttl 3600 (0x00000E10) writes 00 00 0E 10; a negative int goes out
            // as its two's complement bits.
            writeUInt16(data, value >> 16);
            writeUInt16(data, value);
        }
    }
}
