/*
 * Numeric DNS record class codes, matching the standard wire values.
 */
namespace Alnedex.DNS.Server.Core
{
    public enum DNS_CLASS
    {
        CLASS_IN = 1,
        CLASS_CS = 2,
        CLASS_CH = 3,
        CLASS_HS = 4,
        CLASS_NONE = 254,
        CLASS_ANY = 255,
    }
}
