/*
 * An enum of prize data kinds; Competition is set to zero, so it is the enum's default value.
 */
namespace Belrevel.Lobby.Model
{
    public enum PrizeDataType
    {
        Competition = 0,
    }
}
