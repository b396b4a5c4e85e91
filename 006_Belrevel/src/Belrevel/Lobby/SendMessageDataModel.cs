/*
 * Defines a message envelope with a type name and arbitrary data, plus string constants naming
 * redirect actions and browser kinds. Each constant's value matches its field name, except
 * FreeRound, which holds "FreeRounds".
 */
namespace Belrevel.Lobby
{
    class SendMessageDataModel
    {
        public string type { get; set; }

        public object data { get; set; }
    }

    static class RedirectAction
    {
        internal static string OpenGame = "OpenGame";
        internal static string ClaimedMiniGame = "ClaimedMiniGame";
        internal static string ClosePrize = "ClosePrize";
    }

    internal static class BrowserName
    {
        internal static string SlotGame = "SlotGame";
        internal static string LiveCasino = "LiveCasino";
        internal static string Prize = "Prize";
        internal static string MiniGame = "MiniGame";
        internal static string FreeRound = "FreeRounds";
    }

}
