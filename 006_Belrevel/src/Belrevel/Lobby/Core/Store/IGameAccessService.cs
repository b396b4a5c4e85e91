/*
 * Account actions tied to a session code: getting game access, changing the display name or
 * password, reading the balance and transferring credit.
 */
using Daltetec.Contract.Models;
using Belrevel.Lobby.Model;

namespace Belrevel.Lobby.Core.Store
{
    public interface IGameAccessService
    {
        GameAccess GetGameAccess(string ocode, bool desktop = false, bool lobby = false, string validateKey = null);
        /// <summary>
        /// Each of these write operations takes a signature alongside its request.
        /// </summary>
        void ChangeDisplayName(string ocode, DisplayNameRequest displayNameRequest, string signature);
        SavePasswordStatus SavePassword(string ocode, SavePasswordRequest passwordRequest, string signature);
        long GetCurrentBalance(string sessionOCode);
        decimal TransferCredit(string sessionOCode, MemberTransferRequest transferRequest, string signature);
    }
}
