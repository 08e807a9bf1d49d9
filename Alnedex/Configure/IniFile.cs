/*
 * Reads and writes single key=value entries in a sectioned text file. Each call loads every line
 * into a list and finds the section header. The section's span runs to the next header or the end
 * of the file, and the key is looked up only inside that span. A write then rewrites the whole
 * file. A missing file, section or key reads as "".
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Alnedex.Configure
{
    /// <summary>
    /// An INI file of key=value lines under [section] headers. Writing changes the key in place,
    /// or adds it (and its section) when missing; every other line is kept.
    /// </summary>
    public class IniFile
    {
        private string path;

        public IniFile(string path)
        {
            this.path = path;
        }

        public void WriteInivalue(string section, string key, string value)
        {
            // With no file, the list starts empty, so the first write creates the file with one
            // section and one key.
            List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
            int start = findSection(lines, section);
            if (start < 0)
            {
                // A section that is not found is appended at the very end, after any trailing
                // lines.
                lines.Add("[" + section + "]");
                lines.Add(key + "=" + value);
            }
            else
            {
                int end = start + 1;
                while (end < lines.Count && !isSection(lines[end])) end++;
                int at = findKey(lines, start + 1, end, key);
                if (at >= 0)
                    lines[at] = key + "=" + value;
                else
                {
                    // A new key goes after the section's last non-blank line.
                    while (end > start + 1 && lines[end - 1].Trim() == "") end--;
                    // Example: header at 0, key at 1, blanks at 2 and 3, next header at 4. end
                    // starts at 4, backs up to 2, and the new key goes in at 2, so the blank lines
                    // stay before the next header.
                    lines.Insert(end, key + "=" + value);
                }
            }
            File.WriteAllLines(path, lines.ToArray());
        }

        public string ReadInivalue(string section, string key)
        {
            if (!File.Exists(path)) return "";
            List<string> lines = new List<string>(File.ReadAllLines(path));
            int start = findSection(lines, section);
            if (start < 0) return "";
            int end = start + 1;
            while (end < lines.Count && !isSection(lines[end])) end++;
            int at = findKey(lines, start + 1, end, key);
            if (at < 0) return "";
            string line = lines[at];
            // The value is everything after the first '=', trimmed, so "a = b=c" gives "b=c".
            return line.Substring(line.IndexOf('=') + 1).Trim();
        }

        private static bool isSection(string line)
        {
            string s = line.Trim();
            return s.StartsWith("[") && s.EndsWith("]");
        }

        /// <summary>
        /// Returns the first matching header only. The name is compared after trimming spaces and
        /// brackets, ignoring case, so "[ Main ]" matches "main".
        /// </summary>
        private static int findSection(List<string> lines, string section)
        {
            for (int i = 0; i < lines.Count; i++)
                if (isSection(lines[i]) && string.Equals(lines[i].Trim().Trim('[', ']').Trim(), section, StringComparison.OrdinalIgnoreCase))
                    return i;
            return -1;
        }

        private static int findKey(List<string> lines, int start, int end, string key)
        {
            for (int i = start; i < end; i++)
            {
                int eq = lines[i].IndexOf('=');
                // eq > 0 skips lines with no '=' or with '=' first. The first match in the span
                // wins.
                if (eq > 0 && string.Equals(lines[i].Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
