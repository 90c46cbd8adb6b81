/*
 * News entry whose ImageUrl is computed from Id on each read, so it needs no stored value and
 * follows any change to Id.
 */
namespace CALBEVEX.Mobile.Data
{

    public class NewsDto : IAd
    {
        public string Title { get; set; }

        public string Content { get; set; }

        public int Id { get; set; }

        public string Url { get; set; }

        public string ImageUrl => $"https://alvabex.example/api/TabControllerApi/news/image/{Id}";

        public bool IsAd { get; set; }
    }
}
