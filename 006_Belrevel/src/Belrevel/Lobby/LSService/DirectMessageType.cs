/*
 * Holds string constants that name the kinds of direct message; each value is the same as its
 * field name, except for MiniGameAction.
 */
namespace Belrevel.Lobby.LSService
{
    public static class DirectMessageType
    {
        public const string PointAction = "PointAction";
        public const string SessionEventAction = "SessionEventAction";
        public const string PrizeAction = "PrizeAction";
        /// <summary>
        /// The value is "MiniGame", not the field name.
        /// </summary>
        public const string MiniGameAction = "MiniGame";
        public const string FreeRounds = "FreeRounds";
    }
}
