/*
 * Drives an on-screen video control panel over the player controller held by ShowPhotosView. Open
 * must run before Update, because Update reads mMediaPlayerCtrl every frame. Open resets the
 * panel, and each frame Update syncs the play/pause sprites, time labels, seek slider and buffer
 * bar from the player. Slider changes go back to the player through onProgressChanged, and
 * mouse-button state decides when CCGlobal.isSliderDrag is raised or cleared.
 */
using UnityEngine;
using RenderHeads.Media.AVProVideo;

public class VideoView : MonoBehaviour
{
    public IMediaPlayerCtrlBase mMediaPlayerCtrl;

    public GameObject mProgressGroup;

    public UnityEngine.UI.Slider mProgress,mBufferProgress;
    public UnityEngine.UI.Text mEndTime, mCurrentTime;
    private bool mShowing;
    private bool mDragging;

    private readonly bool mUseFastForward;
    private bool mFromXml;
    private bool mListenersSet;

    private static readonly int sDefaultTimeout = 3000;
    private static readonly int FADE_OUT = 1;
    private static readonly int SHOW_PROGRESS = 2;

    public Sprite mPlaySprite, mPauseSprite;
    public UnityEngine.UI.Button mPauseButton,mBigPlayButton;

    public GameObject mWaitingObj;

    public UnityEngine.UI.Button mVideoHardwareInfoBuffon;

    private string mPlayDescription,mPauseDescription;

    private bool isMouseDown;

    public static bool mNeedShowResolutionTooHighDialog = false;

    public void Open()
    {
        mMediaPlayerCtrl = ShowPhotosView.mMediaPlayerCtrl;
        gameObject.SetActive(true);
        mWaitingObj.SetActive(true);
        mBigPlayButton.gameObject.SetActive(false);
        mBufferProgress.value = 0;
        // Turning off the slider's first persistent listener while zeroing the value keeps this
        // reset from invoking that listener.
        mProgress.onValueChanged.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.Off);
        mProgress.value = 0;
        mProgress.onValueChanged.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.RuntimeOnly);
        mVideoHardwareInfoBuffon.GetComponent<UnityEngine.UI.Text>().text = StringRes.GetStringByName("video_hardware_info");
        // The hardware-info button appears only when the controller is an AVProMediaPlayerCtrl.
        mVideoHardwareInfoBuffon.gameObject.SetActive(mMediaPlayerCtrl is AVProMediaPlayerCtrl);
        mNeedShowResolutionTooHighDialog = true;
    }

    public void ShowProgressGroup(bool isShow)
    {
        mProgressGroup.SetActive(isShow);
    }

    public void PauseListener()
    {
        if (mMediaPlayerCtrl.IsPlaying())
        {
            mMediaPlayerCtrl.Pause();
        }
        else
        {
            mMediaPlayerCtrl.Play();
        }
    }
    public void Update()
    {
        if(Input.GetMouseButtonDown(0))
        {
            isMouseDown = true;
        }
        if(Input.GetMouseButtonUp(0))
        {
            isMouseDown = false;
            CCGlobal.isSliderDrag = false;
        }

        // The waiting indicator hides once playback position passes zero. Until then the big play
        // button stays hidden even while paused.
        if (mMediaPlayerCtrl.GetSeekPosition() > 0)
        {
            mWaitingObj.SetActive(false);
        }

        if(mMediaPlayerCtrl.IsPlaying()){
            mBigPlayButton.gameObject.SetActive(false);
            mPauseButton.image.sprite = mPauseSprite;
            mEndTime.text = stringForTime(mMediaPlayerCtrl.GetDuration());
            mCurrentTime.text = stringForTime(mMediaPlayerCtrl.GetSeekPosition());
        } else{
            if(!mWaitingObj.activeSelf) mBigPlayButton.gameObject.SetActive(true);
            mPauseButton.image.sprite = mPlaySprite;
        }

        // The END state is checked only for MediaPlayerCtrl, which is stopped once it finishes.
        if (mMediaPlayerCtrl is MediaPlayerCtrl && (mMediaPlayerCtrl as MediaPlayerCtrl).GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.END)
        {
            mMediaPlayerCtrl.Stop();
        }

        // The listener is muted again so that copying the player's position into the slider each
        // frame does not call it back.
        mProgress.onValueChanged.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.Off);
        mProgress.value = mMediaPlayerCtrl.GetSeekBarValue();
        mProgress.onValueChanged.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.RuntimeOnly);

        // The seek percent arrives as 0–100 and is scaled to 0–1. A negative result leaves the
        // buffer bar unchanged.
        float p = mMediaPlayerCtrl.GetCurrentSeekPercent() / 100.0f;
		if (p >= 0.0f) {
			mBufferProgress.value = p;
		}
    }

    /// <summary>
    /// Integer division drops leftover milliseconds. For example, 3725000 ms gives 3725 s, which is
    /// 1:02:05, and 65000 ms gives 01:05 with no hour field.
    /// </summary>
    private string stringForTime(int timeMs)
    {
        int totalSeconds,seconds,minutes,hours;
        totalSeconds = timeMs / 1000;
        seconds = totalSeconds % 60;
        minutes = (totalSeconds / 60) % 60;
        hours = totalSeconds / 3600;
        if (hours > 0)
        {
            return string.Format("{0}:{1:D2}:{2:D2}", hours, minutes, seconds);
        }
        else
        {
            return string.Format("{0:D2}:{1:D2}", minutes, seconds);
        }
    }

    /// <summary>
    /// A change while the mouse button is held counts as a drag. Update clears the flag on release.
    /// Every change reaching here seeks the player.
    /// </summary>
    public void onProgressChanged(float progress)
    {
        if(isMouseDown)
        {
            CCGlobal.isSliderDrag = true;
        }
        mMediaPlayerCtrl.SetSeekBarValue(progress);
    }

    /// <summary>
    /// Exact float equality means this is true only when the slider sits precisely at maxValue.
    /// </summary>
    public bool IsEndOfRecord()
    {
        return mProgress.value == mProgress.maxValue;
    }
}
