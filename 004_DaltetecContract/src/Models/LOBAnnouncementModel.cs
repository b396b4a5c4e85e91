namespace Daltetec.Contract.Models
{
    /// <summary>
    /// A lobby announcement; Content is the link of the image the lobby caches and shows.
    /// </summary>
    public class LOBAnnouncementModel
    {
        public string Content { get; set; }
    }
}
