/*
 * Starts the WPF app, reads a session code and a game code as two lines from standard input, and
 * decrypts a base64 blob from a file under local application data into a base URL. It then shows a
 * HistoryWindow built from those three values. The blob carries its own AES key and IV ahead of
 * the ciphertext. A missing file or a malformed blob throws out of OnStartup before the window
 * exists.
 */
using CefSharp;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace HistoryWPF
{
    public class App : Application
    {
        public static readonly string AppName = "2667AAED-366A-4CBF-AB44-5BD825A03901";
		public static readonly string AppPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + AppName;
		public static readonly string AppSettingPath = AppPath + "\\settings.dll";

        [STAThread]
        public static void Main()
        {
            new App().Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var stdin = Console.OpenStandardInput();
            var reader = new StreamReader(stdin, Encoding.UTF8);
            // ReadLine returns null if input ends early, and string.Format later renders a null
            // code as an empty string.
            var sessionOCode = reader.ReadLine();
            var gameCode = reader.ReadLine();
            
            var encConnection = File.ReadAllText(AppSettingPath).Trim();
            var connection = DecryptConnectionString(encConnection);
            var window = new HistoryWindow(connection, sessionOCode, gameCode);
            window.Show();
        }

        private static string DecryptConnectionString(string encConnection)
        {
            byte[] cipherBytes = Convert.FromBase64String(encConnection);
            int bytesConsumed = 0;
            using (AesManaged aesManaged = new AesManaged())
            {
                // Blob layout is [key length][key][IV length][IV][ciphertext]; with a 32-byte key
                // and a 16-byte IV, bytesConsumed is 33 after the key and 50 after the IV, where
                // the ciphertext starts.
                byte keyLength = cipherBytes[bytesConsumed++];
                byte[] key = new byte[keyLength];
                Array.Copy(cipherBytes, bytesConsumed, key, 0, keyLength);
                bytesConsumed += keyLength;
                aesManaged.Key = key;

                byte ivLength = cipherBytes[bytesConsumed++];
                byte[] iv = new byte[ivLength];
                Array.Copy(cipherBytes, bytesConsumed, iv, 0, ivLength);
                bytesConsumed += ivLength;
                aesManaged.IV = iv;

                using (ICryptoTransform decryptor = aesManaged.CreateDecryptor())
                {
                    using (var stream = new MemoryStream())
                    {
                        // Disposing the CryptoStream flushes the final block and strips the
                        // padding, so ToArray has to run after this block closes.
                        using (var crypto = new CryptoStream(stream, decryptor, CryptoStreamMode.Write))
                        {
                            crypto.Write(cipherBytes, bytesConsumed, cipherBytes.Length - bytesConsumed);
                        }
                        return Encoding.UTF8.GetString(stream.ToArray());
                    }
                }
            }
        }
    }
}
