/*
 * Launches the app once and shares it with every test class in the "App" collection, along with
 * helpers that reach its pages, playback service and notification. The constructor's order
 * matters. It deletes the preferences file, starts the content server and sets CALBEVEX_API before
 * OnCreate, so the app's first requests already go to the loopback server. It then blocks until
 * the first tab shows its PlayerControl. The app, its preferences and the server's counts all
 * carry over from one test to the next, which is why parallel runs are turned off.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Android.App;
using CALBEVEX.Mobile.Droid;
using CALBEVEX.Mobile.Helpers;
using CALBEVEX.Mobile.Pages;
using Java.Lang;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CALBEVEX.Mobile.Tests
{
    /// <summary>
    /// Every class marked [Collection("App")] receives this same AppFixture instance instead of
    /// building its own.
    /// </summary>
    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }

    /// <summary>
    /// One launch of the app for the whole run, as on a device: the content server on a free loopback
    /// port, CALBEVEX_API pointing at it, a fresh install's preferences, then MainActivity.OnCreate.
    /// </summary>
    public class AppFixture
    {
        /// <summary>
        /// Notification and Press look up the notification that is shown under this id.
        /// </summary>
        public const int NotificationId = 9000;

        public AppFixture()
        {
            File.Delete(Preferences.FilePath);
            Server = ContentServer.Start(FreePort());
            Environment.SetEnvironmentVariable("CALBEVEX_API", Server.BaseUrl);
            // Stores the status the app exits with, so a test can read it from ExitStatus after
            // pressing back on the last screen.
            JavaSystem.ExitHandler = status => ExitStatus = status;

            Activity.PerformCreate(null);
            // PageMainGrid can still be null while the page builds, so the ?. and == true turn
            // that case into "not yet" rather than a crash.
            Eventually(() => Xamarin.Forms.Application.Current.MainPage is MainTabbedPage tabs &&
                ((BaseContentPage)tabs.CurrentPage).PageMainGrid?.Children.Any(view => view is PlayerControl) == true, "the first tab shows");
        }

        public ContentServer Server { get; }

        public MainActivity Activity { get; } = new MainActivity();

        public int? ExitStatus { get; set; }

        public MainTabbedPage MainPage => (MainTabbedPage)Xamarin.Forms.Application.Current.MainPage;

        public static Notification Notification => NotificationManager.Shown(NotificationId);

        /// <summary>
        /// Binding to port 0 lets the system choose an unused port, and stopping the listener at
        /// once frees it again. The content server binds it next, or in the failing-vote test
        /// nothing does, so the connection is refused.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Shows the tab of that page type, as a tap on the tab does.
        /// </summary>
        public T Show<T>() where T : BaseContentPage
        {
            // First throws when no tab of type T exists.
            var page = MainPage.Children.OfType<T>().First();
            MainPage.CurrentPage = page;
            return page;
        }

        /// <summary>
        /// Returns the first PlayerControl found on any tab's grid, and throws when no tab has one.
        /// </summary>
        public PlayerControl Bar => MainPage.Children.OfType<BaseContentPage>()
            .Select(page => page.PageMainGrid?.Children.OfType<PlayerControl>().FirstOrDefault())
            .First(bar => bar != null);

        /// <summary>
        /// Null while no LongRunningTaskService runs, so tests use Service == null to mean playback
        /// has stopped.
        /// </summary>
        public static LongRunningTaskService Service => Android.Content.Context.RunningService<LongRunningTaskService>();

        public static Com.Google.Android.Exoplayer2.SimpleExoPlayer Player =>
            (Com.Google.Android.Exoplayer2.SimpleExoPlayer)typeof(LongRunningTaskService)
                .GetField("_player", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Service);

        /// <summary>
        /// Sends the pending intent of the notification button with this title; it throws when no
        /// notification or no such button is shown.
        /// </summary>
        public static void Press(string action) =>
            Notification.Actions.First(button => button.Title == action).ActionIntent.Send();

        /// <summary>
        /// Taps a stream row of the first tab, as a finger does.
        /// </summary>
        public ListViewPage TapStream(int row)
        {
            var page = Show<ListViewPage>();
            // Setting SelectedItem raises the list's selection handling just as a tap on that row
            // would.
            page.FindByName<ListView>("StreamList").SelectedItem = page.Streams[row];
            return page;
        }

        public void StopPlaying()
        {
            App.PlayerManager.StopPlayer();
            // Waits for both the service to end and the bar to hide, because the two can happen at
            // different moments.
            Eventually(() => Service == null && !Bar.IsVisible, "playback stops");
        }

        /// <summary>
        /// Walks the logical tree depth first, yielding each child before its own descendants.
        /// </summary>
        public static IEnumerable<Element> Descendants(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(child => Descendants(child).Prepend(child));

        /// <summary>
        /// The condition is checked before any sleep, so a condition that is already true returns
        /// at once. Otherwise it is polled every 20 ms, and the test fails once timeoutMs has
        /// passed.
        /// </summary>
        public static void Eventually(Func<bool> condition, string what, int timeoutMs = 10000)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.ElapsedMilliseconds < timeoutMs, $"timed out waiting until {what}");
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Fires the first TapGestureRecognizer on the view, and throws if the view has none.
        /// </summary>
        public static void Tap(View view) =>
            view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);
    }
}
