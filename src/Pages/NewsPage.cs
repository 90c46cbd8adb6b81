/*
 * Lists a tab's news items, with an optional ad entry first, and reacts to a tapped item by
 * opening the ad link, opening the item's URL outside the app, or showing its text and image in an
 * in-page popup. IsModalOpened tracks the popup so the back button closes it before leaving. Items
 * appear only after InitPage runs.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using CALBEVEX.Mobile.Data;
namespace CALBEVEX.Mobile.Pages {
    public partial class NewsPage : CALBEVEX.Mobile.Pages.BaseContentPage, CALBEVEX.Mobile.Helpers.IBack {
        private readonly TabDto _tab;

        public bool IsModalOpened { get; set; }

        public ObservableCollection<NewsDto> News { get; } = new ObservableCollection<NewsDto>();

        public NewsPage(TabDto tab) {
            BindingContext = this;
            Title = tab.Name;
            IconImageSource = tab.SupportedIconOrDefault();
            _tab = tab;
        }

        /// <summary>
        /// The ad entry goes in at index 0 before the items are appended, so it always heads the
        /// list.
        /// </summary>
        public override void InitPage() {
            InitializeComponent();
            if (_tab.HasAd) {
                News.Insert(0, new NewsDto { IsAd = true, Url = string.Format("https://ads.example/api/TabControllerApi/ad/{0}", _tab.Id) });
            }
            foreach (var item in _tab.Items) {
                News.Add(new NewsDto { Id = item.Id, Title = item.Title, Content = item.Description, Url = item.Url });
            }
            ElementToHide = NewsContainer;
            PageMainGrid = MainGrid;
        }

        /// <summary>
        /// Clearing SelectedItem at the end lets the same row be tapped again, and raises this
        /// handler again with null, which the first check ignores.
        /// </summary>
        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e) {
            if (e.SelectedItem == null) {
                return;
            }
            var news = e.SelectedItem as NewsDto;
            if (news.IsAd) {
                if (!string.IsNullOrEmpty(_tab.AdLink)) {
                    Device.OpenUri(new Uri(_tab.AdLink));
                }
                (sender as ListView).SelectedItem = null;
                return;
            }
            // Items without a URL open in the popup. Its scroll position is reset so a previous
            // item's position doesn't carry over.
            if (string.IsNullOrEmpty(news.Url)) {
                PopupContent.Text = news.Content;
                PopupImage.Source = new UriImageSource { Uri = new Uri(news.ImageUrl), CachingEnabled = App.IsCachingEnabled };
                await PopupScrollView.ScrollToAsync(0, 0, false);
                ModalPopup.IsVisible = true;
                IsModalOpened = true;
            } else {
                // YouTube links first stop the app's player, because playback continues in the
                // opened link.
                if (Regex.IsMatch(news.Url, ".*youtube.*") || Regex.IsMatch(news.Url, ".*youtu\\.be.*")) {
                    App.PlayerManager.StopPlayer();
                }
                Device.OpenUri(new Uri(news.Url));
            }
            (sender as ListView).SelectedItem = null;
        }

        public void CloseModal() {
            ModalPopup.IsVisible = false;
            IsModalOpened = false;
        }

        private void ZATVORI_Clicked(object sender, EventArgs e) {
            CloseModal();
        }

        /// <summary>
        /// Returns true only when a popup was open and got closed, so the back press goes no
        /// further.
        /// </summary>
        public bool OnBackButtonPressed() {
            if (IsModalOpened) {
                CloseModal();
                return true;
            }
            return false;
        }
    }
}
