/*
 * Defines sign-in by user name and password, reporting the outcome through a callback.
 */
using System;
using Daltetec.Contract.Models;

namespace Daltetec.Contract.Interface
{
    public interface ILogin
    {
        void SignIn(string userName, string password, Action<LoginResult> finishCallback);
    }
}
