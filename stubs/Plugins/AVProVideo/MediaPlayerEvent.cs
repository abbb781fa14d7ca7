// Stand-in for AVPro Video's (RenderHeads) MediaPlayerEvent and ErrorCode: the events a MediaPlayer raises to its listeners.
using System.Collections.Generic;
using UnityEngine.Events;

namespace RenderHeads.Media.AVProVideo
{
    public enum ErrorCode
    {
        None,
        LoadFailed,
    }

    public class MediaPlayerEvent
    {
        public enum EventType
        {
            MetaDataReady,
            ReadyToPlay,
            Started,
            FirstFrameReady,
            FinishedPlaying,
            Error,
        }

        readonly List<UnityAction<MediaPlayer, EventType, ErrorCode>> listeners = new List<UnityAction<MediaPlayer, EventType, ErrorCode>>();

        public void AddListener(UnityAction<MediaPlayer, EventType, ErrorCode> call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction<MediaPlayer, EventType, ErrorCode> call)
        {
            listeners.Remove(call);
        }

        internal void Invoke(MediaPlayer mp, EventType et, ErrorCode code)
        {
            // a listener may remove itself (or others) while it is told
            foreach (var call in listeners.ToArray())
            {
                call(mp, et, code);
            }
        }
    }
}
