/*
 * Drives the lobby window: it signs the player in, loads and decrypts the lobby settings, builds
 * the game catalogue and menus, pages games for display, and backs the password, display-name,
 * competition and ranking panels. Authenticate is the entry point and runs its steps in order:
 * sign in, decrypt the game data URL, GetLobbySetting, LoadGameData, then save preferences and
 * start the additional-game downloads. Most state is shared through the static SessionData:
 * GetLobbySetting fills LobbySetting, GameSetting, LOBSetting and JackpotDictionary, and
 * LoadGameData reads them to fill SessionData.ListGames. Later filtering, paging and menu calls
 * read that list, so they only have data after a login has run LoadGameData. Services are fetched
 * from the service locator on each use, and most slow work runs on worker tasks that report back
 * through bound properties or callbacks.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using Encryptions = extractor.EncryptionUtilities;
using Daltetec.Contract.Models;
using EncryptionUtilities = extractor.EncryptionUtilities;
using Belrevel.Lobby;
using Belrevel.Lobby.Core;
using Belrevel.Lobby.Core.Store;
using Belrevel.Lobby.Helpers;
using Belrevel.Lobby.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Media.Imaging;
using ZXing;
using ZXing.QrCode;

namespace Belrevel.Lobby.ViewModel
{
    public class LobbyViewModel : ViewModelBase
    {      
        #region Property
        /// <summary>
        /// Page size for ordinary game groups, used by FilterGamesByGroup and GetListGamesByIndex.
        /// For example, 23 games at 10 per page give 3 pages.
        /// </summary>
        private const int EGameItems = 10;
        /// <summary>
        /// Page size used instead of EGameItems when the selected group name contains the live
        /// marker.
        /// </summary>
        private const int LiveGameItems = 4;

        /// <summary>
        /// Full filtered result of the last FilterGamesByGroup call; GetListGamesByIndex cuts pages
        /// from it. ListGames holds only the page on screen.
        /// </summary>
        private List<GameInfo> games = new List<GameInfo>();

        /// <summary>
        /// Games currently shown; each set raises a change so the bound view redraws. This may be a
        /// whole group or a single page.
        /// </summary>
        private List<GameInfo> listGames = new List<GameInfo>();
        public List<GameInfo> ListGames
        {
            get
            {
                return listGames;
            }
            set
            {
                listGames = value;
                RaisePropertyChanged(() => ListGames);
            }
        }

        private IList<string> menus;
        public IList<string> Menus
        {
            get
            {
                return menus;
            }
            set
            {
                menus = value;
                RaisePropertyChanged(() => Menus);
            }
        }

        private string balance;
        public string Balance
        {
            get
            {
                return balance;
            }
            set
            {
                balance = value;
                RaisePropertyChanged(() => Balance);
            }
        }

        private string errorMessageLogin;
        public string ErrorMessageLogin
        {
            get
            {
                return errorMessageLogin;
            }
            set
            {
                errorMessageLogin = value;
                RaisePropertyChanged(() => ErrorMessageLogin);
            }
        }

        private string selectedGroup;
        public string SelectedGroup
        {
            get
            {
                return selectedGroup;
            }
            set
            {
                selectedGroup = value;
                RaisePropertyChanged(() => SelectedGroup);
            }
        }

        private Visibility errorVisibility;
        public Visibility ErrorVisibility
        {
            get
            {
                return errorVisibility;
            }
            set
            {
                errorVisibility = value;
                RaisePropertyChanged(() => ErrorVisibility);
            }
        }

        private string imageAnnouncementPath;
        public string ImageAnnouncementPath
        {
            get
            {
                return imageAnnouncementPath;
            }
            set
            {
                imageAnnouncementPath = value;
                RaisePropertyChanged(() => ImageAnnouncementPath);
            }
        }

        /// <summary>
        /// Read straight from Setting on every get and never raises a change, unlike the backed
        /// properties above.
        /// </summary>
        public string LogoImagePath
        {
            get
            {
                return Setting.LogoImagePath;
            }
        }

        private Size windowSize;
        public Size WindowSize
        {
            get
            {
                return windowSize;
            }
            set
            {
                windowSize = value;
                RaisePropertyChanged(() => WindowSize);
            }
        }

        public string LobbyImagePath
        {
            get
            {
                return "pack://application:,,," + Setting.LobbyImagePath + "/";
            }
        }

        /// <summary>
        /// Same pack root with a per-publisher subfolder; one publisher token is swapped for
        /// another folder name before the path is built.
        /// </summary>
        public string PublisherImagePath
        {
            get
            {
                return "pack://application:,,," + Setting.LobbyImagePath + "/" + Setting.Publisher.Replace("AlroTo", "Joker") + "/";
            }
        }

        public string CompetitionImagePath
        {
            get
            {
                return "pack://application:,,," + Setting.LobbyImagePath + "/" + Setting.Publisher.Replace("AlroTo", "Joker") + "/Competition/";
            }
        }

        public string LobbyVersion
        {
            get
            {
                return "Version " + Setting.Version;
            }
        }

        public string Publisher { get { return Setting.Publisher; } }

        private string username;
        public string Username
        {
            get
            {
                return username;
            }
            set
            {
                username = value;
                RaisePropertyChanged(() => Username);
            }
        }

        private string password;
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
                RaisePropertyChanged(() => Password);
            }
        }

        private string currency;
        public string Currency
        {
            get
            {
                return currency;
            }
            set
            {
                currency = value;
                RaisePropertyChanged(() => Currency);
            }
        }

        private bool isShowPoint;
        public bool IsShowPoint
        {
            get
            {
                return isShowPoint;
            }
            set
            {
                isShowPoint = value;
                RaisePropertyChanged(() => IsShowPoint);
            }
        }

        /// <summary>
        /// Read by Authenticate to decide whether the password is written to the registry or
        /// cleared there; it raises no change notification.
        /// </summary>
        public bool IsRememberPassword { get; set; }

        /// <summary>
        /// Clears the text and collapses the error area, so the view shows no message at all rather
        /// than an empty one.
        /// </summary>
        public void ClearErrorMessage()
        {
            ErrorMessageLogin = string.Empty;
            ErrorVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// True only when both fields are non-empty; it does not check content. Because it raises
        /// no change of its own, bindings see new values only when re-read.
        /// </summary>
        public bool IsValidLogin
        {
            get
            {
                return (!string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password));
            }
        }
        #endregion

        #region Functions

        /// <summary>
        /// Fetches the encrypted lobby data, decrypts it and fills the session settings. Every
        /// failure is logged and swallowed, so Authenticate carries on with whatever SessionData
        /// already holds.
        /// </summary>
        private void GetLobbySetting()
        {
            try
            {
                //Get lobby settings
                var data = lobbyDataService.GetLobbyData();
                // When the service returns null, SessionData.LobbySetting keeps any earlier value,
                // and the check below reads that value instead.
                if (data != null)
                {
                    // The decryption key text is "username:ocode", both in lower case, and is used
                    // together with SessionHash. This differs from the key format built in
                    // Authenticate.
                    var ocode = string.Format("{0}:{1}", data.Username.ToLower(), data.SessionOCode.ToLower());
                    var decryptData = Encoding.UTF8.GetString(extractor.EncryptionUtilities.Decrypt(ocode, data.SessionHash, data.Data));
                    SessionData.LobbySetting = JsonConvert.DeserializeObject<LobbySettingResponse>(decryptData);
                }

                // SettingData is one JSON text that is deserialized twice below, once as
                // GameSetting and once as LOBSettingModel, with each model reading its own fields
                // from it.
                if (!string.IsNullOrEmpty(SessionData.LobbySetting.SettingData))
                {
                    //Game Setting
                    var gameSetting = JsonConvert.DeserializeObject<GameSetting>(SessionData.LobbySetting.SettingData);
                    SessionData.GameSetting = gameSetting;
                    //Lobby Setting
                    var lobSetting = JsonConvert.DeserializeObject<LOBSettingModel>(SessionData.LobbySetting.SettingData);
                    // Balance and point formats are picked by the account's mapping currency,
                    // matched case-insensitively. If there is no match, the earlier SessionData
                    // formats stay.
                    if (gameSetting != null && gameSetting.CurrencyData != null && gameSetting.CurrencyData.Count > 0)
                    {
                        var currencyData = gameSetting.CurrencyData.FirstOrDefault(x => x.Currency.Equals(SessionData.AccountModel.MappingCurrency, StringComparison.OrdinalIgnoreCase));
                        if (currencyData != null)
                        {
                            SessionData.BalanceFormat = currencyData.BalanceFormat;
                            SessionData.PointFormat = currencyData.PointFormat;
                        }
                    }

                    if (lobSetting != null)
                    {
                        // A true flag in the lobby settings blanks the custom API base URL.
                        // Authenticate later sends the "on" status only while this URL is
                        // non-empty.
                        Setting.CustomAPIBaseURL = lobSetting.DisableCustomAPIBaseURL ? string.Empty : Setting.CustomAPIBaseURL;

                        if (lobSetting.DisableCustomDomainAndPort)
                        {
                            Setting.CustomDomain = string.Empty;
                            Setting.CustomPort = string.Empty;
                        }

                        // Must be stored before IsShowPoint is set, because the
                        // IsShowCurrencyByDefault getter reads SessionData.LOBSetting.
                        SessionData.LOBSetting = lobSetting;

                        // Points are shown unless currency display is on by default, either in the
                        // lobby settings or in the account. LoadGameData later uses this flag to
                        // format bet limits.
                        IsShowPoint = !IsShowCurrencyByDefault;

                        // Inverts JackpotLink from jackpot to game codes into game code to
                        // comma-joined jackpots, with keys compared ignoring case. For example,
                        // A:[g1,g2] and B:[g1] give g1 → "A,B" and g2 → "A".
                        SessionData.JackpotDictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                        foreach (var kv in lobSetting.JackpotLink)
                        {
                            kv.Value.ForEach(x =>
                            {
                                if (SessionData.JackpotDictionary.ContainsKey(x))
                                {
                                    var jp = SessionData.JackpotDictionary[x];
                                    jp = $"{jp},{kv.Key}";
                                    SessionData.JackpotDictionary[x] = jp;
                                }
                                else
                                {
                                    SessionData.JackpotDictionary.Add(x, kv.Key);
                                }
                            });
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Debug("Get lobby setting failed");
                Logger.Error(exc);
            }
        }

        /// <summary>
        /// Returns a task that has been created but not started, so the caller must Start it. The
        /// result pairs a success flag with a user-facing error message, which is empty on success.
        /// </summary>
        public Task<KeyValuePair<bool, string>> Authenticate()
        {
            // Credentials are copied into locals before the task is built, so later edits to
            // Username or Password do not change the values that are sent.
            var username = Username;
            var password = Password;

            var task = new Task<KeyValuePair<bool, string>>(() =>
            {
                var flag = true;
                var errorMessage = string.Empty;
                try
                {
                    //Login service
                    SessionData.AccountModel = authenticationService.LobbySignIn(username, password, Setting.Publisher, GameSettingPlatformType.Flash.ToString());

                    // Game data URL is decrypted with the key "username:ocode", where only the
                    // username is lower-cased, and with the account's SessionHash.
                    Currency = SessionData.AccountModel.Currency;
                    var ocode = string.Format("{0}:{1}", SessionData.AccountModel.Username.ToLower(), SessionData.AccountModel.SessionOCode);
                    SessionData.AccountModel.GameDataURL = Encoding.UTF8.GetString(EncryptionUtilities.Decrypt(ocode, SessionData.AccountModel.SessionHash, SessionData.AccountModel.GameDataUrl));
                    SessionData.AccountModel.GameDataURL += (SessionData.AccountModel.GameDataURL.Contains("?") ? "&" : "?") + "sessionOCode=" + SessionData.AccountModel.SessionOCode;

                    // Order matters here: LoadGameData reads LobbySetting, LOBSetting and
                    // JackpotDictionary, which GetLobbySetting has just filled. LoadGameData is
                    // async void and cannot be awaited, but it assigns SessionData.ListGames
                    // before its first await, so the list is ready when the call returns.
                    GetLobbySetting();
                    LoadGameData();

                    // Status reporting depends on the custom API URL that GetLobbySetting may have
                    // cleared. A failure here is logged and does not fail the login.
                    if (!string.IsNullOrEmpty(Setting.CustomAPIBaseURL))
                    {
                        try
                        {
                            authenticationService.SendAuthenticationStatus(SessionData.AccountModel.Username, "on");
                        }
                        catch (Exception exc)
                        {
                            Logger.Debug("Send authentication status failed. User: " + SessionData.AccountModel.Username + " - Status: on");
                            Logger.Error(exc);
                        }
                    }

                    // Preference keys are suffixed with the publisher, so each publisher keeps its
                    // own remembered username (stored in upper case) and password.
                    RegistryHelper.SaveDataToRegistry(StaticData.UserNamePreferenceKey + Setting.Publisher, username.ToUpper());
                    if (IsRememberPassword)
                    {
                        RegistryHelper.SaveDataToRegistry(StaticData.PasswordPreferenceKey + Setting.Publisher, password);
                    }
                    else
                    {
                        RegistryHelper.SaveDataToRegistry(StaticData.PasswordPreferenceKey + Setting.Publisher, string.Empty);
                    }

                    // Starts background downloads of the games in the additional group. It relies
                    // on SessionData.ListGames, which LoadGameData filled above, and does not wait
                    // for them.
                    DownloadAdditionalGames(SessionData.ListGames.Where(x => x.DesktopGroup.Equals(StaticData.AdditionalGameGroupName, StringComparison.OrdinalIgnoreCase)).ToList());
                }
                catch (LobbyException exc)
                {
                    flag = false;
                    Logger.Debug("Login failed");
                    Logger.Error(exc);

                    // Maps HTTP status codes to messages: 401 reports bad credentials, and 500
                    // reports a generic error.
                    if (exc.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        errorMessage = "USERNAME or PASSWORD is incorrect";
                    }
                    else if (exc.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        errorMessage = "An error has occurred. Please try again later";
                    }
                    else if (exc.StatusCode == HttpStatusCode.ServiceUnavailable || exc.StatusCode == HttpStatusCode.BadGateway || exc.StatusCode == HttpStatusCode.GatewayTimeout || (int)exc.StatusCode == 0)
                    {
                        // Reached for 503, 502, 504, or a status of 0. Any other status shows the
                        // exception's own message.
                        errorMessage = "Connection issue encountered. Please try again later";
                    }
                    else
                    {
                        errorMessage = exc.Message;
                    }
                }
                catch (Exception exc)
                {
                    flag = false;
                    Logger.Debug("Login failed");
                    Logger.Error(exc);
                    // Exceptions that are not LobbyException also fail the login, with a generic
                    // message instead of details.
                    errorMessage = "An error has occurred. Please try again later";
                }

                // Failure cases still return normally with a false flag, so the task completes
                // instead of faulting.
                return new KeyValuePair<bool, string>(flag, errorMessage);
            });

            return task;
        }

        /// <summary>
        /// Asks the service for refreshed game data and rebuilds the catalogue only when it returns
        /// a list. A null result leaves everything as it is.
        /// </summary>
        public void CheckGameData()
        {
            var listGames = gameDataService.UpdateGameData();
            if (listGames != null)
            {
                LoadGameData(listGames);
            }
        }

        /// <summary>
        /// Sorts the given list in place with GameInfo's default ordering and returns the same
        /// instance. When called from LoadGameData without an argument, that instance is the
        /// LobbySetting.Game list.
        /// </summary>
        private List<GameInfo> SortGameList(List<GameInfo> games)
        {
            games.Sort();

            return games;
        }

        /// <summary>
        /// Rebuilds the whole catalogue: it decorates each game with its icon, badges, bet limits
        /// and live access, adds a synthesized fishing entry, and then derives Menus and the
        /// initial ListGames. Because the method is async void, everything up to the image download
        /// runs synchronously on the calling thread, and failures are logged only.
        /// </summary>
        private async void LoadGameData(List<GameInfo> listGames = null)
        {
            try
            {
                // With no argument, the game list comes from the decrypted lobby settings, so
                // GetLobbySetting must have run first.
                if (listGames == null)
                {
                    listGames = SessionData.LobbySetting.Game;
                }

                listGames = SortGameList(listGames);

                // Local grouping from group name to games; it shadows the games field. It is only
                // used to learn which group names exist when building the menu.
                var games = new Dictionary<string, List<GameInfo>>();

                // Currency entry for bet limits, matched by mapping currency ignoring case. It
                // stays null when there are no currency settings, and then no game gets bet
                // settings.
                LOBCurrencyModel currencyData = null;
                if (SessionData.LOBSetting != null && SessionData.LOBSetting.CurrencyData != null && SessionData.LOBSetting.CurrencyData.Count > 0)
                {
                    currencyData = SessionData.LOBSetting.CurrencyData.FirstOrDefault(c => c.Currency.Equals(SessionData.AccountModel.MappingCurrency, StringComparison.OrdinalIgnoreCase));
                }

                var gameIconUrl = SessionData.LOBSetting.GameIconUrl ?? string.Empty;
                var liveCasinoIconUrl = SessionData.LOBSetting.LiveCasinoIconUrl ?? string.Empty;
                listGames.ForEach(game =>
                {
                    // Live games take their icons from the live-casino base, and others from the
                    // game icon base. The URL is "base/code.png" with the code in lower case and
                    // with slashes trimmed from the base so only one separator appears.
                    var icon = game.DesktopGroup.Contains(StaticData.Live) ? liveCasinoIconUrl.Trim('/') + "/" + game.Code.ToLower() + ".png" : gameIconUrl.Trim('/') + "/" + game.Code.ToLower() + ".png";

                    Uri url;
                    var iconName = HttpUtility.UrlEncode(icon).Replace("%", "_");
                    var iconPath = icon;

                    if (Uri.TryCreate(icon, UriKind.Absolute, out url))
                    {
                        iconName = HttpUtility.UrlEncode(new UriBuilder(icon).Path).Replace("%", "_");
                    }

                    // A cached file is used only when it exists and is non-empty; otherwise the
                    // remote URL stays as the path. FileInfo.Length would throw for a missing
                    // file, which is why the existence test comes first.
                    var gameIconFile = new FileInfo(Path.Combine(Setting.ImageCacheFolder, iconName));
                    if (File.Exists(gameIconFile.FullName) && gameIconFile.Length > 0)
                    {
                        iconPath = gameIconFile.FullName;
                    }

                    game.GameIconInfo = new ImageInfo
                    {
                        ImageName = iconName,
                        ImagePath = iconPath,
                        ImageUrl = icon,
                        Width = 1,
                        Height = 1
                    };

                    // Badges come from case-insensitive substring matches in Specials. For
                    // example, "New,HOT" sets both IsHot and IsNew.
                    var sp = game.Specials.ToLower();
                    game.IsHot = sp.Contains("hot") ? Visibility.Visible : Visibility.Collapsed;
                    game.IsNew = sp.Contains("new") ? Visibility.Visible : Visibility.Collapsed;
                    // Coming-soon is taken from Enable at this point, before the live-access step
                    // below may change Enable.
                    game.IsComingSoon = !game.Enable ? Visibility.Visible : Visibility.Collapsed;

                    // Visible only for games that are in neither the additional group nor any live
                    // group.
                    game.IsAdditional = !game.DesktopGroup.Equals(StaticData.AdditionalGameGroupName, StringComparison.OrdinalIgnoreCase) && !game.DesktopGroup.Contains(StaticData.Live) ? Visibility.Visible : Visibility.Collapsed;
                    // JackpotDictionary ignores case, so the lower-cased code matches keys written
                    // in any case.
                    game.IsJackpot = !SessionData.JackpotDictionary.ContainsKey(game.Code.ToLower()) ? Visibility.Collapsed : Visibility.Visible;

                    // Games in the additional group are kept out of the grouping, so they cannot
                    // make a menu entry appear.
                    if (!game.DesktopGroup.Equals(StaticData.AdditionalGameGroupName, StringComparison.OrdinalIgnoreCase))
                    {
                        GroupGames(games, game);
                    }

                    int[] betLimit;

                    // Bet limits need at least two values: index 0 is the minimum and index 1 the
                    // maximum. With fewer values, the game keeps its hidden bet-settings state.
                    if (currencyData != null && currencyData.BetLimits != null && currencyData.BetLimits.TryGetValue(game.Code, out betLimit) && betLimit.Length >= 2)
                    {
                        game.BetSettingsVisibility = Visibility.Visible;
                        game.MinBetSettingPoint = betLimit[0];
                        game.MaxBetSettingPoint = betLimit[1];

                        // In point mode the limits are scaled by PointDenom and formatted with
                        // PointFormat. In currency mode the scale is PointRate × CurrencyDenom,
                        // formatted with BalanceFormat.
                        if (IsShowPoint)
                        {
                            game.SetBetSettingString(SessionData.AccountModel.PointDenom, SessionData.PointFormat);
                        }
                        else
                        {
                            game.SetBetSettingString(SessionData.AccountModel.PointRate * SessionData.AccountModel.CurrencyDenom, SessionData.BalanceFormat);
                        }
                    }

                    // Live games are gated by per-account access, matched by code ignoring case. A
                    // game with no access entry keeps its current Enable and Lock values.
                    if (game.DesktopGroup.Contains(StaticData.Live))
                    {
                        var liveCasinoGameAccess = SessionData.AccountModel.LiveCasinoAccess.FirstOrDefault(y => y.Code.Equals(game.Code, StringComparison.OrdinalIgnoreCase));

                        if (liveCasinoGameAccess != null)
                        {
                            // "Disabled" turns the game off. "Locked" keeps it listed but makes it
                            // ignore mouse hits. Both status names are compared ignoring case.
                            game.Enable = !liveCasinoGameAccess.Status.Equals("Disabled", StringComparison.OrdinalIgnoreCase);
                            game.Lock = liveCasinoGameAccess.Status.Equals("Locked", StringComparison.OrdinalIgnoreCase);

                            if (game.Lock)
                            {
                                game.IsHitTestVisible = false;
                            }
                        }
                    }
                });

                // When any fishing game exists, one extra entry is built from a copy of the first
                // one and placed at the top of the list.
                var fishingGames = listGames.Where(x => x.DesktopGroup.Contains("Fishing")).ToArray();
                if (fishingGames.Length > 0)
                {
                    //Add fish world game
                    var fishWorld = GameInfo.Copy(fishingGames.First());
                    // Identity, group and state are overwritten from Setting, so the copy acts as
                    // its own always-enabled entry that is never shown as coming soon.
                    fishWorld.Code = Setting.FishWorldCode;
                    fishWorld.Name = Setting.FishWorldName;
                    fishWorld.DesktopGroup = Setting.FishWorldDesktopGroup;
                    fishWorld.Enable = true;
                    fishWorld.IsComingSoon = Visibility.Hidden;
                    fishWorld.Specials = string.Empty;
                    // Uses the same icon and cache naming as above, but always with the non-live
                    // icon base.
                    var icon = gameIconUrl.Trim('/') + "/" + fishWorld.Code.ToLower() + ".png";
                    Uri url;
                    var iconName = HttpUtility.UrlEncode(icon).Replace("%", "_");
                    var iconPath = icon;

                    if (Uri.TryCreate(icon, UriKind.Absolute, out url))
                    {
                        iconName = HttpUtility.UrlEncode(new UriBuilder(icon).Path).Replace("%", "_");
                    }

                    var gameIconFile = new FileInfo(Path.Combine(Setting.ImageCacheFolder, iconName));
                    if (File.Exists(gameIconFile.FullName) && gameIconFile.Length > 0)
                    {
                        iconPath = gameIconFile.FullName;
                    }

                    fishWorld.GameIconInfo = new ImageInfo
                    {
                        ImageName = iconName,
                        ImagePath = iconPath,
                        ImageUrl = icon,
                        Width = 1,
                        Height = 1
                    };

                    // Badges are merged from all fishing games, in the order hot then new, and
                    // matched case-sensitively here. For example, "hot" on one game and "new" on
                    // another give "hot,new".
                    var specials = new List<string>();
                    if (fishingGames.Any(x => x.Specials.Contains("hot")))
                    {
                        specials.Add("hot");
                    }

                    if (fishingGames.Any(x => x.Specials.Contains("new")))
                    {
                        specials.Add("new");
                    }

                    fishWorld.Specials = string.Join(",", specials);

                    // Inserted after the per-game loop, so this entry does not get the IsHot,
                    // IsNew, jackpot or bet-limit values computed in that loop.
                    listGames.Insert(0, fishWorld);
                }

                // Published to the session before menus are built. The menu filter, the paging
                // methods, DownloadGameImages and Authenticate's additional-game download all read
                // this list.
                SessionData.ListGames = listGames;

                // Menu entries follow the key order of GameSetting.Categories, keeping only keys
                // that are also grouping names (ignoring case), converted to upper case.
                var filterGame = SessionData.GameSetting.Categories.Keys.Where(m => games.Keys.Contains(m, StringComparer.OrdinalIgnoreCase)).Select(m => m.ToUpper()).ToList();
                var menu = new List<string>();
                foreach (var m in filterGame)
                {
                    // A category stays in the menu when any game's group text contains it,
                    // ignoring case. For live categories only enabled games count, so a live
                    // category whose games are all disabled is dropped.
                    var hasData = SessionData.ListGames.Where(x => x.DesktopGroup.ToLower().Contains(m.ToLower())).ToArray();
                    if (m.ToLower().Contains(StaticData.Live.ToLower()))
                    {
                        hasData = hasData.Where(x => x.Enable).ToArray();
                    }
                    if (hasData.Length > 0)
                    {
                        menu.Add(m);
                    }
                }

                Menus = menu;

                // Initial view is the all-games group with an empty name filter, which matches
                // every name.
                ListGames = GetGamesByGroup(StaticData.AllGames, string.Empty);

                // Awaited last, so the catalogue and menus are already bound while icons download.
                await DownloadGameImages();
            }
            catch (Exception exc)
            {
                Logger.Debug("Load game data failed");
                Logger.Error(exc);
            }
        }

        /// <summary>
        /// Fills the image cache for every listed game on the thread pool. GameIconInfo is assumed
        /// non-null, which LoadGameData ensures for each game it keeps.
        /// </summary>
        private async Task DownloadGameImages()
        {
            await Task.Run(() =>
            {
                Parallel.ForEach(SessionData.ListGames, game =>
                {
                    if (!string.IsNullOrEmpty(game.GameIconInfo.ImageUrl))
                    {
                        var gameIconFile = new FileInfo(Path.Combine(Setting.ImageCacheFolder, game.GameIconInfo.ImageName));
                        // ImagePath is pointed at the cache file before the download. If the
                        // download fails, the path names a file that may not exist.
                        game.GameIconInfo.ImagePath = gameIconFile.FullName;
                        // Downloads only when the cache file is missing or empty. Length is read
                        // only after the existence test short-circuits.
                        if (!File.Exists(gameIconFile.FullName) || gameIconFile.Length == 0)
                        {
                            try
                            {
                                // Each parallel iteration uses its own WebClient. Download errors
                                // are swallowed so one bad icon does not stop the others.
                                using (var client = new WebClient())
                                {
                                    client.DownloadFile(game.GameIconInfo.ImageUrl, gameIconFile.FullName);
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Fire-and-forget: each additional game is processed in parallel by its own
        /// DownloadManager with a new cancellation source, and the caller is not told of
        /// completion.
        /// </summary>
        private void DownloadAdditionalGames(IList<GameInfo> additionalGames)
        {
            Task.Factory.StartNew(() =>
            {
                Parallel.ForEach(additionalGames, x =>
                {
                    var downloadManager = new DownloadManager(new System.Threading.CancellationTokenSource());
                    var downloadTask = downloadManager.ProcessGame(x, true);
                    // Continuation is registered before Start. It logs a fault or a cancellation
                    // and then disposes the manager in every case, including after a failure.
                    var endTask = downloadTask.ContinueWith(t =>
                    {
                        if (t.Exception != null || t.Status == System.Threading.Tasks.TaskStatus.Canceled)
                        {
                            Logger.Debug($"Download additional game {x.Code} failed");
                            Logger.Error(t.Exception);
                        }

                        try
                        {
                            downloadManager.Dispose();
                        }
                        catch (Exception exc)
                        {
                            Logger.Debug($"Dispose download manager failed");
                            Logger.Error(exc);
                        }
                    }
                );
                    // Start is called here on the task returned by ProcessGame.
                    downloadTask.Start();
                });
            });
        }

        /// <summary>
        /// Sets SelectedGroup and returns matching games. Group matching is a case-sensitive
        /// substring test, and the name filter ignores case, where an empty name matches all.
        /// </summary>
        public List<GameInfo> GetGamesByGroup(string group, string gameName)
        {
            SelectedGroup = group;

            var queryGames = SessionData.ListGames.Where(x => x.DesktopGroup.Contains(group) && x.Name.ToUpper().Contains(gameName.ToUpper())).ToList();

            // filter coming soon or all games
            if (group == StaticData.ComingSoon)
            {
                // Coming-soon view keeps only disabled games.
                queryGames = queryGames.Where(x => !x.Enable).ToList();
            }
            else if (group == StaticData.AllGames)
            {
                // All-games view leaves out the fishing-world entries. The group is upper-cased
                // and compared to Setting.FishWorldGroup as it stands.
                queryGames = queryGames.Where(x => !x.DesktopGroup.ToUpper().Contains(Setting.FishWorldGroup)).ToList();
            }

            return queryGames;
        }

        /// <summary>
        /// Adds the game under each name in its comma-separated group text. For example, "Slot,
        /// Table" adds it under "Slot" and "Table". Empty parts are skipped, and keys are
        /// case-sensitive.
        /// </summary>
        private void GroupGames(Dictionary<string, List<GameInfo>> games, GameInfo gi)
        {
            var groups = gi.DesktopGroup.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(d => d.Trim()).ToList();
            foreach (var dG in groups)
            {
                if (!games.ContainsKey(dG))
                {
                    games.Add(dG, new List<GameInfo>());
                }

                games[dG].Add(gi);
            }
        }

        /// <summary>
        /// Loads the first announcement on a worker task and passes its cached image path to
        /// callBack. The callback runs off the UI thread, and it is never called when there is no
        /// announcement or the content is empty.
        /// </summary>
        public void GetAnnouncement(Action<string> callBack)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var announcements = announcementService.GetAnnouncement(Setting.Publisher, GameSettingPlatformType.Flash.ToString());
                    if (announcements != null && announcements.Count > 0)
                    {
                        var announcement = announcements.FirstOrDefault();
                        if (!string.IsNullOrEmpty(announcement.Content))
                        {
                            // Content is used as the image URL, and the cache name is its URL
                            // encoding with '%' changed to '_', like the game icon names.
                            var filePath = string.Format("{0}\\{1}", Setting.ImageCacheFolder, HttpUtility.UrlEncode(announcement.Content).Replace("%", "_"));
                            if (!File.Exists(filePath))
                            {
                                using (var wc = new WebClient())
                                {
                                    var imageName = Path.Combine(Setting.ImageCacheFolder, HttpUtility.UrlEncode(announcement.Content).Replace("%", "_"));
                                    // WebClient raises DownloadFileCompleted when a download
                                    // succeeds and also when it fails, so callBack can receive a
                                    // path to a file that was not written.
                                    wc.DownloadFileCompleted += (o, arg) =>
                                    {
                                        if (callBack != null)
                                        {
                                            callBack(filePath);
                                        }
                                    };
                                    wc.DownloadFileAsync(new Uri(announcement.Content), imageName);
                                }
                            }
                            else
                            {
                                // Cached file: the callback is called at once on the worker
                                // thread.
                                if (callBack != null)
                                {
                                    callBack(filePath);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Any error, including a Content string that is not a valid URI, is logged
                    // without the exception and no callback is made.
                    Logger.Error("Get announcement before login failed");
                }
            });
        }

        /// <summary>
        /// Sets up paging for a group: it stores the filtered games in the games field, sets the
        /// page count and indicators, and shows page 0. The group is matched against lower-cased
        /// group text, so callers pass it in lower case.
        /// </summary>
        public void FilterGamesByGroup(string group, string gameName)
        {
            // Page size depends on the group. Live groups use LiveGameItems, and all others use
            // EGameItems.
            var pageSize = EGameItems;
            SelectedGroup = group;

            games = SessionData.ListGames.Where(x => x.DesktopGroup.ToLower().Contains(group)).ToList();

            // All-games leaves out fishing-world entries. The live check below looks for the live
            // marker in lower case, and live views also drop disabled games.
            if (string.Compare(group, StaticData.AllGames, StringComparison.OrdinalIgnoreCase) == 0)
            {
                games = games.Where(x => !x.DesktopGroup.ToLower().Contains(Setting.FishWorldGroup.ToLower())).ToList();
            }
            else if (group.Contains(StaticData.Live.ToLower()))
            {
                games = games.Where(x => x.Enable).ToList();
                pageSize = LiveGameItems;
            }

            // Remainder decides the rounding-up of the page count. For example, 23 games at 10 per
            // page leave 3, which gives 2 + 1 = 3 pages; 20 games leave 0, which gives exactly 2.
            var pageIndex = games.Count % pageSize;
            var gameCount = pageIndex == 0 ? games.Count / pageSize : games.Count / pageSize + 1;

            // SessionData.PageSize receives the page count, not the number of items per page.
            SessionData.PageSize = gameCount;

            // Assigning an empty list first raises a change before the real indicators are
            // assigned.
            Indicators = new List<Indicator>();

            var indicators = new List<Indicator>();
            // Indicators are made only when there is more than one page, with the first one
            // active. A single page, or no games at all, gives an empty list.
            if (gameCount > 1)
            {
                for (var i = 0; i < gameCount; i++)
                {
                    // Create indicator
                    indicators.Add(new Indicator { IsEnabled = i == 0 ? true : false });
                }
            }
            Indicators = indicators;

            // First page: for example, the first 10 of 23 games.
            ListGames = games.Skip(0).Take(pageSize).ToList();
        }

        /// <summary>
        /// Shows page index from the games field, for example index 2 at 10 per page skips 20. It
        /// does nothing when the last filter found no games, and an index past the end yields an
        /// empty page.
        /// </summary>
        public void GetListGamesByIndex(int index)
        {
            if (games.Count > 0)
            {
                // Page size follows SelectedGroup, which FilterGamesByGroup set to the same group,
                // so paging uses the same size that was used to count the pages.
                if (!SelectedGroup.ToLower().Contains(StaticData.Live.ToLower()))
                {
                    ListGames = games.Skip(index * EGameItems).Take(EGameItems).ToList();
                }
                else
                {
                    ListGames = games.Skip(index * LiveGameItems).Take(LiveGameItems).ToList();
                }
            }
        }

        /// <summary>
        /// Makes only the indicator at index active. An index out of range leaves all of them
        /// inactive.
        /// </summary>
        public void SetActiveIndicator(int index)
        {
            if (Indicators != null && Indicators.Count > 0)
            {
                var i = 0;
                // A manual counter tracks the position, because List.ForEach gives no index.
                Indicators.ForEach(x =>
                {
                    if (i == index)
                    {
                        x.IsEnabled = true;
                    }
                    else
                    {
                        x.IsEnabled = false;
                    }
                    i++;
                });
            }
        }

        #endregion

        #region Properties
        /// <summary>
        /// Page dots for the current group; FilterGamesByGroup rebuilds the list and
        /// SetActiveIndicator marks the current one.
        /// </summary>
        private List<Indicator> indicators = new List<Indicator>();
        public List<Indicator> Indicators
        {
            get
            {
                return indicators;
            }
            set
            {
                indicators = value;
                RaisePropertyChanged(() => Indicators);
            }
        }

        private string firstPromoImage;
        public string FirstPromoImage
        {
            get
            {
                return firstPromoImage;
            }
            set
            {
                firstPromoImage = value;
                RaisePropertyChanged(() => FirstPromoImage);
            }
        }

        private string secondPromoImage;
        public string SecondPromoImage
        {
            get
            {
                return secondPromoImage;
            }
            set
            {
                secondPromoImage = value;
                RaisePropertyChanged(() => SecondPromoImage);
            }
        }

        private string promoImageFadeTime;
        public string PromoImageFadeTime
        {
            get
            {
                return promoImageFadeTime;
            }
            set
            {
                promoImageFadeTime = value;
                RaisePropertyChanged(() => PromoImageFadeTime);
            }
        }

        private BitmapSource qrCodeSource;
        public BitmapSource QRCodeSource
        {
            get
            {
                return qrCodeSource;
            }
            set
            {
                qrCodeSource = value;
                RaisePropertyChanged(() => QRCodeSource);
            }
        }

        public string SupportEmail { get { return Setting.LobbySupportEmail; } }

        private string gameMessage;
        public string GameMessage
        {
            get
            {
                return gameMessage;
            }
            set
            {
                gameMessage = value;
                RaisePropertyChanged(() => GameMessage);
            }
        }
        #endregion

        #region Change Username And Password

        /// <summary>
        /// Runs on a worker task. The fields are signed with the session hash and sent with the
        /// session code. The result is (true, "") on success or (false, message). Exceptions other
        /// than LobbyException are not caught and fault the task.
        /// </summary>
        public Task<KeyValuePair<bool, string>> ChangePassword(string oldPassword, string newPassword, string confirmPassword)
        {
            var task = Task.Factory.StartNew(() =>
            {
                var message = string.Empty;
                try
                {
                    // Signature covers the same three values placed in the request below. The
                    // boolean is signed as its ToString text, "True".
                    var signedData = SignatureHelper.Sign(new Dictionary<string, string>() { { "CheckOldPassword", true.ToString() }, { "OldPassword", oldPassword }, { "NewPassword", newPassword } }, SessionData.AccountModel.SessionHash);

                    var result = gameAccessService.SavePassword(SessionData.AccountModel.SessionOCode, new SavePasswordRequest
                    {
                        CheckOldPassword = true,
                        OldPassword = oldPassword,
                        NewPassword = newPassword,
                    }, signedData);

                    // Each outcome named here maps to a message. Success, and any status not
                    // listed, leaves the message empty, which is reported as success below.
                    switch (result)
                    {
                        case SavePasswordStatus.Success:
                            break;
                        case SavePasswordStatus.Failed:
                            message = ErrorHasOccurred;
                            break;
                        case SavePasswordStatus.WrongOldPassword:
                            message = $"Old password is incorrect";
                            break;
                    }
                }
                catch (LobbyException exc)
                {
                    Logger.Debug("Change password failed. User: " + SessionData.AccountModel.Username);
                    Logger.Error(exc);
                    message = exc.Message;
                }

                if (string.IsNullOrEmpty(message))
                {
                    return new KeyValuePair<bool, string>(true, string.Empty);
                }
                else
                {
                    return new KeyValuePair<bool, string>(false, message);
                }
            });

            return task;
        }

        /// <summary>
        /// Checks run in order and the first failure is returned: old password empty, then new
        /// password empty, then a mismatch. Passwords are not checked for strength.
        /// </summary>
        public KeyValuePair<bool, string> ValidateChangePassword(string oldPassword, string newPassword, string confirmPassword)
        {
            if (string.IsNullOrEmpty(oldPassword))
            {
                return new KeyValuePair<bool, string>(false, $"Please enter old password");
            }

            if (string.IsNullOrEmpty(newPassword))
            {
                return new KeyValuePair<bool, string>(false, $"Please enter new password");
            }

            // Ordinal, case-sensitive comparison. A null confirmPassword would throw here instead
            // of returning a message.
            if (!confirmPassword.Equals(newPassword))
            {
                return new KeyValuePair<bool, string>(false, $"Confirm password does not match");
            }

            return new KeyValuePair<bool, string>(true, string.Empty);
        }

        private bool ValidateChangeDisplayName(string displayName)
        {
            if (string.IsNullOrEmpty(displayName))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validation runs inside the worker task, so an empty name comes back as a failed result
        /// instead of an immediate error.
        /// </summary>
        public Task<KeyValuePair<bool, string>> ChangeDisplayName(string displayName)
        {
            var task = Task.Factory.StartNew(() =>
            {
                try
                {
                    // Empty or null names are rejected. A name made only of spaces is not
                    // rejected.
                    if (!ValidateChangeDisplayName(displayName))
                    {
                        return new KeyValuePair<bool, string>(false, $"Please enter display name");
                    }

                    var signedData = SignatureHelper.Sign(new Dictionary<string, string>() { { "DisplayName", displayName } }, SessionData.AccountModel.SessionHash);

                    gameAccessService.ChangeDisplayName(SessionData.AccountModel.SessionOCode, new DisplayNameRequest
                    {
                        DisplayName = displayName,
                    }, signedData);
                }
                catch (LobbyException exc)
                {
                    Logger.Debug($"Change display name failed. User: {SessionData.AccountModel.Username}");
                    Logger.Debug(exc);

                    // Service errors are logged at debug level and replaced with the generic
                    // message. Exceptions other than LobbyException fault the task.
                    return new KeyValuePair<bool, string>(false, ErrorHasOccurred);
                }

                return new KeyValuePair<bool, string>(true, string.Empty);
            });

            return task;
        }
        #endregion

        #region Competition

        /// <summary>
        /// EnableCompetitionCategory lists the enabled panels: 0 is active, 1 is completed and 2 is
        /// ranking. The tab is shown when any code is present.
        /// </summary>
        public bool ShowCompetition
        {
            get
            {
                return SessionData.LOBSetting.EnableCompetitionCategory != null && SessionData.LOBSetting.EnableCompetitionCategory.Any();
            }
        }

        public bool ShowActiveCompetition
        {
            get
            {
                // Active panel is shown when code 0 is present. A null list counts as disabled.
                return SessionData.LOBSetting.EnableCompetitionCategory?.Any(c => c == 0) ?? false;
            }
        }

        public bool ShowCompletedCompetition
        {
            get
            {
                // Completed panel is shown when code 1 is present.
                return SessionData.LOBSetting.EnableCompetitionCategory?.Any(c => c == 1) ?? false;
            }
        }

        public bool ShowRanking
        {
            get
            {
                // Ranking panel is shown when code 2 is present.
                return SessionData.LOBSetting.EnableCompetitionCategory?.Any(c => c == 2) ?? false;
            }
        }

        private ActiveCompetitionResponse activeCompetitionSelected;
        public ActiveCompetitionResponse SelectedActiveCompetition
        {
            get
            {
                return activeCompetitionSelected;
            }
            set
            {
                activeCompetitionSelected = value;
                RaisePropertyChanged(() => SelectedActiveCompetition);
            }
        }

        private ActiveParticipant ownerActive;
        public ActiveParticipant OwnerActive
        {
            get
            {
                return ownerActive;
            }
            set
            {
                ownerActive = value;
                RaisePropertyChanged(() => OwnerActive);
            }
        }

        private bool isLessThanMinute;
        public bool IsLessThanMinute
        {
            get
            {
                return isLessThanMinute;
            }
            set
            {
                isLessThanMinute = value;
                RaisePropertyChanged(() => IsLessThanMinute);
            }
        }

        public CompetitionHeaders CompetitionHeadersText
        {
            get
            {
                return SessionData.LOBSetting.CompetitionConfig.Headers;
            }
        }

        #region Competition panel of the older layout (competitioncontrol)
        /// <summary>
        /// These selection properties raise no change notifications, so the view must re-read them
        /// after the Prev and Next calls.
        /// </summary>
        public IList<CompetitionParticipant> ActiveCompetitions { get; set; } = new List<CompetitionParticipant>();

        public IList<CompetitionWinnerResponse> CompletedCompetitions { get; set; } = new List<CompetitionWinnerResponse>();

        public CompetitionParticipant ActiveCompetitionSelected { get; set; }

        public CompetitionWinnerResponse CompletedCompetitionSelected { get; set; }

        /// <summary>
        /// Finds the participant at a given order in the current selection, or null when nothing is
        /// selected or no participant has that order.
        /// </summary>
        public PersonParticipant GetCompetitionParticipantByOrder(int order)
        {
            return ActiveCompetitionSelected?.Participants?.FirstOrDefault(p => p.Order == order);
        }

        public CompetitionWinner GetCompetitionWinnerByOrder(int order)
        {
            return CompletedCompetitionSelected?.Winners?.FirstOrDefault(w => w.Order == order);
        }

        /// <summary>
        /// Previous and Next wrap around the list through Cycle. For example, with three items,
        /// Previous from the first one selects the third.
        /// </summary>
        public void PrevActiveCompetition() { ActiveCompetitionSelected = Cycle(ActiveCompetitions, ActiveCompetitionSelected, -1); }

        public void NextActiveCompetition() { ActiveCompetitionSelected = Cycle(ActiveCompetitions, ActiveCompetitionSelected, 1); }

        public void PrevCompletedCompetition() { CompletedCompetitionSelected = Cycle(CompletedCompetitions, CompletedCompetitionSelected, -1); }

        public void NextCompletedCompetition() { CompletedCompetitionSelected = Cycle(CompletedCompetitions, CompletedCompetitionSelected, 1); }

        /// <summary>
        /// The item step places after current, wrapping round; the first item when current is not listed.
        /// </summary>
        private static T Cycle<T>(IList<T> items, T current, int step) where T : class
        {
            if (items == null || items.Count == 0)
            {
                return current;
            }
            // IndexOf relies on default equality. A current item that is null or not in the list
            // sends the selection to the first item.
            var index = items.IndexOf(current);
            // Adding Count before the modulo keeps the index non-negative when stepping back. For
            // example, index 0, step -1 and 3 items give (0 - 1 + 3) % 3 = 2.
            return index < 0 ? items[0] : items[(index + step + items.Count) % items.Count];
        }
        #endregion

        /// <summary>
        /// Returns the UTC end date of the selected competition. With no selection it falls back to
        /// the current local time.
        /// </summary>
        public DateTime GetActiveCompetitionSelectedEndDate()
        {
            if (SelectedActiveCompetition != null)
            {
                return SelectedActiveCompetition.EndDateUTC;
            }

            return DateTime.Now;
        }

        /// <summary>
        /// Prepares the response in place for display: it upper-cases the name, fills display order
        /// and amount, chooses a rank icon and flags the signed-in player. It then publishes the
        /// response so bindings refresh.
        /// </summary>
        public void SetActiveCompetition(ActiveCompetitionResponse selectedCompetition)
        {
            selectedCompetition.Name = selectedCompetition.Name.ToUpper();
            foreach (var participant in selectedCompetition.Participants)
            {
                // A display order supplied by the server is kept; a blank one falls back to the
                // numeric order.
                participant.OrderDisplay = string.IsNullOrWhiteSpace(participant.OrderDisplay) ? participant.Order.ToString() : participant.OrderDisplay;
                participant.CompetitionDisplayAmount = participant.Chance.ToString(Setting.NumberFormat);

                // Orders 1 to 3 get numbered reward icons, for example ico_reward_2.png. Higher
                // orders share one generic icon. Any order of 3 or less takes the numbered form.
                if (participant.Order <= 3)
                {
                    participant.OrderImagePath = $"{CompetitionImagePath}ico_reward_{participant.Order}.png";
                }
                else
                {
                    participant.OrderImagePath = $"{CompetitionImagePath}{"4th.png"}";
                }

                // Owner matching uses exact, case-sensitive string equality against the signed-in
                // username.
                participant.IsOwnerPlayer = participant.Username == SessionData.AccountModel.Username;
            }

            SelectedActiveCompetition = selectedCompetition;
        }

        private CompletedCompetitionResponse completedCompetitionSelected;
        public CompletedCompetitionResponse SelectedCompletedCompetition
        {
            get
            {
                return completedCompetitionSelected;
            }
            set
            {
                completedCompetitionSelected = value;
                RaisePropertyChanged(() => SelectedCompletedCompetition);
            }
        }

        private CompleteWinner ownerComplete;
        public CompleteWinner OwnerComplete
        {
            get
            {
                return ownerComplete;
            }
            set
            {
                ownerComplete = value;
                RaisePropertyChanged(() => OwnerComplete);
            }
        }

        /// <summary>
        /// Same preparation as SetActiveCompetition, for winners. The display order is always the
        /// number, and the award text is either the description or the currency code and amount.
        /// </summary>
        public void SetCompletedCompetition(CompletedCompetitionResponse selectedCompetition)
        {
            selectedCompetition.Name = selectedCompetition.Name.ToUpper();
            foreach (var winner in selectedCompetition.Winners)
            {
                winner.OrderDisplay = winner.Order.ToString();
                winner.CompetitionDisplayAmount = winner.Chance.ToString(Setting.NumberFormat);
                // When ShowAward is set, the description is shown. Otherwise the text is, for
                // example, "USD 1,250.00", following StaticData.FormatCurrency.
                winner.CompetitionDisplayAward = winner.ShowAward ? winner.Description : $"{winner.CurrencyCode} {winner.WinningAmount.ToString(StaticData.FormatCurrency)}";

                if (winner.Order <= 3)
                {
                    winner.OrderImagePath = $"{CompetitionImagePath}ico_reward_{winner.Order}.png";
                }
                else
                {
                    winner.OrderImagePath = $"{CompetitionImagePath}{"4th.png"}";
                }

                winner.IsOwnerPlayer = winner.Username == SessionData.AccountModel.Username;
            }

            SelectedCompletedCompetition = selectedCompetition;
        }

        private RankingResponse rankingSelected;
        public RankingResponse SelectedRanking
        {
            get
            {
                return rankingSelected;
            }
            set
            {
                rankingSelected = value;
                RaisePropertyChanged(() => SelectedRanking);
            }
        }

        /// <summary>
        /// Prepares ranking rows in place. Orders up to 3 share one ranking icon and turn on the
        /// order image, and the others show only the number.
        /// </summary>
        public void SetSelectedRanking(RankingResponse selectedRanking)
        {
            selectedRanking.Name = selectedRanking.Name.ToUpper();
            foreach (var participant in selectedRanking.Participants)
            {
                participant.OrderDisplay = participant.Order.ToString();
                participant.CompetitionDisplayAmount = participant.Chance.ToString(Setting.NumberFormat);
                participant.IsOwnerPlayer = participant.Username == SessionData.AccountModel.Username;

                if (participant.Order <= 3)
                {
                    participant.OrderImagePath = $"{CompetitionImagePath}ranking.png";
                    participant.IsShowOrderImage = true;
                }
                else
                {
                    participant.OrderDisplay = participant.Order.ToString();
                }
            }

            SelectedRanking = selectedRanking;
        }

        private RankingParticipant ownerRanking;
        public RankingParticipant OwnerRanking
        {
            get
            {
                return ownerRanking;
            }
            set
            {
                ownerRanking = value;
                RaisePropertyChanged(() => OwnerRanking);
            }
        }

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
        private Visibility percentVisibility;
        private string percentDownload;

        #endregion

        /// <summary>
        /// Getter recomputes the value on each read and overwrites the backing field, so a value
        /// assigned through the setter lasts only until the next read.
        /// </summary>
        private bool isShowCurrencyByDefault;
        public bool IsShowCurrencyByDefault
        {
            get
            {
                // True when either the lobby settings or the account turns currency display on.
                // The account flag is read only when the lobby flag is false.
                isShowCurrencyByDefault = SessionData.LOBSetting.IsShowCurrencyByDefault;

                if (!isShowCurrencyByDefault)
                {
                    isShowCurrencyByDefault = SessionData.AccountModel.IsShowCurrencyByDefault;
                }

                return isShowCurrencyByDefault;
            }
            set
            {
                isShowCurrencyByDefault = value;
                RaisePropertyChanged(() => IsShowCurrencyByDefault);
            }
        }

        /// <summary>
        /// Locked when either the lobby settings or the account says so, with the same OR logic as
        /// IsShowCurrencyByDefault.
        /// </summary>
        public bool LockedCurrency
        {
            get
            {
                var lockedCurrency = SessionData.LOBSetting.LockedCurrency;

                if (!lockedCurrency)
                {
                    lockedCurrency = SessionData.AccountModel.LockedCurrency;
                }

                return lockedCurrency;
            }
        }

        /// <summary>
        /// Jackpots are hidden when the account's mapping currency appears in the hide list. The
        /// test is List membership and depends on the list's own equality.
        /// </summary>
        public Visibility ProgressiveJackpotVisibility
        {
            get
            {
                if (SessionData.LOBSetting.HideProgressiveJackpotByCurrency != null && SessionData.LOBSetting.HideProgressiveJackpotByCurrency.Contains(SessionData.AccountModel.MappingCurrency))
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        private string freeBalance;
        public string FreeBalance
        {
            get
            {
                return freeBalance;
            }
            set
            {
                freeBalance = value;
                RaisePropertyChanged(() => FreeBalance);
            }
        }

        /// <summary>
        /// Recomputed from the account on each read. It raises no change, so it reflects the
        /// account only when the view reads it again.
        /// </summary>
        public Visibility FreeBalanceVisibility
        {
            get
            {
                if (!SessionData.AccountModel.HasFreePoint)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        private bool isHighRoller;
        public bool IsHighRoller
        {
            get
            {
                return isHighRoller;
            }
            set
            {
                isHighRoller = value;
                RaisePropertyChanged("IsHighRoller");
            }
        }

        #region Private Instance

        /// <summary>
        /// Generic failure text shared by the password and display-name flows. It differs from the
        /// login messages.
        /// </summary>
        private readonly string ErrorHasOccurred = "An error has occured. Please try again";

        /// <summary>
        /// Each service property asks the service locator on every access. The class keeps no
        /// references of its own, so the registrations decide the lifetimes.
        /// </summary>
        private IAuthenticationService authenticationService
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IAuthenticationService>();
            }
        }

        private IGameDataService gameDataService
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IGameDataService>();
            }
        }

        private IGameAccessService gameAccessService
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IGameAccessService>();
            }
        }

        private IAnnouncementService announcementService
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IAnnouncementService>();
            }
        }

        private ILobbyDataService lobbyDataService
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ILobbyDataService>();
            }
        }
        #endregion
    }
}
