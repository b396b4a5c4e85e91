/*
 * Holds the lobby's fixed configuration as static read-only values and builds file-system paths
 * under the user's local application data folder. Most path getters create their folder when it is
 * missing, and some also mark it hidden, so reading such a property can write to disk. The service
 * URL comes through a chain: BaseUrl caches AccountURL, which prefers CustomAPIBaseURL and
 * otherwise falls back to SettingUrl, which reads and decrypts a settings file once. StaticData
 * collects further constant names, keys and formats.
 */
using NLog;
using Belrevel.Lobby.Model;
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace Belrevel.Lobby
{
    public class Setting
    {
        #region Private Fields

        private static readonly string PublisherConfig = "Joker";

        /// <summary>
        /// Folder name under LocalApplicationData, exposed as AppName and used by AppDataPath and
        /// HistoryAppPath.
        /// </summary>
        private static readonly string AppFolderNameConfig = "2667AAED-366A-4CBF-AB44-5BD825A03901";

        private static readonly string CommonDLLPath = "Common";

        private static readonly string ImageCacheFolderConfig = "ImagesJoker";

        private static readonly bool IsFavoriteMenuDisplayConfig = false;

        private static readonly string DefaultBalanceFormatConfig = "#,##0.00";

        private static readonly string DefaultPointFormatConfig = "0";

        /// <summary>
        /// Exposed by DllPath, and joined to the executable's folder by ExtractorPath.
        /// </summary>
        private static readonly string Lobby_Data = "LobbySDJoker_Data";

        private static readonly string LogoImage = "/Content/Resource/Background/Joker/joker.png";

        private static readonly string SupportEmail = "support@service.example";

        public static readonly string AppsFilePath = "apps-sd.cfg";

        public static readonly string GamesFilePath = "games-sd-joker.cfg";

        public static readonly string LauncherApplicationKey = "desktop-launcher-sd-joker";

        public static readonly string ApplicationKey = "desktop-lobby-sd";

        public static readonly string AppsExtractPath = "DATJOKER\\patches";

        public static readonly string GamesExtractPath = "DATJOKER";

        public static readonly string SkinFileName = "LobbySkin.xaml";

        public static readonly string SkinFolderPath = "/Lobby;component/Skins/Components"; 

        private static readonly string ImagePath = "/Content/Resource/Background";

        public static readonly string LauncherApplication = "launcher-sd.exe";

        public static readonly string ActiveIndicator = "/Content/Resource/Background/Joker/ico_indicator_active.png";

        public static readonly string InActiveIndicator = "/Content/Resource/Background/Joker/ico_indicator_inactive.png";

        public static readonly Visibility VBResizeVisibility = Visibility.Visible;

        public static readonly string Version = "2.0.9";

        public static readonly int MaxRetryTime = 3;

        private static readonly string PromoPath = "promo";

        private static readonly string LogoPath = "logo";

        private static readonly string MainLogo = "main";

        private static readonly string SubLogo = "sub";

        public static readonly string FishWorldName = "Fish World";

        public static readonly string FishWorldDesktopGroup = "All Games";

        public static readonly string FishWorldCode = "fishworld";

        public static readonly string FishWorldGroup = "FISHING";

        /// <summary>
        /// Built straight from the folder constant when the type initializes, without AppDataPath,
        /// so reading it creates no folder.
        /// </summary>
        public static readonly string HistoryAppPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + $"\\{AppFolderNameConfig}" + "\\history.exe";

        public static readonly string Net40Updater = "Net40Updater.exe";

        public static readonly string Net40IsUpdated = "Net40IsUpdated";
        
        public static readonly string AppSettingsSection = "appSettings";

        /// <summary>
        /// Cache for SettingUrl. It stays null until the first successful decrypt.
        /// </summary>
        private static string settingUrl = null;

        public static readonly string LiveGameGroup = "livegame";

        /// <summary>
        /// This initializer calls AppDataPath, so the app data folder is created when the type
        /// first initializes. It works because static initializers run in textual order and
        /// AppFolderNameConfig is set earlier.
        /// </summary>
        public static readonly string PeperFlash = Path.Combine(AppDataPath, "pepflashplayer.dll");

        public static readonly string PepperFlashVersions = "32.0.0.156";

        public static readonly string NumberFormat = "#,##0"; 

        #endregion

        #region Public Properties
        public static bool IsFavoriteMenuDisplay => IsFavoriteMenuDisplayConfig;

        public static string DllPath => Lobby_Data;

        /// <summary>
        /// Resolves against the entry assembly's location, not the current working directory.
        /// </summary>
        public static string ExtractorPath => Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), Lobby_Data);

        /// <summary>
        /// Gives "&lt;AppDataPath&gt;\temp-&lt;publisher in lower case&gt;". The folder is marked
        /// hidden only when this getter creates it; an existing folder is returned unchanged.
        /// </summary>
        public static string AppDataFilePath
        {
            get
            {
                string path = string.Format("{0}\\temp-{1}", AppDataPath, Publisher.ToLower());
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                    File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.Hidden);
                }
                return path;
            }
        }

        public static string AppPromoAbsolutePath
        {
            get
            {
                string path = string.Format("{0}\\{1}", AppDataPath, PromoPath);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
        }

        public static string AppLoadingMainLogoPath
        {
            get
            {
                // Gives "<AppDataPath>\logo\main\joker.png"; the getter creates the folder that holds
                // the file.
                string path = string.Format("{0}\\{1}\\{2}\\{3}.png", AppDataPath, LogoPath, MainLogo, Publisher.ToLower());

                if (!Directory.Exists(Path.GetDirectoryName(path)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                }
                return path;
            }
        }

        public static string AppLoadingSubLogoPath
        {
            get
            {
                // Same layout as the main logo, but under the "sub" folder. Only the folder is
                // created, never the png file.
                string path = string.Format("{0}\\{1}\\{2}\\{3}.png", AppDataPath, LogoPath, SubLogo, Publisher.ToLower());

                if (!Directory.Exists(Path.GetDirectoryName(path)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                }
                return path;
            }
        }

        public static string AppCommonDataPath
        {
            get
            {
                string path = string.Format("{0}\\{1}", AppDataPath, CommonDLLPath);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
        }

        /// <summary>
        /// Every other app-data path reads this first, so the root exists before any subfolder is
        /// made under it.
        /// </summary>
        public static string AppDataPath
        {
            get
            {
                string path = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppName);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
        }

        /// <summary>
        /// Joins with "/" into a resource path, for example
        /// "/Lobby;component/Skins/Components/&lt;Publisher&gt;/LobbySkin.xaml". No disk access is
        /// involved.
        /// </summary>
        public static string DynamicResourcePath
        { 
            get
            {
                return DynamicSkinFolderPath + "/" + Publisher + "/" + DynamicSkinFileName;
            }
        }

        public static string ImageCacheFolder
        {
            get
            {
                string path = string.Format("{0}\\{1}", AppDataPath, ImageCacheFolderName);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                    File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.Hidden);
                }
                return path;
            }
        }

        public static string DataCacheFolder
        {
            get
            {
                // A fixed "LobbyData" subfolder, hidden when first created, like ImageCacheFolder.
                string path = string.Format("{0}\\{1}", AppDataPath, "LobbyData");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                    File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.Hidden);
                }
                return path;
            }
        }

        /// <summary>
        /// Reads the settings file, trims it and decrypts it once. If reading or decrypting throws,
        /// the cache stays null and the next read tries again.
        /// </summary>
        public static string SettingUrl
        {
            get
            {
                if(settingUrl == null)
                {
                    // Plain concatenation; AccountSettingFile starts with a backslash to supply
                    // the separator.
                    var configPath = AppDataPath + StaticData.AccountSettingFile;
                    var url = File.ReadAllText(configPath).Trim();
                    settingUrl = DecryptConnectionString(url);
                }
                return settingUrl;
            }
        }

        /// <summary>
        /// A non-empty CustomAPIBaseURL wins. Any exception from reading or decrypting the settings
        /// file is swallowed and gives an empty string.
        /// </summary>
        public static string AccountURL
        {
            get
            {
                try
                {
                    //  Support debug for DEV
                    if (!String.IsNullOrEmpty(CustomAPIBaseURL))
                    {
                        return CustomAPIBaseURL;
                    }

                    return SettingUrl;
                }
                catch (Exception)
                {
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// After base64 decoding, the layout is: one byte key length n, then n key bytes, then one
        /// byte IV length m, then m IV bytes, then ciphertext. For example, with a 32-byte key and
        /// a 16-byte IV, the key sits at bytes 1 to 32, the IV length at byte 33, the IV at bytes
        /// 34 to 49, and the ciphertext from byte 50. The key length must be one AES accepts.
        /// </summary>
        private static string DecryptConnectionString(String encConnection)
        {
            Byte[] bytes = System.Convert.FromBase64String(encConnection);
            int offset = 0;

            using (AesManaged aes = new AesManaged())
            {
                //get key
                Byte length = bytes[offset];
                offset += 1;
                Byte[] key = new byte[length];
                System.Array.Copy(bytes ,offset, key, 0, length);
                offset += length;
                aes.Key = key;

                //get IV
                length = bytes[offset];
                offset += 1;
                Byte[] IV = new byte[length];
                System.Array.Copy(bytes, offset, IV, 0, length);
                offset += length;
                aes.IV = IV;

                //decrypt
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    using (MemoryStream msDecrypt = new MemoryStream())
                    {
                        // The CryptoStream is disposed before ToArray, so the final block is
                        // flushed and the padding removed before the bytes are read.
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Write))
                        {
                            csDecrypt.Write(bytes, offset, bytes.Length - offset);
                        }

                        // The plaintext is decoded as UTF-8.
                        return Encoding.UTF8.GetString(msDecrypt.ToArray());
                    }
                }  
            } 
        }

        private static string baseUrl;
        public static string BaseUrl
        {
            get
            {
                // A null or empty cache both trigger a new read, so an empty result from
                // AccountURL is retried on the next access rather than kept.
                if(string.IsNullOrEmpty( baseUrl))
                {
                    baseUrl = AccountURL;
                }
                return baseUrl;
            }
        }

        public static string Publisher => PublisherConfig;

        public static string AppName => AppFolderNameConfig;

        public static string ImageCacheFolderName => ImageCacheFolderConfig;

        public static string DefaultBalanceFormat => DefaultBalanceFormatConfig;

        public static string DefaultPointFormat => DefaultPointFormatConfig;

        public static string LogoImagePath => LogoImage;

        public static string LobbyImagePath => ImagePath;

        public static string LobbySupportEmail => SupportEmail;

        /// <summary>
        /// Only clears baseUrl. settingUrl keeps its decrypted value, so a re-resolve differs only
        /// if CustomAPIBaseURL has changed.
        /// </summary>
        public static void ResetBaseURL()
        {
            baseUrl = null;
        }

        public static string DynamicSkinFolderPath => SkinFolderPath;

        public static string DynamicSkinFileName => SkinFileName;

        public static string CustomDomain { get; set; }

        public static string CustomPort { get; set; }

        /// <summary>
        /// When non-empty, this takes precedence over the decrypted settings URL in AccountURL.
        /// </summary>
        public static string CustomAPIBaseURL { get; set; }   

        public static string CefCachePath
        {
            get
            {
                // A "CefCache" folder under AppDataPath, created on read but not hidden.
                string p = Path.Combine(AppDataPath, "CefCache");
                if (!Directory.Exists(p))
                {
                    Directory.CreateDirectory(p);
                }
                return p;
            }
        }
        #endregion
    }

    public static class StaticData
    {
        #region Public Fields
        public static readonly string AllGames = "All";

        public static readonly string Slot = "Slot";

        public static readonly string Multiplayer = "Multiplayer";

        public static readonly string Singleplayer = "Singleplayer";

        public static readonly string HotGames = "Hot Games";

        public static readonly string NewGames = "New Games";

        public static readonly string ComingSoon = "Coming Soon";

        public static readonly string ECasino = "E Casino";

        public static readonly string Live = "Live";

        public static readonly string AdditionalGameGroupName = "Additional Games";

        public static readonly string LibsFolder = "libs";

        #endregion

        #region Config fields

        //config value

        public static readonly string BaseUrlConfig = "BaseUrl";

        public static readonly string AuthorizationConfig = "Authorization";

        public static readonly string PublisherConfig = "Publisher";

        public static readonly string AppFolderNameConfig = "AppFolderName";

        public static readonly string ImageCacheFolderConfig = "ImageCacheFolder";

        /// <summary>
        /// The leading backslash is needed because SettingUrl appends this directly to AppDataPath.
        /// </summary>
        public static readonly string AccountSettingFile = "\\settings.dll";

        public static readonly string LoggerName = "Belrevel";
        public static readonly string UserNamePreferenceKey = "UserName";

        public static readonly string PasswordPreferenceKey = "Password";

        public static readonly string SubKeyName = "SoftWare\\Lobby";

        public static readonly string FormatTwoDecimal = "0.00";

        public static readonly string FormatCurrency = "#,##0.00";

        public static readonly string Favorite = "Favorite";

        public static readonly string MyFavoriteGame = "My Favorite Games";

        public static readonly string Desktop = "Desktop";
        // End config value
        public static readonly string DefaultBalanceFormat = "DefaultBalanceFormat";

        public static readonly string CompetitionFormatDate = "dd/MM/yyyy HH:mm";

        public static readonly string Managed = "Managed";

        public static readonly string Asset = "StreamingAssets";

        /// <summary>
        /// Resolved next to the entry assembly when StaticData first initializes.
        /// </summary>
        public static readonly string Path7z = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "7z.dll");

        /// <summary>
        /// The {0} placeholder expects the game name through string.Format, and \n splits the
        /// message into two lines.
        /// </summary>
        public static readonly string StartGameFailedMessage = "Game {0} can not be started.\n Please try again";

        public static readonly string EvenGameWindow = "EvenGameWindow";

        public static readonly string MiniGameType = "MiniGame";

        public static readonly string FreeRoundType = "FreeRound";

        public static readonly string ExclusivePassType = "ExclusivePass";

        public static readonly string DefaultLanguage = "en";
        #endregion
    }

}
