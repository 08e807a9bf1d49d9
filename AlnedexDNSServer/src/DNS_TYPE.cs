using System;
using System.Collections.Generic;

/// <summary>
/// Values are the numeric type codes carried in the wire format, so they must not be renumbered;
/// gaps such as 23, 27 and 31 are codes this list leaves out.
/// </summary>
public enum DNS_TYPE
{
    /// <summary>
    /// A negative value cannot appear in the unsigned 16-bit type field of a packet, so this entry
    /// can never be read from one.
    /// </summary>
    TYPE_URL = -2,
    /// <summary>
    /// Zero is the enum default, so an unset field reads as this value.
    /// </summary>
    TYPE_UNDEFINED = 0,
    TYPE_A = 1, // IPv4 address to hostname
    TYPE_NS = 2, // Name server
    TYPE_MD = 3, // Mail destination (Obsolete - use MX)
    TYPE_MF = 4, // Mail forwarder (Obsolete - use MX)
    TYPE_CNAME = 5, // Canonical name (alias canonical name)
    TYPE_SOA = 6, // Start of Authority
    TYPE_MB = 7, // Mailbox domain name (EXPERIMENTAL)
    TYPE_MG = 8, // Mail group member (EXPERIMENTAL)
    TYPE_MR = 9, // Mail rename Domain Name (EXPERIMENTAL)
    TYPE_NULL = 10, // Null RR
    TYPE_WKS = 11, // Service well known port
    TYPE_PTR = 12, // Domain name pointer (reverse DNS)
    TYPE_HINFO = 13, // Host information
    TYPE_MINFO = 14, // Mailbox or mail list information
    TYPE_MX = 15, // Mail routing information
    TYPE_TXT = 16, // Text string
    TYPE_RP = 17, // DNS's equivalent to the Responsible Person record defined by RFC 1183.
    TYPE_AFSDB = 18, // DCE or AFS server
    TYPE_X25 = 19, // Route-through / PSDN - X.25 PSDN address
    TYPE_ISDN = 20, // Route-through / ISDN - ISDN address
    TYPE_RT = 21, // Route-through
    TYPE_NSAP = 22, // Address
    TYPE_SIG = 24, // Cryptographic token that is included with each DNS transaction in which it is used.
    TYPE_KEY = 25, // Public encryption key associated with a DNS name.
    TYPE_PX = 26, // X.400 mail mapping information
    TYPE_AAAA = 28, // IPv6 address
    TYPE_LOC = 29, // Location of geographic area of domain
    TYPE_NXT = 30, // Next valid name in zone (obsolete)
    TYPE_SRV = 33, // Service Location Record that contains information on a particular server or set of servers
    TYPE_NAPTR = 35, // Naming Authority Pointer that allows regex based rewriting
    TYPE_KX = 36, // Key Exchange Delegation Record contains key exchange info for use with intermediate entity encryption and authentication using KEYS and SIG RR's
    TYPE_CERT = 37, // Certification record
    TYPE_A6 = 38, // IPv6 address with indirection
    TYPE_DNAME = 39, // Non-terminal DNS name re-direct
    /// <summary>
    /// Pseudo-record that carries EDNS data in the additional section rather than zone data.
    /// </summary>
    TYPE_OPT = 41, // EDNS option pseudo-record
    TYPE_APL = 42, // Address Prefix List
    TYPE_DS = 43, // Delegations Signer
    TYPE_SSHFP = 44, // SSH Key Fingerprint
    TYPE_IPSECKEY = 45, // Public key for use with IPSEC
    TYPE_RRSIG = 46, // Cryptographic signature that covers a DNS resource record set
    TYPE_NSEC = 47, // Authenticated denial of existence
    TYPE_DNSKEY = 48, // Public half of an asymmetric key pair that is actually used to sign data
    TYPE_DHCID = 49, // identifies the client that sent a DHCP request
    TYPE_NSEC3 = 50, // Hashed authenticated denial of existence
    TYPE_NSEC3PARAM = 51, // Parameter record for use with NSEC3
    TYPE_SPF = 99, // Sender Policy Framework record

    /// <summary>
    /// Codes from 250 upward are query-only types: a question may ask for them, but they are not
    /// stored as ordinary records.
    /// </summary>
    TYPE_TSIG = 250, // secret key transaction authentication for DNS
    TYPE_IXFR = 251, // Incremental transfer
    TYPE_AXFR = 252, // Transfer of an entire zone
    TYPE_MAILB = 253, // Mailbox-related records (MB, MG or MR)
    TYPE_MAILA = 254, // Mail agent RRs (Obsolete - see MX)
    TYPE_ANY = 255, // Request for all records
    /// <summary>
    /// Above 32767, so a signed 16-bit cast would turn it negative; read the type field as
    /// unsigned.
    /// </summary>
    TYPE_DLV = 32769 // Entry for DNSSEC resolvers
}
