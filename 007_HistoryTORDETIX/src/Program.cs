/*
 * Starts the history window. It reads a session code and a game code from the first two lines of
 * UTF-8 standard input, takes the theme from the first argument or falls back to the default, and
 * decrypts the base URL from a settings file under local application data. The decoded settings
 * bytes hold a length-prefixed AES key, then a length-prefixed IV, then the ciphertext.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace HistoryTORDETIX
{
    internal static class Program
    {
        public static readonly string AppName   = "2667AAED-366A-4CBF-AB44-5BD825A03901";
        public static readonly string AppPath   = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\" + AppName;
        public static readonly string AppSettingPath = AppPath + @"\settings.dll";
        private static readonly string ThemeDefault = "tordetix";        

        [STAThread]
        static void Main(string[] args)
        {
            var inputStream = Console.OpenStandardInput();
            var reader  = new StreamReader(inputStream, Encoding.UTF8);
            // ReadLine returns null when input ends early, so either code may be null and is
            // passed on unchanged.
            var sessionOCode = reader.ReadLine();
            var gameCode     = reader.ReadLine();
            var themeName    = string.Empty;
            if (args.Length > 0)
            {
                themeName = args[0];
            }
            if (string.IsNullOrEmpty(themeName))
            {
                themeName = ThemeDefault;
            }
            
            reader.Close(); inputStream.Close();

            // A missing or unreadable file throws here, which ends the program before any window
            // appears.
            var settings    = File.ReadAllText(AppSettingPath).Trim();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new HistoryForm
            {
                BaseUrl     = DecryptConnectionString(settings),
                SessionOCode = sessionOCode,
                GameCode    = gameCode,
                ThemeName   = themeName,
            });
        }

        /// <summary>
        /// Each length prefix is a single byte. For example, a first byte of 32 puts the key in
        /// bytes 1 to 32 and the IV length at byte 33. The Key and IV setters throw on sizes AES
        /// does not accept.
        /// </summary>
        private static string DecryptConnectionString(string encConnection)
        {
            // String to byte array
            byte[] src = Convert.FromBase64String(encConnection);

            int index = 0;

            // Create a new instance of the AesManaged class which will perform the decryption
            using (AesManaged aesAlg = new AesManaged())
            {
                // Extract the key
                byte length = src[index];
                index++;
                byte[] key = new byte[length];
                Array.Copy(src, index, key, 0, length);
                index += length;
                aesAlg.Key = key;

                //Extract the IV (vector)
                length = src[index];
                index++;
                byte[] iv = new byte[length];
                Array.Copy(src, index, iv, 0, length);
                index += length;
                aesAlg.IV = iv;

                // Create a decrytor to perform the stream transform.
                using (ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV))
                {
                    // Create the streams used for decryption.
                    using (MemoryStream ms_decrypt = new MemoryStream())
                    {
                        using (CryptoStream cs_decrypt = new CryptoStream(ms_decrypt, decryptor, CryptoStreamMode.Write))
                        {
                            // Everything after the IV is ciphertext. Disposing the CryptoStream
                            // writes the final padded block into ms_decrypt, so the array is read
                            // only after this block closes.
                            cs_decrypt.Write(src, index, src.Length - index);
                        }

                        // Return the decrypted byte[] as string
                        return Encoding.UTF8.GetString(ms_decrypt.ToArray());
                    }
                }
            }
        }
    }
}
