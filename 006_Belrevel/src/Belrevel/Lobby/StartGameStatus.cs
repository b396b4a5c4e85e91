/*
 * Outcome codes for an attempt to start a game.
 */
namespace Belrevel.Lobby
{
    public enum StartGameStatus
    {
        StartGameFailed = 0,
        MaximumProcess = 1,
        Success = 2,
        WrongPath = 3,
    }
}
