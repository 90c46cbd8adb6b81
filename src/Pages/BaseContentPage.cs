using Xamarin.Forms;

namespace CALBEVEX.Mobile.Pages
{
    /// <summary>
    /// Every tab's page: InitPage builds it the first time it appears. The app's player bar sits in the
    /// Auto row of PageMainGrid, and the player details take the place of ElementToHide while open.
    /// </summary>
    public abstract class BaseContentPage : ContentPage
    {
        bool _isInitialized;

        public View ElementToHide { get; protected set; }

        public Grid PageMainGrid { get; protected set; }

        public abstract void InitPage();

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!_isInitialized)
            {
                _isInitialized = true;
                InitPage();
            }

            App.PlayerManager.ShowOn(this);
        }
    }
}
