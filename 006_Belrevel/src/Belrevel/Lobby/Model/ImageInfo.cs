/*
 * Describes an image by name, URL, path, and integer width and height.
 */
namespace Belrevel.Lobby.Model
{
    public class ImageInfo
    {
        public string ImageName { get; set; }
        public string ImageUrl { get; set; }
        public string ImagePath { get; set; }

        public int Width { get; set; }
        public int Height { get; set; }
    }
}
