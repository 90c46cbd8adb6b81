/*
 * Shows a tab's streams as a tappable list. The constructor stores the tab and sets the page title
 * and icon. InitPage then fills the bound Streams collection with an optional ad row followed by
 * one row per tab item. Selecting a row either opens the tab's ad link or passes the stream to
 * App.PlayerManager.
 */
using CALBEVEX.Mobile.Data;
using System;

using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace CALBEVEX.Mobile.Pages
{
    public partial class ListViewPage : BaseContentPage
    {
        private readonly TabDto _tab;
        public Command ListenCommand { get; private set; }
        public ObservableCollection<StreamDto> Streams { get; } = new ObservableCollection<StreamDto>();

        public ListViewPage()
        {

        }

        public ListViewPage(TabDto tab)
        {
            Title = tab.Name;
            IconImageSource = tab.SupportedIconOrDefault();

            // The page is its own binding context, so XAML bindings read page members such as
            // Streams.
            BindingContext = this;

            // InitPage reads this field to build the list.
            _tab = tab;
        }

        public override void InitPage()
        {
            InitializeComponent();

            if(_tab.HasAd)//dodavanje reklame ako postoji
            {
                // The ad row is added before the items, so it sits at the top of the list.
                Streams.Add(new StreamDto
                {
                    IsAd = true,
                    Url = $"https://radio-api.example/api/TabControllerApi/ad/{_tab.Id}"
                });
            }

            foreach (var tabItem in _tab.Items)//lista za dodavanje streama
            {
                Streams.Add(new StreamDto
                {
                    Id = tabItem.Id,
                    Title = tabItem.Title,
                    Description = tabItem.Description,
                    Url = tabItem.Url,
                    HistoryUrl=tabItem.HistoryUrl
                });
            }

            // Set after InitializeComponent, because StreamList and MainGrid only exist once the
            // XAML has loaded.
            ElementToHide = StreamList;
            PageMainGrid = MainGrid;
        }
        private async void ItemSelected(object sender, SelectedItemChangedEventArgs e)//izdelektovanje stavke iz liste
        {
            // Clearing SelectedItem below raises this event again with null, and this return ends
            // that second call.
            if (e.SelectedItem == null) return;

            if (e.SelectedItem is StreamDto streamDto)
            {
                if (streamDto.IsAd)
                {
                    if (!string.IsNullOrEmpty(_tab.AdLink))
                        Device.OpenUri(new Uri(_tab.AdLink));
                    (sender as ListView).SelectedItem = null;
                    return;
                }
                else
                {
                    // Rows without a Url do nothing, but they are still deselected so they can be
                    // tapped again.
                    if (!string.IsNullOrEmpty(streamDto.Url))
                    {
                        App.PlayerManager.PlayOrStop(streamDto);
                    }
                   
                }
                (sender as ListView).SelectedItem = null;
            }
        }
    }
}
