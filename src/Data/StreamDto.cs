/*
 * Stream entry: AudioUrl and UrlParsed both hand back Url unchanged, and ImageUrl is built from Id
 * on each read.
 */
namespace CALBEVEX.Mobile.Data
{
    public class StreamDto : IAd, IPlayable
    {
        public string Title { get; set; }

        public string Description { get; set; }

        public int Id { get; set; }

        public string Url { get; set; }

        public string ImageUrl => $"https://alvabex.example/api/TabControllerApi/stream/image/{Id}";

        public string UrlParsed => Url;

        public bool IsAd { get; set; }

        public string AudioUrl => Url;
        public string HistoryUrl { get; set; }
    }
}   
