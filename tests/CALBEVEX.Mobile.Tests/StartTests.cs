/*
 * Checks app start: the tab order, page types and icons, the stream list with its leading ad, and
 * that an unreachable API only produces a toast while the tabbed main page stays in place.
 */
using System;
using System.Linq;
using Android.Widget;
using CALBEVEX.Mobile.Pages;
using Xamarin.Forms;
using Xunit;

namespace CALBEVEX.Mobile.Tests
{
    [Collection("App")]
    public class StartTests
    {
        readonly AppFixture _app;

        public StartTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public void Start_ShowsOneTabPerKnownTypeWithItsIconAndTheAdFirst()
        {
            var tabs = _app.MainPage.Children;

            Assert.Equal(new[] { "Uživo", "Vesti", "Top lista", "Glasanje", "Nagradna igra" }, tabs.Select(tab => tab.Title));
            Assert.Equal(new[] { typeof(ListViewPage), typeof(NewsPage), typeof(PlaylistPage), typeof(InteractivePage), typeof(PrizeGamePage) },
                tabs.Select(tab => tab.GetType()));
            // The fourth tab uses the same "streamovi" icon file as the first.
            Assert.Equal(new[] { "streamovi", "vesti", "top_lista", "streamovi", "nagradna_igra" },
                tabs.Select(tab => ((FileImageSource)tab.IconImageSource).File));

            var streams = _app.Show<ListViewPage>().Streams;
            // Index 0 holds an ad, so the real streams are read from index 1 on.
            Assert.True(streams[0].IsAd);
            Assert.Equal(new[] { "Prvi radio", "Prvi radio Narodni" }, streams.Skip(1).Select(stream => stream.Title));
        }

        [Fact]
        public void Start_WithTheApiUnreachable_ShowsAToastAndKeepsTheApp()
        {
            // The API address is saved first and put back in finally, because later tests in the
            // shared app still need it.
            var api = Environment.GetEnvironmentVariable("CALBEVEX_API");
            // The count before the test is kept so only toasts shown by this start are checked.
            var toasts = Toast.Shown.Count;
            try
            {
                // Points the API at a local port from FreePort, where the connection is expected
                // to fail.
                Environment.SetEnvironmentVariable("CALBEVEX_API", $"http://127.0.0.1:{AppFixture.FreePort()}");
                // Reruns the app's start with the bad address.
                Xamarin.Forms.Application.Current.SendStart();

                AppFixture.Eventually(() => Toast.Shown.Count > toasts, "a toast shows");
                Assert.StartsWith("Nema veze sa serverom", Toast.Shown.Last());
                Assert.IsType<MainTabbedPage>(Xamarin.Forms.Application.Current.MainPage);
            }
            finally
            {
                Environment.SetEnvironmentVariable("CALBEVEX_API", api);
            }
        }
    }
}
