/*
 * Playlist entry used in ad-capable lists and for playback; the image and sample addresses are
 * derived from Id, and AudioUrl plays the sample.
 */
using System.ComponentModel;

namespace CALBEVEX.Mobile.Data
{
    public class PlaylistDto : IAd ,IPlayable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public int Id { get; set; }

        public string Description { get; set; }

        public string Ordinal { get; set; }

        public string ImageUrl => $"https://alvabex.example/api/TabControllerApi/playlist/image/{Id}";

        public string Mp3Url => $"https://alvabex.example/api/TabControllerApi/playlist/sample/{Id}";

        public bool IsAd { get; set; }

        public string Title { get; set; }

        public string Url { get; set; }

        private string _likeIcon;
        /// <summary>
        /// Only LikeIcon raises PropertyChanged, so it is the one property whose changes reach
        /// bound views at once; changes to the others are not announced.
        /// </summary>
        public string LikeIcon
        {
            get => _likeIcon;
            set
            {
                _likeIcon = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LikeIcon)));
            }
        }

        public string AudioUrl => Mp3Url;
        public string HistoryUrl { get; set; }
    }
}
