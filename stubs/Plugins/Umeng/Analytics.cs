// Stand-in for Umeng's Unity analytics SDK (Umeng.Analytics, Umeng.GA): logs what it is told.
using UnityEngine;

namespace Umeng
{
    public class Analytics
    {
        public static void StartWithAppKeyAndChannelId(string appKey, string channelId)
        {
            Debug.Log("Umeng.Analytics: start, app key " + appKey + ", channel " + channelId);
        }
    }

    public class GA
    {
        public static void StartLevel(string level)
        {
            Debug.Log("Umeng.GA: start level " + level);
        }
    }
}
