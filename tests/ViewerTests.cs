// The photo viewer, its view modes, saving a view, the share dialog and the upload to the share server.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static Harness;
using static CameraTests;

public class ViewerTests
{
    /// <summary>
    /// Opens the gallery, then OpenDVView, and waits 2 seconds for its list before any CardItem is
    /// tapped.
    /// </summary>
    const string CameraPhotos = "tap MainView OpenGalleryView\nwait 0.5\ntap GalleryView OpenDVView\nwait 2\n";
    /// <summary>
    /// This is a prefix: the item index is appended to it, so CardItem + "0" is the list's first
    /// item.
    /// </summary>
    const string CardItem = "UIController/MainView/GalleryView/FileDevFragment/FileItemMover/Items/FileItem";
    const string Portrait = "UIController/MainView/PreviewView/Portrait/PortraitPanel/";
    const string Viewer = "UIController/ShowPhotosView/";

    [Fact]
    public void PhotosOpenFromTheCameraAndThePhoneWithTheirIndexProgressAndUV()
    {
        using var camera = StandIn.Camera();
        // A 2-second pause before the second half of each answer keeps the first screen, taken 0.5
        // s after the tap, on the waiting text with its half-way percent.
        using var link = new SlowLink(camera, TimeSpan.FromSeconds(2));
        using var phone = new Phone().Wifi(HomeWifi, CameraWifi);
        // This text is what the log must show as the device's UV.
        File.WriteAllText(Path.Combine(camera.Dir, "mnt/extsd/iqparam.txt"), "UV of the device");
        Card(camera, "C1.jpg", Jpeg(64, 32));
        Card(camera, "C2.jpg", Jpeg(64, 32));
        // Only P1 carries a UV in its Exif; P2 has none.
        File.WriteAllBytes(Media(phone, "P1.jpg"), Jpeg(48, 24, "UV of the photo"));
        File.WriteAllBytes(Media(phone, "P2.jpg"), Jpeg(48, 24));
        Run run = phone.Play(JoinCamera + CameraPhotos + "tap " + CardItem + "0 OnClickItem\nwait 0.5\nscreen\nwait 2.5\nscreen\n"
            + "tap ShowPhotosView OnClickBack\ntap GalleryView OpenPhoneView\nwait 0.5\ntap FileItem0 OnClickItem\nwait 0.5\n"
            + "screen\ntap ShowPhotosView OpenLastPhoto\nscreen\ntap ShowPhotosView OpenNextPhoto\nscreen\ntap ShowPhotosView OnClickBack",
            camera.Prefs.Append(link.Pref).ToArray());
        // The card list puts C2 first, so tapping item 0 opens C2 at index 1/2.
        Assert.Equal("C2.jpg", run.Text(0, Viewer + "UI/Title"));
        Assert.Equal("1/2", run.Text(0, Viewer + "UI/Index"));
        // Screen 0 falls inside SlowLink's pause, so the waiting text shows Half of C2. For a
        // 1001-byte file, 1001/2 = 500 and 500/1001*100 gives 49. By screen 1, 3 seconds after the
        // tap, the waiting text is gone.
        Assert.Equal(Half(Card(camera, "C2.jpg")).ToString(), run.Text(0, Viewer + "ImageView/Waiting/Text"));
        Assert.Null(run.Text(1, Viewer + "ImageView/Waiting/Text"));
        Assert.Contains("mTexture.width: 64 mTexture.height: 32", run.Out);
        // From the first photo, OpenLastPhoto goes round to the second (2/2), and OpenNextPhoto
        // from there goes round back to the first.
        Assert.Equal(new[] { "P1.jpg", "P2.jpg", "P1.jpg" }, new[] { 2, 3, 4 }.Select(n => run.Text(n, Viewer + "UI/Title")));
        Assert.Equal(new[] { "1/2", "2/2", "1/2" }, new[] { 2, 3, 4 }.Select(n => run.Text(n, Viewer + "UI/Index")));
        // Collects every "PreRenderManager: UV" log line in log order. The capture stops at the
        // line's end because . doesn't match a newline.
        string[] uv = Regex.Matches(run.Out, "PreRenderManager: UV (.*)").Select(m => m.Groups[1].Value).ToArray();
        // the device's on connecting, for the camera's photo and on back; then the photo's own, and the device's on back
        Assert.Equal(new[] { "UV of the device", "UV of the device", "UV of the device", "UV of the photo", "UV of the device" }, uv);
    }

    [Fact]
    public void PanelsAndTheViewerSwitchModesTurnZoomAndFlip()
    {
        using var camera = StandIn.Camera();
        using var phone = new Phone().Wifi(HomeWifi, CameraWifi);
        File.WriteAllBytes(Media(phone, "P.jpg"), Jpeg(64, 32));
        // mode prints the 3D view's current mode each time it runs. With the Mode7 toggle on, mode
        // 7 gives SMT_SINGLE_Left, and with it off it gives SMT_SINGLE_Right.
        const string mode = "show ThreeDView mShowModeType\n", single = "set " + Portrait + "ShowModes/Mode7 isOn ";
        const string fov = "show \"Main Camera\" fieldOfView\n", screen = "show UIController referenceResolution\n";
        // The landscape panel's mode 9 gives SMT_VR, and its back button gives SMT_SPHERE_IN. In
        // the viewer, dropdown 7 gives SMT_SINGLE_Left, selecting "Item 7: 7" again turns it to
        // SMT_SINGLE_Right, and dropdown 9 gives SMT_VR.
        Run run = phone.Play(JoinCamera + "tap PortraitPanel OnShowModeChange 2\n" + mode
            + single + "true\ntap PortraitPanel OnShowModeChange 7\n" + mode + single + "false\ntap PortraitPanel OnShowModeChange 7\n" + mode
            + "set " + Portrait + "CamDevDirToggle isOn true\nshow SMT_SINGLE_Right\nset " + Portrait + "CamDevDirToggle isOn false\n"
            + "tap PortraitPanel OnShowModeChange 4\nshow " + Portrait + "GravityToggle\nset " + Portrait + "GravityToggle isOn true\n"
            + "show VRCamera\nrotate\nwait 0.5\ntap LandscapePanel OnShowModeChange 9\n" + mode + "show BackButton\n"
            + "tap LandscapePanel OnClickBack\n" + mode + "rotate\nwait 0.5\n"
            + "tap MainView OpenGalleryView\ntap GalleryView OpenPhoneView\nwait 0.5\ntap FileItem0 OnClickItem\nwait 0.5\n"
            + "set ShowModeDropdown value 7\n" + mode + "set \"Item 7: 7\" isOn true\nset \"Item 7: 7\" isOn false\nset \"Item 7: 7\" isOn true\n"
            + mode + "set ShowModeDropdown value 9\nwait 0.5\n" + mode + screen + "tap ShowPhotosView OnClickBack\nwait 0.5\n" + screen
            + "tap FileItem0 OnClickItem\nwait 0.5\nset ShowModeDropdown value 3\ndrag 360 200 360 1200\nwait 1\nshow SMT_SPHERE_OUT\n"
            + "drag 360 1200 360 100\nwait 1\nshow SMT_SPHERE_OUT\n" + fov + "drag 300 600 300 600\ndrag 300 600 300 600\nwait 0.5\n" + fov
            + "pinch 100 600\nwait 0.3\n" + fov + "show longPicture\npinch 600 100\nwait 0.3\n" + fov
            + "set ShowModeDropdown value 12\nshow ThreeDView mSelectShowMode\nshow SMT_FISHEYE\n", camera.Prefs);
        // Returns whole log lines that start with the prefix, in log order, so the asserts can
        // pull fields such as rotation=, active= or scale= out of them.
        string[] Shown(string start) => run.Out.Split('\n').Where(l => l.StartsWith(start)).ToArray();
        Assert.Equal(new[] { "SMT_TWOD", "SMT_SINGLE_Left", "SMT_SINGLE_Right", "SMT_VR", "SMT_SPHERE_IN", "SMT_SINGLE_Left",
            "SMT_SINGLE_Right", "SMT_VR" }, Shown("ThreeDView.mShowModeType = ").Select(l => l.Split(" = ")[1]));
        // With CamDevDirToggle on, SMT_SINGLE_Right is turned 180° about z.
        Assert.Contains("rotation=(0, 0, 180)", Shown("ThreeDView/SMT_SINGLE_Right:")[0]);
        Assert.Contains("active=True", Shown(Portrait + "GravityToggle:")[0]);
        Assert.Contains("active=True", Shown("ThreeDView/VRCamera:")[0]);
        Assert.Contains("active=True", Shown("UIController/MainView/PreviewView/Landscape/LandscapePanel/BackButton:")[0]);
        // VR mode in the viewer switches the canvas to landscape, and going back returns it to
        // portrait.
        Assert.Equal(new[] { "(1280.0, 800.0)", "(800.0, 1280.0)" }, Shown("UIController.referenceResolution").Select(l => l.Split(" = ")[1]));
        // dragging up and down turns the sphere up to its tilt limit (45°) and no further
        Assert.Equal(new[] { "(315, 0, 0)", "(45, 0, 0)" }, Shown("ThreeDView/SMT_SPHERE_OUT:").Select(l => Regex.Match(l, @"rotation=(\(.*?\))").Groups[1].Value));
        // it opens at its field of view (100), a double tap goes to the other limit (150), pinching stops at the limits
        Assert.Equal(new[] { 100.0, 150, 100, 150 }, Shown("ThreeDView/Main Camera.fieldOfView").Select(l => Math.Round(double.Parse(l.Split(" = ")[1]))));
        // Reads the x scale of the long picture, printed between the two pinches. After the first
        // pinch has narrowed the field of view to 100, it must lie between 1.1 and 5.
        float scale = float.Parse(Regex.Match(Shown("longPicture:")[0], @"scale=\(([\d.]+),").Groups[1].Value);
        Assert.InRange(scale, 1.1f, 5f);
        // the fisheye mode, whose value lies after SMT_MAX, shows its own child
        Assert.Equal(new[] { "ThreeDView.mSelectShowMode = SMT_FISHEYE (ShowMode)" }, Shown("ThreeDView.mSelectShowMode"));
        Assert.Contains("active=True", Shown("ThreeDView/SMT_FISHEYE:")[0]);
    }

    [Fact]
    public void SavingAViewWritesItsJpegAndThePanoramaOneCarriesGPano()
    {
        using var phone = new Phone();
        File.WriteAllBytes(Media(phone, "P.jpg"), Jpeg(64, 32));
        File.WriteAllText(phone.At("sdcard/DCIM/Camera/.nomedia"), ""); // the gallery asks for a restart the first time
        // Each save waits 2.5 seconds for the JPEG to be written before the next step.
        const string save = "tap ShowPhotosView OnClickSaveButton\nwait 2.5\n";
        // Screen 0 comes a second after the first save, and screen 1 after DownToGallery. Dropdown
        // 10 is picked before going back, and the zero-length drag is the tap that brings the
        // controls back before the second save.
        Run run = phone.Play(Offline + "tap FileItem0 OnClickItem\nwait 0.5\n" + save + "wait 1\nscreen\ntap ShareDialog OnClickDownToGallery\nwait 0.3\n"
            + "screen\ntap ShareDialog OnClickCancel\nset ShowModeDropdown value 10\ntap ShowPhotosView OnClickBack\nwait 0.3\n"
            + "tap FileItem0 OnClickItem\nwait 0.5\ndrag 360 640 360 640\nwait 0.5\nshow SaveButton\n" + save);
        // The first save writes p_3.jpg and the panorama save writes p_9.jpg, both named after the
        // photo in lower case.
        string saved = phone.At("sdcard/Android/data/com.pi.xdv360/files/p_3.jpg"), pano = saved.Replace("_3", "_9");
        Assert.Equal((64, 64), Size(File.ReadAllBytes(saved))); // the sphere seen from outside: a square view of the photo's width
        Assert.Equal((64, 32), Size(File.ReadAllBytes(pano)));
        // Reading the whole file as ASCII is enough here because the GPano asserts look for plain
        // substrings of the XMP.
        string xmp = Encoding.ASCII.GetString(File.ReadAllBytes(pano));
        Assert.Contains("<GPano:FullPanoWidthPixels>64</GPano:FullPanoWidthPixels>", xmp);
        Assert.Contains("<GPano:FullPanoHeightPixels>32</GPano:FullPanoHeightPixels>", xmp);
        Assert.Contains("<GPano:ProjectionType>equirectangular</GPano:ProjectionType>", xmp);
        // DownToGallery's copy is the saved view, byte for byte.
        Assert.Equal(File.ReadAllBytes(saved), File.ReadAllBytes(phone.At("sdcard/DCIM/Camera/p_3.jpg")));
        // the panorama mode hides the controls; reopened in it, a tap shows them with the save button
        Assert.Contains(Viewer + "UI/SaveButton: active=True", run.Out);
        Assert.Equal(Str("tex_save_gallery"), run.Text(0, Viewer + "ShareDialog/DownToGalleryButton/Text"));
        // the restart notice stays until it is answered, past the timed "share" dialog it replaced
        Assert.Equal(Str("video_save2gallery_need_reboot"), run.Text(0, Dialog + "/Title"));
        Assert.Equal(Str("saved"), run.Text(1, Viewer + "ShareDialog/DownToGalleryButton/Text"));
        Assert.Equal(Str("picture_save2gallery_succ"), run.Text(1, ToastText));
    }

    [Fact]
    public void TheShareDialogDownloadsTheCameraPhotoAndSharesTheView()
    {
        using var camera = StandIn.Camera();
        // With a 1.5-second pause, the screen taken 0.5 s after OnClicDownToPhone lands in it and
        // shows C2's half-way percent.
        using var link = new SlowLink(camera, TimeSpan.FromSeconds(1.5));
        using var phone = new Phone().Wifi(HomeWifi, CameraWifi);
        byte[] c2 = Jpeg(32, 16);
        Card(camera, "C1.jpg", Jpeg(64, 32));
        Card(camera, "C2.jpg", c2);
        File.WriteAllBytes(Media(phone, "C1.jpg"), Jpeg(64, 32)); // C1 is on the phone already: it opens from there
        const string save = "tap ShowPhotosView OnClickSaveButton\n";
        // from C1 (the phone's copy) on to C2 (the camera's): the share button stays, and sharing first goes offline
        Run run = phone.Play(JoinCamera + CameraPhotos + "tap " + CardItem + "1 OnClickItem\nwait 0.5\ntap ShowPhotosView OpenNextPhoto\n"
            + "wait 2\nshow SaveButton\n" + save + "screen\ntap MidConfirmLoadingDialog OnClickOK\nwait 3.5\ntap ShareDialog OnClicDownToPhone\nwait 0.5\n"
            + "screen\nwait 2\nscreen\n" + save + "wait 2.5\ntap ShareDialog OnClickPlatformButton 0\nwait 0.5\nshow ShareDialog",
            camera.Prefs.Append(link.Pref).ToArray());
        Assert.Contains(Viewer + "UI/SaveButton: active=True", run.Out);
        // Screen 0 follows the first save while the phone is still connected. The app asks to go
        // offline before sharing, and OnClickOK accepts.
        Assert.Equal(Str("offline_to_share"), run.Text(0, Dialog + "/Title"));
        Assert.Equal(string.Format(Str("file_downloading_in_progress"), Half(c2)), run.Text(1, Dialog + "/Title"));
        Assert.Equal(Str("tex_download_local"), run.Text(1, Viewer + "ShareDialog/DownToPhoneButton/Text"));
        Assert.DoesNotContain("Exception", run.Out);
        // The phone's C2 equals the card's bytes, so the delayed second half arrived.
        Assert.Equal(c2, File.ReadAllBytes(Media(phone, "C2.jpg")));
        Assert.Equal(Str("file_download_success"), run.Text(2, ToastText));
        // Once the download is done, screen 2 has no cancel text in the share dialog.
        Assert.Null(run.Text(2, Viewer + "ShareDialog/CancelButton/Text"));
        // Android's dialog hides the platform buttons (the system share opens by itself); their handler still shares
        Assert.Contains("Share to platform 0: \"\" " + phone.At("sdcard/Android/data/com.pi.xdv360/files/c2_3.jpg"), run.Out);
        Assert.Contains(Viewer + "ShareDialog: active=False", run.Out);
    }

    [Fact]
    public void UploadsPostThePhotoOrVideoAndKeepTheirUrls()
    {
        using var server = StandIn.ShareServer();
        using var phone = new Phone();
        File.WriteAllBytes(Media(phone, "P.jpg"), Jpeg(64, 32));
        Ffmpeg("-f", "lavfi", "-i", "color=c=red:s=64x32:d=1", "-pix_fmt", "yuv420p", Media(phone, "V.mp4"));
        const string upload = "tap ShowPhotosView OnClickUploadMedia\n";
        // the list shows videos first: FileItem0 is the video, FileItem1 the photo
        Run run = phone.Play(Offline + "tap FileItem1 OnClickItem\nwait 0.5\n" + upload + "wait 3.5\ntap ShowPhotosView OnClickBack\n"
            + "wait 0.3\ntap FileItem0 OnClickItem\nwait 1\n" + upload + "wait 1.5\nscreen", server.Prefs);
        // url.txt is read line by line, with blank lines dropped before comparing.
        string[] urls = File.ReadAllLines(phone.At("sdcard/DCIM/X1-DV/url.txt")).Where(l => l != "").ToArray();
        // The first server pref is key=value, and its value is the base address under whose
        // /files/ path uploads are expected.
        string host = server.Prefs[0].Split('=')[1] + "/files/";
        // The photo goes up as p_9.jpg, a view saved from it, while the video keeps its own name.
        Assert.Equal(new[] { host + "p_9.jpg", host + "V.mp4" }, urls);
        Assert.Equal(File.ReadAllBytes(Media(phone, "V.mp4")), File.ReadAllBytes(Path.Combine(server.Dir, "V.mp4")));
        Assert.Equal((64, 32), Size(File.ReadAllBytes(Path.Combine(server.Dir, "p_9.jpg"))));
        Assert.Contains("android.intent.extra.TEXT=" + urls[0], run.Out); // the photo's url is offered to share
        Assert.StartsWith("上传成功: " + urls[1], run.Text(0, Dialog + "/Title"));

        // connected, the upload first goes offline; a share server out of reach shows the failure
        using var camera = StandIn.Camera();
        // The same phone gets the camera network as well, so the second run starts connected.
        phone.Wifi(HomeWifi, CameraWifi);
        run = phone.Play(JoinCamera + "tap MainView OpenGalleryView\ntap GalleryView OpenPhoneView\nwait 0.5\ntap FileItem1 OnClickItem\n"
            + "wait 0.5\n" + upload + "tap MidConfirmLoadingDialog OnClickOK\nwait 3.5\nscreen", camera.Prefs);
        // This run passes camera.Prefs only, and the title is the failure text with the error
        // message after a colon.
        Assert.Equal(Str("fail") + ": Cannot connect to destination host", run.Text(0, Dialog + "/Title"));
    }

    [Fact]
    public void GetExifReadsTheUVOfEitherByteOrderAndFallsBackToTheDevicesOne()
    {
        using var phone = new Phone();
        // DefaultUV is the value GetUVInfo is expected to return when a photo has no UV or is
        // missing.
        CCGlobal.DefaultUV = "UV of the device";
        // GetExif is a component, so it is made by adding it to a new GameObject.
        GetExif exif = new GameObject("GetExif", typeof(GetExif)).GetComponent<GetExif>();
        string plain = Media(phone, "plain.jpg"), motorola = Media(phone, "motorola.jpg");
        File.WriteAllBytes(plain, Jpeg(8, 8));
        File.WriteAllBytes(motorola, Jpeg(8, 8, "UV of the photo", bigEndian: true));
        // A big-endian (MM) Exif block still yields the UserComment text without its 8-byte ASCII
        // prefix.
        Assert.Equal("UV of the photo", exif.GetUVInfo("file://" + motorola.ToLower()));
        Assert.Equal("UV of the device", exif.GetUVInfo("file://" + plain));
        Assert.Equal("UV of the device", exif.GetUVInfo("file://" + plain + ".missing"));
    }

    /// <summary>
    /// Harness.Media is written out in full because this method's name hides it inside the class.
    /// </summary>
    static string Media(Phone phone, string name) => phone.At(Harness.Media + name);

    // A photo on the camera's card, written when given.
    static byte[] Card(StandIn camera, string name, byte[] jpeg = null)
    {
        string path = Path.Combine(camera.Dir, "mnt/extsd/photo", name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // Called without jpeg, Card only reads a file already on the card, as the asserts do to
        // get C2's bytes.
        if (jpeg != null) File.WriteAllBytes(path, jpeg);
        return File.ReadAllBytes(path);
    }

    // The progress in percent the app shows with the first half of the file come (SlowLink).
    static int Half(byte[] file) => (int)((float)(file.Length / 2) / file.Length * 100);

    // A blank JPEG, carrying the UV in its Exif UserComment if given (as the camera writes it).
    static byte[] Jpeg(int width, int height, string uv = null, bool bigEndian = false)
    {
        // EncodeToJPG output starts with the 2-byte SOI marker, which is why the APP1 segment goes
        // in after the first two bytes.
        byte[] jpeg = new Texture2D(width, height).EncodeToJPG(90);
        if (uv == null) return jpeg;
        var tiff = new List<byte>();
        // Writes v as n bytes in the chosen order. For example, Put(42, 2) gives 2A 00 for II and
        // 00 2A for MM.
        void Put(long v, int n)
        {
            for (int i = 0; i < n; i++) tiff.Add((byte)(v >> 8 * (bigEndian ? n - 1 - i : i)));
        }
        // The Exif UserComment begins with an 8-byte character code, here ASCII followed by three
        // zero bytes, then the text.
        byte[] comment = Encoding.ASCII.GetBytes("ASCII\0\0\0" + uv);
        // This is the TIFF header: the byte-order mark, 42, then the offset 8 to IFD0. All offsets
        // count from the start of tiff.
        tiff.AddRange(Encoding.ASCII.GetBytes(bigEndian ? "MM" : "II"));
        Put(42, 2);
        Put(8, 4);
        // The offsets are fixed. The header is 8 bytes and each IFD is 2 + 12 + 4 = 18 bytes, so
        // the Exif IFD starts at 8 + 18 = 26 and the comment at 26 + 18 = 44. Type 4 is LONG and
        // type 7 is UNDEFINED.
        foreach (var (tag, type, count, value) in new[] { (0x8769, 4, 1, 26), (0x9286, 7, comment.Length, 44) })
        {
            Put(1, 2); // an IFD of one entry: IFD0 points at the Exif IFD, which holds the UserComment
            Put(tag, 2);
            Put(type, 2);
            Put(count, 4);
            Put(value, 4);
            Put(0, 4);
        }
        tiff.AddRange(comment);
        // The APP1 length counts its own 2 bytes, the 6-byte Exif header and the TIFF data, so it
        // is tiff.Count + 8, written big-endian in two bytes.
        byte[] app1 = new byte[] { 0xFF, 0xE1, (byte)((tiff.Count + 8) >> 8), (byte)(tiff.Count + 8) }
            .Concat(Encoding.ASCII.GetBytes("Exif\0\0")).Concat(tiff).ToArray();
        return jpeg.Take(2).Concat(app1).Concat(jpeg.Skip(2)).ToArray();
    }

    /// <summary>
    /// LoadImage resizes the 1x1 texture to the decoded image, so its width and height are the
    /// JPEG's.
    /// </summary>
    static (int, int) Size(byte[] jpeg)
    {
        var t = new Texture2D(1, 1);
        Assert.True(t.LoadImage(jpeg));
        return (t.width, t.height);
    }

    // The camera's file server behind a slow link: each answer's first half comes at once, the rest after a pause.
    sealed class SlowLink : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which is read back after Start.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly string Pref;

        public SlowLink(StandIn camera, TimeSpan pause)
        {
            string server = "http://127.0.0.1:" + camera.Prefs.First(p => p.StartsWith("device_http_port=")).Split('=')[1];
            listener.Start();
            // A device_http_port entry naming the proxy's port; the tests append it to the
            // camera's prefs.
            Pref = "device_http_port=" + ((IPEndPoint)listener.LocalEndpoint).Port;
            _ = Task.Run(async () =>
            {
                using var http = new HttpClient();
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    // Each connection gets its own task so that one paused answer doesn't hold up
                    // the next request.
                    _ = Task.Run(async () =>
                    {
                        using (client)
                        {
                            NetworkStream s = client.GetStream();
                            var request = new StreamReader(s);
                            // Only the path is kept from the request line: "GET
                            // /mnt/extsd/photo/C2.jpg HTTP/1.1" gives "/mnt/extsd/photo/C2.jpg".
                            // The header lines are read up to the blank line and dropped.
                            string path = request.ReadLine().Split(' ')[1];
                            while (request.ReadLine() is { Length: > 0 }) { }
                            // The whole body is fetched from the camera first so that
                            // Content-Length is known before anything is sent.
                            byte[] body = await http.GetByteArrayAsync(server + path);
                            await s.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"));
                            // Sends the first half at once, 500 bytes of a 1001-byte body, and the
                            // remaining 501 after the pause.
                            await s.WriteAsync(body.AsMemory(0, body.Length / 2));
                            await Task.Delay(pause);
                            await s.WriteAsync(body.AsMemory(body.Length / 2));
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Stopping the listener makes the pending accept fail, which ends the accept loop.
        /// Connections already accepted finish on their own.
        /// </summary>
        public void Dispose() => listener.Stop();
    }
}
