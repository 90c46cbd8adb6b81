/*
 * Android launcher activity that hosts the Xamarin.Forms app and turns player messages from shared
 * code into intents for LongRunningTaskService. OnCreate sets the tab and toolbar layouts and the
 * theme, initializes Forms and FFImageLoading, loads App, and then registers the MessagingCenter
 * subscriptions. Play and volume messages send an action intent carrying the stream details to
 * StartService. A stop message, like the activity's own OnDestroy, stops the service through
 * StopService.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Net;

using FFImageLoading.Forms.Platform;
using CALBEVEX.Mobile.Data;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;


namespace CALBEVEX.Mobile.Droid
{
    /// <summary>
    /// Portrait only; SingleTop reuses the instance already at the top instead of creating a new
    /// one, and screen size changes are handled without recreating the activity.
    /// </summary>
    [Activity(Label = "Prvi radio", Icon = "@mipmap/icon", Theme = "@style/splashscreen",
       MainLauncher = true, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize,
       ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Layout resources are assigned before base.OnCreate so the base activity uses them
            // when it sets up the tabs and toolbar.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            //We need set it because our Theme inherits from NoActionBar
            SetTheme(Resource.Style.MainTheme);

            base.OnCreate(savedInstanceState);

            // Forms.Init must run before LoadApplication, and the image renderer must be
            // registered before any page draws cached images.
            Forms.Init(this, savedInstanceState);
            CachedImageRenderer.Init(true);

            LoadApplication(new App());

            // Subscriptions are keyed to this activity instance and are registered only after the
            // app is loaded.
            Subcribe();
        }

        private void Subcribe()
        {
            // The extra keys are plain strings, so renaming one here changes the key the service
            // receives.
            MessagingCenter.Subscribe<StartLongRunningTaskMessage>(this, StartLongRunningTaskMessage.START_TASK_MESSAGE, (message) =>
            {
                Intent startServiceIntent = new Intent(LongRunningTaskService.ActionPlay, Uri.Empty, this, typeof(LongRunningTaskService));
                startServiceIntent.PutExtra("StreamUrl", message.StreamUrl);
                startServiceIntent.PutExtra("Title", message.Title);
                startServiceIntent.PutExtra("Description", message.Description);

                StartService(startServiceIntent);

            });
            MessagingCenter.Subscribe<StopLongRunningTaskMessage>(this, StopLongRunningTaskMessage.STOP_TASK_MESSAGE, (message) =>
            {
                StopLongRunningTaskService();
            });

            // Volume intents carry the same extras as play; only the action constant differs.
            MessagingCenter.Subscribe<PlayerVolumeDownTaskMessage>(this, PlayerVolumeDownTaskMessage.PLAYER_VOLUME_DOWN_TASK_MESSAGE, (message) =>
            {
                Intent startServiceIntent = new Intent(LongRunningTaskService.ActionVolumeDown, Uri.Empty, this, typeof(LongRunningTaskService));
                startServiceIntent.PutExtra("StreamUrl", message.StreamUrl);
                startServiceIntent.PutExtra("Title", message.Title);
                startServiceIntent.PutExtra("Description", message.Description);

                StartService(startServiceIntent);
            });

            MessagingCenter.Subscribe<PlayerVolumeUpTaskMessage>(this, PlayerVolumeUpTaskMessage.PLAYER_VOLUME_UP_TASK_MESSAGE, (message) =>
            {
                Intent startServiceIntent = new Intent(LongRunningTaskService.ActionVolumeUp, Uri.Empty, this, typeof(LongRunningTaskService));
                startServiceIntent.PutExtra("StreamUrl", message.StreamUrl);
                startServiceIntent.PutExtra("Title", message.Title);
                startServiceIntent.PutExtra("Description", message.Description);

                StartService(startServiceIntent);
            });
            // UI updates carry a single "Content" extra and no stream details.
            MessagingCenter.Subscribe<UpdateUITaskMessage>(this, UpdateUITaskMessage.UPDATE_UI_TASK_MESSAGE, (message) =>
            {
                Intent startServiceIntent = new Intent(LongRunningTaskService.UpdateUI, Uri.Empty, this, typeof(LongRunningTaskService));
                startServiceIntent.PutExtra("Content", message.Content);

                StartService(startServiceIntent);
            });
        }

        /// <summary>
        /// StopService finds the service by the component class given in the intent.
        /// </summary>
        public void StopLongRunningTaskService()
        {
            Intent stopIntent = new Intent(LongRunningTaskService.ActionStop, Uri.Empty, this, typeof(LongRunningTaskService));
            StopService(stopIntent);
        }

        protected override void OnDestroy()
        {
            // Closing the activity stops playback as well.
            StopLongRunningTaskService();

            base.OnDestroy();
        }
    }
}
