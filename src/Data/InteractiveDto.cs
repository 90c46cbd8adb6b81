/*
 * Holds one interactive list entry and flips its highlight color on request, raising
 * PropertyChanged so bound views redraw.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CALBEVEX.Mobile.Data
{
    public class InteractiveDto : IAd, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Title { get; set; }

        public int Id { get; set; }

        /// <summary>
        /// Built from Id on every read, so changing Id changes the address without any change
        /// notification.
        /// </summary>
        public string ImageUrl => $"https://content.example/api/TabControllerApi/interactive/{Id}";

        public string Url { get; set; }

        public bool IsAd { get; set; }

        private string _backgroundColor = "#FFF";
        /// <summary>
        /// Setting this directly raises no event; only ToggleBackgroundColor notifies.
        /// </summary>
        public string SelectedItemColor
        {
            get => _backgroundColor;
            set => _backgroundColor = value;
        }

        public void ToggleBackgroundColor()
        {
            // Any value other than #89419A, including the starting #FFF, becomes #89419A, so two
            // calls restore #FFF.
            SelectedItemColor = _backgroundColor == "#89419A" ? "#FFF" : "#89419A";

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedItemColor)));
        }
    }
}
