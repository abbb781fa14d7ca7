// Stand-in for AVPro Video's (RenderHeads) MediaPlayer, the hardware video player component.
// Opening a file or URL probes it with ffprobe on a background thread; Update takes the answer on the main thread:
// an unreadable source raises Error, a readable one MetaDataReady and ReadyToPlay, then Started and FirstFrameReady
// once it plays. The position runs on the clock while playing, Seek moves it, the end raises FinishedPlaying.
// Nothing is decoded: the texture is a blank one of the video's size.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace RenderHeads.Media.AVProVideo
{
    public class MediaPlayer : MonoBehaviour, ITextureProducer, IMediaControl, IMediaInfo
    {
        public enum FileLocation
        {
            /// <summary>
            /// Only AbsolutePathOrURL exists in this stub, and OpenVideoFromFile ignores the
            /// location, passing the path to ffprobe as given. AVPro also offers locations that
            /// resolve the path against folders such as StreamingAssets.
            /// </summary>
            AbsolutePathOrURL,
        }

        // what ffprobe says of a source: filled on a background thread, read once done
        class Media
        {
            public string path;
            public string error;
            public volatile bool done;
            public bool ok;
            public int width, height;
            public float durationMs;
        }

        static MediaPlayer instance;

        readonly MediaPlayerEvent events = new MediaPlayerEvent();
        Media probing;      // opened, ffprobe not yet taken
        Media media;        // open and playable
        bool autoPlay;
        bool playing;
        float positionMs;   // position when playback last started, paused or moved
        float playStart;    // Time.time then
        Texture2D texture;

        public MediaPlayerEvent Events { get { return events; } }
        public ITextureProducer TextureProducer { get { return this; } }
        public IMediaControl Control { get { return this; } }
        public IMediaInfo Info { get { return this; } }

        public static MediaPlayer GetInstance()
        {
            return instance;
        }

        void Awake()
        {
            instance = this;
        }

        // nothing to set up: the player is ready once it exists
        public void Init()
        {
        }

        public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay)
        {
            CloseVideo();
            this.autoPlay = autoPlay;
            Media m = new Media { path = path };
            probing = m;
            new Thread(() => Probe(m)) { IsBackground = true }.Start();
            return true;
        }

        static void Probe(Media m)
        {
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo("ffprobe") { RedirectStandardOutput = true, UseShellExecute = false };
                foreach (string a in new[] { "-v", "quiet", "-select_streams", "v:0", "-show_entries", "stream=width,height:format=duration",
                    "-of", "default=noprint_wrappers=1", m.path })
                {
                    psi.ArgumentList.Add(a);
                }
                using (Process p = Process.Start(psi))
                {
                    foreach (string line in p.StandardOutput.ReadToEnd().Split('\n'))
                    {
                        string[] kv = line.Trim().Split('=');
                        double v;
                        if (kv.Length != 2 || !double.TryParse(kv[1], NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                            continue;
                        if (kv[0] == "width") m.width = (int)v;
                        else if (kv[0] == "height") m.height = (int)v;
                        else if (kv[0] == "duration") m.durationMs = (float)(v * 1000);
                    }
                    p.WaitForExit();
                    m.ok = p.ExitCode == 0 && m.width > 0 && m.height > 0 && m.durationMs > 0;
                }
            }
            catch (Exception e)
            {
                m.error = e.Message;
            }
            m.done = true;
        }

        void Update()
        {
            if (probing != null && probing.done)
            {
                Media m = probing;
                probing = null;
                if (!m.ok)
                {
                    Debug.LogError("MediaPlayer: cannot open " + m.path + " " + m.error);
                    events.Invoke(this, MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed);
                    return;
                }
                media = m;
                events.Invoke(this, MediaPlayerEvent.EventType.MetaDataReady, ErrorCode.None);
                events.Invoke(this, MediaPlayerEvent.EventType.ReadyToPlay, ErrorCode.None);
                if (autoPlay)
                {
                    Play();
                }
            }
            if (playing && GetCurrentTimeMs() >= media.durationMs)
            {
                positionMs = media.durationMs;
                playing = false;
                events.Invoke(this, MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
            }
        }

        public void Play()
        {
            if (media == null || playing)
                return;
            if (positionMs >= media.durationMs)
                positionMs = 0;
            playing = true;
            playStart = Time.time;
            events.Invoke(this, MediaPlayerEvent.EventType.Started, ErrorCode.None);
            if (texture == null)
            {
                texture = new Texture2D(media.width, media.height);
                events.Invoke(this, MediaPlayerEvent.EventType.FirstFrameReady, ErrorCode.None);
            }
        }

        public void Pause()
        {
            if (!playing)
                return;
            positionMs = GetCurrentTimeMs();
            playing = false;
        }

        // as in AVPro, stopping holds the position
        public void Stop()
        {
            Pause();
        }

        public void CloseVideo()
        {
            probing = null;
            media = null;
            playing = false;
            positionMs = 0;
            texture = null;
        }

        /// <summary>
        /// The index is ignored in this stub, and the same blank texture always comes back. In
        /// AVPro the index selects one of the producer's textures, whose number GetTextureCount
        /// gives.
        /// </summary>
        public Texture GetTexture(int index)
        {
            return texture;
        }

        public bool CanPlay()
        {
            return media != null;
        }

        public bool IsPlaying()
        {
            return playing;
        }

        public float GetCurrentTimeMs()
        {
            if (media == null)
                return 0;
            float t = playing ? positionMs + (Time.time - playStart) * 1000f : positionMs;
            return Math.Min(t, media.durationMs);
        }

        public void Seek(float timeMs)
        {
            if (media == null)
                return;
            positionMs = Math.Max(0, Math.Min(timeMs, media.durationMs));
            playStart = Time.time;
        }

        public int GetVideoWidth()
        {
            return media == null ? 0 : media.width;
        }

        public int GetVideoHeight()
        {
            return media == null ? 0 : media.height;
        }

        public float GetDurationMs()
        {
            return media == null ? 0 : media.durationMs;
        }
    }
}
