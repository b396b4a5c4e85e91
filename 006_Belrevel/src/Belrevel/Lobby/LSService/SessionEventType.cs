/*
 * Holds string constants that name session events: None, sign-in, sign-off, timeout, re-sign-in,
 * sign-off reason, suspension and disabling.
 */
namespace Belrevel.Lobby.LSService
{
    public static class SessionEventType
    {
        /// <summary>
        /// Each constant's value is spelled exactly like its field name.
        /// </summary>
        public const string None = "None";
        public const string SignIn = "SignIn";
        public const string SignOff = "SignOff";
        public const string Timeout = "Timeout";
        public const string ReSignedIn = "ReSignedIn";
        public const string SignOffReason ="SignOffReason";
        public const string Suspended = "Suspended";
        public const string Disabled = "Disabled";

    }
}
