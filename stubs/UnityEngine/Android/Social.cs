// Stands in for Umeng's share SDK (com.umeng.socialize.PlatformConfig, ShareAction, SHARE_MEDIA) and the app's
// com.pi.xdv360n.Social bridge to it: the share service answers the UMShareListener proxy with onResult when the
// image to share exists, onError (a java.lang.Throwable) otherwise.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.AndroidJava
{
    [JavaClass("com.umeng.socialize.PlatformConfig")]
    internal class PlatformConfig
    {
        internal static readonly Dictionary<string, string[]> keys = new Dictionary<string, string[]>();

        public static void setWeixin(string appId, string appSecret)
        {
            keys["WEIXIN"] = new[] { appId, appSecret };
        }

        public static void setSinaWeibo(string appKey, string appSecret)
        {
            keys["SINA"] = new[] { appKey, appSecret };
        }

        public static void setQQZone(string appId, string appKey)
        {
            keys["QZONE"] = new[] { appId, appKey };
        }

        public static void setTwitter(string consumerKey, string consumerSecret)
        {
            keys["TWITTER"] = new[] { consumerKey, consumerSecret };
        }
    }

    [JavaClass("com.umeng.socialize.ShareAction")]
    internal class ShareAction
    {
        public ShareAction(Activity activity)
        {
        }
    }

    [JavaClass("com.umeng.socialize.bean.SHARE_MEDIA")]
    internal class ShareMedia
    {
        readonly int index;

        /// <summary>
        /// Any int is accepted; the real SHARE_MEDIA is a Java enum, so ordinal() only gives the
        /// positions of its declared constants.
        /// </summary>
        public ShareMedia(int index)
        {
            this.index = index;
        }

        public int ordinal()
        {
            return index;
        }
    }

    [JavaClass("java.lang.Throwable")]
    internal class Throwable
    {
        readonly string message;

        public Throwable(string message)
        {
            this.message = message;
        }

        public string getMessage()
        {
            return message;
        }
    }

    [JavaClass("com.pi.xdv360n.Social")]
    internal class Social
    {
        public static void directShare(Activity activity, int platform, string text, string url, string imagePath, AndroidJavaProxy listener)
        {
            string path = imagePath.StartsWith("file://") ? imagePath.Substring("file://".Length) : imagePath;
            ShareMedia media = new ShareMedia(platform);
            if (File.Exists(path))
            {
                Debug.Log("Share to platform " + platform + ": \"" + text + "\" " + path);
                listener.Invoke("onResult", new object[] { media });
            }
            else
            {
                listener.Invoke("onError", new object[] { media, new Throwable("image not found: " + path) });
            }
        }
    }
}
