// Stand-in for the ExoPlayer bindings, with only the members that src/Droid calls. The player really
// reads the stream over HTTP from the URI it is prepared with (asking for ICY metadata), drops the audio
// bytes, and hands each StreamTitle to its metadata outputs. A failed connection reaches the listeners
// as a player error, the stream's end as StateEnded. Released, it stops reading. Like a hosts entry on
// the device, the CALBEVEX_API setting points the URI's scheme, host and port at this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;

namespace Com.Google.Android.Exoplayer2
{
    using Com.Google.Android.Exoplayer2.Metadata;
    using Com.Google.Android.Exoplayer2.Source;

    public interface IPlayer
    {
        const int StateEnded = 4;
    }

    public class ExoPlaybackException : Exception
    {
        public ExoPlaybackException(string message, Exception cause) : base(message, cause)
        {
        }
    }

    public class PlaybackParameters : Java.Lang.Object
    {
    }

    public class Timeline : Java.Lang.Object
    {
    }

    public abstract class PlayerDefaultEventListener : Java.Lang.Object
    {
        public virtual void OnPlayerError(ExoPlaybackException error)
        {
        }

        public virtual void OnPlayerStateChanged(bool playWhenReady, int playbackState)
        {
        }
    }

    public static class ExoPlayerFactory
    {
        /// <summary>
        /// This stub ignores the context and the track selector, whereas ExoPlayer uses them to
        /// build its renderers and choose tracks.
        /// </summary>
        public static SimpleExoPlayer NewSimpleInstance(Context context, Trackselection.DefaultTrackSelector trackSelector) =>
            new SimpleExoPlayer();
    }

    public class SimpleExoPlayer : Java.Lang.Object
    {
        static readonly HttpClient Client = new HttpClient();
        readonly List<PlayerDefaultEventListener> _listeners = new List<PlayerDefaultEventListener>();
        readonly List<IMetadataOutput> _metadataOutputs = new List<IMetadataOutput>();
        readonly CancellationTokenSource _released = new CancellationTokenSource();

        public float Volume { get; set; } = 1;

        public bool PlayWhenReady { get; set; }

        public void AddListener(PlayerDefaultEventListener listener) => _listeners.Add(listener);

        public void AddMetadataOutput(IMetadataOutput output) => _metadataOutputs.Add(output);

        public void Prepare(ExtractorMediaSource mediaSource) => Task.Run(() => Read(mediaSource, _released.Token));

        public void Release() => _released.Cancel();

        async Task Read(ExtractorMediaSource source, CancellationToken token)
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, ApiUri(new Uri(source.Uri.ToString())));
                request.Headers.Add("Icy-MetaData", "1");
                using var response = await Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token);
                response.EnsureSuccessStatusCode();
                var metaInt = response.Headers.TryGetValues("icy-metaint", out var values) ? int.Parse(values.First()) : 0;
                using var stream = await response.Content.ReadAsStreamAsync(token);
                while (true)
                {
                    // While PlayWhenReady is false, this stub reads nothing from the stream, so no
                    // titles arrive; ExoPlayer keeps loading into its buffer while paused.
                    while (!PlayWhenReady)
                        await Task.Delay(50, token);
                    if (!await Skip(stream, metaInt > 0 ? metaInt : 4096, token))
                        break;
                    if (metaInt == 0)
                        continue;
                    var length = stream.ReadByte() * 16;
                    if (length < 0)
                        break;
                    var metadata = new byte[length];
                    await stream.ReadExactlyAsync(metadata, token);
                    var title = Regex.Match(Encoding.UTF8.GetString(metadata), "StreamTitle='(.*?)';");
                    if (title.Success)
                        OnMainThread(token, () => _metadataOutputs.ForEach(output =>
                            output.OnMetadata(new Metadata.Metadata($"ICY: title=\"{title.Groups[1].Value}\""))));
                }
                OnMainThread(token, () => _listeners.ForEach(listener => listener.OnPlayerStateChanged(PlayWhenReady, IPlayer.StateEnded)));
            }
            catch (Exception e) when (!token.IsCancellationRequested)
            {
                OnMainThread(token, () => _listeners.ForEach(listener => listener.OnPlayerError(new ExoPlaybackException(e.Message, e))));
            }
            catch (Exception)
            {
                // Released: the reading stops.
            }
        }

        // Callbacks run on the app's main thread, and not once the player is released.
        static void OnMainThread(CancellationToken token, Action callback)
        {
            lock (global::Android.OS.Looper.MainLooper)
            {
                if (!token.IsCancellationRequested)
                    callback();
            }
        }

        static async Task<bool> Skip(Stream stream, int count, CancellationToken token)
        {
            var buffer = new byte[count];
            var read = 0;
            while (read < count)
            {
                var n = await stream.ReadAsync(buffer.AsMemory(read, count - read), token);
                if (n == 0)
                    return false;
                read += n;
            }
            return true;
        }

        static Uri ApiUri(Uri uri)
        {
            var api = Environment.GetEnvironmentVariable("CALBEVEX_API");
            if (string.IsNullOrEmpty(api))
                return uri;
            var apiUri = new Uri(api);
            return new UriBuilder(uri) { Scheme = apiUri.Scheme, Host = apiUri.Host, Port = apiUri.Port }.Uri;
        }
    }
}

namespace Com.Google.Android.Exoplayer2.Metadata
{
    public class Metadata : Java.Lang.Object
    {
        readonly string _text;

        public Metadata(string text)
        {
            _text = text;
        }

        public override string ToString() => _text;
    }

    public interface IMetadataOutput
    {
        void OnMetadata(Metadata metadata);
    }
}

namespace Com.Google.Android.Exoplayer2.Upstream
{
    public class DefaultBandwidthMeter : Java.Lang.Object
    {
    }

    public class DefaultHttpDataSourceFactory : Java.Lang.Object
    {
        /// <summary>
        /// The user agent is ignored here, whereas ExoPlayer's HTTP data source sends it as the
        /// User-Agent header of each request.
        /// </summary>
        public DefaultHttpDataSourceFactory(string userAgent)
        {
        }
    }

    public class DefaultDataSourceFactory : Java.Lang.Object
    {
        public DefaultDataSourceFactory(Context context, Java.Lang.Object listener, DefaultHttpDataSourceFactory baseDataSourceFactory)
        {
        }
    }
}

namespace Com.Google.Android.Exoplayer2.Extractor
{
    public class DefaultExtractorsFactory : Java.Lang.Object
    {
    }
}

namespace Com.Google.Android.Exoplayer2.Source
{
    public class ExtractorMediaSource : Java.Lang.Object
    {
        /// <summary>
        /// Only the URI is kept. ExoPlayer reads through the given data source factory and
        /// extractors, and reports to the event listener on the handler; this stub ignores all of
        /// them.
        /// </summary>
        public ExtractorMediaSource(global::Android.Net.Uri uri, Upstream.DefaultDataSourceFactory dataSourceFactory,
            Extractor.DefaultExtractorsFactory extractorsFactory, Java.Lang.Object eventHandler, Java.Lang.Object eventListener)
        {
            Uri = uri;
        }

        internal global::Android.Net.Uri Uri { get; }
    }

    public class TrackGroupArray : Java.Lang.Object
    {
    }
}

namespace Com.Google.Android.Exoplayer2.Trackselection
{
    public class DefaultTrackSelector : Java.Lang.Object
    {
        public DefaultTrackSelector(AdaptiveTrackSelection.Factory adaptiveTrackSelectionFactory)
        {
        }
    }

    public class AdaptiveTrackSelection : Java.Lang.Object
    {
        public class Factory : Java.Lang.Object
        {
            public Factory(Upstream.DefaultBandwidthMeter bandwidthMeter)
            {
            }
        }
    }

    public class TrackSelectionArray : Java.Lang.Object
    {
    }
}

namespace Com.Google.Android.Exoplayer2.Util
{
    public static class Util
    {
        /// <summary>
        /// Gives a fixed Android version and no app or library version, whereas ExoPlayer builds
        /// the string from the app's version name, the device's Android release and its own
        /// version.
        /// </summary>
        public static string GetUserAgent(Context context, string applicationName) =>
            $"{applicationName} (Linux;Android 8.0) ExoPlayerLib";
    }
}
