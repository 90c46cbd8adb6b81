using CALBEVEX.Mobile.Helpers;
using CALBEVEX.Mobile.Services;
using Xamarin.Forms;

namespace CALBEVEX.Mobile.Pages
{
    public class MainTabbedPage : TabbedPage
    {
        public MainTabbedPage()
        {
            Title = "Prvi radio";
        }

        /// <summary>
        /// The shown page handles back first, then open player details close; else the app closes, and
        /// the activity finishes as back would have it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage is IBack page && page.OnBackButtonPressed())
                return true;

            if (App.PlayerManager.IsDetailsOpen)
            {
                App.PlayerManager.HidePlayerDetails();
                return true;
            }

            DependencyService.Get<ICloseService>().Close();
            return base.OnBackButtonPressed();
        }
    }
}
