/*
 * Process-wide session state held in static members: account, game list, balance and its formats,
 * window sizes, settings and login data. The members have no synchronisation, except
 * CurrentLoginView, which SetCurrentLoginView and LoginViewExisted guard with objLock. ListOfGames
 * keeps its model's Game pointing at ListGames.
 */
using System;
using System.Collections.Generic;
using Belrevel.Lobby.View;
using Belrevel.Common.Models;

namespace Belrevel.Lobby.Model
{
    public static class SessionData
    {
        public static AccountModel AccountModel { get; set; }
        public static List<GameInfo> ListGames { get; set; }

        private static GameListModel listOfGames = new GameListModel();
        /// <summary>
        /// The game list as the LANTATRA windows read it: its Game is ListGames.
        /// </summary>
        public static GameListModel ListOfGames
        {
            get
            {
                // When ListGames no longer matches the model's Game, for example after ListGames
                // was reassigned, the model is pointed at the current list before it is returned.
                if (listOfGames.Game != ListGames)
                {
                    listOfGames.Game = ListGames;
                }
                return listOfGames;
            }
            set
            {
                // Replaces both the model and ListGames so the two stay in step. A null value
                // throws on value.Game.
                listOfGames = value;
                ListGames = value.Game;
            }
        }

        public static decimal Balance { get; set; }
        public static string BalanceFormat { get; set; }
        public static string PointFormat { get; set; }
        public static bool DoNotShowPopupCountDown { get; set; }
        public static Dictionary<string, string> JackpotDictionary { get; set; }
        public static ScreenMode ScreenMode { get; set; }
        public static bool IsSignOut { get; set; }

        public static System.Drawing.Size WindowMaximumSize { get; set; }
        public static System.Drawing.Size LobbyWindowSize { get; set; }



        public static int PageSize { get; set; }
        public static bool BalanceModify = false;
        public static LOBSettingModel LOBSetting;

        public static GameSetting GameSetting { get; set; }

        /// <summary>
        /// Both tick values are set from local time during type initialization, so they start out
        /// equal.
        /// </summary>
        public static SyncTimeMessage SyncTime = new SyncTimeMessage()
        {
            SeverTime = DateTime.Now.Ticks,
            MarkedTime = DateTime.Now.Ticks
        };

        public static IntPtr PrevWindow = IntPtr.Zero;
        public static LoginData LoginData = null;

        public static object objLock = new object();
        public static ILoginView CurrentLoginView;

        public static void SetCurrentLoginView(ILoginView loginview)
        {
            lock (objLock)
            {
                CurrentLoginView = loginview;
            }
        }

        public static bool LoginViewExisted
        {
            get
            {
                lock (objLock)
                {
                    return CurrentLoginView != null;
                }
            }
        }

        public static LobbySettingResponse LobbySetting { get; set; }
    }

    public class LoginData
    {
        public String UserName;
        public String Password;
    }
}
