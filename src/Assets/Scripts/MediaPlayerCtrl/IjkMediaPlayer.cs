/*
 * Wraps one native media player reached through static P/Invoke entry points and turns its numeric
 * event messages into C# listener callbacks. None of the native calls takes a player handle, so
 * every instance drives the player chosen on the native side. The constructor runs native setup
 * again and records itself in a static field. Playback control methods forward straight to native
 * calls. Events are pulled, not pushed: a caller polls GetPlayerMessage and passes each message to
 * ProcessNativeMessage, which switches on the message code and calls whichever listeners have been
 * set.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class IjkMediaPlayer {
    public class MonoPInvokeCallbackAttribute : System.Attribute
    {
        private System.Type type;

        public MonoPInvokeCallbackAttribute(System.Type t)
        {
            type = t;
        }


    }

    public delegate void OnPreparedListener();
    public delegate void OnCompletionListener();
    public delegate void OnBufferingUpdateListener(int percent);
    public delegate void OnSeekCompleteListener();
    public delegate bool OnErrorListener(int what, int extra);
    public delegate void OnInfoListener(int what, int extra);

    /// <summary>
    /// Message codes compared against the message value filled in by GetPlayerMessage; these values
    /// mean something only within this group.
    /// </summary>
    private const int MEDIA_NOP = 0; // interface test message
    private const int MEDIA_PREPARED = 1;
    private const int MEDIA_PLAYBACK_COMPLETE = 2;
    private const int MEDIA_BUFFERING_UPDATE = 3;
    private const int MEDIA_SEEK_COMPLETE = 4;
    private const int MEDIA_SET_VIDEO_SIZE = 5;
    private const int MEDIA_TIMED_TEXT = 99;
    private const int MEDIA_ERROR = 100;
    private const int MEDIA_INFO = 200;
    private const int MEDIA_SET_VIDEO_SAR = 10001;

    /// <summary>
    /// Info codes arrive in arg1 of a MEDIA_INFO message, so MEDIA_INFO_VIDEO_ROTATION_CHANGED
    /// sharing 10001 with MEDIA_SET_VIDEO_SAR causes no clash, because the two are compared against
    /// different arguments.
    /// </summary>
    private const int MEDIA_INFO_UNKNOWN = 1;
    private const int MEDIA_INFO_STARTED_AS_NEXT = 2;
    private const int MEDIA_INFO_VIDEO_RENDERING_START = 3;
    private const int MEDIA_INFO_VIDEO_TRACK_LAGGING = 700;
    private const int MEDIA_INFO_BUFFERING_START = 701;
    private const int MEDIA_INFO_BUFFERING_END = 702;
    private const int MEDIA_INFO_NETWORK_BANDWIDTH = 703;
    private const int MEDIA_INFO_BAD_INTERLEAVING = 800;
    private const int MEDIA_INFO_NOT_SEEKABLE = 801;
    private const int MEDIA_INFO_METADATA_UPDATE = 802;
    private const int MEDIA_INFO_TIMED_TEXT_ERROR = 900;
    private const int MEDIA_INFO_UNSUPPORTED_SUBTITLE = 901;
    private const int MEDIA_INFO_SUBTITLE_TIMED_OUT = 902;
    private const int MEDIA_INFO_VIDEO_ROTATION_CHANGED = 10001;
    private const int MEDIA_INFO_AUDIO_RENDERING_START = 10002;
    /// <summary>
    /// Property ids passed as the id argument of the two getProperty calls, numbered separately
    /// from the message and info codes; FLOAT or INT64 in the name tells which getter matches.
    /// </summary>
    public const int PROP_FLOAT_VIDEO_DECODE_FRAMES_PER_SECOND = 10001;
    public const int PROP_FLOAT_VIDEO_OUTPUT_FRAMES_PER_SECOND = 10002;
    public const int FFP_PROP_FLOAT_PLAYBACK_RATE = 10003;
    public const int FFP_PROP_INT64_VIDEO_CACHED_DURATION = 20005;
    public const int FFP_PROP_INT64_AUDIO_CACHED_DURATION = 20006;
    public const int FFP_PROP_INT64_VIDEO_CACHED_BYTES = 20007;
    public const int FFP_PROP_INT64_AUDIO_CACHED_BYTES = 20008;
    public const int FFP_PROP_INT64_VIDEO_CACHED_PACKETS = 20009;
    public const int FFP_PROP_INT64_AUDIO_CACHED_PACKETS = 20010;

    #region IjkLibPlayer
		/// <summary>
		/// Bindings to the native library named in each attribute; none takes a player handle, so
		/// the player they act on is chosen on the native side.
		/// </summary>
		[DllImport ("ipcamera")]
		public static extern void Unity_Player_Init();
		/// <summary>
		/// Fills message, arg1 and arg2 through out parameters; the controller treats a return
		/// value of 1 as a message having been delivered.
		/// </summary>
		[DllImport ("ipcamera")]
		public static extern int GetPlayerMessage(out int message ,out int  arg1,out int arg2);
		[DllImport ("ipcamera")]  public static extern void IjkMediaPlayer_native_setup( );
		[DllImport ("ipcamera")]  public static extern float IjkMediaPlayer_getPropertyFloat( int id , float default_value);
		[DllImport ("ipcamera")]  public static extern long IjkMediaPlayer_getPropertyLong( int id , long default_value);
		/// <summary>
		/// The path is marshalled as a narrow char pointer (LPStr); setDataSource treats a negative
		/// return as failure.
		/// </summary>
		[DllImport ("ipcamera")]  public static extern int IjkMediaPlayer_setDataSourceAndHeaders([MarshalAs(UnmanagedType.LPStr)]string path);
		[DllImport ("ipcamera")]   public static extern void IjkMediaPlayer_prepareAsync( );
		[DllImport ("ipcamera")]   public static extern void IjkMediaPlayer_start( );
		[DllImport ("ipcamera")]   public static extern void IjkMediaPlayer_stop( );
		[DllImport ("ipcamera")]   public static extern void IjkMediaPlayer_pause( );
		[DllImport ("ipcamera")]   public static extern void IjkMediaPlayer_seekTo(long msec );
		[DllImport ("ipcamera")]   public static extern int  IjkMediaPlayer_isPlaying( );
		[DllImport ("ipcamera")]   public static extern long IjkMediaPlayer_getCurrentPosition( );
		[DllImport ("ipcamera")]   public static extern long IjkMediaPlayer_getDuration( );
		[DllImport ("ipcamera")]   public static extern long IjkMediaPlayer_release( );
		[DllImport ("ipcamera")]   public static extern long IjkMediaPlayer_reset( );
	#endregion

    private static IjkMediaPlayer mInstance;

    private OnPreparedListener mOnPreparedListener;
    private OnCompletionListener mOnCompletionListener;
    private OnBufferingUpdateListener mOnBufferingUpdateListener;
    private OnSeekCompleteListener mOnSeekCompleteListener;
    private OnErrorListener mOnErrorListener;
    private OnInfoListener mOnInfoListener;
    private string mDataSource;

    /// <summary>
    /// Each new instance calls IjkMediaPlayer_native_setup again, and mInstance always ends up
    /// pointing at the most recently constructed one.
    /// </summary>
    public IjkMediaPlayer()
    {
        mInstance = this;
        initPlayer();
    }

    public void setOnPreparedListener(OnPreparedListener listener)
    {
        mOnPreparedListener = listener;
    }

    public void setOnCompletionListener(OnCompletionListener listener)
    {
        mOnCompletionListener = listener;
    }

    public void setOnBufferingUpdateListener(OnBufferingUpdateListener listener)
    {
        mOnBufferingUpdateListener = listener;
    }

    public void setOnSeekCompleteListener(OnSeekCompleteListener listener)
    {
        mOnSeekCompleteListener = listener;
    }

    public void setOnErrorListener(OnErrorListener listener)
    {
        mOnErrorListener = listener;
    }

    public void setOnInfoListener(OnInfoListener listener)
    {
        mOnInfoListener = listener;
    }

    // internal

    void initPlayer()
    {
        Debug.Log("initPlayer");


        IjkMediaPlayer_native_setup();
    }

    public void setDataSource(string path)
    {
        Debug.Log("setDataSource " + path);

        // mDataSource is recorded before the native call, so it holds the path even when the call
        // fails and the IOException is thrown.
        mDataSource = path;

        if (IjkMediaPlayer_setDataSourceAndHeaders(path) < 0)
            throw new System.IO.IOException("setDataSource failed: " + path);
    }

    public void prepareAsync()
    {
        Debug.Log("prepareAsync");
        IjkMediaPlayer_prepareAsync();
    }

    void stayAwake(bool awake)
    {
    }

    public void start()
    {
        stayAwake(true);
        IjkMediaPlayer_start();
    }

    public void stop()
    {
        stayAwake(false);
        IjkMediaPlayer_stop();
    }

    public void pause()
    {
        stayAwake(false);
        IjkMediaPlayer_pause();
    }

    public void release()
    {
        stayAwake(false);
        IjkMediaPlayer_release();
    }

    public void reset()
    {
        stayAwake(false);
        IjkMediaPlayer_reset();
    }

    public bool isPlaying()
    {
        return IjkMediaPlayer_isPlaying() != 0;
    }

    public long getCurrentPosition()
    {
        return IjkMediaPlayer_getCurrentPosition();
    }

    public long getDuration()
    {
        return IjkMediaPlayer_getDuration();
    }

    public void seekTo(long msec)
    {
        IjkMediaPlayer_seekTo(msec);
    }

    /// <summary>
    /// Dispatches one polled native message; listeners run on whichever thread calls this, which
    /// for the controller is Unity's main thread inside Update. A listener left null means that
    /// event is dropped.
    /// </summary>
    public void ProcessNativeMessage(int message, int arg1, int arg2)
    {
        switch (message)
        {
            case MEDIA_PREPARED:
                if (mOnPreparedListener != null)
                {
                    mOnPreparedListener();
                }
                break;

            case MEDIA_PLAYBACK_COMPLETE:
                stayAwake(false);
                if (mOnCompletionListener != null)
                {
                    mOnCompletionListener();
                }
                break;

            case MEDIA_BUFFERING_UPDATE:
                // arg1 carries a buffered position, turned into a percentage of the total
                // duration; negative positions are clamped to 0 first.
                long bufferPosition = arg1;
                if (bufferPosition < 0)
                {
                    bufferPosition = 0;
                }

                // Long arithmetic keeps position*100 from overflowing int. Example: arg1 = 4500
                // and duration 9000 give 4500*100/9000 = 50; a duration of 0 or less leaves
                // percent at 0, and anything above 100 is capped to 100.
                long percent = 0;
                long duration = getDuration();
                if (duration > 0)
                {
                    percent = bufferPosition * 100 / duration;
                }
                if (percent >= 100)
                {
                    percent = 100;
                }
                if (mOnBufferingUpdateListener != null)
                {
                    mOnBufferingUpdateListener((int)percent);
                }
                break;

            case MEDIA_SEEK_COMPLETE:
                if (mOnSeekCompleteListener != null)
                {
                    mOnSeekCompleteListener();
                }
                break;

            case MEDIA_SET_VIDEO_SIZE:
                break;

            case MEDIA_ERROR:
                Debug.LogError("Error (" + arg1 + "," + arg2 + ")");

                // The error listener's result decides the follow-up: false makes the completion
                // listener fire as well, true suppresses it; with no error listener set, only the
                // log line runs.
                if (mOnErrorListener != null)
                {
                    if(!mOnErrorListener(arg1, arg2))
                    {
                        if (mOnCompletionListener != null)
                        {
                            mOnCompletionListener();
                        }
                    }
                }

                stayAwake(false);
                break;

            case MEDIA_INFO:
                // Only the video-rendering-start code gets a log line; every info code, that one
                // included, is then passed unchanged to the info listener.
                switch (arg1)
                {
                    case MEDIA_INFO_VIDEO_RENDERING_START:
                        Debug.Log("Info: MEDIA_INFO_VIDEO_RENDERING_START\n");
                        break;
                }
                if (mOnInfoListener != null)
                {
                    mOnInfoListener(arg1, arg2);
                }
                break;

            // Timed text
            case MEDIA_TIMED_TEXT:
                    break;

            case MEDIA_NOP: // interface test message - ignore
                break;

            case MEDIA_SET_VIDEO_SAR:
                break;

            // Codes with no case above are logged as errors and otherwise ignored.
            default:
                Debug.LogError("Unknown message type " + message);
                break;
        }
    }

}
