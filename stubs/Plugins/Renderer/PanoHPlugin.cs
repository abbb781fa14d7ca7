// Stand-in for the panorama renderer plug-in (PanoHPlugin): draws nothing, keeps what it is given to show.
using UnityEngine;

public class PanoHPlugin : MonoBehaviour
{
    // the texture shown (a photo or a video's), or null
    public Texture texture;
    // true: shows the camera's live stream (the preview)
    public bool showsStream;

    public void SetTexture(bool b)
    {
        showsStream = b;
        texture = null;
    }

    public void SetTexture(Texture tex)
    {
        showsStream = false;
        texture = tex;
    }
}
