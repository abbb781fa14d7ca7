// Stand-in for AVPro Video's (RenderHeads) player interfaces: the texture, control and information sides of a MediaPlayer.
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public interface ITextureProducer
    {
        Texture GetTexture(int index);
    }

    public interface IMediaControl
    {
        bool CanPlay();
        bool IsPlaying();
        float GetCurrentTimeMs();
        void Seek(float timeMs);
    }

    public interface IMediaInfo
    {
        int GetVideoWidth();
        int GetVideoHeight();
        float GetDurationMs();
    }
}
