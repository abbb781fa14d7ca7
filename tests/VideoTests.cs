// Video: both players in the viewer, the fallback to the software player, the transcode to a VR MP4,
// TestSpatia's spherical metadata and the spatial audio box (SA3D).
using System.Globalization;
using System.Text.RegularExpressions;
using mpeg;
using Xunit;
using static Harness;
using static CameraTests;

public class VideoTests
{
    const string View = "UIController/ShowPhotosView/VideoView/";
    const string Player = "UIController/ShowPhotosView/VideoView.mMediaPlayerCtrl";
    // the file options' hardware decoding toggle turned off
    const string SoftwarePlayer = "tap GalleryView OnClickFileTopRightButton\n"
        + "tap FileOptSelectDialog OnClickVideoHardwareToggle false\ntap FileOptSelectDialog OnCancelClick\n";

    // The viewer opens the list's first video and waits while it starts; after what a test does, back to the list.
    const string Open = "tap FileItem0 OnClickItem\nshow " + View + "Waiting\nwait 1.5\nshow " + View + "Waiting\nscreen\n";
    /// <summary>
    /// Shows the player controller in use, one line per session, for Started to check.
    /// </summary>
    const string Back = "show VideoView mMediaPlayerCtrl\ntap ShowPhotosView OnClickBack\nwait 0.3\n";

    [Fact]
    public void GalleryVideoPlaysPausesSeeksAndEndsOnBothPlayers()
    {
        using var phone = new Phone().Wifi(HomeWifi);
        // 10 fps for 3 s, so the viewer's end time reads 00:03.
        Video("320x160", 10, 3, phone.At(Media + "clip.mp4"));
        // pause, seek with the progress bar, play to the end, start again from the big play button
        const string session = Open + "show Progress value\ntap VideoView PauseListener\nwait 0.3\nshow Progress value\n"
            + "show BigPlayButton\nwait 0.5\nshow Progress value\nset Progress value 0.8\nwait 0.1\nshow Progress value\n"
            + "tap VideoView PauseListener\nwait 1\nshow Progress value\nshow BigPlayButton\ntap VideoView PauseListener\nwait 0.5\n"
            + "show Progress value\nshow BigPlayButton\n" + Back;
        // The same session twice in one run: first on the hardware player, then, with hardware
        // decoding turned off, on the software player.
        Run run = phone.Play(Offline + session + SoftwarePlayer + session);
        Started(run);
        float[] progress = Shown(run, View + "ProgressGroup/Progress.value")
            .Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        string[] big = Shown(run, View + "BigPlayButton");
        // Each session shows the progress six times and the big play button three times.
        for (int p = 0; p < 2; p++)
        {
            float[] at = progress.Skip(6 * p).ToArray();
            // The first reading comes about 1.5 s into the 3-second clip, about 0.5; the band
            // allows for a slow start.
            Assert.InRange(at[0], 0.3f, 0.65f);
            Assert.Equal(at[1], at[2]);                                      // paused
            Assert.Equal("True", big[3 * p]);
            Assert.Equal(0.8f, at[3]);                                       // seeked
            // Resumed at 0.8 (2.4 s) and played 1 s more, the clip has reached its end and stays
            // at 1.
            Assert.Equal(1f, at[4]);                                         // the end
            Assert.Equal("True", big[3 * p + 1]);
            // Started again from the big button and played 0.5 s, which is about 0.17 of the clip.
            Assert.InRange(at[5], 0.05f, 0.4f);                             // again from the start
            Assert.Equal("False", big[3 * p + 2]);
        }
    }

    [Fact]
    public void CardVideoPlaysOnBothPlayers()
    {
        using var camera = StandIn.Camera();
        string video = Path.Combine(camera.Dir, "mnt", "extsd", "video");
        Directory.CreateDirectory(video);
        Video("320x160", 10, 3, Path.Combine(video, "V1.mp4"));
        Run run = Connected(camera, "tap MainView OpenGalleryView\nwait 2\n" + Open + Back + SoftwarePlayer + Open + Back);
        Started(run);
        Assert.Contains("GET /mnt/extsd/video/V1.mp4", camera.Log);      // from the card
    }

    // Each of the two sessions started a video and showed its time, the first on the hardware player, the second on
    // the software player.
    static void Started(Run run)
    {
        Assert.Equal(new[] { "ShowPhotosView (AVProMediaPlayerCtrl)", "ShowPhotosView (IjkMediaPlayerCtrl)" },
            Shown(run, Player));
        Assert.Equal(Str("video_hardware_info"), run.Text(0, View + "VideoHardwareInfoButton"));
        // The hardware info button only has text in the hardware player's session.
        Assert.Null(run.Text(1, View + "VideoHardwareInfoButton"));
        // In each session the viewer is waiting before the 1.5 s wait and no longer waiting after
        // it.
        Assert.Equal(new[] { "True", "False", "True", "False" }, Shown(run, View + "Waiting"));
        for (int p = 0; p < 2; p++)
        {
            Assert.Equal("00:01", run.Text(p, View + "ProgressGroup/CurrentTime"));
            Assert.Equal("00:03", run.Text(p, View + "ProgressGroup/EndTime"));
        }
    }

    [Fact]
    public void VideoTheHardwarePlayerCannotOpenGoesToTheSoftwarePlayer()
    {
        using var phone = new Phone().Wifi(HomeWifi);
        File.WriteAllText(phone.At(Media + "broken.mp4"), "not a video");
        // The hardware player cannot open the file, so the controller changes to the software
        // player within the wait.
        Run run = phone.Play(Offline + "tap FileItem0 OnClickItem\nshow VideoView mMediaPlayerCtrl\nwait 1.5\n"
            + "show VideoView mMediaPlayerCtrl\nshow VideoHardwareInfoButton\nshow " + View + "Waiting\n");
        Assert.Equal(new[] { "ShowPhotosView (AVProMediaPlayerCtrl)", "ShowPhotosView (IjkMediaPlayerCtrl)" },
            Shown(run, Player));
        Assert.Equal(new[] { "False" }, Shown(run, View + "VideoHardwareInfoButton"));
        Assert.Equal(new[] { "True" }, Shown(run, View + "Waiting"));   // the software player cannot play it either
    }

    [Fact]
    public void TranscodeWritesTheVRVideoOnceAndCancelDeletesIt()
    {
        using var phone = new Phone().Wifi(HomeWifi);
        Video("320x160", 10, 2, phone.At(Media + "clip.mp4"));
        // 30 fps for 20 s is 600 frames, the total the counting dialog shows.
        Video("160x80", 30, 20, phone.At(Media + "long.mp4"));
        File.WriteAllBytes(phone.At(Media + "VR_clip_9.mp4"), new byte[0]); // an empty one left over is done again
        const string transcode = "tap ShowPhotosView OnClickTransCodingButton\n";
        const string back = "tap ShowPhotosView OnClickBack\nwait 0.3\n";
        Run run = phone.Play(Offline
            // clip in the one-eye panorama mode, on the hardware player (the transcode turns to the software player)
            + "tap FileItem0 OnClickItem\nwait 1\ntap ShowPhotosView OnShowModeChange 10\n" + transcode + "wait 6\nscreen\n" + back
            // long, on the software player: cancelled while it counts
            + SoftwarePlayer + "tap FileItem1 OnClickItem\nwait 1\n" + transcode + "wait 2.5\nscreen\n"
            + "tap MidConfirmLoadingDialog OnClickCancel\nwait 1\nscreen\n" + back
            // clip again
            + "tap FileItem0 OnClickItem\nwait 1\n" + transcode + "wait 0.2\nscreen\n");
        const string title = Dialog + "/Title", toast = ToastText;
        Assert.Equal(Str("transcode_succ"), run.Text(0, toast));
        Assert.Null(run.Text(0, title));
        string counting = Regex.Escape(string.Format(Str("is_expansionint_video"), "@", 600)).Replace("@", "([0-9]+)");
        Match shown = Regex.Match(run.Text(1, title) ?? "", "^" + counting + "$");
        Assert.True(shown.Success, run.Text(1, title));
        // At 2.5 s the count has started but not finished, so it lies strictly between 0 and 600.
        Assert.InRange(int.Parse(shown.Groups[1].Value), 1, 599);
        Assert.Equal(Str("transcode_canceled"), run.Text(2, toast));
        Assert.Equal(Str("transcode_succ"), run.Text(3, toast));      // at once, no progress
        Assert.Null(run.Text(3, title));
        // The cancelled transcode left no file of long.mp4, and the repeat of clip reused
        // VR_clip_9.mp4 instead of writing a second file.
        Assert.Equal(new[] { "VR_clip_9.mp4", "clip.mp4", "long.mp4" },
            Directory.GetFiles(phone.At(Media)).Select(Path.GetFileName).Order(StringComparer.Ordinal));
        string probe = Ffprobe("-count_frames", "-show_entries", "stream=nb_read_frames:stream_side_data",
            phone.At(Media + "VR_clip_9.mp4"));
        // 10 fps for 2 s: all 20 frames of clip.mp4 made it into the VR file.
        Assert.Contains("nb_read_frames=20", probe);
        Assert.Contains("side_data_type=Spherical Mapping", probe);
        Assert.Contains("projection=equirectangular", probe);
    }

    [Fact]
    public void TestSpatiaWritesSphericalMetadataAndKeepsTheSpatialAudioBox()
    {
        using var phone = new Phone().Wifi(HomeWifi);
        string plain = phone.At("plain.mp4"), input = phone.At("in.mp4"), output = phone.At("out.mp4");
        // A 4.0 layout gives four audio channels, the count the SA3D box maps.
        Ffmpeg("-f", "lavfi", "-i", "testsrc=size=320x160:rate=10", "-f", "lavfi",
            "-i", "anullsrc=channel_layout=4.0:sample_rate=48000", "-t", "1", "-pix_fmt", "yuv420p", "-c:a", "aac", plain);
        // the spatial audio box injected into the audio track, as the generator does when asked
        var generator = new SpatMetaGenerator();
        generator.Initialize(plain, input, "", "", true);
        generator.Generate();
        // a second mdat box after the moov box; an output file left over, larger than the new one
        File.AppendAllText(input, "\0\0\0\u0010mdat12345678");
        // 1 MiB of zeros; equal lengths after the run show the output was cut to what was written.
        File.WriteAllBytes(output, new byte[1 << 20]);
        // The G key press is what runs TestSpatia on the two paths set before it.
        phone.Play("wait 0.5\nset TestSpatia filein " + input + "\nset TestSpatia fileout " + output + "\nkey G\nwait 0.5\n");
        string probe = Ffprobe("-show_entries", "stream=codec_type,channels:stream_side_data", output);
        Assert.Contains("side_data_type=Spherical Mapping", probe);
        Assert.Contains("codec_type=audio\nchannels=4", probe);
        Assert.Equal(new FileInfo(input).Length, new FileInfo(output).Length); // the same boxes, nothing left over
        Assert.Equal(Md5(plain), Md5(output));                           // the samples found where they are
        byte[] sa3d = Sa3dBox(input);
        // 20 bytes of fixed fields plus 4 × 4 bytes of channel map.
        Assert.Equal(36, sa3d.Length);                                   // 4 channels: ACN 0 1 2 3
        Assert.Equal(sa3d, Sa3dBox(output));
        // what the file holds, read back
        SpatMetaUtil.ParsedMetadata parsed = SpatMetaUtil.ParseMetadata(output);
        Assert.Equal("equirectangular", ((Dictionary<string, string>)parsed.video["Track 0"])["ProjectionType"]);
        Assert.Equal(4, parsed.audioChannelCount);
        Assert.Equal(new uint[] { 0, 1, 2, 3 }, Assert.IsType<Sa3d>(parsed.audio).channelMap);
    }

    [Fact]
    public void Sa3dBoxWhoseSizeDoesNotHoldItsChannelsIsRejected()
    {
        string path = Path.GetTempFileName();
        try
        {
            foreach (uint channels in new uint[] { 4, 5 })
            {
                // size 36 (20 + 4 x 4), version 0, periphonic, order 1, ACN, SN3D, the channel count, channels 0 1 2 3
                byte[] box = Be(36).Concat("SA3D\0\0"u8.ToArray()).Concat(Be(1)).Concat(new byte[2]).Concat(Be(channels))
                    .Concat(new uint[] { 0, 1, 2, 3 }.SelectMany(Be)).ToArray();
                File.WriteAllBytes(path, box);
                using var fs = new FileStream(path, FileMode.Open);
                List<Box> loaded = Container.LoadMultiple(fs, 0, fs.Length);
                // With 5 channels the box would need 20 + 5 × 4 = 40 bytes, more than its 36, and
                // the load gives null instead of a list.
                if (channels == 4) Assert.Equal(new uint[] { 0, 1, 2, 3 }, ((Sa3d)Assert.Single(loaded)).channelMap);
                else Assert.Null(loaded);
            }
        }
        finally { File.Delete(path); }
    }

    /// <summary>
    /// BitConverter uses the machine's byte order; reversed on a little-endian machine it gives the
    /// big-endian order that box fields are stored in.
    /// </summary>
    static byte[] Be(uint v) => BitConverter.GetBytes(v).Reverse().ToArray();

    // The SA3D box of a file, as its bytes.
    static byte[] Sa3dBox(string path)
    {
        byte[] all = File.ReadAllBytes(path);
        // The size field is the 4 bytes before the type; with no SA3D the index is -1 - 4 = -5 and
        // the assert fails.
        int at = all.AsSpan().IndexOf("SA3D"u8) - 4;
        Assert.True(at >= 0, "no SA3D box in " + path);
        // The big-endian size counts the whole box, header included, so this takes exactly the
        // box.
        return all.Skip(at).Take((all[at] << 24) | (all[at + 1] << 16) | (all[at + 2] << 8) | all[at + 3]).ToArray();
    }

    // A test video of that size, frames a second and length.
    static void Video(string size, int rate, int seconds, string path) =>
        Ffmpeg("-f", "lavfi", "-i", $"testsrc=size={size}:rate={rate}", "-t", seconds.ToString(), "-pix_fmt", "yuv420p", path);

    // The MD5 of a file's decoded video.
    static string Md5(string path) => Tool("ffmpeg", new[] { "-v", "error", "-i", path, "-map", "0:v", "-f", "md5", "-" });

    /// <summary>
    /// nw=1 drops the section wrappers and leaves one key=value per line, which the checks spanning
    /// two lines rely on.
    /// </summary>
    static string Ffprobe(params string[] args) => Tool("ffprobe", new[] { "-v", "error", "-of", "default=nw=1" }.Concat(args));
}
