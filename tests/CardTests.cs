// The camera's card in the gallery: the camera tab, thumbnails, downloads, delete, card notices, ThumbDownloader.
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static CameraTests;
using static Harness;

public class CardTests
{
    const string Fragment = "UIController/MainView/GalleryView/FileDevFragment", Tab = Fragment + "/";
    /// <summary>
    /// Count reads the camera tab's getCount(); Gallery opens the gallery and gives the camera two
    /// seconds to send its list.
    /// </summary>
    const string Count = Fragment + ".getCount()", Gallery = "tap MainView OpenGalleryView\nwait 2\n";
    // the phone's folders for the camera's files (CCGlobal): DOWNLOAD_DIR and THUMB_DIR of the camera's uid (MEDIA_DIR: Media)
    const string Cache = "sdcard/DCIM/X1-DV/X1CAMERA0001/download/";
    const string Thumbs = "sdcard/DCIM/X1-DV/X1CAMERA0001/thumb/";

    /// <summary>
    /// Path prefix of row i in the list; FileItem0 is the top row.
    /// </summary>
    static string Row(int i) => Tab + "FileItemMover/Items/FileItem" + i + "/";

    // A file on the camera's card (zeros, sparse) of that size, last written on that day of January 2024.
    static string Put(StandIn camera, string path, long size, int day)
    {
        string file = Path.Combine(camera.Dir, "mnt", "extsd", path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        // Only the length is set, nothing is written, so very large sizes such as 1L << 42 are
        // made without filling them.
        using (FileStream f = File.Create(file)) f.SetLength(size);
        // The time is set in UTC at 10:00, so the day, and with it the newest-first order, holds
        // in any time zone.
        File.SetLastWriteTimeUtc(file, new DateTime(2024, 1, day, 10, 0, 0, DateTimeKind.Utc));
        return file;
    }

    // The camera's thumbnail of a video: a BMP (Bmp) in video/.thumb/NAME.bmp.
    static string Thumb(StandIn camera, string name, int width = 2, int height = 2, int bits = 32)
    {
        string file = Path.Combine(camera.Dir, "mnt", "extsd", "video", ".thumb", name + ".bmp");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllBytes(file, Bmp(width, height, bits));
        return file;
    }

    // A BMP of 2x2 32-bit pixels unless told, its rows padded to 4 bytes.
    static byte[] Bmp(int width = 2, int height = 2, int bits = 32)
    {
        // 54 header bytes, then each row of width * bits / 8 bytes rounded up to a multiple of 4;
        // for 5 pixels of 24 bits, 15 bytes round to 16, times 2 rows, 86 bytes in all.
        byte[] bmp = new byte[54 + ((width * bits / 8 + 3) & ~3) * height];
        // File header: the BM signature, the whole length at offset 2 and the pixel data offset
        // 54; the info header's own size, 40, at offset 14.
        bmp[0] = (byte)'B'; bmp[1] = (byte)'M'; BitConverter.GetBytes(bmp.Length).CopyTo(bmp, 2); bmp[10] = 54; bmp[14] = 40;
        // Only the low byte of the width and height is written, so sizes stay under 256; then one
        // plane and the bit depth.
        bmp[18] = (byte)width; bmp[22] = (byte)height; bmp[26] = 1; bmp[28] = (byte)bits;
        // Pixel bytes are filled from their own offsets, so a copied thumbnail can be compared
        // byte for byte with its source.
        for (int i = 54; i < bmp.Length; i++) bmp[i] = (byte)i;
        return bmp;
    }

    // The index of the camera's first (or last) log line starting so; -1 if none.
    static int Line(StandIn camera, string start, bool last = false)
    {
        string[] lines = camera.Log.Split('\n');
        // FindIndex and FindLastIndex give -1 when no line matches, which callers test with >= 0
        // or < 0.
        return last ? Array.FindLastIndex(lines, l => l.StartsWith(start)) : Array.FindIndex(lines, l => l.StartsWith(start));
    }

    [Fact]
    public void CameraTabListsTheCardNewestFirstWithItsCapacityOrTheEmptyView()
    {
        using var camera = StandIn.Camera("--card-mb", "2048");
        using var phone = new Phone().Wifi(HomeWifi, CameraWifi);
        // Days 1 to 4 set the ages; A's 1 GB takes half of the 2048 MB card.
        string[] files = { Put(camera, "photo/D.jpg", 20000, 1), Put(camera, "video/A.mp4", 1L << 30, 2),
            Put(camera, "video/B.mp4", 150000, 3), Put(camera, "photo/C.jpg", 50000, 4) };
        // the card is emptied once the tab has been seen; the tab shown again asks the camera again
        Run run = phone.Play(JoinCamera + Gallery + "screen\nshow " + Tab + "Slider value\n"
            + "tap MainView OpenPreviewView\ntap MainView OpenGalleryView\nwait 2\nscreen",
            line => { if (line == "> screen") Array.ForEach(files, File.Delete); }, TimeSpan.FromSeconds(90), camera.Prefs);
        // The 2048 MB card less the 1 GB video leaves 1.00GB of 2.00GB, and the slider stands at
        // half.
        Assert.Equal(Str("mmsize_left") + "1.00GB " + Str("mmsize_total") + "2.00GB", run.Text(0, Tab + "CapacityText"));
        Assert.Equal(new[] { "0.5" }, Shown(run, Tab + "Slider.value"));
        // Videos are listed before photos, each newest first: B (day 3) before A (day 2), C (day
        // 4) before D (day 1). Sizes are in MB with two decimals; 150000 bytes is 0.14MB.
        Assert.Equal(new[] { "B.mp4 0.14MB", "A.mp4 1024.00MB", "C.jpg 0.05MB", "D.jpg 0.02MB" },
            Enumerable.Range(0, 4).Select(i => run.Text(0, Row(i) + "Title") + " " + run.Text(0, Row(i) + "Desc")));
        // The first screen has files, so the empty view has no text; the second, taken after the
        // files were deleted and the tab shown again, says empty.
        Assert.Null(run.Text(0, Tab + "EmptyView/Text"));
        Assert.Equal(Str("empty"), run.Text(1, Tab + "EmptyView/Text"));
    }

    [Fact]
    public void EachVideosThumbnailComesFromTheCameraOrTheDefaultIconStays()
    {
        using var camera = StandIn.Camera();
        using var phone = new Phone().Wifi(HomeWifi, CameraWifi);
        // rows: C (its thumbnail already on the phone), B (none on the camera), A
        Put(camera, "video/A.mp4", 1000, 1);
        Put(camera, "video/B.mp4", 1000, 2);
        Put(camera, "video/C.mp4", 1000, 3);
        string thumb = Thumb(camera, "A");
        // C's thumbnail is already on the phone, so the camera is never asked for C's.
        File.Copy(Thumb(camera, "C"), phone.At(Thumbs + "C.bmp"));
        string look = string.Concat(Enumerable.Range(0, 3).Select(i => "show " + Row(i) + "Image texture\n"));
        // then C is deleted: B, with no thumbnail, comes to C's row
        Run run = Connected(camera, Gallery + look + "tap GalleryView OnClickFileTopRightButton\ntap FileOptSelectDialog OnLeftButtonClick\n"
            + "tap FileItem0 OnClickItem\ntap EditorDialog OnClickOK\nwait 3\nshow " + Row(0) + "Image texture\n", phone);
        Assert.True(Line(camera, "NAT_CMD_GET_THUMBNAIL sid=1 /mnt/extsd/video/A.mp4 -> mnt/extsd/video/.thumb/A.bmp") >= 0, camera.Log);
        Assert.True(Line(camera, "NAT_CMD_GET_THUMBNAIL sid=1 /mnt/extsd/video/B.mp4 -> file not exist") >= 0, camera.Log);
        Assert.True(Line(camera, "NAT_CMD_GET_THUMBNAIL sid=1 /mnt/extsd/video/C.mp4") < 0, camera.Log);
        // A's thumbnail reaches the phone byte for byte, while B, with none on the camera, leaves
        // no file.
        Assert.Equal(File.ReadAllBytes(thumb), File.ReadAllBytes(phone.At(Thumbs + "A.bmp")));
        Assert.False(File.Exists(phone.At(Thumbs + "B.bmp")));
        // A and C show a loaded texture with an empty name; B keeps the default icon.
        Assert.Equal(new[] { " (UnityEngine.Texture2D)", "default_icon (UnityEngine.Texture2D)", " (UnityEngine.Texture2D)" },
            Enumerable.Range(0, 3).Select(i => Shown(run, Row(i) + "Image.texture")[0]));
        // After C is deleted, B moves up to row 0 and still shows the default icon.
        Assert.Equal("default_icon (UnityEngine.Texture2D)", Shown(run, Row(0) + "Image.texture")[1]);
    }

    [Fact]
    public void ThumbDownloaderAnswersTheDefaultIconUntilTheThumbnailHasCome()
    {
        using var camera = StandIn.Camera("--kbps", "32");
        using var phone = new Phone();
        Thumb(camera, "A", 128, 128); // 64 KB: it takes two seconds to come
        Thumb(camera, "B", 5, 2, 24);
        // The camera's HTTP port is taken from its prefs entry device_http_port=PORT.
        string port = camera.Prefs.First(p => p.StartsWith("device_http_port=")).Split('=')[1];
        string Ask(string name) => "show ThumbDownloader GetTextureFormName http://127.0.0.1:" + port + "/mnt/extsd/video/.thumb/" + name + ".bmp\n";
        // A asked again while it comes, as the list's refreshes do; then B, of 24-bit pixels
        Run run = phone.Play(Ask("A") + "wait 0.5\n" + Ask("A") + "wait 4.5\n" + Ask("B") + "wait 1.5\n" + Ask("B") + Ask("A"), camera.Prefs);
        string[] answers = run.Out.Split('\n').Where(l => l.StartsWith("ThumbDownloader.GetTextureFormName(")).ToArray();
        const string icon = "default_icon (UnityEngine.Texture2D)", thumb = " (UnityEngine.Texture2D)";
        // Each printed answer follows ") = ": the default icon for the first three, a loaded
        // texture for the last two.
        Assert.Equal(new[] { icon, icon, icon, thumb, thumb }, answers.Select(a => a.Split(") = ")[1]));
        // A's thumbnail was served with status 200.
        Assert.True(Line(camera, "GET /mnt/extsd/video/.thumb/A.bmp 200") >= 0, camera.Log);
    }

    [Fact]
    public void ItemButtonDownloadsAFileShowingItsProgressWhileOtherTabsWait()
    {
        using var camera = StandIn.Camera("--kbps", "1000");
        using var phone = new Phone().Wifi(HomeWifi, CameraWifi);
        // rows: A, then Big, too big for the phone (it would leave under 100 MB free there)
        Put(camera, "video/A.mp4", 2 << 20, 2);
        // Big is 1L << 42 bytes and a day older than A, so it is listed second, in row 1.
        Put(camera, "video/Big.mp4", 1L << 42, 1);
        // Script: download Big (refused), then A, whose progress the second screen shows; settings
        // and preview are tapped during the download, then the phone tab and a last screen after 5
        // s.
        Run run = Connected(camera, Gallery + "tap FileItem1 OnClickDownloadButton\nscreen\n"
            + "tap FileItem0 OnClickDownloadButton\nwait 1\nscreen\ntap MainView OpenSettingView\ntap MainView OpenPreviewView\n"
            + "tap GalleryView OpenPhoneView\nscreen\nshow FileDevFragment\nwait 5\nscreen", phone);
        Assert.Equal(Str("big_file_storage_notenougth_download_fail"), run.Text(0, ToastText));
        // The progress text's {0} becomes one or two digits, so any percentage under 100 matches.
        string progress = Regex.Escape(Str("file_downloading_in_progress")).Replace(@"\{0}", @"\d{1,2}");
        Assert.Matches("^2.00MB" + progress + "$", run.Text(1, Row(0) + "Desc"));
        Assert.Equal(Str("file_download_no_opt"), run.Text(2, ToastText));
        // The download keeps the camera tab shown despite the taps on the other views.
        Assert.Equal(new[] { "True" }, Shown(run, Fragment));
        Assert.Equal(Str("file_down_all_success"), run.Text(3, ToastText));
        Assert.Equal("2.00MB" + Str("file_has_downloaded"), run.Text(3, Row(0) + "Desc"));
        // Only A reaches the media folder, whole at 2 << 20 bytes.
        Assert.Equal(new[] { "A.mp4" }, Directory.GetFiles(Path.Combine(phone.Root, Media)).Select(Path.GetFileName));
        Assert.Equal(2 << 20, new FileInfo(phone.At(Media + "A.mp4")).Length);
        Assert.Contains("MediaScanner: " + phone.At(Media + "A.mp4") + " is in the gallery", run.Out);
        // the preview stops for the download and starts again after it
        int stop = Line(camera, "NAT_CMD_STOP_NET_RECORD_PREVIEW", true);
        // The last stop must come before the last start, so the preview was started again after it
        // stopped.
        Assert.True(stop >= 0 && Line(camera, "NAT_CMD_START_NET_RECORD_PREVIEW", true) > stop, camera.Log);
    }

    [Fact]
    public void EditBarDownloadsTheSelectedFilesCopiesCachedOnesSkipsDownloadedOnesAndCancels()
    {
        using var camera = StandIn.Camera("--kbps", "1000");
        using var phone = new Phone().Wifi(HomeWifi, CameraWifi);
        // listed (and downloaded) in this order: videos E, D, then photos C (cached), B (downloaded), A (cancelled)
        Put(camera, "photo/A.jpg", 3 << 20, 1);
        Put(camera, "photo/B.jpg", 100, 2);
        Put(camera, "photo/C.jpg", 100, 3);
        Put(camera, "video/D.mp4", 100000, 4);
        Put(camera, "video/E.mp4", 100000, 5);
        File.WriteAllText(phone.At(Media + "B.jpg"), "kept");
        File.WriteAllText(phone.At(Cache + "C.jpg"), "cached");
        // Script: download mode, select all, OK; after 1.5 s tapping row 4 (A) during its download
        // asks to cancel, and OK cancels.
        Run run = Connected(camera, Gallery + "tap GalleryView OnClickFileTopRightButton\ntap FileOptSelectDialog OnRightButtonClick\n"
            + "tap EditorDialog OnClickSelectAll\ntap EditorDialog OnClickOK\nwait 1.5\ntap FileItem4 OnClickItem\nscreen\n"
            + "tap MidConfirmLoadingDialog OnClickOK\nwait 1\nscreen", phone);
        // The cancel question uses the confirm and cancel texts on its buttons.
        Assert.Equal(Str("confirm_cancel_download"), run.Text(0, Dialog + "/Title"));
        Assert.Equal(Str("confirm"), run.Text(0, Dialog + "/OKButton/Text"));
        Assert.Equal(Str("cancel"), run.Text(0, Dialog + "/CancelButton/Text"));
        Assert.DoesNotContain("Exception", run.Out);
        Assert.Equal(100000, new FileInfo(phone.At(Media + "D.mp4")).Length);
        Assert.Equal(100000, new FileInfo(phone.At(Media + "E.mp4")).Length);
        // C is copied from the cache instead of being fetched, and B's existing copy is left as it
        // was.
        Assert.Equal("cached", File.ReadAllText(phone.At(Media + "C.jpg")));
        Assert.Equal("kept", File.ReadAllText(phone.At(Media + "B.jpg")));
        // Cancelled A leaves no file in the media folder; Order sorts the names so the listing
        // order does not matter.
        Assert.Equal(new[] { "B.jpg", "C.jpg", "D.mp4", "E.mp4" }, Directory.GetFiles(Path.Combine(phone.Root, Media)).Select(Path.GetFileName).Order());
        Assert.True(Line(camera, "GET /mnt/extsd/photo/A.jpg") >= 0, camera.Log);
        // Neither B, already downloaded, nor C, cached, is requested from the camera.
        Assert.True(Line(camera, "GET /mnt/extsd/photo/B.jpg") < 0 && Line(camera, "GET /mnt/extsd/photo/C.jpg") < 0, camera.Log);
        // After cancelling, row 4 shows A's plain size, 3.00MB, with no progress text.
        Assert.Equal("3.00MB", run.Text(1, Row(4) + "Desc"));
    }

    [Fact]
    public void EditBarDeletesTheSelectedFilesOnTheCamera()
    {
        using var camera = StandIn.Camera();
        using var phone = new Phone().Wifi(HomeWifi, CameraWifi);
        string a = Put(camera, "video/A.mp4", 1000, 1), b = Put(camera, "video/B.mp4", 1000, 2), c = Put(camera, "photo/C.jpg", 1000, 3);
        // B has a cached copy on the phone, which its deletion must remove too.
        File.WriteAllText(phone.At(Cache + "B.mp4"), "cached");
        // rows: B, A, C; all, none, each one (the button then selects none), then B and C
        const string each = "tap FileItem0 OnClickItem\ntap FileItem1 OnClickItem\ntap FileItem2 OnClickItem\n";
        // Delete mode: select all (screen 0: 3 chosen), select all again (screen 1: none), each
        // row tapped then the button (screen 2: none), rows 0 and 2 (screen 3: 2 chosen), then OK
        // (screen 4).
        Run run = Connected(camera, Gallery + "tap GalleryView OnClickFileTopRightButton\ntap FileOptSelectDialog OnLeftButtonClick\n"
            + "tap EditorDialog OnClickSelectAll\nscreen\ntap EditorDialog OnClickSelectAll\nscreen\n" + each + "tap EditorDialog OnClickSelectAll\n"
            + "screen\ntap FileItem0 OnClickItem\ntap FileItem2 OnClickItem\nscreen\ntap EditorDialog OnClickOK\nwait 3\nscreen\nshow FileDevFragment getCount", phone);
        const string editor = "UIController/EditorDialog/";
        Assert.Equal(Str("file_opt_dev_delete"), run.Text(0, editor + "tap_top_tips"));
        Assert.Equal(string.Format(Str("main_has_select"), 3), run.Text(0, editor + "tap_bottom_tips"));
        Assert.Equal(Str("main_choose_none"), run.Text(0, editor + "tap_bottom_choose"));
        Assert.Equal(string.Format(Str("main_has_select"), 0), run.Text(1, editor + "tap_bottom_tips"));
        Assert.Equal(Str("main_choose_all"), run.Text(1, editor + "tap_bottom_choose"));
        Assert.Equal(string.Format(Str("main_has_select"), 0), run.Text(2, editor + "tap_bottom_tips"));
        Assert.Equal(Str("main_choose_all"), run.Text(2, editor + "tap_bottom_choose"));
        Assert.Equal(string.Format(Str("main_has_select"), 2), run.Text(3, editor + "tap_bottom_tips"));
        // A, not selected, stays on the card; B and C are deleted.
        Assert.True(File.Exists(a) && !File.Exists(b) && !File.Exists(c));
        Assert.Contains("C.jpg deleted", camera.Log); // a photo, which has no thumbnail
        Assert.False(File.Exists(phone.At(Cache + "B.mp4")));
        Assert.Equal(Str("file_delete_ok"), run.Text(4, ToastText));
        // After the deletion A is the only row, and getCount reports 1.
        Assert.Equal("A.mp4", run.Text(4, Row(0) + "Title"));
        Assert.Equal(new[] { "1" }, Shown(run, Count));
    }

    [Fact]
    public void CardRemovedAndInsertedShowAndRefreshTheTab()
    {
        using var camera = StandIn.Camera("--card-mb", "2048");
        using var phone = new Phone().Wifi(HomeWifi, CameraWifi);
        Put(camera, "video/A.mp4", 1L << 30, 1);
        string card = Path.Combine(camera.Dir, "mnt", "extsd");
        // screens counts the screen steps as the callback sees them: the first moves the card
        // away, the second moves it back.
        int screens = 0;
        // the card is taken out after the first look and put back after the second
        Run run = phone.Play(JoinCamera + Gallery + "screen\nwait 3\nscreen\nshow " + Tab + "Slider value\nshow FileDevFragment getCount\nwait 3\nscreen", line =>
        {
            if (line != "> screen") return;
            if (++screens == 1) Directory.Move(card, card + "-out");
            else if (screens == 2) Directory.Move(card + "-out", card);
        }, TimeSpan.FromSeconds(90), camera.Prefs);
        string capacity = Str("mmsize_left") + "1.00GB " + Str("mmsize_total") + "2.00GB";
        Assert.Equal(capacity, run.Text(0, Tab + "CapacityText"));
        // a camera without card: no files, zero capacity, the empty view
        Assert.Equal(Str("tfcard_removed"), run.Text(1, ToastText));
        // Without a card the capacity is written 0GB, with no decimals.
        Assert.Equal(Str("mmsize_left") + "0GB " + Str("mmsize_total") + "0GB", run.Text(1, Tab + "CapacityText"));
        Assert.Equal(new[] { "0" }, Shown(run, Tab + "Slider.value"));
        Assert.Equal(new[] { "0" }, Shown(run, Count));
        Assert.Equal(Str("empty"), run.Text(1, Tab + "EmptyView/Text"));
        Assert.Equal(Str("tfcard_inserted"), run.Text(2, ToastText));
        Assert.Equal(capacity, run.Text(2, Tab + "CapacityText"));
        // Putting the card back refreshes the list, so A is listed again and the empty view has no
        // text.
        Assert.Equal("A.mp4", run.Text(2, Row(0) + "Title"));
        Assert.Null(run.Text(2, Tab + "EmptyView/Text"));
    }

    // The list's rows, reached by no console step: a scroll of several rows at once, and the thumbnail cache (51 kept).
    [Fact]
    public void RowsFollowAScrollOfSeveralRowsAndAShownThumbnailIsKept()
    {
        // The mover is built by hand: an Items transform under it holds three rows at positions 0,
        // 1 and 2.
        FileItemMover mover = new GameObject("FileItemMover", typeof(FileItemMover)).GetComponent<FileItemMover>();
        mover.mAdapterTrans = (RectTransform)new GameObject("Items", typeof(RectTransform)).transform;
        mover.mAdapterTrans.SetParent(mover.transform, false);
        for (int i = 0; i < 3; i++)
        {
            GameObject row = new GameObject("Row" + i, typeof(ListItem));
            row.transform.SetParent(mover.mAdapterTrans, false);
            row.GetComponent<ListItem>().SetPosition(i);
        }
        mover.transform.localPosition = new Vector3(0, 5 * 120, 0); // five rows down in one change
        // One scroll event must move all three rows to positions 5, 6 and 7 at once.
        mover.OnScrollRectChange(new Vector2(0, 0));
        Assert.Equal(new[] { 5, 6, 7 }, Enumerable.Range(0, 3).Select(i => mover.mAdapterTrans.GetChild(i).GetComponent<ListItem>().GetPosition()));

        using var phone = new Phone();
        FileItem item = new GameObject("FileItem", typeof(FileItem)).GetComponent<FileItem>();
        // GetTextureFormName is non-public, so it is reached by reflection on the FileItem.
        MethodInfo get = typeof(FileItem).GetMethod("GetTextureFormName", BindingFlags.Instance | BindingFlags.NonPublic);
        Texture2D Load(int n)
        {
            string path = phone.At("thumb/" + n + ".bmp");
            // Each numbered file is written once; later loads of that number read the same path.
            if (!File.Exists(path)) File.WriteAllBytes(path, Bmp());
            return (Texture2D)get.Invoke(item, new object[] { path });
        }
        Texture2D first = Load(0);
        for (int n = 1; n <= 50; n++) Load(n);
        // Fifty-one distinct thumbnails (0 to 50) fill the cache; 0 is used again before 51
        // arrives, so 0 is the most recent.
        Load(0); // shown again, then one more comes
        Load(51);
        // Unity's bool conversion of first is true only while that texture has not been destroyed,
        // so 0 must still be kept.
        Assert.True(first);
    }
}
