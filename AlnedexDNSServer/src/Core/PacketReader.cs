using System;
using System.Text;

namespace Alnedex.DNS.Server.Core
{
    /// <summary>
    /// Reads the header and question section of a DNS message (RFC 1035 4.1). Answer, authority
    /// and additional records (an EDNS OPT record among them) are not read, and bytes after the
    /// questions are ignored.
    /// </summary>
    public class PacketReader
    {
        /// <summary>
        /// offset: bytes before the DNS header (2 for the TCP length prefix). Returns null for a
        /// message that is too short or malformed.
        /// </summary>
        public DNSPacket Reader(byte[] data, int offset)
        {
            try
            {
                DNSPacket packet = new DNSPacket();
                packet.ID = (ushort)readUInt16(data, offset);
                packet.Questions = new Question[readUInt16(data, offset + 4)];
                int pos = offset + 12;
                for (int i = 0; i < packet.Questions.Length; i++)
                {
                    Question question = new Question();
                    question.DomainName = readName(data, offset, ref pos);
                    question.Type = (DNS_TYPE)readUInt16(data, pos);
                    pos += 4;
                    packet.Questions[i] = question;
                }
                return packet;
            }
            catch (IndexOutOfRangeException)
            {
                return null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        int readUInt16(byte[] data, int pos)
        {
            return data[pos] << 8 | data[pos + 1];
        }

        /// <summary>
        /// Reads a name at pos and moves pos past it; a compression pointer counts from the start
        /// of the message.
        /// </summary>
        string readName(byte[] data, int offset, ref int pos)
        {
            StringBuilder name = new StringBuilder();
            int p = pos, jumps = 0;
            while (true)
            {
                int len = data[p];
                if ((len & 0xC0) == 0xC0)
                {
                    if (jumps == 0) pos = p + 2;
                    if (++jumps > 64) throw new FormatException("name compression loop");
                    p = offset + ((len & 0x3F) << 8 | data[p + 1]);
                }
                else if (len == 0)
                {
                    if (jumps == 0) pos = p + 1;
                    break;
                }
                else if (len > 63) throw new FormatException("bad label length");
                else
                {
                    for (int i = 1; i <= len; i++) name.Append((char)data[p + i]);
                    name.Append('.');
                    p += len + 1;
                }
            }
            return name.Length == 0 ? "." : name.ToString();
        }
    }
}
