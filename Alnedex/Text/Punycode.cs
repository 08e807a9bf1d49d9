using System.Globalization;

namespace Alnedex.Text
{
    /// <summary>
    /// Internationalized domain names, label by label: labels that are all ASCII ("@", "$hijack",
    /// "www") and the trailing dot stay as they are.
    /// </summary>
    public static class Punycode
    {
        static readonly IdnMapping idn = new IdnMapping();

        public static string EncodingDomain(string domain)
        {
            if (domain == null) return null;
            string[] labels = domain.Split('.');
            for (int i = 0; i < labels.Length; i++)
                foreach (char c in labels[i])
                    if (c > 127) { labels[i] = idn.GetAscii(labels[i]); break; }
            return string.Join(".", labels);
        }

        public static string DecodingDomain(string domain)
        {
            if (domain == null) return null;
            string[] labels = domain.Split('.');
            for (int i = 0; i < labels.Length; i++)
                if (labels[i].StartsWith("xn--", System.StringComparison.OrdinalIgnoreCase)) labels[i] = idn.GetUnicode(labels[i]);
            return string.Join(".", labels);
        }
    }
}
