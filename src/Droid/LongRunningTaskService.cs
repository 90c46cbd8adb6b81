/*
 * Runs live audio streaming as an Android foreground service driven by intents. OnStartCommand
 * reads the stream, title and description extras and dispatches on the action to play, stop, mute,
 * unmute or a notification text update. Play builds an ExoPlayer on demand, asks for audio focus,
 * prepares the stream, takes a Wi-Fi lock and shows the ongoing notification, while Stop undoes
 * all of that. The notification buttons reach broadcast receivers that turn taps into
 * MessagingCenter messages, and MediaListener and MetadataListener report errors, stream end and
 * ICY titles the same way. The player, the Wi-Fi lock and the three text fields are state shared
 * by these paths.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Android.Net.Wifi;
using Android.OS;
using Android.Runtime;
using CALBEVEX.Mobile.Data;
using Com.Google.Android.Exoplayer2.Metadata;
using Newtonsoft.Json;
using System;
using Uri = Android.Net.Uri;
using ExoPlayer = Com.Google.Android.Exoplayer2;
using Xamarin.Forms;
using CALBEVEX.Mobile.Services;
using Xamarin.Essentials;

namespace CALBEVEX.Mobile.Droid
{
    /// <summary>
    /// Not exported, so only this app can start the service; the filter lists the five actions that
    /// the switch in OnStartCommand handles.
    /// </summary>
    [Service(Exported = false)]
    [IntentFilter(new[]
    {
        ActionPlay,
        ActionStop, ActionVolumeDown, ActionVolumeUp, UpdateUI
    })]
    public class LongRunningTaskService : Service, AudioManager.IOnAudioFocusChangeListener
    {
        // One fixed id lets UpdateNotification replace the notification that StartForeground
        // posted, instead of adding a second one.
        const int NOTIFICATION_ID = 9000; //any number
        // Used both to create the channel once and to build every notification on Android 8.0 and
        // later.
        const string DEFAULT_CHANNEL_ID = "CALBEVEX.Notification.Channel";
        const string DEFAULT_CHANNEL_NAME = "CALBEVEX_Channel";
        const string DEFAULT_CHANNEL_DESCRITPION = "CALBEVEX_Channel_Description";

        // These strings must match the IntentFilter above and the switch cases; they are also set
        // on the notification button intents.
        public const string ActionPlay = "com.calbevex.action.PLAY";
        public const string ActionStop = "com.calbevex.action.STOP";

        public const string ActionVolumeDown = "com.calbevex.action.VOLDOWN";

        public const string ActionVolumeUp = "com.calbevex.action.VOLUP";

        public const string UpdateUI = "com.calbevex.action.UPDATEUI";

        // Null until Play or a focus gain creates it, and Stop sets it back to null, so most paths
        // check it before use.
        ExoPlayer.SimpleExoPlayer _player;
        AudioManager audioManager;
        WifiManager wifiManager;
        WifiManager.WifiLock wifiLock;

        // These fields fill the notification text and are copied as extras into the mute and
        // unmute button intents.
        string _streamUrl;
        string _title;
        string _description;

        // The service is only started, never bound; returning null refuses any bind request.
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        // Every intent overwrites the stream and description extras, so an intent without them
        // clears those fields (UpdateUI then resets the description from "Content"); the title is
        // kept until an intent brings another. The stop
        // subscription is renewed on every command. An unknown action throws. Sticky means the
        // system may restart the service, possibly with a null intent, which is ignored.
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            if (intent == null)
                return StartCommandResult.Sticky;

            _streamUrl = intent.GetStringExtra("StreamUrl");
            _title = intent.GetStringExtra("Title") ?? _title;
            _description = intent.GetStringExtra("Description");

            // Subscribe runs on every command, so removing the old handler first keeps one handler
            // per service; otherwise each command would add one more call to Stop.
            MessagingCenter.Unsubscribe<PlayerFinishedTaskMessage>(this, PlayerFinishedTaskMessage.PLAYER_FINISHED_TASK_MESSAGE);
            MessagingCenter.Subscribe<PlayerFinishedTaskMessage>(this, PlayerFinishedTaskMessage.
                PLAYER_FINISHED_TASK_MESSAGE, (message) =>
                {
                    Stop();
                });
            switch (intent.Action)
            {
                case ActionPlay:
                    Play();
                    break;
                case ActionStop:
                    Stop();
                    break;
                case ActionVolumeDown:
                    // Volume 0 mutes while PlayWhenReady stays true, so the stream keeps running
                    // silently; the notification is rebuilt to swap the mute button for the unmute
                    // one.
                    if (_player != null)
                    {
                        _player.Volume = 0;
                        UpdateNotification();
                    }
                    break;
                case ActionVolumeUp:
                    if (_player != null)
                    {
                        _player.Volume = 1;
                        UpdateNotification();
                    }
                    break;
                case UpdateUI:
                    _description = intent.GetStringExtra("Content");
                    UpdateNotification();
                    break;
                default:
                    throw new System.Exception("Unexpected intent action");
            }

            return StartCommandResult.Sticky;
        }

        void UpdateNotification()
        {
            // Reposting under the foreground id replaces the shown notification. With no player,
            // _player?.Volume == 0 is false, so the mute button is shown.
            var manager = (NotificationManager)GetSystemService(NotificationService);
            manager.Notify(NOTIFICATION_ID, CreateNotification(_player?.Volume == 0));
        }

        public bool IsPlaying()
        {
            // Reports the requested state rather than audible output: a muted stream still counts
            // as playing, and no player gives false.
            return _player?.PlayWhenReady ?? false;
        }


        // After Release the field is set back to null, so the next Play makes a new player.
        // Removing the foreground state also removes the notification.
        void Stop()
        {
            if (_player == null)
                return;

            if (_player.PlayWhenReady)
                _player.PlayWhenReady = false;

            _player.Release();
            _player = null;
            StopForeground(true);


            ReleaseWifiLock();
        }




        // If a player is already set to play, this returns at once, so a Play intent with a new
        // StreamUrl does not switch streams; Stop must run first, which nulls the player. A
        // failure inside the try is logged and sent as PlayerFinishedTaskMessage, whose handler,
        // subscribed before the switch, calls Stop.
        async void Play()
        {

            if (_player == null)
                IntializePlayer();

            if (_player.PlayWhenReady)
                return;

            try
            {
                // From Android 8.0 focus is requested through an AudioFocusRequest tied to this
                // listener; older versions use the stream-type call. A refusal is only logged and
                // playback still goes on.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    using (var audioFocusRequestBuilder = new AudioFocusRequestClass.Builder(AudioFocus.Gain))
                    {
                        var audioFocusRequest = audioFocusRequestBuilder.SetOnAudioFocusChangeListener(this).Build();

                        var result = audioManager.RequestAudioFocus(audioFocusRequest);

                        if (result != AudioFocusRequest.Granted)
                            Console.WriteLine("Could not get audio focus");
                    }
                }
                else
                {
                    var audio = GetSystemService(Context.AudioService) as AudioManager;
                    if (audio.RequestAudioFocus(this, Stream.Music,
                                      AudioFocus.Gain) != AudioFocusRequest.Granted)
                        Console.WriteLine("Could not get audio focus");
                }

                // DefaultDataSourceFactory wraps the HTTP factory, so the same pipeline also opens
                // local URIs, and the extractor source reads the stream at _streamUrl.
                string userAgent = ExoPlayer.Util.Util.GetUserAgent(this, "ExoPlayerDemo");
                var uri = Uri.Parse(_streamUrl);
                var httpDataSourceFactory = new ExoPlayer.Upstream.DefaultHttpDataSourceFactory(userAgent);
                var dataSourceFactory = new ExoPlayer.Upstream.DefaultDataSourceFactory(this,
                    null, httpDataSourceFactory);
                var extractorMediaSource = new ExoPlayer.Source.ExtractorMediaSource(
                    uri, dataSourceFactory, new ExoPlayer.Extractor.DefaultExtractorsFactory(), null, null
                );
                // Prepare followed by PlayWhenReady starts audio once enough is buffered; the
                // started message goes out right away, before any sound is heard.
                _player.Prepare(extractorMediaSource);
                _player.PlayWhenReady = true;
                Xamarin.Forms.MessagingCenter.Send<PlayerStartedTaskMessage>(new PlayerStartedTaskMessage(),
                    PlayerStartedTaskMessage.PLAYER_STARTED_TASK_MESSAGE);
                // The Wi-Fi lock and foreground state come last, so a setup failure above takes
                // neither of them.
                AquireWifiLock();
                StartForeground();

            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Unable to start playback: " + ex);
                // This message reaches the Stop handler subscribed in OnStartCommand, which
                // releases the player that IntializePlayer created.
                MessagingCenter.Send<PlayerFinishedTaskMessage>(new PlayerFinishedTaskMessage(), PlayerFinishedTaskMessage.
                    PLAYER_FINISHED_TASK_MESSAGE);
            }
        }

        // Keeps Wi-Fi awake while streaming with the screen off. The lock is acquired once, when it
        // is made, so that Stop's one release frees it; Stop then drops it.
        void AquireWifiLock()
        {
            if (wifiLock == null)
            {
                wifiLock = wifiManager.CreateWifiLock(WifiMode.Full, "xamarin_wifi_lock");
                wifiLock.Acquire();
            }
        }

        void ReleaseWifiLock()
        {
            // The null check lets Stop run repeatedly, from OnDestroy, focus loss or messages,
            // without releasing the lock twice.
            if (wifiLock == null)
                return;

            wifiLock.Release();
            wifiLock = null;
        }

        // volumeUp is true when the player is muted: the notification then offers an
        // ActionVolumeUp button labelled PUSTI, otherwise an ActionVolumeDown button labelled
        // PAUZIRAJ. The stop button is added in both cases. Example: after a mute, Volume is 0, so
        // UpdateNotification passes true.
        private Notification CreateNotification(bool volumeUp = false)
        {
            NotificationManager manager = (NotificationManager)GetSystemService(NotificationService);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                //Android 8.0 requires a notification channel to be created and a channel Id provided to the notification builder. 
                if (manager.GetNotificationChannel(DEFAULT_CHANNEL_ID) == null)
                {
                    var channel = new NotificationChannel(DEFAULT_CHANNEL_ID, DEFAULT_CHANNEL_NAME, NotificationImportance.Low)
                    {
                        Description = DEFAULT_CHANNEL_DESCRITPION
                    };
                    manager.CreateNotificationChannel(channel);
                }
            }

            using (var builder = CreateNotificationBuilder())
            {
                // Stop goes through a broadcast receiver, not straight to the service; the
                // receiver posts PlayerFinishedTaskMessage, whose handler here calls Stop.
                var stopIntent = new Intent(this, typeof(NotificationStopReciever));
                stopIntent.SetAction(ActionStop);
                // Every PendingIntent here uses request code 1; they stay separate only because
                // their target components and actions differ.
                var stopPendingIntent = PendingIntent.GetBroadcast(this, 1, stopIntent, PendingIntentFlags.Immutable);

                builder.SetSmallIcon(Resource.Drawable.music_note)
                    .SetContentTitle(_title)
                    .SetContentText(_description)
                    .SetColor(GetColor(Resource.Color.primaryColor))
                    .SetVisibility(NotificationVisibility.Public)
                    .SetOngoing(true)
                    .AddAction(new Notification.Action(Resource.Drawable.music_note, "STOP", stopPendingIntent));

                if (volumeUp)
                {
                    var onIntent = new Intent(this, typeof(NotificationOnReciever));
                    onIntent.SetAction(ActionVolumeUp);
                    // The current text travels as extras so the receiver can pass it on in its
                    // message.
                    onIntent.PutExtra("StreamUrl", _streamUrl);
                    onIntent.PutExtra("Title", _title);
                    onIntent.PutExtra("Description", _description);
                    var unMuteIntent = PendingIntent.GetBroadcast(this, 1, onIntent, PendingIntentFlags.Immutable);


                    builder.AddAction(new Notification.Action(Resource.Drawable.music_note, "PUSTI", unMuteIntent));
                }
                else
                {
                    var offIntent = new Intent(this, typeof(NotificationOffReciever));
                    offIntent.SetAction(ActionVolumeDown);
                    offIntent.PutExtra("StreamUrl", _streamUrl);
                    offIntent.PutExtra("Title", _title);
                    offIntent.PutExtra("Description", _description);
                    var muteIntent = PendingIntent.GetBroadcast(this, 1, offIntent, PendingIntentFlags.Immutable);

                    builder.AddAction(new Notification.Action(Resource.Drawable.music_note, "PAUZIRAJ", muteIntent));
                }
                // Tapping the notification body opens MainActivity.
                var resultIntent = new Intent(this, typeof(MainActivity));
                var resultPendingIntent = PendingIntent.GetActivity(this, 1, resultIntent, PendingIntentFlags.Immutable);
                builder.SetContentIntent(resultPendingIntent);

                return builder.Build();
            }

        }

        private Notification.Builder CreateNotificationBuilder()
        {
            // The constructor that takes a channel id exists only from Android 8.0; older versions
            // use the plain one.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                return new Notification.Builder(this, DEFAULT_CHANNEL_ID);
            }
            return new Notification.Builder(this);
        }

        public override void OnDestroy()
        {
            // Stop releases the player, the lock and the foreground state; unsubscribing keeps
            // MessagingCenter from calling Stop on a destroyed service.
            Stop();
            MessagingCenter.Unsubscribe<PlayerFinishedTaskMessage>(this, PlayerFinishedTaskMessage.PLAYER_FINISHED_TASK_MESSAGE);
            base.OnDestroy();
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // Play and AquireWifiLock rely on these services; Android runs OnCreate before any
            // OnStartCommand, so they are set in time.
            audioManager = (AudioManager)GetSystemService(AudioService);
            wifiManager = (WifiManager)GetSystemService(WifiService);
        }

        void IntializePlayer()
        {
            // Adaptive track selection uses a bandwidth meter; the two listeners report errors,
            // stream end and metadata titles through MessagingCenter.
            var trackSelector = new ExoPlayer.Trackselection.DefaultTrackSelector(new ExoPlayer.Trackselection.AdaptiveTrackSelection.Factory(new ExoPlayer.Upstream.DefaultBandwidthMeter()));
            _player = ExoPlayer.ExoPlayerFactory.NewSimpleInstance(this, trackSelector);
            _player.AddListener(new MediaListener());
            _player.AddMetadataOutput(new MetadataListener());
        }

        void StartForeground()
        {
            // The default argument shows the mute button; the same id lets later updates replace
            // this notification.
            StartForeground(NOTIFICATION_ID, CreateNotification());
        }


        // Full loss stops and releases playback. A short loss pauses it. Ducking drops the volume
        // to 0.1, and regaining focus restores it to 1.0. The short-loss cases do nothing without
        // a player.
        public void OnAudioFocusChange(AudioFocus focusChange)
        {
            switch (focusChange)
            {
                case AudioFocus.Gain:
                    if (_player == null) IntializePlayer();

                    if (!_player.PlayWhenReady)
                    {
                        _player.PlayWhenReady = true;
                    }

                    // Setting full volume here also clears a mute made from the notification.
                    _player.Volume = 1.0f;
                    break;
                case AudioFocus.Loss:
                    Stop();
                    break;
                case AudioFocus.LossTransient:
                    if (_player != null)
                        _player.PlayWhenReady = false;

                    break;
                case AudioFocus.LossTransientCanDuck:
                    if (_player != null && _player.PlayWhenReady)
                    {
                        _player.Volume = 0.1f;
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// Pulls the quoted title from the metadata's string form and posts it: text containing
    /// title="Artist - Song" yields Artist - Song. The lazy match stops at the first closing quote,
    /// and an empty title is not sent.
    /// </summary>
    public class MetadataListener : Java.Lang.Object, ExoPlayer.Metadata.IMetadataOutput
    {
        public void OnMetadata(Metadata icyMetadata)
        {
            var musicTitle = System.Text.RegularExpressions.Regex.Match(icyMetadata.ToString(), "title=\"(.*?)\"");
            if (musicTitle.Success && musicTitle.Groups.Count > 1)
            {
                var title = musicTitle.Groups[1].Value;
                if (!string.IsNullOrEmpty(title))
                {
                    Xamarin.Forms.MessagingCenter.Send<IcyMetadataUpdateMessage>(
                        new IcyMetadataUpdateMessage(title),
                        IcyMetadataUpdateMessage.MESSAGE
                    );
                }

            }
        }
    }

    /// <summary>
    /// Target of the notification's stop button: it posts the stop message and then the finished
    /// message, which reaches the service's handler and calls Stop.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = false)]
    public class NotificationStopReciever : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            MessagingCenter.Send<StopLongRunningTaskMessage>(new StopLongRunningTaskMessage(), StopLongRunningTaskMessage.
                STOP_TASK_MESSAGE);

            MessagingCenter.Send<PlayerFinishedTaskMessage>(new PlayerFinishedTaskMessage(), PlayerFinishedTaskMessage.
                PLAYER_FINISHED_TASK_MESSAGE);
        }
    }


    /// <summary>
    /// Target of the mute button: it forwards the three extras in a volume-down message instead of
    /// calling the service directly.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = false)]
    public class NotificationOffReciever : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var streamUrl = intent.GetStringExtra("StreamUrl");
            var title = intent.GetStringExtra("Title");
            var description = intent.GetStringExtra("Description");
            MessagingCenter.Send<PlayerVolumeDownTaskMessage>(
                new PlayerVolumeDownTaskMessage(streamUrl, title, description), PlayerVolumeDownTaskMessage.PLAYER_VOLUME_DOWN_TASK_MESSAGE);
        }
    }

    /// <summary>
    /// Target of the unmute button: it forwards the three extras in a volume-up message, just as
    /// the mute receiver does for volume down.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = false)]
    public class NotificationOnReciever : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var streamUrl = intent.GetStringExtra("StreamUrl");
            var title = intent.GetStringExtra("Title");
            var description = intent.GetStringExtra("Description");
            MessagingCenter.Send<PlayerVolumeUpTaskMessage>(
                new PlayerVolumeUpTaskMessage(streamUrl, title, description), PlayerVolumeUpTaskMessage.PLAYER_VOLUME_UP_TASK_MESSAGE);
        }
    }


    /// <summary>
    /// Only errors and the ended state produce messages here; every other method in this class is
    /// empty.
    /// </summary>
    public class MediaListener : ExoPlayer.PlayerDefaultEventListener
    {
        public void OnIsPlayingChanged(bool isPlaying)
        {

        }

        public void OnPlaybackParametersChanged(ExoPlayer.PlaybackParameters playbackParameters)
        {

        }

        public void OnPlaybackSuppressionReasonChanged(int playbackSuppressionReason)
        {

        }

        public void OnPositionDiscontinuity(int reason)
        {

        }

        public void OnRepeatModeChanged(int repeatMode)
        {

        }

        public void OnSeekProcessed()
        {

        }

        public void OnShuffleModeEnabledChanged(bool shuffleModeEnabled)
        {

        }

        public void OnTimelineChanged(ExoPlayer.Timeline timeline, int reason)
        {

        }

        public void OnTracksChanged(ExoPlayer.Source.TrackGroupArray trackGroups, ExoPlayer.Trackselection.TrackSelectionArray trackSelections)
        {

        }




        public void OnLoadingChanged(bool isLoading)
        {

        }

        /// <summary>
        /// A playback error sends the same two messages as the notification's stop button, so the
        /// service ends up in Stop.
        /// </summary>
        public override void OnPlayerError(ExoPlayer.ExoPlaybackException error)
        {

            MessagingCenter.Send<StopLongRunningTaskMessage>(new StopLongRunningTaskMessage(), StopLongRunningTaskMessage.
                STOP_TASK_MESSAGE);

            MessagingCenter.Send<PlayerFinishedTaskMessage>(new PlayerFinishedTaskMessage(), PlayerFinishedTaskMessage.
                PLAYER_FINISHED_TASK_MESSAGE);
        }


        public override void OnPlayerStateChanged(bool playWhenReady, int playbackState)
        {
            // Only the ended state reports a finish; playWhenReady is not checked, so a paused
            // stream that ends still reports it.
            if (playbackState == ExoPlayer.IPlayer.StateEnded)
            {
                MessagingCenter.Send<PlayerFinishedTaskMessage>(new PlayerFinishedTaskMessage(), PlayerFinishedTaskMessage.
                    PLAYER_FINISHED_TASK_MESSAGE);
            }
        }
    }
}
