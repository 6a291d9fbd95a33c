/*
 * Encrypts and decrypts text with AES in CBC mode under a password, exchanging Base64 strings.
 * Encrypt draws a random salt, derives the key and IV through DeriveKeyAndIV, and prefixes the
 * ciphertext with a marker and that salt. Decrypt reads the salt back from the same 16-byte header
 * and repeats the derivation, so both sides need only share the password.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using WebSocket4Net;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace chat
{
    public static class crypto
    {
        /// <summary>
        /// Builds 48 bytes by chaining MD5 digests: each round hashes the previous digest, then the
        /// passphrase bytes, then the salt, and appends the 16-byte result.
        /// </summary>
        private static void DeriveKeyAndIV(string passphrase, byte[] salt, out byte[] key, out byte[] iv)
        {
            var final = new List<byte>(48);

            var passphraseBytes = Encoding.UTF8.GetBytes(passphrase);
            var buffer = new byte[] { };
            var md5 = MD5.Create();
            bool enough = false;
            // Exactly three rounds always run, giving 16, 32 and then 48 bytes, which ends the
            // loop.
            while (!enough)
            {
                var preHash = new byte[buffer.Length + passphraseBytes.Length + salt.Length];
                Buffer.BlockCopy(buffer, 0, preHash, 0, buffer.Length);
                Buffer.BlockCopy(passphraseBytes, 0, preHash, buffer.Length, passphraseBytes.Length);
                Buffer.BlockCopy(salt, 0, preHash, buffer.Length + passphraseBytes.Length, salt.Length);

                buffer = md5.ComputeHash(preHash);
                final.AddRange(buffer);

                if (final.Count >= 48)
                    enough = true;
            }

            key = new byte[32];
            iv = new byte[16];
            // The first 32 bytes become the 256-bit AES key and the last 16 bytes become the IV.
            final.CopyTo(0, key, 0, 32);
            final.CopyTo(32, iv, 0, 16);
            md5.Clear();
        }

        public static string Decrypt(string encryptedText, string password)
        {
            var encrypted = Convert.FromBase64String(encryptedText);
            byte[] salt = null;

            // Input is expected as 8 marker bytes followed by 8 salt bytes, so the salt starts at
            // offset 8.
            if (encrypted.Length > 16 && Encoding.UTF8.GetString(encrypted).StartsWith("Salted__", StringComparison.Ordinal))
            {
                salt = new byte[8];
                Buffer.BlockCopy(encrypted, 8, salt, 0, 8);
            }

            // Ciphertext follows the 16-byte header; a 48-byte decoded input, for example, leaves
            // 32 bytes, which is two AES blocks.
            var actual = encrypted.Length - 16;
            var cipherSource = new byte[actual];
            Buffer.BlockCopy(encrypted, 16, cipherSource, 0, actual);
            using (var aes = new RijndaelManaged())
            {
                DeriveKeyAndIV(password, salt, out byte[] key, out byte[] iv);
                aes.Key = key;
                aes.IV = iv;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                using (var decryptor = aes.CreateDecryptor())
                
                using (var memoryStream = new MemoryStream(cipherSource))
                using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                using (var streamReader = new StreamReader(cryptoStream))
                    return streamReader.ReadToEnd();
            }
        }

        public static string Encrypt(string plainText, string password)
        {
            // A fresh salt on each call makes the same text and password produce different output
            // every time.
            var Salt = new Byte[8];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(Salt);

            using (var aes = new RijndaelManaged())
            {

                DeriveKeyAndIV(password, Salt, out var key, out var iv);

                var encryptedContent = new MemoryStream();
                aes.Key = key;
                aes.IV = iv;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                byte[] encrypted;
                using (var encryptor = aes.CreateEncryptor())
                using (var memoryStream = new MemoryStream())
                using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                {
                    using (var streamWriter = new StreamWriter(cryptoStream))
                    {
                        streamWriter.Write(plainText);
                    }
                    // Disposing the writer flushes the final padded block through the crypto
                    // stream, so the buffer is read only after that.
                    encrypted = memoryStream.ToArray();
                }

                // Writes the marker bytes, then the salt, then the ciphertext, which is the layout
                // Decrypt parses.
                encryptedContent.Write(Encoding.UTF8.GetBytes("Salted__"), 0, 8);
                encryptedContent.Write(Salt, 0, 8);
                encryptedContent.Write(encrypted, 0, encrypted.Length);
                return Convert.ToBase64String(encryptedContent.ToArray());
            }
        }
    }
}
