/*
 * Holds one lobby game's catalogue data and its display state for WPF binding. Catalogue fields
 * are mostly plain auto-properties. Display state such as download progress, loading, and bet or
 * jackpot text raises PropertyChanged through ViewModelBase setters. Several visibilities are
 * computed from DesktopGroup on each read. CheckDownloadURL derives the package URL and a numeric
 * bundle version, SetBetSettingString and SetJackpotString turn point values into text with a
 * denomination, and CompareTo orders games by Order.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight;
using System.Windows;
using System.Windows.Media.Animation;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Belrevel.Lobby.Model
{
    [Serializable]
    public class GameInfo : ViewModelBase, IComparable<GameInfo>
    {
        public int RestartCounter;
        /// <summary>
        /// Plain auto-properties like these raise no PropertyChanged, so a bound view is not told
        /// when they change.
        /// </summary>
        public String GameOCode { get; set; }

        public String Code { get; set; }
        public String Name { get; set; }
        public String ImageKeyName { get; set; }
        public String DesktopSdUrl { get; set; }
        public String DownloadURL { get; set; }
        public String GameHeader { get; set; }
        public String DesktopGroup { get; set; }
        public String Version { get; set; }
        public Int32 BundleVersion { get; set; }
        public String GameDomain { get; set; }
        public String Specials { get; set; }
        public String GamePort { get; set; }
        public String MutexName { get; set; }
        public String Technology { get; set; }
        public int Order { get; set; }
        public bool Enable { get; set; }
        public bool Lock { get; set; }
        public String GameHash { get; set; }
        public String GameKey { get; set; }
        public String GameAssetKey { get; set; }
        public bool IsDownloaded { get; set; }
        public bool IsDownloading { get; set; }

        /// <summary>
        /// Reads DesktopGroup, which must not be null. string.Contains is case-sensitive, so the
        /// group must include StaticData.Live with the same casing.
        /// </summary>
        public bool IsLiveGame
        {
            get
            {
                if (DesktopGroup.Contains(StaticData.Live))
                {
                    return true;
                }else
                {
                    return false;
                }
            }
        }

        public ImageInfo GameIconInfo { get; set; }


        public String ImagePath { get; set; }
        public String ImageDisablePath { get; set; }

        public Visibility IsNew { get; set; }
        public Visibility IsHot { get; set; }
        public Visibility IsComingSoon { get; set; }
        public Visibility IsAdditional { get; set; }
        public Visibility IsJackpot { get; set; }

        /// <summary>
        /// Uses the same DesktopGroup test as IsLiveGame: Visible for live games.
        /// </summary>
        public Visibility LiveGameVisibility
        {
            get
            {
                if (DesktopGroup.Contains(StaticData.Live))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Hidden keeps the element's layout space, while Collapsed gives it up. For a DesktopGroup
        /// containing Fake, the element is invisible but still takes up space.
        /// </summary>
        public Visibility FakeVisibility
        {
            get
            {
                if (DesktopGroup.Contains("Fake"))
                {
                    return Visibility.Hidden;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// The reverse of LiveGameVisibility: live games hide the name and other games show it.
        /// </summary>
        public Visibility GameNameVisibility
        {
            get
            {
                if (DesktopGroup.Contains(StaticData.Live))
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Read from the global setting on each get. No PropertyChanged is raised for it, so a
        /// bound view does not see the setting change.
        /// </summary>
        public Visibility DisplayFavoriteIcon
        {
            get
            {
                if (Setting.IsFavoriteMenuDisplay)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }


        private Storyboard sbLoading;
        public Storyboard SbLoading
        {
            get { return sbLoading; }
            set
            {
                sbLoading = value;
                RaisePropertyChanged(() => SbLoading);
            }
        }


        /// <summary>
        /// Bet limits in points. SetBetSettingString multiplies both by a denomination before
        /// formatting them.
        /// </summary>
        private decimal minBetSettingPoint = 0;
        public decimal MinBetSettingPoint
        {
            get { return minBetSettingPoint; }
            set
            {
                minBetSettingPoint = value;
                RaisePropertyChanged(() => MinBetSettingPoint);
            }
        }
        private decimal maxBetSettingPoint = 0;
        public decimal MaxBetSettingPoint
        {
            get { return maxBetSettingPoint; }
            set
            {
                maxBetSettingPoint = value;
                RaisePropertyChanged(() => MaxBetSettingPoint);
            }
        }

        private Visibility betSettingsVisibility = Visibility.Collapsed;
        public Visibility BetSettingsVisibility
        {
            get { return betSettingsVisibility; }
            set
            {
                betSettingsVisibility = value;
                RaisePropertyChanged(() => BetSettingsVisibility);
            }
        }


        private string betSettingString;
        public string BetSettingString
        {
            get { return betSettingString; }
            set
            {
                betSettingString = value;
                RaisePropertyChanged(() => BetSettingString);
            }
        }

        private double gameImageHeight;
        public double GameImageHeight
        {
            get
            {
                return gameImageHeight;
            }
            set
            {
                gameImageHeight = value;
                RaisePropertyChanged(() => GameImageHeight);
            }
        }

        private double gameImageWidth;
        public double GameImageWidth
        {
            get
            {
                return gameImageWidth;
            }
            set
            {
                gameImageWidth = value;
                RaisePropertyChanged(() => GameImageWidth);
            }
        }

        private string starIconSource;
        public string StarIconSource
        {
            get
            {
                return starIconSource;
            }
            set
            {
                starIconSource = value;
                RaisePropertyChanged(() => StarIconSource);
            }
        }

        private string jackpotValue;
        public string JackpotValue
        {
            get
            {
                return jackpotValue;
            }
            set
            {
                jackpotValue = value;
                RaisePropertyChanged(() => JackpotValue);
            }
        }

        private string percentDownload;
        public string PercentDownload
        {
            get
            {
                return percentDownload;
            }
            set
            {
                percentDownload = value;
                RaisePropertyChanged(() => PercentDownload);
            }
        }

        private Visibility percentVisibility = Visibility.Collapsed;
        public Visibility PercentVisibility
        {
            get
            {
                return percentVisibility;
            }
            set
            {
                percentVisibility = value;
                RaisePropertyChanged(() => PercentVisibility);
            }
        }

        private Visibility loadingVisibility = Visibility.Collapsed;
        public Visibility LoadingVisibility
        {
            get
            {
                return loadingVisibility;
            }
            set
            {
                loadingVisibility = value;
                RaisePropertyChanged(() => LoadingVisibility);
            }
        }

        /// <summary>
        /// Jackpot in points. Point reads and writes this same value, and SetJackpotString formats
        /// it.
        /// </summary>
        public long JackpotPoint { get; set; }

        /// <summary>
        /// The points pushed for this game, shown through JackpotPoint.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public long Point { get => JackpotPoint; set => JackpotPoint = value; }

        public bool ShowPoint { get; set; }

        public System.Collections.Generic.Dictionary<string, ImageInfo> textureLink = new System.Collections.Generic.Dictionary<string, ImageInfo>();


        private string percentLiveGameDownload;
        public string PercentLiveGameDownload
        {
            get
            {
                return percentLiveGameDownload;
            }
            set
            {
                percentLiveGameDownload = value;
                RaisePropertyChanged(() => PercentLiveGameDownload);
            }
        }

        private Visibility percentLiveGameVisibility = Visibility.Collapsed;
        public Visibility PercentLiveGameVisibility
        {
            get
            {
                return percentLiveGameVisibility;
            }
            set
            {
                percentLiveGameVisibility = value;
                RaisePropertyChanged(() => PercentLiveGameVisibility);
            }
        }

        private Visibility loadingLiveGameVisibility = Visibility.Collapsed;
        public Visibility LoadingLiveGameVisibility
        {
            get
            {
                return loadingLiveGameVisibility;
            }
            set
            {
                loadingLiveGameVisibility = value;
                RaisePropertyChanged(() => LoadingLiveGameVisibility);
            }
        }

        public void CheckDownloadURL()
        {
            DownloadURL = DesktopSdUrl;
            // Returns early, leaving BundleVersion unchanged, when the last four characters,
            // trimmed, equal a dot plus ZIP_EXTENSION. A null DesktopSdUrl, or one shorter than
            // four characters, makes this line throw.
            if (DownloadURL.Substring(DownloadURL.Length - 4).Trim() == $".{DownloadManager.ZIP_EXTENSION}")
                return;
            // The value none means there is no base URL, and it is left unchanged.
            if (DownloadURL != "none")
            {
                var temp = DownloadURL;
                // Example: base URL base, GameHeader Slot and Version v1.2.3 give
                // base/Slot/Slot.v1.2.3 followed by a dot and ZIP_EXTENSION. BundleVersion becomes
                // 123.
                DownloadURL = $"{temp}/{GameHeader}/{GameHeader}.{Version}.{DownloadManager.ZIP_EXTENSION}";
                var numberOnly = Regex.Replace(Version, "[^0-9]", "");
                // TryParse yields 0 when no digits remain or when the digits overflow an int, as
                // with more than ten digits.
                int.TryParse(numberOnly, out var tempInt);
                BundleVersion = tempInt;
            }
        }

        /// <summary>
        /// Matches on GameOCode only, so other fields may differ. A null argument throws.
        /// </summary>
        public bool Equal(GameInfo info)
        {
            return GameOCode == info.GameOCode;
        }

        private bool isHitTestVisible = true;
        public bool IsHitTestVisible
        {
            get
            {
                return isHitTestVisible;
            }
            set
            {
                isHitTestVisible = value;
                RaisePropertyChanged(() => IsHitTestVisible);
            }
        }

        /// <summary>
        /// Builds a new instance from the listed members only. Others, such as Order, Technology,
        /// Lock, ImagePath, the bet limits, IsNew, IsHot and IsComingSoon, keep their defaults.
        /// DesktopGroup is copied, so the computed visibilities match the source.
        /// </summary>
        public static GameInfo Copy(GameInfo info)
        {
            return new GameInfo()
            {
                BundleVersion = info.BundleVersion,
                Code = info.Code,
                DesktopGroup = info.DesktopGroup,
                DesktopSdUrl = info.DesktopSdUrl,
                DownloadURL = info.DownloadURL,
                Enable = info.Enable,
                GameAssetKey = info.GameAssetKey, 
                GameDomain = info.GameDomain, 
                GameHash = info.GameHash,
                GameHeader = info.GameHeader,
                GameKey = info.GameKey, 
                GameOCode = info.GameOCode,
                GamePort = info.GamePort, 
                IsAdditional = info.IsAdditional,
                IsDownloaded = info.IsDownloaded, 
                IsDownloading = info.IsDownloading, 
                IsHitTestVisible = info.IsHitTestVisible, 
                IsJackpot = info.IsJackpot,
                JackpotValue = info.JackpotValue,
                MutexName = info.MutexName,
                Name = info.Name, 
                PercentDownload = info.PercentDownload,
                JackpotPoint = info.JackpotPoint,
                Version = info.Version
            };
        }

        /// <summary>
        /// A null game sorts first. Otherwise games sort ascending by Order: Order 2 against 5
        /// gives a negative result, so it comes first.
        /// </summary>
        public int CompareTo(GameInfo game)
        {
            if (game == null)
                return 1;

            return Order.CompareTo(game.Order);
        }

        public void SetBetSettingString(decimal denom, string format)
        {
            // Example: limits 10 and 500, denom 0.01 and format N2 give 0.10-5.00. The invariant
            // culture keeps the dot as the decimal separator whatever the user's culture.
            decimal min = MinBetSettingPoint * denom;
            decimal max = MaxBetSettingPoint * denom;
            // The format is spliced into a composite format string, so it must be a valid numeric
            // format specifier.
            string temp = "{0:" + format + "}-{1:" + format + "}";
            BetSettingString =String.Format(CultureInfo.InvariantCulture, temp, min, max);
        }

        public void SetJackpotString(decimal denom,string format)
        {
            // A zero or negative jackpot shows as empty text rather than as a number.
            if (JackpotPoint <= 0)
            {
                JackpotValue = String.Empty;
                return;
            }

            // Example: 12345 points at denom 0.01 with format N2 give 123.45. Unlike
            // SetBetSettingString, this uses the current culture.
            JackpotValue = (JackpotPoint * denom).ToString(format);
        }

        public bool IsSmartFox
        {
            get
            {
                // A null Technology counts as empty. Lowering the case makes the match ignore
                // case, so SmartFox and SMARTFOX also qualify.
                return (Technology ?? "").ToLower().Contains("smartfox");
            }
        }
    }
}
