/*
 * Each test's Play starts the server process on a port found free and waits until it accepts
 * connections. Start then launches the launcher, whose output lines feed a shared queue. Commands
 * go to the launcher's standard input, and Read collects lines up to the launcher's ">" prompt, so
 * each Do returns only that command's output. Get and Post reach the server through a proxy aimed
 * at the local port. Dispose kills both processes and deletes the temporary game folder.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// What stubs/play does, for one test: the server stand-in on a free port with its own whitelist,
/// and the launcher with its own game folder, pointed at the server through the proxy setting.
/// </summary>
public sealed class Play : IDisposable
{
    /// <summary>
    /// Root is four levels above the test output folder, and Configuration is the name of the
    /// output folder's parent; the stubs are looked up under that same configuration name.
    /// </summary>
    static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
    public readonly string GameDir = Directory.CreateTempSubdirectory("un-game").FullName;
    public readonly HttpClient Server;
    readonly int port;
    readonly Process server;
    Process? launcher;
    /// <summary>
    /// A new collection is made on each Start. Each process keeps the collection that was current
    /// when it started, so server lines and an earlier launcher's lines never reach a later Read.
    /// </summary>
    BlockingCollection<string> output = new();
    /// <summary>The launcher's system locale, e.g. de_DE.UTF-8; else the test's own.</summary>
    public string? Locale;

    public Play(bool whitelisted = true)
    {
        // Binding port 0 lets the OS pick a free port, which is released when the probe is
        // disposed so the server can take it.
        using (var probe = new TcpListener(IPAddress.Loopback, 0))
        {
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
        }
        string whitelist = Path.Combine(GameDir, "whitelist.json");
        // An empty JSON array as the whitelist makes every loaded plugin count as flagged.
        File.WriteAllText(whitelist, whitelisted ? File.ReadAllText(Path.Combine(Root, "stubs/Server/whitelist.json")) : "[]");
        server = Start("Server", null, "--urls", $"http://127.0.0.1:{port}", "--whitelist", whitelist, "--Logging:LogLevel:Default=Warning");
        // Requests go to a fixed host name and the proxy routes them to the local server, the same
        // way the launcher reaches it.
        Server = new HttpClient(new HttpClientHandler { Proxy = new WebProxy($"http://127.0.0.1:{port}") }) { BaseAddress = new Uri("http://runs.example/") };
        // Tries to connect every 100 ms. After 30 seconds the exception filter stops matching and
        // the SocketException escapes the constructor.
        for (var until = DateTime.Now.AddSeconds(30); ; Thread.Sleep(100))
            try { using var _ = new TcpClient("127.0.0.1", port); break; }
            catch (SocketException) when (DateTime.Now < until) { }
    }

    public string Start(string steamId = "1001")
    {
        output = new();
        launcher = Start("Launcher", steamId);
        // Returns the startup output up to the first prompt.
        return Read();
    }

    public string Do(string command)
    {
        launcher!.StandardInput.WriteLine(command);
        return Read();
    }

    /// <summary>Runs the command, then shows the screen.</summary>
    public string After(string command)
    {
        Do(command);
        return Do("show");
    }

    public void Quit()
    {
        launcher!.StandardInput.WriteLine("quit");
        // Waiting for exit ensures the launcher has finished writing its files before the test
        // reads them or starts it again.
        launcher.WaitForExit();
    }

    /// <summary>
    /// Blocks on .Result. GetStringAsync throws on a non-success status, and Post checks the status
    /// explicitly.
    /// </summary>
    public string Get(string path) => Server.GetStringAsync(path).Result;

    public void Post(string path, Dictionary<string, string> form) => Server.PostAsync(path, new FormUrlEncodedContent(form)).Result.EnsureSuccessStatusCode();

    /// <summary>The deaths that another player would be shown in Level 0-1 at difficulty 2, tier 0.</summary>
    public string DeathsSeen(int atLeast)
    {
        // Each death object holds one steamId, so Split yields atLeast + 1 parts once atLeast
        // deaths are in. After ten seconds whatever the server holds is returned, which is how an
        // empty list gets checked.
        for (var until = DateTime.Now.AddSeconds(10); ; Thread.Sleep(100))
        {
            string deaths = Get("ultranightmare/deaths/9/Level 0-1/2/0");
            if (deaths.Split("steamId").Length > atLeast || DateTime.Now > until) return deaths;
        }
    }

    string Read()
    {
        var text = new System.Text.StringBuilder();
        while (true)
        {
            // Sixty seconds without a line throws, with the output read so far as the message.
            if (!output.TryTake(out var line, TimeSpan.FromSeconds(60))) throw new TimeoutException(text.ToString());
            if (line == ">") return text.ToString();
            text.AppendLine(line);
        }
    }

    Process Start(string project, string? steamId, params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
        start.ArgumentList.Add(Path.Combine(Root, "stubs", project, "bin", Configuration, "net10.0", project + ".dll"));
        foreach (var arg in args) start.ArgumentList.Add(arg);
        start.Environment["UN_GAME_DIR"] = Path.Combine(GameDir, "game");
        start.Environment["UN_STEAM_ID"] = steamId;
        if (Locale != null) start.Environment["LC_ALL"] = Locale;
        start.Environment["http_proxy"] = $"http://127.0.0.1:{port}";
        // These variables are removed from the inherited environment so they cannot override or
        // bypass the http_proxy set above.
        foreach (var name in new[] { "no_proxy", "NO_PROXY", "HTTP_PROXY" }) start.Environment.Remove(name);
        var process = Process.Start(start)!;
        // The handler keeps the collection as it is now, not the field, which the next Start
        // replaces.
        var lines = output;
        process.OutputDataReceived += (_, e) => { if (e.Data != null) lines.Add(e.Data); };
        process.BeginOutputReadLine();
        return process;
    }

    public void Dispose()
    {
        foreach (var process in new[] { launcher, server })
            if (process is { HasExited: false }) process.Kill(true);
        Directory.Delete(GameDir, true);
    }
}
