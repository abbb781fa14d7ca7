// The start: the Player's scene comes up on the connect screen, the back key, turning the phone, the info view.
using Xunit;
using static Harness;
using static CameraTests;

public class StartTests
{
    [Fact]
    public void StartShowsTheConnectScreenAndTheMainViewsTabs()
    {
        using var phone = new Phone().Wifi(HomeWifi);
        // The two screen commands give two captures: index 0 after OnClickCancelButton holds the
        // connect view's texts, and index 1 after SetVideoOfflineState holds the main view's tab
        // labels.
        Run run = phone.Play("wait 1\ntap WifiConnectView OnClickCancelButton\nscreen\ntap WifiConnectView SetVideoOfflineState\nscreen");
        const string connect = "UIController/WifiConnectView/", tabs = "UIController/MainView/SwitchBar/";
        Assert.Equal(Str("enter_offline_mode"), run.Text(0, connect + "OfflineText"));
        Assert.Equal(Str("connect_failed"), run.Text(0, connect + "ConnectError/Title"));
        Assert.Equal(Str("connect_failed_help"), run.Text(0, connect + "ConnectError/Help"));
        Assert.Equal(Str("main_video"), run.Text(1, tabs + "PreviewToggle/Text"));
        Assert.Equal(Str("main_file"), run.Text(1, tabs + "GalleryToggle/Text"));
        Assert.Equal(Str("main_setting"), run.Text(1, tabs + "SettingToggle/Text"));
    }

    [Fact]
    public void BackKeyShowsATipThenASecondPressQuits()
    {
        using var phone = new Phone().Wifi(HomeWifi);
        // The first Escape raises the toast, which the screen half a second later catches. The
        // second Escape should quit, so the 60-second wait and the last screen never run.
        Run run = phone.Play("wait 3\nkey Escape\nwait 0.5\nscreen\nkey Escape\nwait 60\nscreen");
        Assert.Equal(Str("main_double_click_return_desktop"), run.Text(0, "UIController/Toast/TosatTop/Text"));
        Assert.Contains("totalExit()", run.Out);
        // 45 seconds is below the final 60-second wait, so a run that only ended when its input
        // ran out fails here.
        Assert.True(run.Took < TimeSpan.FromSeconds(45), "it should quit at the second press, not at the end of input");
        Assert.Throws<InvalidOperationException>(() => run.Screen(1));
    }

    [Fact]
    public void TurningThePhoneLaysThePreviewOut()
    {
        using var camera = StandIn.Camera();
        using var phone = new Phone().Wifi(HomeWifi, CameraWifi);
        // look runs once before rotate and once after, so each path's shown values come in that
        // order: before, then after.
        const string look = "show SwitchBar\nshow UIController referenceResolution\nshow Preview\nshow ModeStatePanel\n";
        Run run = phone.Play(JoinCamera + look + "rotate\nwait 0.5\n" + look, camera.Prefs);
        const string preview = "UIController/MainView/PreviewView/";
        // before and after the turn: the tabs go, the canvas turns, the preview and the mode state panel move to the landscape layout
        Assert.Equal(new[] { "True", "False" }, Shown(run, "UIController/MainView/SwitchBar"));
        Assert.Equal(new[] { "(800.0, 1280.0)", "(1280.0, 800.0)" }, Shown(run, "UIController.referenceResolution"));
        // Each of Preview and ModeStatePanel is found once under the Portrait path and once under
        // the Landscape path, so each is under one parent per look.
        Assert.Equal(new[] { "True" }, Shown(run, preview + "Portrait/PreviewRoot/Preview"));
        Assert.Equal(new[] { "True" }, Shown(run, preview + "Landscape/PreviewRoot/Preview"));
        Assert.Single(Shown(run, preview + "Portrait/StatePanelRoot/ModeStatePanel"));
        Assert.Single(Shown(run, preview + "Landscape/LandscapePanel/StatePanel/StatePanelRoot/ModeStatePanel"));
    }

    [Fact]
    public void InfoViewOpensFromBothPanelsAndGoesBack()
    {
        using var camera = StandIn.Camera();
        using var phone = new Phone().Wifi(HomeWifi, CameraWifi);
        const string look = "show InfoView\nshow PreviewView\n";
        // The info view is opened and closed from the portrait panel, then again from the
        // landscape panel after rotating. Running look after each tap gives four readings per
        // path.
        Run run = phone.Play(JoinCamera + "tap PortraitPanel OnClickInfoButton\n" + look + "tap InfoView OnClickBack\n" + look
            + "rotate\nwait 0.5\ntap LandscapePanel OnClickInfoButton\n" + look + "tap InfoView OnClickBack\n" + look, camera.Prefs);
        Assert.Equal(new[] { "True", "False", "True", "False" }, Shown(run, "UIController/InfoView"));
        Assert.Equal(new[] { "False", "True", "False", "True" }, Shown(run, "UIController/MainView/PreviewView"));
    }
}
