/*
 * A view contract for changing two promo images and their fade time, which is passed as a string.
 */
namespace Belrevel.Lobby.View
{
    public interface IMainView
    {
        void ChangeFirstPromoteImage(string image);
        void ChangeSecondPromoteImage(string image);
        void ChangePromoImageFadeTime(string time);
    }
}
