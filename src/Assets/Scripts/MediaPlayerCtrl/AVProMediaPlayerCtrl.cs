/*
 * Wraps the AVPro MediaPlayer singleton behind IMediaPlayerCtrlBase. Init fetches and initialises
 * the player, and every other method except Deinit and Stop uses it without a null check, so Init
 * must come first. Load opens a URL and subscribes OnVideoEvent. Update then polls each frame
 * until the first video texture appears and hands it to the panorama plugin. Position, duration
 * and seek helpers convert between milliseconds and a 0–1 seek bar fraction. Player error events
 * and a zero video resolution both go to the static onError callback, which is cleared after one
 * call.
 */
using UnityEngine;
using System.Collections;
using RenderHeads.Media.AVProVideo;

public class AVProMediaPlayerCtrl : MonoBehaviour , IMediaPlayerCtrlBase {

    MediaPlayer _mediaPlayer;
    /// <summary>
    /// Static, so every instance shares one handler; it must be assigned again before each load to
    /// receive an error.
    /// </summary>
    public static System.Action<string> onError;

    public void Init()
    {
        _mediaPlayer = MediaPlayer.GetInstance();
        _mediaPlayer.Init();
}

    public void Deinit()
    {
        if (_mediaPlayer)
        {
            Stop();
        }
    }

    public void AddMsgListener(UnityEngine.Events.UnityAction<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode> call)
    {
        _mediaPlayer.Events.AddListener(call);
    }

    void OnVideoEvent(MediaPlayer mp, MediaPlayerEvent.EventType et, ErrorCode errorCode)
    {
        switch (et)
        {
            case MediaPlayerEvent.EventType.Error:
                {
                    ExecuteErrorEventOnce("AVProMediaPlayerCtrl Load Video Error: [" + errorCode + "]");
                }
                break;
        }
    }


    /// <summary>
    /// Clearing onError after the call means repeated error reports reach the current handler only
    /// once.
    /// </summary>
    void ExecuteErrorEventOnce(string str)
    {
        onError.Excute(str);
        onError = null;
    }

    bool isApplyMaterial = false;
    public void Load(string url)
    {
        
        // Resetting the flag makes Update poll again and apply the new video's texture to the
        // panorama once.
        isApplyMaterial = false;
        Debug.LogError("isApplyMaterial! false");
        // UnLoad removes this listener, so each Load should be paired with an UnLoad to avoid
        // registering it twice.
        _mediaPlayer.Events.AddListener(OnVideoEvent);
        _mediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, url, true);
    }

    public void Play()
    {
        _mediaPlayer.Play();
    }

    public void Pause()
    {
        _mediaPlayer.Pause();
    }

    public void Stop()
    {
        if (_mediaPlayer)
        {
            _mediaPlayer.Stop();
        }
    }

    public  void Update()
    {
        SetTexture();
    } 
     
    void SetTexture()
    {
        
        // After the texture is applied once, later frames skip all of this work.
        if(!isApplyMaterial)
        {
            if (_mediaPlayer != null)
            {

        
            if (_mediaPlayer.TextureProducer != null)
                {
                    Texture tex = _mediaPlayer.TextureProducer.GetTexture(0);

                    if (tex != null)
                    {
                        // The pre-render size follows the decoded texture's size, which is known
                        // only once a texture exists.
                        PreRenderManager.Instance.SetPreRenderTextureSize(tex.width, tex.height);
                        UIController.GetInstance().mThreeDView.mPanoHPlugin.SetTexture(tex);
                        Debug.LogError("isApplyMaterial! true");
                        isApplyMaterial = true;
                    }
                    else
                    {
                        // With no texture while the video is already playing, a width or height of
                        // 0 is taken as a texture creation failure.
                        if (_mediaPlayer.Control.CanPlay())
                        {
                            if (_mediaPlayer.Control.IsPlaying())
                            {
                                Debug.LogError("GetVideoWidth: " + _mediaPlayer.Info.GetVideoWidth());
                                Debug.LogError("GetVideoHeight: " + _mediaPlayer.Info.GetVideoHeight());

                                if (_mediaPlayer.Info.GetVideoWidth() == 0 || _mediaPlayer.Info.GetVideoHeight() == 0)
                                {
                                    ExecuteErrorEventOnce("Create Texture Failed! Maybe the Video Resolution is too big! Cur video resolution is " + _mediaPlayer.Info.GetVideoWidth() + ":" + _mediaPlayer.Info.GetVideoHeight());
                                }
                            }
                        }


            
                }
                    
                }
            }
        }
        
    }

    IEnumerator CheckTexture()
    {
        yield return 0;
    }

    public bool IsPlaying()
    {
        return _mediaPlayer.Control.IsPlaying();
    }

    public int GetSeekPosition()
    {
        if (_mediaPlayer.Control.CanPlay())
        {
            return (int)_mediaPlayer.Control.GetCurrentTimeMs();
        }

        return 0;
    }

    public int GetDuration()
    {
        if (_mediaPlayer.Control.CanPlay())
        {
            return (int)_mediaPlayer.Info.GetDurationMs();
        }

        // Returns -1 instead of 0 so that callers can tell that no video is ready.
        return -1;
    }

    public float GetSeekBarValue()
    {
        // Guards against dividing by zero or by the -1 that GetDuration returns when nothing can
        // play.
        if (GetDuration() <= 0)
            return 0;

        // Example: position 30000 ms and duration 120000 ms give 0.25, which GetCurrentSeekPercent
        // turns into 25.
        return (float)GetSeekPosition() / (float)GetDuration();
    }

    public int GetCurrentSeekPercent()
    {
        return (int)(GetSeekBarValue() * 100f);
    }

    public void SetSeekBarValue(float seekTo)
    {
        // Example: seekTo 0.5 with a duration of 120000 ms seeks to 60000 ms.
        int mSeek = (int)(GetDuration() * seekTo);
        _mediaPlayer.Control.Seek(mSeek);
    }

    public void UnLoad()
    {
        if (_mediaPlayer)
        {
            _mediaPlayer.CloseVideo();
        }

        _mediaPlayer.Events.RemoveListener(OnVideoEvent);
    }

}
