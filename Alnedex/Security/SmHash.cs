/*
 * Two static helpers: an MD5 hex digest of UTF-8 text, and a random code of letters and digits
 * taken from the system cryptographic generator.
 */
using System.Security.Cryptography;
using System.Text;

namespace Alnedex.Security
{
    public static class SmHash
    {
        /// <summary>
        /// The MD5 of the text (UTF-8) as 32 lower-case hex characters.
        /// </summary>
        public static string Get32MD5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                StringBuilder sb = new StringBuilder(32);
                // "x2" writes each of the 16 hash bytes as two lower-case hex digits, giving 32
                // characters.
                foreach (byte b in hash) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// A random code of letters and digits.
        /// </summary>
        public static string GenerateCheckCode(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            byte[] random = new byte[length];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) rng.GetBytes(random);
            StringBuilder sb = new StringBuilder(length);
            // Each random byte is taken modulo 62. For example, byte 200 gives 14, which is 'O'. A
            // length of 0 gives "".
            foreach (byte b in random) sb.Append(chars[b % chars.Length]);
            return sb.ToString();
        }
    }
}
