/*
 * Shows a tab's items as tappable tiles, lets the user pick one, and sends a vote for it,
 * remembering the chosen item id for each tab in Preferences. The TabDto constructor sets labels
 * and binding. InitPage must then run to build Items, optionally led by an ad tile, and to
 * highlight the remembered choice. ItemSelected keeps at most one highlighted tile in _selected.
 * Vote uses that tile to withdraw the previous vote and cast the new one, with GetVotedForId
 * supplying the remembered id, where -1 means none.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CALBEVEX.Mobile.Data;
using CALBEVEX.Mobile.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALBEVEX.Mobile.Pages
{
    public partial class InteractivePage : BaseContentPage
    {
        public string ButtonText { get; set; }
        public bool IsFirstTileInteractive { get; set; }
        public ObservableCollection<InteractiveDto> Items { get; } = new ObservableCollection<InteractiveDto>();
        public Command ListenCommand { get; private set; }

        /// <summary>
        /// The highlighted tile, or null. Its background is toggled on when it becomes selected and
        /// toggled off when it is cleared or replaced.
        /// </summary>
        private InteractiveDto _selected;

        private readonly TabDto _tab;
        private readonly IToastService _toastService;

        public InteractivePage()
        {
        }

        public InteractivePage(TabDto tab)
        {
            Title = tab.Name;
            IconImageSource = tab.SupportedIconOrDefault();
            ButtonText = !string.IsNullOrEmpty(tab.ButtonText) ? tab.ButtonText : "GLASAJ";
            // A tab that leaves this unset gets an interactive first tile.
            IsFirstTileInteractive = tab.IsFirstTileInteractive ?? true;

            // The XAML binds to this page's own properties, such as ButtonText and Items.
            BindingContext = this;
            _tab = tab;

            _toastService = DependencyService.Get<IToastService>();
        }

        public override void InitPage()
        {
            InitializeComponent();

            // The ad tile goes first, which is why ItemSelected looks for the first non-ad tile
            // rather than index 0.
            if (_tab.HasAd)
            {
                Items.Add(new InteractiveDto { IsAd = true, Url = $"https://content.example/api/TabControllerApi/ad/{_tab.Id}" });
            }

            var votedForId = GetVotedForId();

            foreach (var item in _tab.Items)
            {
                var dto = new InteractiveDto
                {
                    Id = item.Id,
                    Title = item.Title,
                    Url = item.Url
                };

                // Restores the highlight from an earlier vote. With nothing stored, -1 is
                // compared, so only an item whose Id is -1 could match.
                if(dto.Id == votedForId)
                {
                    dto.ToggleBackgroundColor();
                    _selected = dto;
                }

                Items.Add(dto);
            }

            ElementToHide = StreamList;
            PageMainGrid = MainGrid;
        }

        async void ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // When the first tile is not interactive, taps on the first non-ad tile are ignored.
            // With an ad at index 0, that is the tile at index 1.
            if (e.SelectedItem == null || (!IsFirstTileInteractive && e.SelectedItem == Items.FirstOrDefault(x => !x.IsAd)))
            {
                return;
            }


            if (e.SelectedItem is InteractiveDto tile)
            {
                if (tile.IsAd)
                {
                    if (!string.IsNullOrEmpty(_tab.AdLink) && await Launcher.CanOpenAsync(_tab.AdLink))
                    {
                        await Launcher.OpenAsync(_tab.AdLink);
                    }
                    ((ListView)sender).SelectedItem = null;
                    return;
                }

                // The old highlight is removed first, so tapping the highlighted tile again clears
                // the choice, and tapping another tile moves the highlight to it.
                _selected?.ToggleBackgroundColor();

                if (_selected == tile)
                {
                    _selected = null;
                }
                else
                {
                    tile.ToggleBackgroundColor();
                    _selected = tile;
                }
            }


            ((ListView)sender).SelectedItem = null;
        }

        async void Vote(object sender, EventArgs args)
        {

            if (_selected == null)
            {
                _toastService.ShortToast("Morate izabrati za koga glasate!");
                return;
            }

            var votedForId = GetVotedForId();

            // Repeating the remembered vote sends no request.
            if(_selected.Id == votedForId)
            {
                _toastService.ShortToast("Već ste glasali za izabranu stavku!");
                return;
            }

            var button = (Button)sender;
            // Disabling the button blocks a second vote while the requests are pending. The
            // finally block re-enables it and restores its label whether or not they succeed.
            button.IsEnabled = false;
            button.Text = "SLANJE...";
            var tabId = _tab.Id;

            try
            {
                // Withdraws the previous vote before casting the new one. With no earlier vote
                // this sends itemId=-1. Once withdrawn, the old vote is no longer remembered.
                await WebService.GetAsync<object>($"https://content.example/api/InteractiveControllerApi/vote/3?isVotedFor=false&itemId={votedForId}");
                Preferences.Set($"VOTED_FOR{tabId}", -1);
                await WebService.GetAsync<object>($"https://content.example/api/InteractiveControllerApi/vote/3?isVotedFor=true&itemId={_selected.Id}");
                _toastService.ShortToast("Vaš glas je zabeležen!");

                // Stored only after both requests succeed, so a failed withdrawal leaves the old
                // choice as the remembered vote.
                Preferences.Set($"VOTED_FOR{tabId}", _selected.Id);
            }
            catch(Exception)
            {
                Console.WriteLine("You are using older version of API.");
                _toastService.ShortToast("Slanje nije uspelo, pokušajte ponovo.");
            }
            finally
            {
                button.IsEnabled = true;
                button.Text = ButtonText;
            }
        }


        /// <summary>
        /// Reads the id stored under VOTED_FOR followed by the tab id, falling back to -1 when the
        /// key is absent. For example, tab 7 uses the key VOTED_FOR7.
        /// </summary>
        private int GetVotedForId()
        {
            var key = $"VOTED_FOR{_tab.Id}";
            return Preferences.ContainsKey(key)
                ? Preferences.Get(key, -1)
                : -1;
        }
    }
}
