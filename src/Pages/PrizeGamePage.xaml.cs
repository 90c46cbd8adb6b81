/*
 * A tab page where the listener enters the prize game. It shows the game's name and banner once
 * the one-time announcement arrives, and it posts a form entry to the entry endpoint. Either the
 * subscription or InitPage calls ShowPrizeGame, depending on which runs second.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using CALBEVEX.Mobile.Data;
using CALBEVEX.Mobile.Helpers;
using CALBEVEX.Mobile.Services;
using Xamarin.Forms;

namespace CALBEVEX.Mobile.Pages
{
    public partial class PrizeGamePage : BaseContentPage
    {
        const string EntryUrl = "https://content.example/api/PrizeGameControllerApi/entry";

        private readonly TabDto _tab;
        private readonly IToastService _toastService;
        private PrizeGameDto _prizeGame;

        public PrizeGamePage(TabDto tab)
        {
            Title = tab.Name;
            IconImageSource = tab.SupportedIconOrDefault();
            _tab = tab;
            _toastService = DependencyService.Get<IToastService>();

            // The banner is announced once, when the app has loaded, so it is kept until the page is built.
            MessagingCenter.Subscribe<ShowPrizeGameBannerMessage>(this, ShowPrizeGameBannerMessage.MESSAGE, (message) =>
            {
                _prizeGame = message.PrizeGame;
                // PageMainGrid is set only at the end of InitPage, so null means the XAML controls
                // do not exist yet.
                if (PageMainGrid != null)
                    ShowPrizeGame();
            });
        }

        public override void InitPage()
        {
            InitializeComponent();

            if (_prizeGame != null)
                ShowPrizeGame();

            ElementToHide = EntryForm;
            PageMainGrid = MainGrid;
        }

        void ShowPrizeGame()
        {
            NameLabel.Text = _prizeGame.Name;
            if (_prizeGame.BannerImage != null)
                BannerImage.Source = ImageSource.FromStream(() => new MemoryStream(_prizeGame.BannerImage));
        }

        async void Send(object sender, EventArgs args)
        {
            // PrizeGameId comes from the tab's Id, not from _prizeGame, so an entry can be sent
            // before any announcement has arrived.
            var entry = new PrizeGameEntryDto
            {
                FullName = FullNameEntry.Text,
                Age = AgeEntry.Text,
                Location = LocationEntry.Text,
                PhoneNumber = PhoneNumberEntry.Text,
                SentAt = DateTime.Now,
                PrizeGameId = _tab.Id,
                ApplicationId = Constants.APPLICATION_ID
            };

            // All four fields need text other than whitespace; Age goes out as the text typed.
            if (new[] { entry.FullName, entry.Age, entry.Location, entry.PhoneNumber }.Any(string.IsNullOrWhiteSpace))
            {
                _toastService.ShortToast("Morate popuniti sva polja!");
                return;
            }

            try
            {
                await WebService.PostAsync(EntryUrl, entry);
                _toastService.ShortToast("Vaša prijava je poslata!");
            }
            catch (HttpRequestException)
            {
                // PostAsync throws HttpRequestException both for network errors and for status
                // codes that are not success, so both give this toast; the fields are not cleared
                // on failure or on success.
                _toastService.ShortToast("Slanje nije uspelo, pokušajte ponovo.");
            }
        }
    }
}
