/*
 * Drives each page of the running app as a user would, by selecting list rows, sending button
 * clicks and firing tap gestures. Each test then checks the outcome in the page's views, the
 * toasts shown, the URIs opened, the stored preferences and what the loopback content server
 * recorded. Toasts, server entries and votes build up over the run, so tests take counts just
 * before an action and compare against them. Some tests also choose items from the state that
 * earlier steps left behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Widget;
using CALBEVEX.Mobile.Data;
using CALBEVEX.Mobile.Helpers;
using CALBEVEX.Mobile.Pages;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static CALBEVEX.Mobile.Tests.AppFixture;

namespace CALBEVEX.Mobile.Tests
{
    [Collection("App")]
    public class PageTests
    {
        readonly AppFixture _app;

        public PageTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// Goes through IButtonController so the button's click handling runs as it does on a real
        /// press.
        /// </summary>
        static void Click(Button button) => ((IButtonController)button).SendClicked();

        /// <summary>
        /// Pass in the toast count taken before the action. This waits until a newer toast arrives
        /// and returns the newest one; for example, with count 3 it returns once a fourth toast is
        /// shown.
        /// </summary>
        static string LastToastAfter(int count)
        {
            Eventually(() => Toast.Shown.Count > count, "a toast shows");
            return Toast.Shown.Last();
        }

        [Fact]
        public void News_TextOpensThePopupZatvoriClosesAUrlOpensAYouTubeLinkStopsThePlayerAndTheAdOpensAdLink()
        {
            var page = _app.Show<NewsPage>();
            var list = page.FindByName<ListView>("NewsContainer");
            var popup = page.FindByName<Frame>("ModalPopup");

            // Selecting this news item opens the in-page popup instead of a link.
            list.SelectedItem = page.News[1];
            Eventually(() => popup.IsVisible, "the popup opens");
            Assert.Equal("Od ponedeljka slušajte novu jutarnju emisiju.", page.FindByName<Label>("PopupContent").Text);
            Click(Descendants(popup).OfType<Button>().Single(button => button.Text == "ZATVORI"));
            Assert.False(popup.IsVisible);

            // A stream is started first so the next two selections can show which links end
            // playback: the plain URL leaves the service running, and the YouTube link stops it.
            _app.TapStream(1);
            Eventually(() => Service != null, "the stream plays");
            _app.Show<NewsPage>();
            list.SelectedItem = page.News[3];
            Assert.Equal("https://content.example/vesti/3", Forms.OpenedUris.Last());
            Assert.NotNull(Service);
            list.SelectedItem = page.News[2];
            Assert.Equal("https://www.youtube.com/watch?v=prvi-radio", Forms.OpenedUris.Last());
            Eventually(() => Service == null && !_app.Bar.IsVisible, "a YouTube link stops the player");

            // The first news row is the ad, and selecting it opens the ad's link.
            list.SelectedItem = page.News[0];
            Assert.Equal("https://content.example/reklama/2", Forms.OpenedUris.Last());
        }

        [Fact]
        public void Playlist_ARowPlaysItsSampleAndAgainStopsAndTheHeartTogglesAndIsKept()
        {
            var page = _app.Show<PlaylistPage>();
            var list = page.FindByName<ListView>("PlaylistContainer");

            // Selecting the same row a second time stops the sample rather than restarting it.
            list.SelectedItem = page.Playlists[0];
            Eventually(() => Notification?.Title == "Leto u gradu" && _app.Bar.IsVisible, "the sample plays");
            list.SelectedItem = page.Playlists[0];
            Eventually(() => Service == null && !_app.Bar.IsVisible, "the same row stops it");

            // The heart is the only Image in the first row's template that carries a gesture
            // recognizer.
            var heart = Descendants(list.TemplatedItems[0]).OfType<Image>().Single(image => image.GestureRecognizers.Any());
            Assert.Equal("noLike.png", ((FileImageSource)heart.Source).File);
            Tap(heart);
            Eventually(() => ((FileImageSource)heart.Source).File == "like.png", "the heart fills");
            // Likes is stored as a JSON array of item ids held as strings, so one tap on the first
            // item gives ["1"].
            Assert.Equal(new[] { "1" }, JArray.Parse(Preferences.Get("Likes", "[]")).Select(id => (string)id));

            // A fresh PlaylistPage built from a TabDto stands in for the page after a restart.
            // InitPage reads Likes back, so item 1 shows like.png and item 2 shows noLike.png.
            var nextLaunch = new PlaylistPage(new TabDto { Items = new List<TabItemDto> { new TabItemDto { Id = 1 }, new TabItemDto { Id = 2 } } });
            nextLaunch.InitPage();
            Assert.Equal(new[] { "like.png", "noLike.png" }, nextLaunch.Playlists.Select(item => item.LikeIcon));

            Tap(heart);
            Eventually(() => ((FileImageSource)heart.Source).File == "noLike.png", "the heart empties");
            Assert.Empty(JArray.Parse(Preferences.Get("Likes", "[]")));
        }

        [Fact]
        public void Voting_ATapHighlightsOneTileAndTheVoteIsSentRememberedAndNotRepeated()
        {
            var page = _app.Show<InteractivePage>();
            var list = page.FindByName<ListView>("StreamList");
            var button = page.FindByName<Button>("VoteButton");
            var tiles = page.Items;
            // The count is taken before the click so LastToastAfter returns only the toast that
            // this click caused.
            var toasts = Toast.Shown.Count;

            // With no tile chosen, the click only shows a toast.
            Click(button);
            Assert.Equal("Morate izabrati za koga glasate!", LastToastAfter(toasts));

            list.SelectedItem = tiles[1];
            Assert.Equal("#FFF", tiles[1].SelectedItemColor);
            // A second selection of the same tile clears its highlight, and selecting another tile
            // moves the highlight there, so only tiles[3] ends up highlighted (#89419A).
            list.SelectedItem = tiles[2];
            list.SelectedItem = tiles[2];
            Assert.Equal("#FFF", tiles[2].SelectedItemColor);
            list.SelectedItem = tiles[2];
            list.SelectedItem = tiles[3];
            Assert.Equal(new[] { "#FFF", "#89419A" }, new[] { tiles[2], tiles[3] }.Select(tile => tile.SelectedItemColor));

            toasts = Toast.Shown.Count;
            Click(button);
            Assert.Equal("Vaš glas je zabeležen!", LastToastAfter(toasts));
            Eventually(() => button.Text == "GLASAJ ZA PESMU", "the button comes back");
            Assert.Equal(1, _app.Server.Votes[3]);
            // VOTED_FOR4 keeps, for the tab with id 4, the id of the item that was voted for; here
            // that is 3.
            Assert.Equal(3, Preferences.Get("VOTED_FOR4", -1));

            toasts = Toast.Shown.Count;
            Click(button);
            // Voting again for the stored item is refused with a toast and is not sent to the
            // server.
            Assert.Equal("Već ste glasali za izabranu stavku!", LastToastAfter(toasts));

            list.SelectedItem = tiles[2];
            toasts = Toast.Shown.Count;
            Click(button);
            Assert.Equal("Vaš glas je zabeležen!", LastToastAfter(toasts));
            Eventually(() => button.Text == "GLASAJ ZA PESMU", "the button comes back");
            // Switching the vote to item 2 also withdraws the one for item 3, so the counts go
            // from (1, 0) to (0, 1).
            Assert.Equal((0, 1), (_app.Server.Votes[3], _app.Server.Votes[2]));

            // A new page for tab 4 reads VOTED_FOR4, which now holds 2, so item 2 starts
            // highlighted and item 3 does not.
            var nextLaunch = new InteractivePage(new TabDto { Id = 4, Items = new List<TabItemDto> { new TabItemDto { Id = 2 }, new TabItemDto { Id = 3 } } });
            nextLaunch.InitPage();
            Assert.Equal(new[] { "#89419A", "#FFF" }, nextLaunch.Items.Select(tile => tile.SelectedItemColor));

            // tiles[0] is the ad tile, and selecting it opens the ad link instead of choosing a
            // vote.
            list.SelectedItem = tiles[0];
            Assert.Equal("https://content.example/reklama/4", Forms.OpenedUris.Last());
        }

        [Fact]
        public void Voting_WithTheApiDownTheButtonComesBackAndTheOldVoteStays()
        {
            var page = _app.Show<InteractivePage>();
            var button = page.FindByName<Button>("VoteButton");
            var before = Preferences.Get("VOTED_FOR4", -1);
            // Picks a tile that is neither the stored vote nor already highlighted, so the click
            // would send a new vote.
            var candidate = page.Items.Skip(2).First(tile => tile.Id != before && tile.SelectedItemColor == "#FFF");
            page.FindByName<ListView>("StreamList").SelectedItem = candidate;
            var api = Environment.GetEnvironmentVariable("CALBEVEX_API");
            try
            {
                // A fresh free port has nothing listening on it, so the vote request fails.
                Environment.SetEnvironmentVariable("CALBEVEX_API", $"http://127.0.0.1:{FreePort()}");
                Click(button);
                Eventually(() => button.IsEnabled && button.Text == "GLASAJ ZA PESMU", "the button comes back");
            }
            finally
            {
                // The address is restored in finally so later tests still reach the server even if
                // the wait times out.
                Environment.SetEnvironmentVariable("CALBEVEX_API", api);
            }
            // The failed request leaves the previously stored vote unchanged.
            Assert.Equal(before, Preferences.Get("VOTED_FOR4", -1));
            // Selecting the candidate again clears its highlight, leaving the page as it was
            // found.
            page.FindByName<ListView>("StreamList").SelectedItem = candidate;
        }

        [Fact]
        public void PrizeGame_ShowsTheBannerAndNameAndAFullEntryReachesTheApi()
        {
            var page = _app.Show<PrizeGamePage>();
            Assert.Equal("Nagradna igra: dve karte za koncert", page.FindByName<Label>("NameLabel").Text);
            Assert.IsType<StreamImageSource>(page.FindByName<Image>("BannerImage").Source);

            page.FindByName<Entry>("FullNameEntry").Text = "Ana Anić";
            page.FindByName<Entry>("AgeEntry").Text = "30";
            page.FindByName<Entry>("LocationEntry").Text = "Novi Sad";
            // The entry and toast counts are taken before the click so the checks below see only
            // this click's effects.
            var entries = _app.Server.Entries.Count;
            var toasts = Toast.Shown.Count;
            Click(page.FindByName<Button>("SendButton"));
            // The phone number is still empty, so only a toast appears and nothing is posted.
            Assert.Equal("Morate popuniti sva polja!", LastToastAfter(toasts));
            Assert.Equal(entries, _app.Server.Entries.Count);

            page.FindByName<Entry>("PhoneNumberEntry").Text = "0601234567";
            toasts = Toast.Shown.Count;
            Click(page.FindByName<Button>("SendButton"));
            Assert.Equal("Vaša prijava je poslata!", LastToastAfter(toasts));
            // The server keeps each entry's posted JSON. PrizeGameId 5 and the name above come
            // from the sample config, and ApplicationId is the app's constant.
            var entry = JObject.Parse(_app.Server.Entries.Last());
            Assert.Equal(("Ana Anić", "30", "Novi Sad", "0601234567", 5, Constants.APPLICATION_ID),
                ((string)entry["FullName"], (string)entry["Age"], (string)entry["Location"], (string)entry["PhoneNumber"],
                 (int)entry["PrizeGameId"], (string)entry["ApplicationId"]));
            // SentAt is only checked for being recent, because its exact value depends on when the
            // click ran.
            Assert.True(DateTime.Now - (DateTime)entry["SentAt"] < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void Back_ClosesTheNewsPopupThenThePlayerDetailsElseClosesTheApp()
        {
            // ExitStatus is cleared first because an earlier back press in the run may already
            // have set it.
            _app.ExitStatus = null;
            var news = _app.Show<NewsPage>();
            var popup = news.FindByName<Frame>("ModalPopup");
            news.FindByName<ListView>("NewsContainer").SelectedItem = news.News[1];
            Eventually(() => popup.IsVisible, "the popup opens");
            // With the popup open, back closes only the popup.
            _app.Activity.OnBackPressed();
            Assert.False(popup.IsVisible);

            var page = _app.TapStream(1);
            Eventually(() => _app.Bar.FindByName<Image>("OpenPlayerArrow").IsVisible, "the arrow shows");
            // Tapping the arrow adds the PlayerOverview to the tab's grid, and back removes it
            // without exiting the app.
            Tap(_app.Bar.FindByName<Image>("OpenPlayerArrow"));
            Assert.Single(page.PageMainGrid.Children.OfType<PlayerOverview>());
            _app.Activity.OnBackPressed();
            Assert.Empty(page.PageMainGrid.Children.OfType<PlayerOverview>());
            Assert.Null(_app.ExitStatus);

            // With nothing left open, back exits with status 0 and the playback service stops.
            _app.Activity.OnBackPressed();
            Assert.Equal(0, _app.ExitStatus);
            Assert.Null(Service);
            // StopPlaying also waits for the bar to hide, so the next test starts with no player
            // showing.
            _app.StopPlaying();
        }
    }
}
