// Stand-in for Xamarin.Forms.Platform.Android and Xamarin.Essentials on the Android stand-in. Forms.Init
// gives Xamarin.Forms its platform services; FormsAppCompatActivity shows the application's pages as a
// platform does (appearing, disappearing, back button, sleep and resume) and prints each page shown.
// No renderer runs: a ScrollView's scroll request is answered as finished, as its renderer would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static readonly List<string> OpenedUriTexts = new List<string>();

        /// <summary>
        /// The URIs that the app has opened so far (Device.OpenUri, Launcher.OpenAsync), oldest first.
        /// </summary>
        public static IReadOnlyList<string> OpenedUris
        {
            get
            {
                lock (OpenedUriTexts)
                    return OpenedUriTexts.ToList();
            }
        }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Device.PlatformServices = new PlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
        }

        internal static void Open(string uri)
        {
            lock (OpenedUriTexts)
                OpenedUriTexts.Add(uri);
            Console.WriteLine($"[android] open {uri}");
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>
        /// The app's own files (the image cache), in a folder beside the app.
        /// </summary>
        class AppStorage : IIsolatedStorageFile
        {
            static readonly string Root = Path.Combine(AppContext.BaseDirectory, "storage");

            static string Full(string path) => Path.Combine(Root, path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) =>
                Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
                OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }

        class PlatformServices : IPlatformServices
        {
            static readonly HttpClient Client = new HttpClient();

            public bool IsInvokeRequired => false;

            /// <summary>
            /// Always Light here; a device reports the user's theme.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            /// <summary>
            /// Runs the action at once on the calling thread; Xamarin.Forms on Android posts it to
            /// the UI thread's queue.
            /// </summary>
            public void BeginInvokeOnMainThread(Action action) => action();

            /// <summary>
            /// Throws, so any Xamarin.Forms animation fails here; Android supplies a frame ticker.
            /// </summary>
            public Ticker CreateTicker() => throw new NotSupportedException("No animations run on the stand-in.");

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input) =>
                Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

            /// <summary>
            /// Every named size is 14 here; Android maps each NamedSize to its own size.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

            public Color GetNamedColor(string name) => Color.Default;

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
                Client.GetStreamAsync(uri, cancellationToken);

            public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage();

            public void OpenUriAction(Uri uri) => Open(uri.ToString());

            /// <summary>
            /// The callback runs on a thread-pool thread, not on the main thread as on Android;
            /// returning true re-arms it for one more interval.
            /// </summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ =>
                {
                    if (callback())
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else
                        timer.Dispose();
                }, null, interval, Timeout.InfiniteTimeSpan);
            }

            public void QuitApplication()
            {
            }

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
                new SizeRequest(Size.Zero);
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application _application;
        Page _shown;
        Page _shownTab;

        public int TabLayoutResource { get; set; }

        public int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            _application = application;
            application.DescendantAdded += (sender, e) =>
            {
                if (e.Element is ScrollView scrollView)
                    scrollView.ScrollToRequested += (s, args) => ((IScrollViewController)scrollView).SendScrollFinished();
            };
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    Show(application.MainPage);
            };
            Show(application.MainPage);
            application.SendStart();
        }

        void Show(Page page)
        {
            _shown?.SendDisappearing();
            _shown = page;
            if (page is TabbedPage tabs)
            {
                _shownTab = tabs.CurrentPage;
                tabs.CurrentPageChanged += (sender, e) =>
                {
                    _shownTab?.SendDisappearing();
                    _shownTab = tabs.CurrentPage;
                    _shownTab?.SendAppearing();
                    Console.WriteLine($"[android] tab shown: {_shownTab?.Title}");
                };
                Console.WriteLine($"[android] page shown: {page.Title} [{string.Join(" | ", tabs.Children.Select(t => t.Title))}]");
            }
            else
            {
                Console.WriteLine($"[android] page shown: {page?.Title}");
            }
            page?.SendAppearing();
        }

        public override void OnBackPressed()
        {
            if (!_application.MainPage.SendBackButtonPressed())
                base.OnBackPressed();
        }

        protected override void OnPause()
        {
            _application.SendSleep();
            base.OnPause();
        }

        protected override void OnResume()
        {
            base.OnResume();
            _application.SendResume();
        }
    }
}

namespace Xamarin.Essentials
{
    /// <summary>
    /// Kept in a file in the app's folder, as the device keeps them across launches.
    /// </summary>
    public static class Preferences
    {
        public static readonly string FilePath = Path.Combine(AppContext.BaseDirectory, "preferences.json");

        static Dictionary<string, string> Load() => File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();

        static void Save(string key, string value)
        {
            lock (FilePath)
            {
                var values = Load();
                values[key] = value;
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
            }
        }

        public static bool ContainsKey(string key)
        {
            lock (FilePath)
                return Load().ContainsKey(key);
        }

        public static string Get(string key, string defaultValue)
        {
            lock (FilePath)
                return Load().TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static int Get(string key, int defaultValue) => int.TryParse(Get(key, null), out var value) ? value : defaultValue;

        public static void Set(string key, string value) => Save(key, value);

        public static void Set(string key, int value) => Save(key, value.ToString());
    }

    public static class Launcher
    {
        /// <summary>
        /// True for any absolute URI here; on a device it is true only when an installed app can
        /// open it.
        /// </summary>
        public static Task<bool> CanOpenAsync(string uri) => Task.FromResult(Uri.TryCreate(uri, UriKind.Absolute, out _));

        public static Task OpenAsync(string uri)
        {
            // Records and prints the URI; no app is launched.
            Forms.Forms.Open(uri);
            return Task.CompletedTask;
        }
    }
}
