/*
 * Unity component that drives the static IjkMediaPlayer through two states: mCurrentState is what
 * the player has reached, mTargetState is what the caller last asked for. Load stores the path,
 * and openVideo tears down any previous player, builds a new one, wires listeners that update
 * these states and calls prepareAsync; Play then only records the target, because the player is
 * still preparing. Update polls at most one native message per frame, so the prepared listener
 * later applies any pending seek and starts playback if the target is still playing. The player
 * field is static and shared by every instance, while the state fields belong to each instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class IjkMediaPlayerCtrl : MonoBehaviour, IMediaPlayerCtrlBase
{
    static IjkMediaPlayer mMediaPlayer;

    private string mUri;

    /// <summary>
    /// isInPlaybackState accepts PREPARED, PLAYING, PAUSED and PLAYBACK_COMPLETED; only in those
    /// states are start, seek and the duration and position queries sent to the player.
    /// </summary>
    private static readonly int STATE_ERROR = -1;
    private static readonly int STATE_IDLE = 0;
    private static readonly int STATE_PREPARING = 1;
    private static readonly int STATE_PREPARED = 2;
    private static readonly int STATE_PLAYING = 3;
    private static readonly int STATE_PAUSED = 4;
    private static readonly int STATE_PLAYBACK_COMPLETED = 5;

    private int mCurrentState = STATE_IDLE;
    private int mTargetState = STATE_IDLE;
    private int mCurrentBufferPercentage;
    /// <summary>
    /// Seek in milliseconds requested before the player could take it; 0 means none pending, and
    /// the prepared listener issues it.
    /// </summary>
    private int mSeekWhenPrepared;

    private bool mCanPause = true;
    private bool mCanSeekBack = true;
    private bool mCanSeekForward = true;

    public Text mInfoHUDText;

    public void Init( )
	{
		Debug.Log ("Unity_Player_Init()");
        IjkMediaPlayer.Unity_Player_Init();
    }

    public void Load(string path)
    {
        Debug.LogFormat("url:{0}", path);
        enabled = true;
        mUri = path;
        mSeekWhenPrepared = 0;
        openVideo();
        // The state is now PREPARING or ERROR, so Play only sets the target, and playback actually
        // starts from the prepared listener.
        Play();
    }

    public void stopPlayback()
    {
        if (mMediaPlayer != null)
        {
            mMediaPlayer.stop();
            mMediaPlayer.release();
            mMediaPlayer = null;
            mCurrentState = STATE_IDLE;
            mTargetState = STATE_IDLE;
        }
    }

    
    void openVideo()
    {
        if (mUri == null)
        {
            return;
        }

        Debug.LogFormat("open video {0}", mUri);

        try
        {
            // Because mMediaPlayer is static, this also stops and releases a player opened by
            // another instance.
            stopPlayback();
            mMediaPlayer = createPlayer();
            mMediaPlayer.setOnPreparedListener(() =>
            {
              
                // PREPARED is set before seeking so that seekTo sees a playback state and sends
                // the seek at once instead of storing it again.
                mCurrentState = STATE_PREPARED;
                int seekToPosition = mSeekWhenPrepared;
                if (seekToPosition != 0)
                {
                    seekTo(seekToPosition);
                }
                if (mTargetState == STATE_PLAYING)
                {
                    Play();
                }
             
            });
            mMediaPlayer.setOnCompletionListener(() =>
            {
               
                mCurrentState = STATE_PLAYBACK_COMPLETED;
                mTargetState = STATE_PLAYBACK_COMPLETED;
            });
            mMediaPlayer.setOnErrorListener((int framework_err, int impl_err) =>
            {
              
        
                Debug.LogError("Error: " + framework_err + "," + impl_err);
                mCurrentState = STATE_ERROR;
                mTargetState = STATE_ERROR;
                // Returning true keeps IjkMediaPlayer from also calling the completion listener,
                // so these ERROR states are not overwritten by PLAYBACK_COMPLETED.
                return true;
            });
            mMediaPlayer.setOnInfoListener((int what, int extra) =>
            {
            });
            mMediaPlayer.setOnBufferingUpdateListener((int percent) =>
            {
                mCurrentBufferPercentage = percent;
                
            });
            mCurrentBufferPercentage = 0;
            Debug.Log("mMediaPlayer.setDataSource(mUri.ToString())");
            mMediaPlayer.setDataSource(mUri);

            Debug.Log("mMediaPlayer.prepareAsync()");
            mMediaPlayer.prepareAsync();

            // Listeners here run only from Update, so the prepared event cannot be handled before
            // this line sets PREPARING.
            mCurrentState = STATE_PREPARING;
        }
        catch (System.Exception e)
        {
            // Any exception, including the IOException for a failed data source, leaves both
            // states at ERROR; the player created above stays in mMediaPlayer.
            Debug.Log(e + " " + mUri);
            mCurrentState = STATE_ERROR;
            mTargetState = STATE_ERROR;
        }
    }

    public IjkMediaPlayer createPlayer()
    {
        Debug.Log("createPlayer()");
        return new IjkMediaPlayer();
    }

    public void Play()
    {
        Debug.Log("Play");
        if (isInPlaybackState())
        {
                mMediaPlayer.start();
                mCurrentState = STATE_PLAYING;
        }
        mTargetState = STATE_PLAYING;
    }

    public void Pause()
    {
        Debug.Log("pause");
        if (isInPlaybackState())
        {
            // Native pause is sent only while the player reports playing, but the target becomes
            // PAUSED either way, so a later prepared event will not start playback.
            if (mMediaPlayer.isPlaying())
            {
                mMediaPlayer.pause();
                mCurrentState = STATE_PAUSED;
            }
        }
        mTargetState = STATE_PAUSED;
    }

    bool isInPlaybackState()
    {
        return (mMediaPlayer != null &&
                mCurrentState != STATE_ERROR &&
                mCurrentState != STATE_IDLE &&
                mCurrentState != STATE_PREPARING);
    }

    public int GetDuration()
    {
        if (isInPlaybackState())
        {
            return (int)mMediaPlayer.getDuration();
        }

        return -1;
    }

    public int GetSeekPosition()
    {
        if (isInPlaybackState())
        {
            return (int)mMediaPlayer.getCurrentPosition();
        }

        return 0;
    }

    public float GetSeekBarValue()
    {
        // Example: position 30000 and duration 120000 give 0.25; GetDuration is fetched from
        // native code again for the division.
        if (GetDuration() == 0)
            return 0.0f;

        return (float)GetSeekPosition() / (float)GetDuration();
    }

    public void seekTo(int msec)
    {
        // Outside a playback state the position waits in mSeekWhenPrepared for the prepared
        // listener; inside one it is sent now and any pending seek is cleared.
        if (isInPlaybackState())
        {
            mMediaPlayer.seekTo(msec);
            mSeekWhenPrepared = 0;
        }
        else
        {
            mSeekWhenPrepared = msec;
        }
    }

    public void SetSeekBarValue(float s)
    {
        // Example: s = 0.5 with duration 120000 gives 60000. With no ready player GetDuration
        // returns -1, so s = 0.5 gives (int)(-0.5) = 0, which leaves no seek pending.
        int mSeek = (int)(GetDuration() * s);
        seekTo(mSeek);
    }

    void Update()
    {
        int message, arg1, arg2;
        // With no player the native queue is not read at all.
        if (mMediaPlayer != null &&
            IjkMediaPlayer.GetPlayerMessage(out message, out arg1, out arg2) == 1)
        {
            mMediaPlayer.ProcessNativeMessage(message, arg1, arg2);
        }
    }


    public bool IsPlaying()
    {
        return isInPlaybackState() && mMediaPlayer.isPlaying();
    }

    public int GetCurrentSeekPercent()
    {
        // Returns the last buffering percentage from the buffering listener, not a seek position.
        if (mMediaPlayer != null)
        {
            return mCurrentBufferPercentage;
        }
        return 0;
    }

    public bool canPause()
    {
        return mCanPause;
    }

    public bool canSeekBackward()
    {
        return mCanSeekBack;
    }

    public bool canSeekForward()
    {
        return mCanSeekForward;
    }

    public int getAudioSessionId()
    {
        return 0;
    }

    public void UnLoad()
    {
        // Unlike stopPlayback, this releases without calling stop first.
        if (mMediaPlayer != null)
        {
            mMediaPlayer.release();
            mMediaPlayer = null;
            mCurrentState = STATE_IDLE;
            mTargetState = STATE_IDLE;
        }
    }

    //For IMediaPlayerCtrlBase
    public void Stop()
    {
        Debug.Log("Stop");
        stopPlayback();
    }

    void OnEnable()
    {
        mInfoHUDText.transform.parent.gameObject.SetActive(false);
    }
    void OnDisable()
    {
        CancelInvoke();
    }

    static string formatedDurationMilli(long duration)
    {
        // Example: 2500 gives "2.50 sec" and 800 gives "800 msec".
        if (duration >= 1000)
        {
            return string.Format("{0:#.00} sec", duration / 1000.0f);
        }
        else
        {
            return string.Format("{0:D} msec", duration);
        }
    }

    static string formatedSize(long bytes)
    {
        // Uses decimal units of 1000. Example: 2500000 gives "2.50 MB", 1500 gives "1.5 KB", 50
        // gives "50 B".
        if (bytes >= 100000) {
            return string.Format("{0:#.00} MB", bytes / 1000.0f / 1000.0f);
        }
        else if (bytes >= 100)
        {
            return string.Format("{0:#.0} KB", bytes / 1000.0f);
        }
        else
        {
            return string.Format("{0:D} B", bytes);
        }
    }

    void UpdateInfoHUD()
    {
        // mp serves only the null check; the properties are read through static calls, each
        // passing 0 as its default value.
        IjkMediaPlayer mp = mMediaPlayer;
        if (mp == null)
            return;

        float vdps = IjkMediaPlayer.IjkMediaPlayer_getPropertyFloat(IjkMediaPlayer.PROP_FLOAT_VIDEO_DECODE_FRAMES_PER_SECOND, 0.0f);
        float vfps = IjkMediaPlayer.IjkMediaPlayer_getPropertyFloat(IjkMediaPlayer.PROP_FLOAT_VIDEO_OUTPUT_FRAMES_PER_SECOND, 0.0f);

        long vcacheDuration = IjkMediaPlayer.IjkMediaPlayer_getPropertyLong(IjkMediaPlayer.FFP_PROP_INT64_VIDEO_CACHED_DURATION, 0);
        long acacheDuration = IjkMediaPlayer.IjkMediaPlayer_getPropertyLong(IjkMediaPlayer.FFP_PROP_INT64_AUDIO_CACHED_DURATION, 0);
        long vcacheBytes = IjkMediaPlayer.IjkMediaPlayer_getPropertyLong(IjkMediaPlayer.FFP_PROP_INT64_VIDEO_CACHED_BYTES, 0);
        long acacheBytes = IjkMediaPlayer.IjkMediaPlayer_getPropertyLong(IjkMediaPlayer.FFP_PROP_INT64_AUDIO_CACHED_BYTES, 0);

        mInfoHUDText.text = string.Format(
            "fps {0:#.00}/{1:#.00}\n"+
            "v-cache {2}, {3}\n" +
            "a-cache {4}, {5}",
            vdps,
            vfps,
            formatedDurationMilli(vcacheDuration),
            formatedSize(vcacheBytes),
            formatedDurationMilli(acacheDuration),
            formatedSize(acacheBytes))
            .Replace("\\n", "\n");
    }
}
