/*
 * Encrypt and Decrypt share one byte layout: a 16-byte salt, then the IV, then the CBC cipher
 * text, all Base64 encoded. Decrypt reads the salt and IV back from fixed offsets, so both methods
 * must keep the same salt size, iteration count and 32-byte key length.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GalbeLor
{
    /// <summary>
    /// Encrypts the proxy password kept in config.fa: AES with a key derived from the passphrase
    /// and a random salt, stored as Base64 of salt, IV and cipher text.
    /// </summary>
    static class ENCRYTION
    {
        /// <summary>
        /// Decrypt slices the salt by this size, so changing it makes strings already stored
        /// unreadable.
        /// </summary>
        private const int SALTSIZE = 16;
        private const int ITERATIONS = 10000;

        public static string Encrypt(string text, string passphrase)
        {
            // A new salt on every call, together with the new IV from Aes.Create, means the same
            // text gives different output each time.
            byte[] salt = RandomNumberGenerator.GetBytes(SALTSIZE);
            using Aes aes = Aes.Create();
            aes.Key = Rfc2898DeriveBytes.Pbkdf2(passphrase, salt, ITERATIONS, HashAlgorithmName.SHA256, 32);
            using MemoryStream output = new MemoryStream();
            output.Write(salt, 0, salt.Length);
            output.Write(aes.IV, 0, aes.IV.Length);
            // Null text is encrypted as an empty string, so Decrypt gives "" for it.
            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text ?? string.Empty), aes.IV);
            output.Write(cipher, 0, cipher.Length);
            return Convert.ToBase64String(output.ToArray());
        }

        public static string Decrypt(string text, string passphrase)
        {
            byte[] data = Convert.FromBase64String(text);
            byte[] salt = data.AsSpan(0, SALTSIZE).ToArray();
            using Aes aes = Aes.Create();
            aes.Key = Rfc2898DeriveBytes.Pbkdf2(passphrase, salt, ITERATIONS, HashAlgorithmName.SHA256, 32);
            // The IV is one AES block, 128 bits or 16 bytes, so the cipher text starts at byte 32.
            byte[] iv = data.AsSpan(SALTSIZE, aes.BlockSize / 8).ToArray();
            int start = SALTSIZE + iv.Length;
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(start, data.Length - start), iv));
        }
    }
}
