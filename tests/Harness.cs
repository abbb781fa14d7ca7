// The test harness: runs the built Player, the camera stand-in and the share server as child processes, as a phone
// runs the app (StringRes.Init and the scripts' statics run once per process), on loopback ports of their own.
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Xunit;

// What one Player run printed: its standard output (standard error after it) and how long it ran.
public sealed record Run(string Out, TimeSpan Took)
{
    // The lines the n-th `screen` command printed ("path: text"), n from 0.
    public string[] Screen(int n)
    {
        // blocks[0] is the output before the first `screen`, so screen n is blocks[n + 1].
        string[] blocks = Out.Split("> screen\n");
        if (n + 1 >= blocks.Length) throw new InvalidOperationException("no screen " + n + " in:\n" + Out);
        // A screen's lines end at the next console echo ("> ").
        return blocks[n + 1].Split('\n').TakeWhile(l => !l.StartsWith("> ")).ToArray();
    }

    // The text a `screen` shows on the object at that path (from a root), or null when it shows none there.
    public string Text(int screen, string path)
    {
        string line = Screen(screen).FirstOrDefault(l => l.StartsWith(path + ": "));
        // Skips the path and the ": " that follows it.
        return line?.Substring(path.Length + 2);
    }
}

// The emulated phone: a temporary folder for --phone, removed at the end.
public sealed class Phone : IDisposable
{
    /// <summary>
    /// Each Phone gets a fresh temporary folder, so runs share no state.
    /// </summary>
    public readonly string Root = Directory.CreateTempSubdirectory("x1phone").FullName;

    // A path in the phone folder, its folder made.
    public string At(string relative)
    {
        string path = Path.Combine(Root, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        return path;
    }

    // The Wi-Fi networks in reach: `ssid|capabilities|level|password|current` a line (README "The phone").
    public Phone Wifi(params string[] networks)
    {
        File.WriteAllLines(At("wifi.txt"), networks);
        return this;
    }

    // Runs the Player on this phone with the console lines given, until it quits or the timeout kills it.
    // Every setting points at 127.0.0.1 (ports nobody listens on unless `prefs` name a stand-in's); `prefs` come later and win.
    public Run Play(string input, params string[] prefs) => Play(input, null, TimeSpan.FromSeconds(90), prefs);

    // `seen` hears each line the Player prints as it comes, for a test that acts beside the app at a point of the run.
    public Run Play(string input, Action<string> seen, TimeSpan timeout, params string[] prefs)
    {
        var args = new List<string> { "--phone", Root };
        foreach (string pref in Harness.Loopback().Concat(prefs)) args.AddRange(new[] { "--pref", pref });
        using Process p = Harness.Start(Harness.Built("Player"), args);
        var clock = Stopwatch.StartNew();
        var stdout = new StringBuilder();
        p.OutputDataReceived += (_, e) =>
        {
            // Null Data marks the end of the output stream.
            if (e.Data == null) return;
            stdout.Append(e.Data).Append('\n');
            seen?.Invoke(e.Data);
        };
        p.BeginOutputReadLine();
        // Stderr is read while stdout is read asynchronously, so that neither pipe can fill and
        // stall the Player.
        Task<string> stderr = p.StandardError.ReadToEndAsync();
        try
        {
            // CRs are removed and exactly one trailing newline is kept so the last command is
            // complete; closing stdin ends the input.
            p.StandardInput.Write(input.Replace("\r", "").TrimEnd('\n') + "\n");
            p.StandardInput.Close();
        }
        catch (IOException) { } // it quit before reading it all
        // Kill(true) also ends child processes.
        if (!p.WaitForExit(timeout)) p.Kill(true);
        // WaitForExit without a timeout also waits for the async output handlers, so stdout is
        // complete before it is read.
        p.WaitForExit();
        string err = stderr.Result;
        return new Run(stdout.ToString() + (err.Length > 0 ? "stderr:\n" + err : ""), clock.Elapsed);
    }

    public void Dispose()
    {
        // A file still held open leaves the folder in place instead of failing the test.
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}

// A stand-in program (the camera, the share server) running beside the test; killed at the end.
public sealed class StandIn : IDisposable
{
    readonly Process process;
    readonly StringBuilder log = new StringBuilder();
    readonly string folder;

    // The --pref settings that point the app at it.
    public readonly string[] Prefs;

    // Its card (the camera) or its kept files (the share server).
    public string Dir => folder;

    // What it printed so far, a line per command it handled.
    public string Log { get { lock (log) return log.ToString(); } }

    // The camera stand-in on free ports with a temporary card folder (the card is DIR/mnt/extsd); options are
    // X1Camera's own (--uid, --password, --ssid, --wifi-password, --card-mb).
    public static StandIn Camera(params string[] options)
    {
        // The command port is UDP and the HTTP port is TCP.
        int cmd = Harness.FreePort(true), http = Harness.FreePort(false);
        string card = Directory.CreateTempSubdirectory("x1card").FullName;
        Directory.CreateDirectory(Path.Combine(card, "mnt", "extsd"));
        return new StandIn("X1Camera", card, new[] { "device_ip=127.0.0.1", "device_cmd_port=" + cmd, "device_http_port=" + http },
            new[] { "--card", card, "--cmd-port", cmd.ToString(), "--http-port", http.ToString() }.Concat(options));
    }

    // The share server on a free port, keeping the uploads in a temporary folder.
    public static StandIn ShareServer()
    {
        int port = Harness.FreePort(false);
        string dir = Directory.CreateTempSubdirectory("x1share").FullName;
        return new StandIn("ShareServer", dir, new[] { "share_server=http://127.0.0.1:" + port },
            new[] { "--port", port.ToString(), "--dir", dir });
    }

    StandIn(string name, string folder, string[] prefs, IEnumerable<string> args)
    {
        this.folder = folder;
        Prefs = prefs;
        process = Harness.Start(Harness.Built(name), args);
        var ready = new TaskCompletionSource();
        DataReceivedEventHandler keep = (_, e) =>
        {
            if (e.Data == null) return;
            // Output handlers run on pool threads, so every access to log takes the lock.
            lock (log) log.Append(e.Data).Append('\n');
            ready.TrySetResult();
        };
        process.OutputDataReceived += keep;
        process.ErrorDataReceived += keep;
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        if (!ready.Task.Wait(TimeSpan.FromSeconds(30)) || process.HasExited)
            throw new InvalidOperationException(name + " did not start: " + Log);
    }

    // A line on its standard input (the camera: "offline").
    public void Tell(string line)
    {
        process.StandardInput.WriteLine(line);
        process.StandardInput.Flush();
    }

    public void Dispose()
    {
        if (!process.HasExited) process.Kill(true);
        process.WaitForExit();
        process.Dispose();
        try { Directory.Delete(folder, true); } catch (IOException) { }
    }
}

public static class Harness
{
    // Wi-Fi networks (Phone.Wifi): the one the phone starts on, and the camera stand-in's (its default name and password).
    public const string HomeWifi = "HomeNet|[WPA2-PSK-CCMP][ESS]|-60|homepass1|current";
    public const string CameraWifi = "X360-CAMERA|[WPA2-PSK-CCMP][ESS]|-50|12345678";

    // Console lines that join the camera's network as a user does (WifiSelectView lists it after the current one, the
    // password dialog takes its password) and wait while the app finds the camera, connects and opens the preview.
    public const string JoinCamera = "tap UIController OpenWifiSelectView\nwait 1.5\ntap WifiItem1 OnClick\n"
        + "set PasswordInput text 12345678\ntap PasswordDialog OnClickOK\nwait 5\n";

    // Console lines that stop looking for the camera and open the phone's own gallery (offline mode).
    public const string Offline = "wait 1\ntap WifiConnectView OnClickCancelButton\ntap WifiConnectView SetVideoOfflineState\nwait 0.5\n";

    // The phone's media folder (CCGlobal.MEDIA_DIR) in the phone folder: the downloaded and saved photos and videos.
    public const string Media = "sdcard/DCIM/X1-DV/media/";

    /// <summary>
    /// The Root and Configuration values come from assembly metadata set at build time; a missing
    /// key throws.
    /// </summary>
    static string Meta(string key) =>
        typeof(Harness).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == key).Value;

    // The repository's root (the tests read the app's resources from there).
    public static string Root => Meta("Root");

    // The built program of that name (Player, X1Camera, ShareServer), built with the tests (tests/Tests.csproj).
    public static string Built(string name)
    {
        string dir = name == "Player" ? "Player" : Path.Combine("stubs", name);
        return Path.Combine(Root, dir, "bin", Meta("Configuration"), "net10.0", name + ".dll");
    }

    internal static Process Start(string dll, IEnumerable<string> args)
    {
        // Redirecting the streams requires UseShellExecute to be false.
        var psi = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
        };
        psi.ArgumentList.Add(dll);
        foreach (string a in args) psi.ArgumentList.Add(a);
        return Process.Start(psi);
    }

    // A loopback port free now (UDP or TCP).
    public static int FreePort(bool udp)
    {
        if (udp)
        {
            // Port 0 lets the system pick a free port.
            using var u = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)u.Client.LocalEndPoint).Port;
        }
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    // Settings that keep a run on loopback: the camera and the share server at 127.0.0.1, on ports nobody uses.
    internal static string[] Loopback() => new[]
    {
        "device_ip=127.0.0.1", "device_cmd_port=" + FreePort(true), "device_http_port=" + FreePort(false),
        "share_server=http://127.0.0.1:" + FreePort(false),
    };

    // A text of the app's resources (en/strings.xml, custom_product.xml), as StringRes reads it.
    public static string Str(string name)
    {
        string res = Path.Combine(Root, "src", "Assets", "Resources");
        // en/strings.xml is searched before custom_product.xml; the first match wins.
        foreach (string file in new[] { Path.Combine(res, "en", "strings.xml"), Path.Combine(res, "custom_product.xml") })
        {
            // Casting the attribute to string gives null, not an exception, for an element without
            // a name.
            XElement e = XDocument.Load(file).Root.Elements("string").FirstOrDefault(s => (string)s.Attribute("name") == name);
            if (e != null) return e.Value;
        }
        throw new KeyNotFoundException(name);
    }

    // Runs ffmpeg (test media) and fails the test if it fails.
    public static void Ffmpeg(params string[] args) => Tool("ffmpeg", new[] { "-v", "error", "-y" }.Concat(args));

    // Runs a tool to its end; fails the test if the tool fails; returns what it printed.
    public static string Tool(string name, IEnumerable<string> args)
    {
        var psi = new ProcessStartInfo(name) { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (string a in args) psi.ArgumentList.Add(a);
        using Process p = Process.Start(psi);
        // Stderr is drained asynchronously while stdout is read to its end, so a full stderr pipe
        // cannot block the tool.
        Task<string> err = p.StandardError.ReadToEndAsync();
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        Assert.True(p.ExitCode == 0, name + ": " + err.Result);
        return output;
    }
}
