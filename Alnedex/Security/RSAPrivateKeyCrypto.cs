using System;
using System.Numerics;
using System.Security.Cryptography;

namespace Alnedex.Security
{
    /// <summary>
    /// Recovers, with the public key (modulus and exponent), data that the key's owner made with
    /// its private key: raw RSA, then the PKCS#1 v1.5 padding is taken off.
    /// </summary>
    public class RSAPrivateKeyCrypto
    {
        private readonly BigInteger modulus;
        private readonly BigInteger exponent;
        private readonly int length;

        public RSAPrivateKeyCrypto(RSAParameters parameters)
        {
            if (parameters.Modulus == null || parameters.Exponent == null) throw new ArgumentException("No public key.");
            modulus = FromBigEndian(parameters.Modulus);
            exponent = FromBigEndian(parameters.Exponent);
            length = parameters.Modulus.Length;
        }

        public byte[] Decrypt(byte[] data)
        {
            byte[] block = BigInteger.ModPow(FromBigEndian(data), exponent, modulus).ToByteArray();
            Array.Reverse(block);
            // Big-endian, left-padded with zeros to the key length.
            byte[] em = new byte[length];
            int count = Math.Min(block.Length, length);
            Array.Copy(block, block.Length - count, em, length - count, count);

            // 00 01|02 padding 00 message
            if (em[0] == 0 && (em[1] == 1 || em[1] == 2))
            {
                int i = 2;
                while (i < em.Length && em[i] != 0) i++;
                if (i < em.Length)
                {
                    byte[] message = new byte[em.Length - i - 1];
                    Array.Copy(em, i + 1, message, 0, message.Length);
                    return message;
                }
            }
            return em;
        }

        private static BigInteger FromBigEndian(byte[] bytes)
        {
            byte[] le = new byte[bytes.Length + 1];
            for (int i = 0; i < bytes.Length; i++) le[i] = bytes[bytes.Length - 1 - i];
            return new BigInteger(le);
        }
    }
}
