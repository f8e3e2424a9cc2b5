/*
 * Turns a string into Base64 text and back with AES, deriving the key from any string by hashing
 * it. Protect puts the random IV ahead of the cipher text, and Unprotect takes its first
 * block-size bytes back as the IV. Both calls need the same key string. Aes.Create defaults to CBC
 * mode with PKCS7 padding.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TransferClass.Helpers
{
    /// <summary>
    /// AES with the SHA-256 of the key string; the random IV is stored in front of the cipher
    /// text and the whole is Base64.
    /// </summary>
    public static class Encryption
    {
        public static string Protect(string text, string key)
        {
            using (var aes = Aes.Create())
            using (var sha = SHA256.Create())
            {
                // SHA-256 always yields 32 bytes, so any key string gives an AES-256 key.
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                using (var output = new MemoryStream())
                {
                    // Aes.Create generates a fresh IV, so the same text protects to different
                    // output each time. Writing the IV first lets Unprotect recover it.
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var bytes = Encoding.UTF8.GetBytes(text);
                        crypto.Write(bytes, 0, bytes.Length);
                    }
                    // Disposing the CryptoStream writes the final padded block, so ToArray runs
                    // after its using block; ToArray still works on the MemoryStream it closed.
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        public static string Unprotect(string text, string key)
        {
            var data = Convert.FromBase64String(text);
            using (var aes = Aes.Create())
            using (var sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                // BlockSize is 128 bits, so the IV is the first 16 bytes.
                var iv = new byte[aes.BlockSize / 8];
                // Input that decodes to fewer than 16 bytes makes this copy throw.
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var crypto = new CryptoStream(new MemoryStream(data, iv.Length, data.Length - iv.Length), aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var reader = new StreamReader(crypto, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
