namespace Alnedex.Net
{
    public static class NetworkAddressFormat
    {
        /// <summary>
        /// The number of IPv4 addresses in a subnet with this prefix length (0-32).
        /// </summary>
        public static uint GetNetmaskSubnetHostTotal(int prefixLength)
        {
            if (prefixLength <= 0) return uint.MaxValue;
            if (prefixLength >= 32) return 1;
            return (uint)1 << (32 - prefixLength);
        }
    }
}
