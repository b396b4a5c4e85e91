/*
 * Provides Rijndael/AES encryption and decryption for strings, byte arrays and resource blobs.
 * Overloads with a string key turn it into a 32-byte key through GetByteKeys, and string or base64
 * values are converted before reaching the byte-array Encrypt and Decrypt cores. DecryptResource
 * and DecryptBytesResource read a blob made of a 16-byte IV, a 4-byte plaintext length and then
 * the cipher text. The single-argument Encrypt and Decrypt pair instead carries a freshly
 * generated key and IV inside its base64 output.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace extractor
{
    public static class EncryptionUtilities
    {
        internal const int KeyLength = 32; // AES-256
        internal const int IVLength = 16;

        public static byte[] Encrypt(string key, string base64IV, string value)
        {
            return Encrypt(key, Convert.FromBase64String(base64IV), value);
        }

        public static byte[] Encrypt(string key, byte[] iv, string value)
        {
            byte[] useKey;
            GetByteKeys(key, out useKey);
            return Encrypt(useKey, iv, value);
        }


        public static byte[] Encrypt(byte[] key, byte[] iv, string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value);

            return Encrypt(key, iv, bytes);
        }

        public static byte[] Encrypt(byte[] key, byte[] iv, byte[] bytes)
        {
            // RijndaelManaged defaults to CBC with PKCS7 padding, so output is rounded up to the
            // next 16-byte block; 20 input bytes give 32, and 16 give 32.
            using (var rijndael = new RijndaelManaged())
            {
                rijndael.Key = key;
                rijndael.IV = iv;

                using (var cryptoTransform = rijndael.CreateEncryptor())
                using (var dest = new MemoryStream())
                {
                    using (var cs = new CryptoStream(dest, cryptoTransform, CryptoStreamMode.Write))
                    {
                        cs.Write(bytes, 0, bytes.Length);
                    }

                    // Disposing the CryptoStream writes the final padded block.
                    // MemoryStream.ToArray still works after the CryptoStream has closed dest.
                    return dest.ToArray();
                }
            }
        }          

        internal static void GetByteKeys(string key, out byte[] useKey)
        {
            var bytes = Encoding.UTF8.GetBytes(key);

            //force it to 256 bit
            useKey = new byte[KeyLength];
            // Key bytes are first filled with 1, 2, 3 and so on by index, and then the UTF-8 bytes
            // of key overwrite the start, with any past 32 dropped. For "abc" the key is 'a', 'b',
            // 'c', 4, 5, ... 32.
            for (byte i = 0; i < useKey.Length; ++i)
            {
                useKey[i] = (byte)(i + 1);
            }
            Array.Copy(bytes, useKey, Math.Min(useKey.Length, bytes.Length));
        }

        public static byte[] Decrypt(string key, string base64IV, string base64Value)
        {
            return Decrypt(key, Convert.FromBase64String(base64IV), base64Value);
        }

        /// <summary>
        /// Return the decrypted data.
        /// </summary>
        public static byte[] Decrypt(string key, byte[] iv, string base64Value)
        {
            byte[] useKey;
            GetByteKeys(key, out useKey);
            return Decrypt(useKey, iv, base64Value);
        }

        public static byte[] Decrypt(byte[] key, byte[] iv, string base64Value)
        {
            byte[] bytes = Convert.FromBase64String(base64Value);
            return Decrypt(key, iv, bytes);
        }

        public static byte[] Decrypt(byte[] key, byte[] iv, byte[] bytes)
        {
            using (var rijndael = new RijndaelManaged())
            {
                rijndael.Key = key;
                rijndael.IV = iv;

                using (var cryptoTransform = rijndael.CreateDecryptor())
                using (var dest = new MemoryStream())
                {
                    // As with Encrypt, disposing the CryptoStream processes the last block and
                    // removes the padding before dest is read.
                    using (var cs = new CryptoStream(dest, cryptoTransform, CryptoStreamMode.Write))
                    {
                        cs.Write(bytes, 0, bytes.Length);
                    }

                    return dest.ToArray();
                }
            }
        }

        public static ChunkedStream DecryptResource(Stream input, byte[] key)
        {
            byte[] iv = new byte[IVLength];
            byte[] lenBytes = new byte[4];

            // The length is read in the machine byte order that BitConverter uses. Everything
            // after these 20 bytes is cipher text, which is read to the end of input.
            input.Read(iv, 0, IVLength);
            input.Read(lenBytes, 0, lenBytes.Length);
            int len = BitConverter.ToInt32(lenBytes, 0);

            var dest = new ChunkedStream();
            try
            {
                // SetLength leaves the cursor at 0, so the decrypted bytes are written from the
                // start of the pre-sized stream. Afterwards the cursor sits after the last written
                // byte, so callers seek to 0 before reading.
                dest.SetLength(len);
                using (var rijndael = new RijndaelManaged())
                {
                    rijndael.Key = key;
                    rijndael.IV = iv;

                    byte[] buffer = new byte[4096];

                    using (var cryptoTransform = rijndael.CreateDecryptor())
                    {
                        using (var cs = new CryptoStream(input, cryptoTransform, CryptoStreamMode.Read))
                        {
                            int read = cs.Read(buffer, 0, buffer.Length);
                            while (read > 0)
                            {
                                dest.Write(buffer, 0, read);
                                read = cs.Read(buffer, 0, buffer.Length);
                            }
                        }
                    }
                }
            }
            catch
            {
                // On failure the partly filled stream and any temp files it made are disposed
                // before rethrowing. On success the caller owns the stream.
                dest.Dispose();
                throw;
            }

            return dest;
        }

        public static byte[] DecryptBytesResource(byte[] input, byte[] key)
        {
            byte[] iv = new byte[IVLength];
            Buffer.BlockCopy(input, 0, iv, 0, IVLength);

            byte[] lenBytes = new byte[4];
            Buffer.BlockCopy(input, IVLength, lenBytes, 0, lenBytes.Length);
            int len = BitConverter.ToInt32(lenBytes, 0);

            var dest = new byte[len];
            using (var source = new MemoryStream(input, IVLength + lenBytes.Length, input.Length - IVLength - lenBytes.Length))
            {
                using (var rijndael = new RijndaelManaged())
                {
                    rijndael.Key = key;
                    rijndael.IV = iv;

                    int written = 0;
                    using (var transform = rijndael.CreateDecryptor())
                    {
                        using (var cs = new CryptoStream(source, transform, CryptoStreamMode.Read))
                        {
                            // Each read asks for up to 4096 bytes at offset written. Once written
                            // reaches len, the count asked for is 0, Read returns 0, and the loop
                            // ends; for len 5000 this is a read of 4096 and then 904.
                            int read = cs.Read(dest, 0, Math.Min(len, 4096));
                            while (read > 0)
                            {
                                written += read;
                                read = cs.Read(dest, written, Math.Min(len - written, 4096));
                            }
                        }
                    }
                }
            }

            return dest;
        }

        /// <summary>
        /// Encrypts the text with a generated key, storing the key and IV ahead of the cipher text.
        /// </summary>
        public static string Encrypt(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);

            using (var rijndael = new AesManaged())
            {
                using (var cryptoTransform = rijndael.CreateEncryptor())
                using (var ms = new MemoryStream())
                {
                    // The layout is a key length byte, the key, an IV length byte, the IV, and
                    // then the cipher text, all in base64. With AesManaged's default 32-byte key
                    // and 16-byte IV, the header is 50 bytes.
                    ms.WriteByte((byte)rijndael.Key.Length);
                    ms.Write(rijndael.Key, 0, rijndael.Key.Length);

                    ms.WriteByte((byte)rijndael.IV.Length);
                    ms.Write(rijndael.IV, 0, rijndael.IV.Length);

                    using (var cs = new CryptoStream(ms, cryptoTransform, CryptoStreamMode.Write))
                    {
                        cs.Write(bytes, 0, bytes.Length);
                    }

                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        public static string Decrypt(string encryption)
        {
            var bytes = Convert.FromBase64String(encryption);
            int offset = 0;

            using (var rijndael = new AesManaged())
            {
                // Each length is a single byte; the header is parsed in the order Encrypt(string)
                // wrote it.
                var keyLength = bytes[offset++];
                var keyBytes = new byte[keyLength];
                Array.Copy(bytes, offset, keyBytes, 0, keyLength);
                offset += keyLength;
                rijndael.Key = keyBytes;

                var ivLength = bytes[offset++];
                var iv = new byte[ivLength];
                Array.Copy(bytes, offset, iv, 0, ivLength);
                offset += ivLength;
                rijndael.IV = iv;

                using (var cryptoTransform = rijndael.CreateDecryptor())
                using (var dest = new MemoryStream())
                {
                    using (var cs = new CryptoStream(dest, cryptoTransform, CryptoStreamMode.Write))
                    {
                        // The bytes after the header are the cipher text, and the result is
                        // decoded as UTF-8.
                        cs.Write(bytes, offset, bytes.Length - offset);
                    }

                    return Encoding.UTF8.GetString(dest.ToArray());
                }
            }
        }
    }
}
