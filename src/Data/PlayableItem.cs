/*
 * Plain IPlayable holder whose five values are all set directly; none is derived from another.
 */
namespace CALBEVEX.Mobile.Data
{
    public class PlayableItem : IPlayable
    {
        public string AudioUrl { get; set; }
        public string Title { get; set; }

        public string Description { get; set; }
        public string ImageUrl { get; set; }

        public string HistoryUrl { get; set; }
    }
}
