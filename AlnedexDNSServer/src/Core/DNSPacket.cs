namespace Alnedex.DNS.Server.Core
{
    /// <summary>
    /// A request as read by PacketReader: the message id and the question section. Names carry a
    /// trailing dot ("www.example.com.").
    /// </summary>
    public class DNSPacket
    {
        public ushort ID;
        public Question[] Questions;
    }
    public class Question
    {
        public string DomainName;
        public DNS_TYPE Type;
    }
}
