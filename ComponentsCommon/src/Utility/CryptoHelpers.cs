/*
 * Encrypts strings with AES using a password, producing base64 text, and decrypts them back. Both
 * directions derive the AES key from the shared secret with PBKDF2 over a fixed salt, so the same
 * secret always yields the same key. Each encryption gets a fresh IV, which is stored in front of
 * the ciphertext. The encrypted blob holds a 4-byte IV length, then the IV, then the ciphertext,
 * and ReadByteArray parses that prefix during decryption. The AsBase64 pair wraps the result once
 * more in base64url so it can be placed in URLs.
 */
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ComponentsCommon.Utility
{
    public static class CryptoHelpers
    {
        /// <summary>
        /// Both methods use this salt for key derivation; changing it makes every string encrypted
        /// earlier impossible to decrypt.
        /// </summary>
        static readonly ReadOnlyCollection<byte> _salt = new ReadOnlyCollection<byte>(new List<byte>()
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        });

        public static string EncryptStringAES(this string plainText, string sharedSecret)
        {
            // Empty strings are rejected along with null, both with ArgumentNullException, so an
            // empty plaintext can never be encrypted.
            if (string.IsNullOrEmpty(plainText))
                throw new ArgumentNullException("plainText");
            if (string.IsNullOrEmpty(sharedSecret))
                throw new ArgumentNullException("sharedSecret");

            string outStr = null;

            using (var aesAlg = Aes.Create())
            {
                try
                {
                    byte[] saltBytes = _salt.ToArray();
                    // Uses PBKDF2 with SHA-1 and 1000 iterations. The key length follows KeySize,
                    // which is 256 bits by default for Aes.Create, so the key is 32 bytes.
                    // DecryptStringAES must use exactly the same parameters.
                    aesAlg.Key = Rfc2898DeriveBytes.Pbkdf2(sharedSecret, saltBytes, 1000, HashAlgorithmName.SHA1, aesAlg.KeySize / 8);

                    // Aes.Create generates a random IV, so encrypting the same text twice gives
                    // different output.
                    var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                    using (MemoryStream msEncrypt = new MemoryStream())
                    {
                        // Writes the IV length as a 4-byte int in machine byte order, then the IV
                        // itself, before any ciphertext; this is the layout ReadByteArray expects.
                        msEncrypt.Write(BitConverter.GetBytes(aesAlg.IV.Length), 0, sizeof(int));
                        msEncrypt.Write(aesAlg.IV, 0, aesAlg.IV.Length);

                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                            {
                                // StreamWriter encodes the text as UTF-8. Disposing the writer and
                                // then the CryptoStream flushes the final padded block into
                                // msEncrypt.
                                swEncrypt.Write(plainText);
                            }
                        }
                        // The buffer is read only after the inner using blocks have ended, because
                        // before that the last block would be missing. MemoryStream.ToArray still
                        // works even though the CryptoStream has closed the stream.
                        outStr = Convert.ToBase64String(msEncrypt.ToArray());
                    }
                }
                finally
                {
                    // Clear the Aes object.
                    aesAlg?.Clear();
                }
            }

            // Return the encrypted bytes from the memory stream.
            return outStr;
        }

        public static string DecryptStringAES(this string cipherText, string sharedSecret)
        {
            if (string.IsNullOrEmpty(cipherText))
                throw new ArgumentNullException("cipherText");
            if (string.IsNullOrEmpty(sharedSecret))
                throw new ArgumentNullException("sharedSecret");

            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;

            // Create an Aes object.
            using (var aesAlg = Aes.Create())
            {
                try
                {
                    byte[] saltBytes = _salt.ToArray();

                    // Create a MemoryStream that holds the
                    // encrypted bytes
                    byte[] cipher = Convert.FromBase64String(cipherText);

                    using (MemoryStream msDecrypt = new MemoryStream(cipher))
                    {
                        // Create a CryptoStream that will read data from the MemoryStream
                        aesAlg.Key = Rfc2898DeriveBytes.Pbkdf2(sharedSecret, saltBytes, 1000, HashAlgorithmName.SHA1, aesAlg.KeySize / 8);

                        // Reads the length prefix and the IV from the start of the stream, which
                        // leaves msDecrypt at the first ciphertext byte for the CryptoStream.
                        aesAlg.IV = ReadByteArray(msDecrypt);
                        var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                            {
                                // A wrong secret or altered data usually shows up here as a
                                // CryptographicException during padding removal. It reaches the
                                // caller after the finally block has cleared the key.
                                plaintext = srDecrypt.ReadToEnd();
                            }
                        }
                    }
                }
                finally
                {
                    // Clear the Aes object.
                    aesAlg?.Clear();
                }
            }

            return plaintext;
        }
        /// <summary>
        /// Read a byte array from the begining of the current stream.
        /// This is intended for use with MemoryStream instances.
        /// </summary>
        /// <param name="s">The current stream.</param>
        /// <returns>A byte array.</returns>
        static byte[] ReadByteArray(Stream s)
        {
            byte[] rawLength = new byte[sizeof(int)];
            // Fewer than four bytes means there is no length prefix, so a SystemException is
            // thrown. A single Read is expected to return everything asked for, which a
            // MemoryStream does.
            if (s.Read(rawLength, 0, rawLength.Length) != rawLength.Length)
            {
                throw new SystemException("Stream did not contain properly formatted byte array");
            }

            // The length comes from the prefix in machine byte order. For an AES IV it is 16, so
            // 16 more bytes are read.
            byte[] buffer = new byte[BitConverter.ToInt32(rawLength, 0)];
            if (s.Read(buffer, 0, buffer.Length) != buffer.Length)
            {
                throw new SystemException("Did not read byte array properly");
            }

            return buffer;
        }

        /// <summary>
        /// Encrypt the given string using AES to base64 string.
        /// </summary>
        /// <param name="plainText">The text to encrypt.</param>
        /// <param name="sharedSecret">A password used to generate a key for encryption.</param>
        public static string EncryptAESAsBase64(this string plainText, string sharedSecret)
        {
            // EncryptStringAES returns standard base64, which can contain '+', '/' and '='.
            string base64 = EncryptStringAES(plainText, sharedSecret);
            // Base64UrlEncoder encodes the UTF-8 bytes of that base64 text. The result is
            // therefore base64 applied twice, about a third longer, and free of characters that
            // are unsafe in URLs.
            return Base64UrlEncoder.Encode(base64);
        }

        /// <summary>
        /// Decrypt the given string from base64 string with AES.  Assumes UTF8 Encoding.
        /// </summary>
        /// <param name="base64">The base64 string to decrypt.</param>
        /// <param name="sharedSecret">A password used to generate a key for decryption.</param>
        public static string DecryptAESAsBase64(this string base64, string sharedSecret)
        {
            // Removes the outer base64url layer and leaves the standard base64 text that
            // DecryptStringAES expects.
            string cipher = Base64UrlEncoder.Decode(base64);
            return DecryptStringAES(cipher, sharedSecret);
        }
    }
}
