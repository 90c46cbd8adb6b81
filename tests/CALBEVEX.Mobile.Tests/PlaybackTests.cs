/*
 * Drives radio playback end to end through the shared app fixture: tapping stream rows, the bottom
 * player bar, notification buttons, audio-focus changes and the player details panel, then
 * checking the notification, the service, the player and the bar. Notification, Service, Player,
 * AudioManager, Tap, Press, Eventually and Descendants come from the static import of AppFixture.
 * Because every class in the "App" collection shares one app, most tests finish by stopping
 * playback so the next test starts without a running service.
 */
using System.Linq;
using System.Threading;
using Android.Media;
using CALBEVEX.Mobile.Data;
using CALBEVEX.Mobile.Droid;
using CALBEVEX.Mobile.Helpers;
using Xamarin.Forms;
using Xunit;
using static CALBEVEX.Mobile.Tests.AppFixture;

namespace CALBEVEX.Mobile.Tests
{
    /// <summary>
    /// xUnit injects the one shared AppFixture and runs the classes of this collection one at a
    /// time, so playback state carries over between tests.
    /// </summary>
    [Collection("App")]
    public class PlaybackTests
    {
        readonly AppFixture _app;

        public PlaybackTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public void Listen_TapPlaysInTheForegroundAgainStopsAnotherSwitchesAndTheBarStops()
        {
            // Row 0 is the ad, so rows 1 and 2 are the first and second streams.
            _app.TapStream(1);
            Eventually(() => Notification?.Actions.Count == 2 && _app.Bar.IsVisible, "the stream plays");
            Assert.Equal("Prvi radio", Notification.Title);
            Assert.Equal(new[] { "STOP", "PAUZIRAJ" }, Notification.Actions.Select(button => button.Title));
            Assert.Equal("Prvi radio uživo", _app.Bar.FindByName<Label>("DescriptionLabel").Text);
            Assert.True(_app.Bar.FindByName<Image>("PlayStopImage").IsVisible);
            Assert.False(_app.Bar.FindByName<ActivityIndicator>("LoadingIndicator").IsVisible);

            _app.TapStream(1);
            // Tapping the row that is already playing stops it rather than restarting it.
            Eventually(() => Service == null && Notification == null && !_app.Bar.IsVisible, "the same row stops it");

            _app.TapStream(1);
            Eventually(() => Notification?.Title == "Prvi radio", "it plays again");
            _app.TapStream(2);
            // Tapping a different row while one plays switches streams directly, without a stop in
            // between.
            Eventually(() => Notification?.Title == "Prvi radio Narodni" && _app.Bar.IsVisible, "another row switches");
            Assert.Equal("Narodna muzika", _app.Bar.FindByName<Label>("DescriptionLabel").Text);

            Tap(_app.Bar.FindByName<Image>("PlayStopImage"));
            Eventually(() => Service == null && Notification == null && !_app.Bar.IsVisible, "the bar's button stops it");

            // Built and started by hand, outside the app, so the start result can be read
            // directly.
            var restarted = new LongRunningTaskService();
            restarted.OnCreate();
            // A null intent is what Android passes when it recreates a sticky service; Sticky asks
            // the system to restart the service after it is killed.
            Assert.Equal(Android.App.StartCommandResult.Sticky, restarted.OnStartCommand(null, 0, 1));
        }

        [Fact]
        public void NowPlaying_TheIcyTitleShowsInTheBarAndTheNotificationAndScrollsOnlyWhileAwake()
        {
            _app.TapStream(1);
            var title = _app.Bar.FindByName<Label>("TitleLabel");
            Eventually(() => title.Text == "Plavi talas - Leto u gradu" && Notification?.Text == title.Text, "the title shows");
            Assert.Equal("Prvi radio", Notification.Title);
            // Below -3 means the label has moved left, not just sat at zero.
            Eventually(() => title.TranslationX < -3, "the title scrolls");

            _app.Activity.PerformPause();
            // The first sleep lets any scroll step already under way finish before the position is
            // sampled.
            Thread.Sleep(100);
            var stopped = title.TranslationX;
            Thread.Sleep(200);
            // An unchanged TranslationX after a further 200 ms shows scrolling halted while the
            // activity was paused.
            Assert.Equal(stopped, title.TranslationX);

            _app.Activity.PerformResume();
            _app.StopPlaying();
        }

        [Fact]
        public void Notification_PauzirajMutesPustiUnmutesAndStopEndsPlaybackAndHidesTheBar()
        {
            _app.TapStream(1);
            Eventually(() => Notification?.Actions.Count == 2, "the notification shows");

            Press("PAUZIRAJ");
            Eventually(() => Notification.Actions.Any(button => button.Title == "PUSTI"), "PUSTI shows");
            // PAUZIRAJ mutes by setting the volume to 0 rather than stopping, so the stream keeps
            // running.
            Assert.Equal(0, Player.Volume);

            Press("PUSTI");
            Eventually(() => Notification.Actions.Any(button => button.Title == "PAUZIRAJ"), "PAUZIRAJ shows");
            Assert.Equal(1, Player.Volume);

            Press("STOP");
            Eventually(() => Service == null && Notification == null && !_app.Bar.IsVisible, "playback stops");
        }

        [Fact]
        public void StreamEnd_HidesTheBarAndStopsThePlayer()
        {
            _app.TapStream(2);
            Eventually(() => _app.Bar.IsVisible && Notification != null, "the stream plays");
            // Held on to because Player may no longer point at this instance once the stream has
            // ended.
            var player = Player;

            // The longer 15000 timeout gives stream 2 time to reach its end by itself.
            Eventually(() => !_app.Bar.IsVisible && Notification == null, "the stream ends", 15000);
            Assert.False(player.PlayWhenReady);
            _app.StopPlaying();
        }

        [Fact]
        public void UnreachableStream_StopsTheServiceAndHidesTheBar()
        {
            _app.Show<Pages.ListViewPage>();
            // Calls PlayerManager directly with a URL that has no matching stream, skipping the
            // row tap.
            App.PlayerManager.PlayOrStop(new StreamDto { Title = "Nema", Url = "https://content.example/stream/9" });

            Eventually(() => Service == null && Notification == null && !_app.Bar.IsVisible, "playback gives up");
        }

        [Fact]
        public void AudioFocus_LossStopsShortLossPausesDuckLowersAndGainRestores()
        {
            _app.TapStream(1);
            Eventually(() => Notification != null, "the stream plays");
            var player = Player;

            AudioManager.ChangeFocus(AudioFocus.LossTransientCanDuck);
            // Duck lowers the volume to 0.1, and the following Gain puts it back to 1.0.
            Assert.Equal(0.1f, player.Volume);
            AudioManager.ChangeFocus(AudioFocus.Gain);
            Assert.Equal(1.0f, player.Volume);
            // A transient loss pauses with PlayWhenReady instead of muting, and Gain resumes it.
            AudioManager.ChangeFocus(AudioFocus.LossTransient);
            Assert.False(player.PlayWhenReady);
            AudioManager.ChangeFocus(AudioFocus.Gain);
            Assert.True(player.PlayWhenReady);
            // A permanent loss stops playback fully, so the notification goes as well.
            AudioManager.ChangeFocus(AudioFocus.Loss);
            Assert.False(player.PlayWhenReady);
            Assert.Null(Notification);

            // Restarts playback through the same message a row tap sends, because after the loss
            // the old player is finished.
            MessagingCenter.Send(new StartLongRunningTaskMessage("https://content.example/stream/1", "Prvi radio", ""), nameof(StartLongRunningTaskMessage));
            Eventually(() => Notification?.Text == "Plavi talas - Leto u gradu", "it plays again on a new player");

            _app.StopPlaying();
        }

        [Fact]
        public void PlayerDetails_TheArrowOpensTitleAndHistoryAndArrowSwipeOrStopCloseThem()
        {
            var page = _app.TapStream(1);
            var arrow = _app.Bar.FindByName<Image>("OpenPlayerArrow");
            // The arrow is checked only once a title has arrived, since a stream without a title
            // shows no arrow.
            Eventually(() => arrow.IsVisible && _app.Bar.FindByName<Label>("TitleLabel").Text != "", "the arrow shows");

            Tap(arrow);
            var details = page.PageMainGrid.Children.OfType<PlayerOverview>().Single();
            Assert.True(details.IsVisible);
            Assert.False(page.ElementToHide.IsVisible);
            Assert.Equal("Plavi talas - Leto u gradu", details.FindByName<Label>("ItemTitle").Text);
            var history = details.FindByName<ListView>("History");
            Eventually(() => history.ItemsSource?.Cast<MusicLabel>().Any() == true, "the history shows");
            var played = history.ItemsSource.Cast<MusicLabel>().Last();
            // The title "Plavi talas - Leto u gradu" splits at " - " into ("Plavi talas", "Leto u
            // gradu").
            Assert.Equal(("Plavi talas", "Leto u gradu"), (played.Title, played.Subtitle));
            var dashes = new MusicLabel("--");
            // A bare "--" yields empty title and subtitle instead of dashes.
            Assert.Equal(("", ""), (dashes.Title, dashes.Subtitle));

            // The down arrow inside the details is found by its image file.
            Tap(Descendants(details).OfType<Image>().First(image => (image.Source as FileImageSource)?.File == "arrowDown.png"));
            // Closing removes the details from the grid and shows the hidden element again.
            Assert.Empty(page.PageMainGrid.Children.OfType<PlayerOverview>());
            Assert.True(page.ElementToHide.IsVisible);
            Assert.False(((VisualElement)details).IsVisible);

            Tap(arrow);
            // A downward swipe on the details closes them like the arrow does.
            details.GestureRecognizers.OfType<SwipeGestureRecognizer>().Single().SendSwiped(details, SwipeDirection.Down);
            Assert.Empty(page.PageMainGrid.Children.OfType<PlayerOverview>());

            Tap(arrow);
            // Stopping from inside the details also closes them.
            Tap(details.FindByName<Image>("PlayStopImage"));
            Eventually(() => Service == null && !_app.Bar.IsVisible, "playback stops");
            Assert.Empty(page.PageMainGrid.Children.OfType<PlayerOverview>());
        }

        [Fact]
        public void PlayerDetails_AStreamWithoutHistoryHasNoArrow()
        {
            _app.TapStream(2);
            Eventually(() => _app.Bar.IsVisible, "the stream plays");

            // Stream 2 has no title history, so the arrow stays hidden while the bar shows.
            Assert.False(_app.Bar.FindByName<Image>("OpenPlayerArrow").IsVisible);
            _app.StopPlaying();
        }
    }
}
