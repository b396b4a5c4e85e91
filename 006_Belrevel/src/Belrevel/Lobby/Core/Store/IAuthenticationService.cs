/*
 * Signs users in to the lobby, signs them out by session code and reports a user's authentication
 * status.
 */
using Daltetec.Contract.Models;
using Belrevel.Lobby.Model;

namespace Belrevel.Lobby.Core.Store
{
    public interface IAuthenticationService
    {
        AccountModel LobbySignIn(string userName, string passWord, string type = null, string data = null);
        void SignOut(string ocode);
        void SendAuthenticationStatus(string userName, string status);
    }
}
