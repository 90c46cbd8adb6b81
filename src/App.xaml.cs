/*
 * Starts the app. The constructor creates the shared PlayerManager and shows a spinner page.
 * OnStart fetches the app description, builds one tabbed page from the tabs that give a page,
 * announces any prize game and only then swaps that page in. OnSleep and OnResume keep IsSleeping
 * current.
 */
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using CALBEVEX.Mobile.Data;
using CALBEVEX.Mobile.Helpers;
using CALBEVEX.Mobile.Pages;
using CALBEVEX.Mobile.Services;
using Xamarin.Forms;

namespace CALBEVEX.Mobile
{
    public partial class App : Application
    {
        const string AppUrl = "https://content.example/api/ApplicationControllerApi";

        public static PlayerManager PlayerManager { get; private set; }

        public static bool IsSleeping { get; private set; }

        public static bool IsCachingEnabled => true;

        public App()
        {
            InitializeComponent();

            PlayerManager = new PlayerManager();
            MainPage = new ContentPage
            {
                Title = "Prvi radio",
                BackgroundColor = (Color)Resources["page-background"],
                Content = new ActivityIndicator { IsRunning = true, Color = (Color)Resources["form-error-text"] }
            };
        }

        /// <summary>
        /// Loads the app's tabs; the loader stays for LoaderWaitingTime more, then one page a tab.
        /// </summary>
        protected override async void OnStart()
        {
            try
            {
                var app = await WebService.GetAsync<AppDto>(AppUrl);
                await Task.Delay(app.LoaderWaitingTime);

                var mainPage = new MainTabbedPage();
                // Tabs whose ToPage returns null are left out, so the tab bar can have fewer tabs
                // than app.Tabs.
                foreach (var page in app.Tabs.Select(tab => tab.ToPage()).Where(page => page != null))
                {
                    mainPage.Children.Add(page);
                }

                if (app.PrizeGame != null)
                {
                    // Sent after the tab pages exist, because PrizeGamePage subscribes in its
                    // constructor; a page created after this one-time message would miss it.
                    MessagingCenter.Send(new ShowPrizeGameBannerMessage(app.PrizeGame), ShowPrizeGameBannerMessage.MESSAGE);
                }

                MainPage = mainPage;
            }
            catch (HttpRequestException)
            {
                // After a failed request the spinner page stays as MainPage, and OnStart does not
                // try again.
                DependencyService.Get<IToastService>().LongToast("Nema veze sa serverom. Proverite internet konekciju.");
            }
        }

        protected override void OnSleep()
        {
            IsSleeping = true;
        }

        protected override void OnResume()
        {
            IsSleeping = false;
        }
    }
}
