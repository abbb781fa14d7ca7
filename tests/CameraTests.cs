// The camera link: connecting, the live preview, recording, photos, slow motion, the options, the camera's
// Wi-Fi password and losing the camera's Wi-Fi, each through the Player with the camera stand-in.
using System.Diagnostics;
using System.Xml.Linq;
using Xunit;
using static Harness;
using static CameraTests;

public class CameraTests
{
    /// <summary>
    /// Path prefix of the preview's children, ending in a slash so that callers can append a child
    /// name such as Waiting, Counter or RecordCounter.
    /// </summary>
    internal const string Preview = "UIController/MainView/PreviewView/Portrait/PreviewRoot/Preview/";
    /// <summary>
    /// Prefix of the option panels (OptRecordFragment, OptCaptureFragment), also ending in a slash
    /// so that set and show steps can append a child and its member.
    /// </summary>
    internal const string Modes = "UIController/MainView/PreviewView/Portrait/StatePanelRoot/ModeStatePanel/";
    /// <summary>
    /// Full path of the toast's text object; Shown finds its printed text under ToastText +
    /// ".text".
    /// </summary>
    internal const string ToastText = "UIController/Toast/TosatTop/Text";
    /// <summary>
    /// A whole script step, newline included, that prints the toast's text; tests append it after
    /// each action whose toast they check, so the toasts come back in the order of those actions.
    /// </summary>
    internal const string ShowToast = "show " + ToastText + " text\n";
    /// <summary>
    /// The confirm or loading dialog whose Title and button texts the tests read from screens and
    /// show steps.
    /// </summary>
    internal const string Dialog = "UIController/MidConfirmLoadingDialog";

    // What the `show` commands printed for an object (its active state: "True"/"False") or for "OBJECT.MEMBER", in order.
    internal static string[] Shown(Run run, string what) => run.Out.Split('\n')
        .Where(l => l.StartsWith(what + ": active=") || l.StartsWith(what + " = "))
        .Select(l => l[what.Length] == ':' ? l.Split("active=")[1].Split(' ')[0] : l.Substring(what.Length + 3)).ToArray();

    // An array of the app's resources (arrays.xml), as StringRes reads it.
    internal static string[] Arr(string name) => XDocument.Load(Path.Combine(Root, "src", "Assets", "Resources", "arrays.xml")).Root
        .Elements().First(e => (string)e.Attribute("name") == name).Elements("item").Select(i => i.Value).ToArray();

    // Waits until the camera has logged that text: the moment the test acts, as the world around the phone would.
    internal static async Task Until(StandIn camera, string text)
    {
        // The wait is bounded at sixty seconds, so a camera that never logs the text fails the
        // test with its whole log attached instead of hanging it.
        var clock = Stopwatch.StartNew();
        // Polls the camera's log every 50 ms; the match is a substring anywhere in the log, so
        // text logged before the call returns at once.
        while (!camera.Log.Contains(text))
        {
            if (clock.Elapsed > TimeSpan.FromSeconds(60)) throw new TimeoutException("no '" + text + "' in:\n" + camera.Log);
            await Task.Delay(50);
        }
    }

    // The phone joins the camera's Wi-Fi in the app, which connects and opens the preview; then the script runs.
    internal static Run Connected(StandIn camera, string script, Phone phone = null)
    {
        using Phone own = phone == null ? new Phone().Wifi(HomeWifi, CameraWifi) : null;
        // Plays the join script with its "wait 5" step shortened to "wait 3.5", if it has one,
        // followed by the test's script, using the camera's prefs. A phone passed in is used as is
        // and left to the caller; only a phone made here is disposed when the call returns.
        return (phone ?? own).Play(JoinCamera.Replace("wait 5", "wait 3.5") + script, camera.Prefs);
    }

    [Fact]
    public void ConnectSavesTheCameraAndOpensThePreviewWithItsConfigurationAndCard()
    {
        // The uid given to the camera is the one expected back in the phone's saved device record.
        using var camera = StandIn.Camera("--uid", "X1TEST0042");
        Directory.CreateDirectory(Path.Combine(camera.Dir, "mnt", "extsd", "video"));
        // Forty small videos make a list long enough to arrive in two packets, and countAllFiles
        // must still report all forty once they are joined.
        for (int i = 0; i < 40; i++) File.WriteAllText(Path.Combine(camera.Dir, "mnt", "extsd", "video", "VID_" + i + ".mp4"), "x");
        using var phone = new Phone().Wifi(HomeWifi, CameraWifi);
        Run run = Connected(camera, "show PreviewView\nshow FileDevFragment countAllFiles\n", phone);
        // The device list holds one tab-separated line per camera; Single fails if this camera's
        // ssid was saved twice or not at all.
        string record = File.ReadAllLines(phone.At("sdcard/DCIM/X1-DV/devices.txt")).Single(l => l.StartsWith("ssid=X360-CAMERA\t"));
        // The record keeps the ssid, the Wi-Fi password used to join, the uid and the camera's
        // version, in that order.
        Assert.Equal("ssid=X360-CAMERA\tssidpwd=12345678\tuid=X1TEST0042\tversion=X1Camera-1.0", record);
        Assert.Equal(new[] { "True" }, Shown(run, "UIController/MainView/PreviewView"));
        Assert.Contains(" 2 packets", camera.Log); // the card's list came in two packets and was joined whole
        Assert.Equal(new[] { "40" }, Shown(run, "UIController/MainView/GalleryView/FileDevFragment.countAllFiles"));
    }

    [Fact]
    public void ConnectWithAWrongPasswordShowsTheErrorPanel()
    {
        // The camera's Wi-Fi password differs from the one the join script uses, so the connection
        // is refused.
        using var camera = StandIn.Camera("--password", "another99");
        Run run = Connected(camera, "show ConnectError\nshow MainView\n");
        // The error panel under WifiConnectView shows while MainView stays inactive: the app never
        // gets past the connect view.
        Assert.Equal(new[] { "True" }, Shown(run, "UIController/WifiConnectView/ConnectError"));
        Assert.Equal(new[] { "False" }, Shown(run, "UIController/MainView"));
    }

    [Fact]
    public void ACameraThatNeverAnswersLeadsToTheErrorPanelAndRefreshSearchesAgain()
    {
        // The phone sees only the home network, so no camera can be found and each search attempt
        // fails.
        using var phone = new Phone().Wifi(HomeWifi);
        // The panel is read at the start, after about 4 s and after about 7.5 s; only the third
        // read, once the search has given up, should find it shown, and the refresh tap must hide
        // it again.
        Run run = phone.Play("show ConnectError\nwait 4\nshow ConnectError\nwait 3.5\nshow ConnectError\n"
            + "tap WifiConnectView OnClickRefreshButton\nshow ConnectError\nquit");
        Assert.Equal(new[] { "False", "False", "True", "False" }, Shown(run, "UIController/WifiConnectView/ConnectError"));
        // Index 2 of the split is the output between the second and third reads, where the fifth
        // search attempt is logged.
        Assert.Contains("searchDevCount is ==5", run.Out.Split("> show ConnectError")[2]); // the search past SEARCH_MX_COUNT gives up
        // The first count logged after the refresh tap is 1: the refresh starts the search count
        // over.
        Assert.Equal("searchDevCount is ==1", run.Out.Split("OnClickRefreshButton")[1].Split('\n').First(l => l.StartsWith("searchDevCount")));
    }

    [Fact]
    public void PreviewWaitsForTheStreamStopsItWhenLeftAndTheDeviceCheckFails()
    {
        using var camera = StandIn.Camera();
        // Leaving for the gallery and coming back must stop and restart the stream; the Waiting
        // overlay shows until the stream arrives, about a second later. The first screen holds the
        // failed device check, and its OK leads the app to exit.
        Run run = Connected(camera, "tap MainView OpenGalleryView\ntap MainView OpenPreviewView\nshow " + Preview + "Waiting\nwait 1\nshow " + Preview + "Waiting\n"
            + "screen\ntap MidConfirmLoadingDialog OnClickOK\nwait 30\nscreen");
        Assert.Equal(new[] { "True", "False" }, Shown(run, Preview + "Waiting"));
        // Only the first three stream commands count; the Select keeps the part after their last
        // underscore, START or STOP.
        string[] stream = camera.Log.Split('\n').Where(l => l.StartsWith("AW_IOTYPE_USER_IPCAM_ST")).Take(3).ToArray();
        Assert.Equal(new[] { "START", "STOP", "START" }, stream.Select(l => l.Split(' ')[0].Split('_').Last()));
        // The device check's failure dialog is on the first screen; after its OK the app exits
        // through totalExit, so no second screen is taken and run.Screen(1) throws.
        Assert.Equal(Str("verify_device_false"), run.Text(0, Dialog + "/Title"));
        Assert.Contains("totalExit()", run.Out);
        Assert.Throws<InvalidOperationException>(() => run.Screen(1));
    }

    [Fact]
    public void CameraWifiPasswordIsCheckedThenChanged()
    {
        using var camera = StandIn.Camera();
        // Each try taps confirm and then prints the toast, so one toast text is printed per try.
        string confirm = "tap WiFiSettingView OnClickConfirm\n" + ShowToast;
        // Tries in order: an empty new password, 7 characters, 17 characters, a wrong old
        // password, a confirmation that differs, then a valid change to abcdefgh, whose dialog the
        // last screen captures.
        Run run = Connected(camera, "tap UIController OpenWifiSettingView\nset wifi_old text 12345678\n" + confirm
            + "set wifi_new text 1234567\n" + confirm + "set wifi_new text 12345678901234567\n" + confirm
            + "set wifi_new text abcdefgh\nset wifi_old text 11111111\n" + confirm + "set wifi_old text 12345678\n"
            + "set wifi_confirm text abcdefgx\n" + confirm + "set wifi_confirm text abcdefgh\ntap WiFiSettingView OnClickConfirm\nwait 6.5\nscreen\n");
        // A new password that is too short and one that is too long give the same message, so it
        // is expected twice in a row.
        string length = Str("new_password") + Str("wifi_wrong_regx");
        Assert.Equal(new[] { Str("new_password") + Str("wifi_is_null"), length, length, Str("wifi_oldwifi_error"), Str("wifi_not_equal") },
            Shown(run, ToastText + ".text"));
        // Only the last try reaches the camera, which logs the new password of its network.
        Assert.Contains("ssid=X360-CAMERA new password abcdefgh", camera.Log);
        Assert.Equal(Str("wifi_set_success_restart_app"), run.Text(0, Dialog + "/Title"));
    }

    [Fact]
    public async Task LosingTheCameraWifiAsksToRestart()
    {
        using var camera = StandIn.Camera();
        using var phone = new Phone().Wifi(HomeWifi, CameraWifi);
        // The script plays on a worker thread so that the test can change the phone's networks
        // while it runs.
        Task<Run> run = Task.Run(() => Connected(camera, "wait 3\nscreen\n", phone));
        // The request for build.prop marks the device check; the camera's network is dropped only
        // after it.
        await Until(camera, "GET /system/build.prop");
        await Task.Delay(300); // after the device check's dialog
        phone.Wifi(HomeWifi); // the camera is turned off: its network is gone
        // The single screen, taken after the network is lost, shows the dialog asking to restart
        // because the Wi-Fi changed.
        Assert.Equal(Str("wifi_change_restart_app"), (await run).Text(0, Dialog + "/Title"));
    }
}

// Recording, photos, slow motion and the options: a class of their own, so that xunit runs them beside the others.
public class CameraControlTests
{
    [Fact]
    public async Task RecordCountsUntilStoppedLocksOtherViewsAndNeedsCardAndSpace()
    {
        // A card of 1100 MB; the 200 MB file written while recording leaves 900 MB, which the
        // camera reports and which leads to the storage-limit toast.
        using var camera = StandIn.Camera("--card-mb", "1100");
        string extsd = Path.Combine(camera.Dir, "mnt", "extsd");
        const string counter = Preview + "RecordCounter";
        // Script: start recording, read the counter after 2.2 s, try the gallery (refused while
        // recording), tap to stop, read the counter, tap again (refused for space), then after 3 s
        // tap once more, when the card is gone.
        Task<Run> run = Task.Run(() => Connected(camera, "tap PreviewView OnClickVideoPorRecord\nwait 2.2\nshow " + counter + "/Text text\n"
            + "tap MainView OpenGalleryView\n" + ShowToast + "show GalleryView\ntap PreviewView OnClickVideoPorRecord\nwait 0.3\n"
            + "show " + counter + "\nshow " + counter + "/Text text\ntap PreviewView OnClickVideoPorRecord\n" + ShowToast
            + "wait 3\ntap PreviewView OnClickVideoPorRecord\n" + ShowToast));
        // The file is made only once recording has begun, so the lower free space is reported
        // during this session.
        await Until(camera, "NAT_CMD_RECORD_ON_OFF sid=1 value=1");
        // 200 << 20 bytes is 200 MB, so the 1100 MB card reports 900 MB left.
        using (FileStream video = File.Create(Path.Combine(extsd, "video.mp4"))) video.SetLength(200 << 20); // the recording fills the card
        await Until(camera, "remain=900MB");
        await Task.Delay(1000);
        // The card is removed only after the camera has reported 900 MB and a further second has
        // passed, so the second refused tap meets the space limit and the third meets no card.
        Directory.Delete(extsd, true); // then the card is taken out
        Run r = await run;
        // Read 2.2 s after starting, the counter may show one to three seconds to allow for timing
        // slack.
        Assert.Matches("^00:0[1-3]$", Shown(r, counter + "/Text.text")[0]);
        Assert.Contains("NAT_CMD_RECORD_ON_OFF sid=1 value=0", camera.Log);
        Assert.Equal(new[] { Str("recording_not_allow_doing_anything"), Str("dev_storage_limit"), Str("file_dev_has_no_card") },
            Shown(r, ToastText + ".text"));
        Assert.Equal(new[] { "False" }, Shown(r, "UIController/MainView/GalleryView"));
        Assert.Equal(new[] { "False" }, Shown(r, counter));
        // The second text read, taken after stopping, shows the counter reset to 00:00.
        Assert.Equal("00:00", Shown(r, counter + "/Text.text")[1]);
    }

    [Fact]
    public void PhotosNormalTimedAutoAndMotion()
    {
        using var camera = StandIn.Camera("--card-mb", "2048");
        const string count = "show " + Preview + "Counter text\n", slider = "set " + Modes + "OptCaptureFragment/Slider value ";
        const string take = "tap PreviewView OnClickVideoPorCapture\n", mode = "set " + Modes + "OptCaptureFragment/", shown = "show " + Preview + "Counter\n";
        // Script: two quick photos, then timed mode with slider 1, its countdown read three times
        // and the counter after it; auto mode, which keeps running until a second tap; and motion
        // mode, whose loading dialog is read at once and 2 s later.
        Run run = Connected(camera, take + take + "wait 0.3\nshow " + Dialog + "/Title text\n"
            + mode + "Timing isOn true\n" + slider + "1\nwait 0.3\n" + take
            + "wait 0.8\n" + count + "wait 1\n" + count + "wait 1\n" + count + "wait 2\n" + shown
            + mode + "Auto isOn true\n" + slider + "1\nwait 0.3\n" + take + "wait 9.5\n" + shown + take + "wait 0.3\n" + shown
            + mode + "Lapse isOn true\n" + slider + "1\nwait 0.3\n" + take + "wait 0.3\nshow " + Dialog + "\nwait 2\nshow " + Dialog + "\n");
        Assert.Equal(Str("motion_capture_loading"), Shown(run, Dialog + "/Title.text")[0]);
        // The timer's seconds come from the second capture_timings entry, the one slider value 1
        // picks, with its trailing s removed; an entry such as "3s" would expect the countdown 3,
        // 2, 1.
        int timed = int.Parse(Arr("capture_timings")[1].TrimEnd('s'));
        Assert.Equal(new[] { timed, timed - 1, timed - 2 }, Shown(run, Preview + "Counter.text").Select(int.Parse));
        Assert.Equal(new[] { "False", "True", "False" }, Shown(run, Preview + "Counter")); // the timed one ends, the auto one goes on until tapped
        // Exactly two shutter sounds are logged over the whole script.
        Assert.Equal(2, camera.Log.Split('\n').Count(l => l.StartsWith("NAT_CMD_TAKE_PIC_SOUND")));
        // Motion mode with slider value 1 makes the camera log a series of three.
        Assert.Contains("motion series of 3", camera.Log);
        // The loading dialog shows right after the motion photo and is gone 2 s later.
        Assert.Equal(new[] { "True", "False" }, Shown(run, Dialog));
    }

    [Fact]
    public void SlowMotionStartsAndStopsWithTheChosenSize()
    {
        using var camera = StandIn.Camera("--card-mb", "2048");
        // Choosing 1080 sends size index 0 and shows the first slow_record_video_sizes entry in
        // the middle tips; the record counter shows while slow motion runs and hides after the
        // second tap.
        Run run = Connected(camera, "tap PreviewView OnClickVideoPorSlowgraphy\ntap OptSlowRecordFragment OnClickToggle1080\nwait 0.3\n"
            + "show MiddleTips text\ntap PreviewView OnClickVideoPorSlowgraphy\nwait 1.2\nshow " + Preview + "RecordCounter\n"
            + "tap PreviewView OnClickVideoPorSlowgraphy\nwait 0.3\nshow " + Preview + "RecordCounter\n");
        Assert.Equal(new[] { Arr("slow_record_video_sizes")[0] }, Shown(run, "UIController/MainView/PreviewView/Portrait/MiddleTips.text"));
        Assert.Contains("NAT_CMD_SLOW_RECORD_VEDIO_SIZE sid=1 value=0", camera.Log);
        Assert.Equal(new[] { "True", "False" }, Shown(run, Preview + "RecordCounter"));
        // Slow motion is switched on before it is switched off, judged by where each command first
        // appears in the log.
        Assert.True(camera.Log.IndexOf("NAT_CMD_SET_SLOW_GRAPHY sid=1 value=1") < camera.Log.IndexOf("NAT_CMD_SET_SLOW_GRAPHY sid=1 value=0"));
    }

    [Fact]
    public async Task OptionsReachTheCameraAndComeBackInItsConfiguration()
    {
        using var camera = StandIn.Camera();
        using var phone = new Phone().Wifi(HomeWifi, CameraWifi);
        const string record = "set " + Modes + "OptRecordFragment/", capture = "set " + Modes + "OptCaptureFragment/";
        const string sliders = "show " + Modes + "OptRecordFragment/Slider value\nshow " + Modes + "OptCaptureFragment/Slider value\n";
        // Script: slow 3, loop 2 on the record panel; a photo tap; then timer 1, auto 4 and motion
        // 2 on the capture panel; both sliders are read after 0.5 s and again after 4 s, by which
        // time the app has reconnected.
        Task<Run> run = Task.Run(() => Connected(camera, record + "Slow isOn true\n" + record + "Slider value 3\n" + record + "Loop isOn true\n"
            + record + "Slider value 2\ntap PreviewView OnClickVideoPorCapture\n" + capture + "Timing isOn true\n" + capture + "Slider value 1\n"
            + capture + "Auto isOn true\n" + capture + "Slider value 4\n" + capture + "Lapse isOn true\n" + capture + "Slider value 2\n"
            + "wait 0.5\n" + sliders + "wait 4\n" + sliders, phone));
        // Motion value 2 is the last option sent; the camera drops the app 1.5 s later, after the
        // first slider reads.
        await Until(camera, "NAT_CMD_NOTION_TAKE_PHOTO sid=1 value=2");
        await Task.Delay(1500);
        camera.Tell("offline"); // the camera drops the app: the app finds it again, connects and asks for its configuration
        Run r = await run;
        // Only the output after the app's new search is checked, so the values must come from the
        // configuration the camera sends back.
        string again = r.Out.Split("Research Device.")[1];
        // Loop's 2 came back as record_duration and slow's 3 as record_delayp.
        Assert.Contains("record_duration=2, record_delayp=3,", again);
        // Timer 1, auto 4 and motion 2 came back under the photo keys.
        Assert.Contains("photo_timetakephotos=1, photo_automatictakephotos=4, photo_motiontakephotos=2,", again);
        // the last choice (loop, motion) before; the camera's configuration, time-lapse and timer first, after
        Assert.Equal(new[] { "2", "3" }, Shown(r, Modes + "OptRecordFragment/Slider.value"));
        Assert.Equal(new[] { "2", "1" }, Shown(r, Modes + "OptCaptureFragment/Slider.value"));
        // a new session on the phone shows the camera's options (time-lapse, timer) with their values; a time-lapse of 5 shows
        // again after the loop's (of 3 at most); and its card takes a recording
        Run next = Connected(camera, "show " + Modes + "OptRecordFragment/Slow isOn\nshow " + Modes + "OptCaptureFragment/Timing isOn\n" + sliders
            + record + "Slider value 5\nwait 0.5\n" + record + "Loop isOn true\n" + record + "Slow isOn true\n" + sliders
            + "tap PreviewView OnClickVideoPorRecord\nwait 1\nshow " + Preview + "RecordCounter\n", phone);
        // The camera kept the session's options, so the new session opens with slow and timer
        // switched on.
        Assert.Equal(new[] { "True" }, Shown(next, Modes + "OptRecordFragment/Slow.isOn"));
        Assert.Equal(new[] { "True" }, Shown(next, Modes + "OptCaptureFragment/Timing.isOn"));
        // The first read is the stored time-lapse value 3; the second is the 5 chosen here, shown
        // again when time-lapse is picked after loop.
        Assert.Equal(new[] { "3", "5" }, Shown(next, Modes + "OptRecordFragment/Slider.value"));
        // The timer value 1 holds through both reads, since the capture panel is left alone.
        Assert.Equal(new[] { "1", "1" }, Shown(next, Modes + "OptCaptureFragment/Slider.value"));
        // After all these changes the card still takes a recording, so the counter shows.
        Assert.Equal(new[] { "True" }, Shown(next, Preview + "RecordCounter"));
    }
}
