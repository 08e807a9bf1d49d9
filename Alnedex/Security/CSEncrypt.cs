using System;
using System.Security.Cryptography;
using System.Text;

namespace Alnedex.Security
{
    /// <summary>
    /// Symmetric text cipher (AES) keyed by a string. The same key and text always give the same
    /// cipher text (Base64), so stored values can be compared. Text that is not its cipher text
    /// decrypts to "". Made without a key it holds none and can neither encrypt nor decrypt.
    /// </summary>
    public class CSEncrypt : IDisposable
    {
        private Aes aes = null;

        public CSEncrypt()
        {
        }

        public CSEncrypt(string hashKey)
        {
            if (hashKey == null) hashKey = "";
            byte[] keyBytes = Encoding.UTF8.GetBytes(hashKey);
            aes = Aes.Create();
            using (SHA256 sha = SHA256.Create()) aes.Key = sha.ComputeHash(keyBytes);
            using (MD5 md5 = MD5.Create()) aes.IV = md5.ComputeHash(keyBytes);
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
        }

        public string Encrypt(string source)
        {
            if (aes == null) throw new InvalidOperationException("No key.");
            byte[] data = Encoding.UTF8.GetBytes(source);
            using (ICryptoTransform t = aes.CreateEncryptor())
                return Convert.ToBase64String(t.TransformFinalBlock(data, 0, data.Length));
        }

        public string Decrypt(string secret)
        {
            if (aes == null) throw new InvalidOperationException("No key.");
            try
            {
                byte[] data = Convert.FromBase64String(secret);
                using (ICryptoTransform t = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(t.TransformFinalBlock(data, 0, data.Length));
            }
            catch (FormatException) { return ""; }
            catch (CryptographicException) { return ""; }
        }

        public void Dispose()
        {
            if (aes != null) aes.Dispose();
            aes = null;
        }
    }
}
