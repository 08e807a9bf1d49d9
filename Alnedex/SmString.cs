using System;
using System.Collections.Specialized;

namespace Alnedex
{
    /// <summary>
    /// String helpers shared by the parts.
    /// </summary>
    public static class SmString
    {
        /// <summary>
        /// "true", "on", "yes" and "1" (any case) are true; anything else, null included, is false.
        /// </summary>
        public static bool StringToBool(this string value)
        {
            if (value == null) return false;
            switch (value.Trim().ToLower())
            {
                case "true":
                case "on":
                case "yes":
                case "1": return true;
            }
            return false;
        }

        /// <summary>
        /// Whether the array holds the value (exact comparison).
        /// </summary>
        public static bool FindFormStringArray(string[] array, string value)
        {
            if (array == null) return false;
            foreach (string item in array)
            {
                if (item == value) return true;
            }
            return false;
        }

        /// <summary>
        /// Splits each line at the first separator into a name and a value (both trimmed). Only
        /// names that begin with namePrefix are taken, without the prefix; lines without the
        /// separator are skipped.
        /// </summary>
        public static NameValueCollection AnalyzeNameValue(string[] lines, string separator, string namePrefix)
        {
            NameValueCollection result = new NameValueCollection();
            if (lines == null) return result;
            if (namePrefix == null) namePrefix = "";
            foreach (string line in lines)
            {
                if (line == null) continue;
                int index = line.IndexOf(separator, StringComparison.Ordinal);
                if (index < 0) continue;
                string name = line.Substring(0, index).Trim();
                if (!name.StartsWith(namePrefix, StringComparison.Ordinal)) continue;
                result[name.Substring(namePrefix.Length)] = line.Substring(index + separator.Length).Trim();
            }
            return result;
        }
    }
}
