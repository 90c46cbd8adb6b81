/*
 * Tab list item playable through IPlayable: AudioUrl passes Url through, and ImageUrl starts as an
 * empty string rather than null.
 */
namespace CALBEVEX.Mobile.Data
{
    public class TabItemDto : IPlayable
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public int Ordinal { get; set; }
        public string ImageUrl { get; set; } = string.Empty;

        public string Url { get; set; }

        public string AudioUrl => Url;
        public string HistoryUrl { get; set; }
    }
}
