// Stand-in for Mono.Android: the Android SDK and the device under it, with only the members that
// src/Droid calls. It does the Android host's part for the app: services are created and started
// from intents, the foreground notification is kept and printed, a pending intent's Send() is a press
// on a notification button, toasts are kept and printed, and audio focus goes to the last requester.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// Does nothing in this stub; in Xamarin.Android, Dispose releases the object's reference
        /// to its Java peer.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public static class JavaSystem
    {
        /// <summary>
        /// Set by a test to observe the exit instead of ending the process.
        /// </summary>
        public static Action<int> ExitHandler { get; set; }

        /// <summary>
        /// Writes a line and, when ExitHandler is set, only calls it and returns; Java's
        /// System.exit ends the runtime.
        /// </summary>
        public static void Exit(int status)
        {
            Console.WriteLine($"[android] exit {status}");
            if (ExitHandler != null)
                ExitHandler(status);
            else
                Environment.Exit(status);
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.OS
{
    public interface IBinder
    {
    }

    public class Bundle : Java.Lang.Object
    {
    }

    /// <summary>
    /// The app's main thread, as a lock: services and player callbacks run holding it, one at a time.
    /// </summary>
    public class Looper
    {
        public static Looper MainLooper { get; } = new Looper();
    }

    public enum BuildVersionCodes
    {
        O = 26
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at API level 26 in this stub; on a device it is the running system's level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.O;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string _text;

        Uri(string text)
        {
            _text = text;
        }

        public static Uri Empty { get; } = new Uri(string.Empty);

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => _text;
    }
}

namespace Android.Net.Wifi
{
    public enum WifiMode
    {
        Full = 1
    }

    public class WifiManager : Java.Lang.Object
    {
        /// <summary>
        /// The lock returned here does nothing on Acquire or Release; Android's lock keeps the
        /// Wi-Fi radio awake while it is held.
        /// </summary>
        public WifiLock CreateWifiLock(WifiMode lockType, string tag) => new WifiLock();

        public class WifiLock : Java.Lang.Object
        {
            public void Acquire()
            {
            }

            public void Release()
            {
            }
        }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        SingleTop = 1
    }

    [Flags]
    public enum ConfigChanges
    {
        ScreenSize = 1024
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }
}

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AudioService = "audio";
        public const string NotificationService = "notification";
        public const string WifiService = "wifi";

        static readonly Dictionary<string, Java.Lang.Object> SystemServices = new Dictionary<string, Java.Lang.Object>
        {
            [AudioService] = new Android.Media.AudioManager(),
            [NotificationService] = new Android.App.NotificationManager(),
            [WifiService] = new Android.Net.Wifi.WifiManager()
        };

        static readonly Dictionary<Type, Android.App.Service> RunningServices = new Dictionary<Type, Android.App.Service>();

        /// <summary>
        /// An unknown name throws KeyNotFoundException here, where Android returns null.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => SystemServices[name];

        /// <summary>
        /// Always 0 in this stub; Android returns the resource's color and throws when the id is
        /// not found.
        /// </summary>
        public int GetColor(int id) => 0;

        /// <summary>
        /// Creates the service once, then hands it each intent, as Android does.
        /// </summary>
        public void StartService(Intent service)
        {
            // Runs OnCreate and OnStartCommand at once on the caller's thread; Android queues them
            // to the main thread and returns first.
            lock (Android.OS.Looper.MainLooper)
            {
                if (!RunningServices.TryGetValue(service.Type, out var running))
                {
                    running = (Android.App.Service)Activator.CreateInstance(service.Type);
                    RunningServices[service.Type] = running;
                    running.OnCreate();
                }
                // Every start passes flags 0 and startId 1; Android gives each start a new,
                // increasing startId.
                running.OnStartCommand(service, 0, 1);
            }
        }

        public bool StopService(Intent name)
        {
            lock (Android.OS.Looper.MainLooper)
            {
                if (!RunningServices.Remove(name.Type, out var running))
                    return false;
                running.OnDestroy();
                return true;
            }
        }

        /// <summary>
        /// The running instance of a service, as the system holds it; null when it is not running.
        /// </summary>
        public static T RunningService<T>() where T : Android.App.Service
        {
            lock (Android.OS.Looper.MainLooper)
                return RunningServices.TryGetValue(typeof(T), out var running) ? (T)running : null;
        }
    }

    public class Intent : Java.Lang.Object
    {
        readonly Dictionary<string, string> _extras = new Dictionary<string, string>();

        public Intent(Context packageContext, Type type)
        {
            Type = type;
        }

        public Intent(string action, Android.Net.Uri uri, Context packageContext, Type type) : this(packageContext, type)
        {
            Action = action;
        }

        public string Action { get; set; }

        internal Type Type { get; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            _extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => _extras.TryGetValue(name, out var value) ? value : null;
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.OS;

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
        }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        public void SetTheme(int resid)
        {
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnResume()
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        /// <summary>
        /// Calls OnDestroy at once; Android destroys the activity later, after onPause and onStop.
        /// </summary>
        public void Finish()
        {
            Console.WriteLine("[android] activity finished");
            OnDestroy();
        }

        // The host's part: Android calls these as the activity's life goes on.
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        public void PerformPause() => OnPause();

        public void PerformResume() => OnResume();
    }

    public enum StartCommandResult
    {
        Sticky = 1
    }

    [Flags]
    public enum StartCommandFlags
    {
    }

    public abstract class Service : Context
    {
        int? _foregroundId;

        public abstract IBinder OnBind(Intent intent);

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public virtual void OnCreate()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public void StartForeground(int id, Notification notification)
        {
            _foregroundId = id;
            NotificationManager.Post(id, notification);
        }

        public void StopForeground(bool removeNotification)
        {
            if (_foregroundId is int id && removeNotification)
                NotificationManager.Cancel(id);
            _foregroundId = null;
        }
    }

    public enum NotificationImportance
    {
        Low = 2
    }

    public enum NotificationVisibility
    {
        Public = 1
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 67108864
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
        }

        public string Id { get; }

        public string Description { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        static readonly Dictionary<string, NotificationChannel> Channels = new Dictionary<string, NotificationChannel>();
        static readonly Dictionary<int, Notification> Notifications = new Dictionary<int, Notification>();

        /// <summary>
        /// The notification now shown under this id, or null.
        /// </summary>
        public static Notification Shown(int id)
        {
            lock (Notifications)
                return Notifications.TryGetValue(id, out var notification) ? notification : null;
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (Channels)
                return Channels.TryGetValue(channelId, out var channel) ? channel : null;
        }

        /// <summary>
        /// A second channel with the same id replaces the first here; Android keeps the existing
        /// channel and updates only its name and description.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (Channels)
                Channels[channel.Id] = channel;
        }

        public void Notify(int id, Notification notification) => Post(id, notification);

        internal static void Post(int id, Notification notification)
        {
            lock (Notifications)
                Notifications[id] = notification;
            Console.WriteLine($"[android] notification {id}: {notification.Title} | {notification.Text} | " +
                string.Join(", ", notification.Actions.Select(a => a.Title)));
        }

        internal static void Cancel(int id)
        {
            lock (Notifications)
                Notifications.Remove(id);
            Console.WriteLine($"[android] notification {id} removed");
        }
    }

    public class Notification : Java.Lang.Object
    {
        public string Title { get; private set; }

        public string Text { get; private set; }

        public IList<Action> Actions { get; } = new List<Action>();

        public class Action : Java.Lang.Object
        {
            public Action(int icon, string title, PendingIntent intent)
            {
                Title = title;
                ActionIntent = intent;
            }

            public string Title { get; }

            public PendingIntent ActionIntent { get; }
        }

        public class Builder : Java.Lang.Object
        {
            readonly Notification _notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder(Context context, string channelId)
            {
            }

            public Builder SetSmallIcon(int icon) => this;

            public Builder SetContentTitle(string title)
            {
                _notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Text = text;
                return this;
            }

            public Builder SetColor(int argb) => this;

            public Builder SetVisibility(NotificationVisibility visibility) => this;

            public Builder SetOngoing(bool ongoing) => this;

            public Builder AddAction(Action action)
            {
                _notification.Actions.Add(action);
                return this;
            }

            /// <summary>
            /// Ignored, so tapping the body of the notification does nothing here; on Android it
            /// sends this PendingIntent.
            /// </summary>
            public Builder SetContentIntent(PendingIntent intent) => this;

            public Notification Build() => _notification;
        }
    }

    public class PendingIntent : Java.Lang.Object
    {
        readonly Context _context;
        readonly Intent _intent;

        PendingIntent(Context context, Intent intent)
        {
            _context = context;
            _intent = intent;
        }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(context, intent);

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(context, intent);

        /// <summary>
        /// What a press on the notification does: a broadcast reaches a new instance of its receiver.
        /// </summary>
        public void Send()
        {
            // Only broadcasts are delivered; a pending intent from GetActivity does nothing here,
            // where Android would start the activity.
            if (typeof(BroadcastReceiver).IsAssignableFrom(_intent.Type))
                ((BroadcastReceiver)Activator.CreateInstance(_intent.Type)).OnReceive(_context, _intent);
        }
    }
}

namespace Android.Media
{
    public enum AudioFocus
    {
        Gain = 1,
        Loss = -1,
        LossTransient = -2,
        LossTransientCanDuck = -3
    }

    public enum AudioFocusRequest
    {
        Granted = 1
    }

    public enum Stream
    {
        Music = 3
    }

    public class AudioFocusRequestClass : Java.Lang.Object
    {
        internal AudioManager.IOnAudioFocusChangeListener Listener { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly AudioFocusRequestClass _request = new AudioFocusRequestClass();

            public Builder(AudioFocus focusGain)
            {
            }

            public Builder SetOnAudioFocusChangeListener(AudioManager.IOnAudioFocusChangeListener listener)
            {
                _request.Listener = listener;
                return this;
            }

            public AudioFocusRequestClass Build() => _request;
        }
    }

    public class AudioManager : Java.Lang.Object
    {
        static IOnAudioFocusChangeListener _focusHolder;

        public interface IOnAudioFocusChangeListener
        {
            void OnAudioFocusChange(AudioFocus focusChange);
        }

        public AudioFocusRequest RequestAudioFocus(AudioFocusRequestClass focusRequest)
        {
            // Always granted, and the previous holder is told nothing; Android sends a focus-loss
            // change to the listener that loses focus.
            _focusHolder = focusRequest.Listener;
            return AudioFocusRequest.Granted;
        }

        public AudioFocusRequest RequestAudioFocus(IOnAudioFocusChangeListener l, Stream streamType, AudioFocus durationHint)
        {
            _focusHolder = l;
            return AudioFocusRequest.Granted;
        }

        /// <summary>
        /// The system's part: another app takes the audio focus, or gives it back.
        /// </summary>
        public static void ChangeFocus(AudioFocus focusChange)
        {
            Console.WriteLine($"[android] audio focus {focusChange}");
            _focusHolder?.OnAudioFocusChange(focusChange);
        }
    }
}

namespace Android.Widget
{
    using Android.Content;

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        static readonly List<string> ShownTexts = new List<string>();
        readonly string _text;

        Toast(string text)
        {
            _text = text;
        }

        /// <summary>
        /// The texts of the toasts shown so far, oldest first.
        /// </summary>
        public static IReadOnlyList<string> Shown
        {
            get
            {
                lock (ShownTexts)
                    return ShownTexts.ToList();
            }
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show()
        {
            lock (ShownTexts)
                ShownTexts.Add(_text);
            Console.WriteLine($"[android] toast: {_text}");
        }
    }
}
