/*
 * Saves a password using a session code and a token.
 */
using Daltetec.Contract.Models;

namespace Belrevel.Lobby.Core.Store.Person
{
    public interface IPersonService
    {
        SavePasswordStatus SavePassword(string ocode, string token, SavePasswordRequest passwordRequest);
    }
}
