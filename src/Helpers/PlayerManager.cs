/*
 * Keeps the item now playing (_playing) and the latest stream title (_item), and redraws the
 * single PlayerControl and PlayerOverview from them whenever either changes. Open and
 * HidePlayerDetails work on _page, so ShowOn must have run first; BaseContentPage.OnAppearing
 * calls it each time a tab appears. The Task-returning methods all finish synchronously.
 */
using System.Threading.Tasks;
using CALBEVEX.Mobile.Data;
using CALBEVEX.Mobile.Pages;
using Xamarin.Forms;

namespace CALBEVEX.Mobile.Helpers
{
    /// <summary>
    /// Holds the app's one player bar and player details, moves them to the page shown, and passes each
    /// title from the stream to the bar, the details and the notification.
    /// </summary>
    public class PlayerManager
    {
        readonly PlayerControl _playerControl = new PlayerControl();
        readonly PlayerOverview _playerOverview = new PlayerOverview();

        BaseContentPage _page;
        IPlayable _playing;
        PlayerItem _item = new PlayerItem();

        public PlayerManager()
        {
            // Row 1 is the Auto row of the page grid, and the bar keeps this row on every page it
            // moves to.
            Grid.SetRow(_playerControl, 1);

            MessagingCenter.Subscribe<IcyMetadataUpdateMessage>(this, IcyMetadataUpdateMessage.MESSAGE, (message) =>
            {
                _item = new PlayerItem { Title = message.Title };
                // The history button is offered only when the playing item has a HistoryUrl; with
                // nothing playing, _playing is null and the button is off.
                _playerControl.UpdateUI(_item, !string.IsNullOrEmpty(_playing?.HistoryUrl));

                if (IsDetailsOpen)
                    _playerOverview.UpdateUI(_item, _playing.HistoryUrl);

                // If metadata arrives before any PlayOrStop, _playing is null and the audio URL
                // sent on is null.
                MessagingCenter.Send(new UpdateUITaskMessage(message.Title, _playing?.AudioUrl), UpdateUITaskMessage.UPDATE_UI_TASK_MESSAGE);
            });
        }

        public bool IsDetailsOpen => _playerOverview.IsVisible;

        /// <summary>
        /// Plays the item; the item now playing is stopped instead.
        /// </summary>
        public Task PlayOrStop(IPlayable item)
        {
            // Example: tapping the stream that is playing stops it; tapping another stream, or the
            // same stream while it is stopped, starts it and replaces _playing.
            if (_playerControl.IsPlaying && _playing?.AudioUrl == item.AudioUrl)
            {
                StopPlayer();
                return Task.CompletedTask;
            }

            _playing = item;
            // A fresh, empty PlayerItem clears the previous stream's title until the first
            // metadata message for the new one.
            _item = new PlayerItem();
            _playerControl.UpdateUI(_item, !string.IsNullOrEmpty(item.HistoryUrl));
            _playerControl.Play(item.AudioUrl, item.Title, item.Description);
            return Task.CompletedTask;
        }

        public void StopPlayer()
        {
            _playerControl.Stop();
            HidePlayerDetails();
        }

        public Task Open()
        {
            // Does nothing when the details are already open or the playing item has no history
            // page.
            if (IsDetailsOpen || string.IsNullOrEmpty(_playing?.HistoryUrl))
                return Task.CompletedTask;

            _page.ElementToHide.IsVisible = false;
            _page.PageMainGrid.Children.Add(_playerOverview, 0, 0);
            _playerOverview.Show(null);
            _playerOverview.UpdateUI(_item, _playing.HistoryUrl);
            return Task.CompletedTask;
        }

        public Task HidePlayerDetails()
        {
            if (IsDetailsOpen)
            {
                _playerOverview.Hide();
                _page.PageMainGrid.Children.Remove(_playerOverview);
                _page.ElementToHide.IsVisible = true;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Puts the player bar on the page now shown; open details close.
        /// </summary>
        public void ShowOn(BaseContentPage page)
        {
            // Hides the details while _page still points at the old page, because
            // HidePlayerDetails works on _page.
            HidePlayerDetails();
            (_playerControl.Parent as Grid)?.Children.Remove(_playerControl);
            _page = page;
            page.PageMainGrid.Children.Add(_playerControl);
        }
    }
}
