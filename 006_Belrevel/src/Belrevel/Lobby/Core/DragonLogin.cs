/*
 * Signs a lobby user in through the service located at runtime, then decrypts the game-data URL
 * and error-reporting token with a session-derived key. It also tags the data URL with the session
 * code and stores the account in SessionData. Any exception's message is passed to the callback.
 */
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;
using Encryptions = extractor.EncryptionUtilities;
using Daltetec.Common.Logging;
using Daltetec.Contract.Interface;
using Daltetec.Contract.Models;
using Belrevel.Lobby.Core.Store;
using Belrevel.Lobby.Model;
using System;
using System.Linq;
using System.Text;


namespace Belrevel.Lobby.Core
{
    public class DragonLogin : ILogin
    {
        public void SignIn(string userName, string password, Action<LoginResult> finishCallback)
        {
            LoginResult result =   new LoginResult();
            try
            {
                IAuthenticationService authenService = ServiceLocator.Current.GetInstance<IAuthenticationService>();
                AccountModel account = authenService.LobbySignIn(userName, password, Setting.Publisher, null);
                // The key is the lowercased user name and the session code joined by a colon, e.g.
                // "Alice" with code "X1" gives "alice:X1".
                string encryptionKey = string.Format("{0}:{1}", account.Username.ToLower(), account.SessionOCode);
                account.GameDataUrl = Encoding.UTF8.GetString(Encryptions.Decrypt(encryptionKey, account.SessionHash, account.GameDataUrl));
                // Uses "&" when the URL already has a query string, otherwise "?".
                account.DataURL = account.DataURL + (account.DataURL.Contains("?") ? "&" : "?") + "sessionOCode=" + account.SessionOCode;
                account.RollbarGameToken = Encoding.UTF8.GetString(Encryptions.Decrypt(encryptionKey, account.SessionHash, account.RollbarGameToken));
                SessionData.AccountModel = account;
            }
            catch (Exception ex)
            {
                result.Error = ex.Message;
                if (finishCallback != null)
                    finishCallback(result);
            }
        }
    }
}
