// Stand-in for the station's content API: a small HTTP server on loopback. It serves the sample config
// (config.json); serves each stream with ICY metadata from its track list, and then ends it; serves the
// history page of what each stream has played; serves the playlist samples; counts votes; records prize
// game entries. It prints what it receives. Run alone: dotnet run --project stubs/ContentServer [port]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public class ContentServer
{
    const int MetaInt = 1024;
    const int BlocksPerTrack = 20;
    static readonly TimeSpan BlockDelay = TimeSpan.FromMilliseconds(100);

    static readonly Dictionary<string, string[]> Tracks = new Dictionary<string, string[]>
    {
        ["1"] = new[]
        {
            "Plavi talas - Leto u gradu", "Sever - Noćna vožnja", "Mostovi - Stari kraj",
            "Plavi talas - Jutro", "Ravnica - Polje", "Sever - Kiša"
        },
        ["2"] = new[] { "Ravnica - Kolo", "Ravnica - Sabor" }
    };

    readonly HttpListener _listener = new HttpListener();
    readonly Dictionary<string, List<string>> _history = new Dictionary<string, List<string>>();
    readonly Dictionary<int, int> _votes = new Dictionary<int, int>();
    readonly List<string> _entries = new List<string>();

    ContentServer(int port)
    {
        BaseUrl = $"http://127.0.0.1:{port}";
        _listener.Prefixes.Add(BaseUrl + "/");
    }

    public string BaseUrl { get; }

    /// <summary>
    /// Votes per item id: each vote adds one, each withdrawal takes one away.
    /// </summary>
    public IReadOnlyDictionary<int, int> Votes
    {
        get
        {
            lock (_votes)
                return new Dictionary<int, int>(_votes);
        }
    }

    /// <summary>
    /// The prize game entries received, as the JSON that was posted.
    /// </summary>
    public IReadOnlyList<string> Entries
    {
        get
        {
            lock (_entries)
                return _entries.ToList();
        }
    }

    public static ContentServer Start(int port)
    {
        var server = new ContentServer(port);
        server._listener.Start();
        Task.Run(server.Listen);
        Console.WriteLine($"[server] listening on {server.BaseUrl}");
        return server;
    }

    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? int.Parse(args[0]) : 5080);
        Thread.Sleep(Timeout.Infinite);
    }

    async Task Listen()
    {
        while (_listener.IsListening)
        {
            var context = await _listener.GetContextAsync();
            _ = Task.Run(() => Handle(context));
        }
    }

    async Task Handle(HttpListenerContext context)
    {
        var request = context.Request;
        var path = request.Url.AbsolutePath.TrimEnd('/');
        var id = path.Split('/').Last();
        var body = new StreamReader(request.InputStream).ReadToEnd();
        Console.WriteLine($"[server] {request.HttpMethod} {request.Url.PathAndQuery} {body}");
        try
        {
            if (path == "/api/ApplicationControllerApi")
                await Reply(context, "application/json", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "config.json")));
            else if (path.StartsWith("/stream/") && Tracks.ContainsKey(id))
                await Stream(context, Tracks[id], History(id));
            else if (path.StartsWith("/history/"))
                await Reply(context, "text/html", HistoryPage(History(id)));
            else if (path.StartsWith("/api/TabControllerApi/playlist/sample/"))
                await Stream(context, new[] { $"Uzorak {id}" }, null);
            else if (path.StartsWith("/api/InteractiveControllerApi/vote/"))
                await Reply(context, "application/json", Vote(request.QueryString["isVotedFor"] == "true", int.Parse(request.QueryString["itemId"])).ToString());
            else if (path == "/api/PrizeGameControllerApi/entry" && request.HttpMethod == "POST")
            {
                lock (_entries)
                    _entries.Add(body);
                await Reply(context, "application/json", "true");
            }
            else
            {
                context.Response.StatusCode = 404;
                context.Response.Close();
            }
        }
        catch (Exception e) when (e is HttpListenerException || e is IOException || e is ObjectDisposedException)
        {
            Console.WriteLine($"[server] {request.Url.PathAndQuery}: the client went away");
        }
    }

    static async Task Reply(HttpListenerContext context, string contentType, string text)
    {
        var bytes = Encoding.UTF8.GetBytes(text);
        context.Response.ContentType = contentType + "; charset=utf-8";
        context.Response.ContentLength64 = bytes.Length;
        await context.Response.OutputStream.WriteAsync(bytes);
        context.Response.Close();
    }

    List<string> History(string streamId)
    {
        lock (_history)
        {
            if (!_history.TryGetValue(streamId, out var played))
                _history[streamId] = played = new List<string>();
            return played;
        }
    }

    int Vote(bool isVotedFor, int itemId)
    {
        lock (_votes)
        {
            _votes.TryGetValue(itemId, out var count);
            return _votes[itemId] = count + (isVotedFor ? 1 : -1);
        }
    }

    static string HistoryPage(List<string> played)
    {
        lock (played)
        {
            var rows = played.AsEnumerable().Reverse().Select(entry => entry.Split('|'))
                .Select(entry => $"<tr><td>{entry[0]}</td><td>{WebUtility.HtmlEncode(entry[1])}</td></tr>");
            return "<html><body>\n<h1>Slušali smo</h1>\n<table class=\"history\"><tr><th colspan=\"2\">Prvi radio</th></tr>" +
                $"<tr><th>Vreme</th><th>Pesma</th></tr>{string.Join("", rows)}</table>\n</body></html>";
        }
    }

    /// <summary>
    /// Sends the tracks one after another, each as silent audio; with ICY metadata asked for, each
    /// track's title goes in the first metadata block. Then the stream ends.
    /// </summary>
    static async Task Stream(HttpListenerContext context, string[] tracks, List<string> history)
    {
        var withMetadata = context.Request.Headers["Icy-MetaData"] == "1" && history != null;
        context.Response.ContentType = "audio/mpeg";
        context.Response.SendChunked = true;
        if (withMetadata)
            context.Response.Headers["icy-metaint"] = MetaInt.ToString();
        var output = context.Response.OutputStream;
        foreach (var track in tracks)
        {
            if (history != null)
                lock (history)
                    history.Add($"{DateTime.Now:HH:mm}|{track}");
            for (var block = 0; block < BlocksPerTrack; block++)
            {
                await output.WriteAsync(new byte[MetaInt]);
                if (withMetadata)
                    await output.WriteAsync(Metadata(block == 0 ? track : null));
                await output.FlushAsync();
                await Task.Delay(BlockDelay);
            }
        }
        context.Response.Close();
    }

    static byte[] Metadata(string title)
    {
        if (title == null)
            return new byte[1];
        var text = Encoding.UTF8.GetBytes($"StreamTitle='{title}';");
        var block = new byte[1 + (text.Length + 15) / 16 * 16];
        block[0] = (byte)((block.Length - 1) / 16);
        text.CopyTo(block, 1);
        return block;
    }
}
