// Stand-in for Easy Movie Texture's MediaPlayerCtrl, a video player component the app only asks for its state.
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
    public enum MEDIAPLAYER_STATE
    {
        NOT_READY,
        END,
    }

    MEDIAPLAYER_STATE mState = MEDIAPLAYER_STATE.NOT_READY;

    public MEDIAPLAYER_STATE GetCurrentState()
    {
        return mState;
    }
}
