// The phone: the connect screen names the phone's Wi-Fi, choosing a network, the offline gallery of the phone's media.
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;
using static Harness;

/// <summary>
/// Each test runs the Player in a fresh phone folder, drives it with console lines and reads the
/// printed screens, numbered from 0 in the order the `screen` commands ran.
/// </summary>
public class PhoneTests
{
    [Fact]
    public void ConnectScreenNamesThePhonesWifi()
    {
        using var phone = new Phone().Wifi(HomeWifi);
        Run run = phone.Play("wait 0.6\nscreen");
        // Contains, not Equal: the connecting text is the waiting_connect string followed by the
        // current network's SSID, here HomeNet.
        Assert.Contains(Str("waiting_connect") + "HomeNet", run.Text(0, "UIController/WifiConnectView/Connecting/ConnectingText"));
    }

    [Fact]
    public void ChoosingANetworkAsksItsPasswordAndJoinsIt()
    {
        using var camera = StandIn.Camera();
        // The file lists Cafe before the camera, but the assertions below expect the list to show
        // the current network first, then the camera, then Cafe; Cafe's capabilities carry no WPA
        // and its password is empty.
        using var phone = new Phone().Wifi(HomeWifi, "Cafe|[ESS]|-90|", CameraWifi);
        const string items = "UIController/WifiSelectView/FileItemMover/Items/", dialog = "UIController/WifiSelectView/PasswordDialog/";
        // Screen 0 is the list, 1 is the password dialog, 2 follows OK with no password, 3 follows
        // a 7-character one, and 4 is the list reopened after joining with the 8-character
        // password.
        Run run = phone.Play("tap UIController OpenWifiSelectView\nwait 1.5\nscreen\n"
            + $"show {items}WifiItem0/Strength sprite\nshow {items}WifiItem1/Strength sprite\nshow {items}WifiItem2/Strength sprite\n"
            + $"show {items}WifiItem1/Lock\nshow {items}WifiItem2/Lock\n"
            + "tap WifiItem1 OnClick\nscreen\ntap PasswordDialog OnClickOK\nscreen\n"
            + "set PasswordInput text 1234567\ntap PasswordDialog OnClickOK\nscreen\n"
            + "set PasswordInput text 12345678\ntap PasswordDialog OnClickOK\nwait 5\n"
            + "tap UIController OpenWifiSelectView\nwait 1.5\nscreen\ntap WifiItem0 OnClick\n", camera.Prefs);
        string connecting = "(" + Str("connecting") + ")";

        Assert.Equal("HomeNet", run.Text(0, items + "WifiItem0/Title"));
        Assert.Equal(Str("wifi_protected") + connecting, run.Text(0, items + "WifiItem0/Desc"));
        Assert.Contains("X360-CAMERA", run.Text(0, items + "WifiItem1/Title"));
        Assert.Equal(Str("wifi_protected"), run.Text(0, items + "WifiItem1/Desc"));
        Assert.Equal("Cafe", run.Text(0, items + "WifiItem2/Title"));
        // Levels -60, -50 and -90 are expected as fair, strong and weak; the trailing space keeps
        // a sprite whose name only starts with the expected one from matching.
        foreach (var (item, strength) in new[] { ("WifiItem0", "wifi_fair"), ("WifiItem1", "wifi_strong"), ("WifiItem2", "wifi_weak") })
            Assert.Contains($"{items}{item}/Strength.sprite = {strength} ", run.Out);
        // The lock shows for the WPA2 camera network and stays hidden for the open Cafe network.
        Assert.Contains(items + "WifiItem1/Lock: active=True", run.Out);
        Assert.Contains(items + "WifiItem2/Lock: active=False", run.Out);

        Assert.Equal("X360-CAMERA", run.Text(1, dialog + "Title"));
        Assert.Equal(Str("wifi_not_null"), run.Text(2, dialog + "PasswordInput/Placeholder"));
        Assert.Equal(Str("wifi_length_short"), run.Text(3, dialog + "PasswordInput/Placeholder"));

        // joined, the app found the camera on its network and keeps its password: the list shows it current and saved
        Assert.Contains("X360-CAMERA", run.Text(4, items + "WifiItem0/Title"));
        // After joining, the camera is the current network and is described as saved rather than
        // protected.
        Assert.Equal(Str("saved") + connecting, run.Text(4, items + "WifiItem0/Desc"));
        Assert.Equal("HomeNet", run.Text(4, items + "WifiItem1/Title"));
        // tapping the current network opens the connect screen at once, which starts searching (and finds the camera again)
        string afterTap = run.Out.Substring(run.Out.LastIndexOf("> tap WifiItem0 OnClick"));
        Assert.Contains("searchDevCount is ==1", afterTap);
    }

    [Fact]
    public void OfflineGalleryListsDeletesAndBrowsesThePhonesMedia()
    {
        using var phone = new Phone().Wifi(HomeWifi);
        const string local = "UIController/MainView/GalleryView/FileLocalFragment/";
        // notes.txt, VR_A.mp4 and B_1.jpg sit beside the plain media but are expected not to be
        // listed.
        foreach (string f in new[] { "A.mp4", "B.jpg", "C.jpg", "VR_A.mp4", "B_1.jpg", "notes.txt" })
            File.WriteAllText(phone.At(Media + f), f);
        // At creates other/ and returns the file's path; only its folder is kept, to browse to
        // later.
        string other = Path.GetDirectoryName(phone.At("other/D.jpg"));
        File.WriteAllText(Path.Combine(other, "D.jpg"), "D");
        // Offline once the connect screen has given up on the camera (a pending search's timeout would bring it back).
        Run run = phone.Play("wait 12\ntap WifiConnectView SetVideoOfflineState\nscreen\n"
            + "tap GalleryView OnClickFileTopRightButton\ntap FileOptSelectDialog OnLeftButtonClick\ntap EditorDialog OnClickSelectAll\nscreen\n"
            + "tap EditorDialog OnClickSelectAll\ntap FileItem0 OnClickItem\ntap FileItem2 OnClickItem\nscreen\n"
            + "tap EditorDialog OnClickOK\nwait 1.5\nscreen\nset DirPathInput text " + other + "\nscreen\n");
        string Title(int screen, int row) => run.Text(screen, local + "FileItemMover/Items/FileItem" + row + "/Title");

        // Only three files are listed; the fourth row exists with an empty title.
        Assert.Equal(new[] { "A.mp4", "B.jpg", "C.jpg", "" }, Enumerable.Range(0, 4).Select(row => Title(0, row)));
        Match capacity = Regex.Match(run.Text(0, local + "CapacityPanel/CapacityText"),
            "^" + Regex.Escape(Str("mmsize_left")) + "(.+) " + Regex.Escape(Str("mmsize_total")) + "(.+)$");
        Assert.True(capacity.Success);
        var disk = new DriveInfo(phone.Root);
        // Free space may change while the test runs, so it gets 5% slack against the total size's
        // 1%.
        Assert.InRange(Bytes(capacity.Groups[1].Value), disk.AvailableFreeSpace * 0.95, disk.AvailableFreeSpace * 1.05);
        Assert.InRange(Bytes(capacity.Groups[2].Value), disk.TotalSize * 0.99, disk.TotalSize * 1.01);

        Assert.Equal(Str("file_opt_loc_delete"), run.Text(1, "UIController/EditorDialog/tap_top_tips"));
        // Select all picks the three listed files; tapping it again clears them, and FileItem0 and
        // FileItem2 are then picked by hand, giving 2.
        Assert.Equal(string.Format(Str("main_has_select"), 3), run.Text(1, "UIController/EditorDialog/tap_bottom_tips"));
        Assert.Equal(Str("main_choose_none"), run.Text(1, "UIController/EditorDialog/tap_bottom_choose"));
        Assert.Equal(string.Format(Str("main_has_select"), 2), run.Text(2, "UIController/EditorDialog/tap_bottom_tips"));
        Assert.Equal(Str("main_choose_all"), run.Text(2, "UIController/EditorDialog/tap_bottom_choose"));

        // Ordinal order puts B.jpg before B_1.jpg ('.' sorts before '_') and VR_A.mp4 before
        // notes.txt (capitals first); A.mp4 and C.jpg are gone.
        Assert.Equal(new[] { "B.jpg", "B_1.jpg", "VR_A.mp4", "notes.txt" },
            Directory.GetFiles(Path.Combine(phone.Root, Media)).Select(Path.GetFileName).Order(StringComparer.Ordinal));
        Assert.Equal("B.jpg", Title(3, 0));
        Assert.Equal(Str("file_delete_ok"), run.Text(3, "UIController/Toast/TosatTop/Text"));
        // Typing a folder path lists that folder instead of the media folder.
        Assert.Equal("D.jpg", Title(4, 0));
    }

    // "1.23 GB" in bytes
    static double Bytes(string size)
    {
        string[] parts = size.Split(' ');
        // "1.23 GB" finds GB at index 3, so it returns 1.23 × 1024³ ≈ 1.32e9.
        return double.Parse(parts[0], CultureInfo.InvariantCulture) * Math.Pow(1024, Array.IndexOf(new[] { "B", "KB", "MB", "GB", "TB" }, parts[1]));
    }
}
