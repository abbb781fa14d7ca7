// Stands in for the app's media scanner plug-ins com.pi.xdv360.mediascanner.DelNoMediaFilter and
// com.pi.zalratec360.mediascanner.DelNoMediaFilter: Scan adds a file to the phone's gallery and answers ThreeDView
// (ShowScanMediaSuccess); after DelFilter it first drops a .nomedia file hiding the folder, after which the gallery
// needs a restart (ShowNoMediaRestartWarning).
using System.IO;

namespace UnityEngine.AndroidJava
{
    [JavaClass("com.pi.xdv360.mediascanner.DelNoMediaFilter", "com.pi.zalratec360.mediascanner.DelNoMediaFilter")]
    internal class DelNoMediaFilter
    {
        bool dropNoMedia;

        public DelNoMediaFilter(Activity activity, string packageName)
        {
        }

        public void DelFilter()
        {
            dropNoMedia = true;
        }

        public void Scan(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogWarning("MediaScanner: no file " + path);
                return;
            }
            string noMedia = Path.Combine(Path.GetDirectoryName(path), ".nomedia");
            if (dropNoMedia && File.Exists(noMedia))
            {
                File.Delete(noMedia);
                UnityPlayer.UnitySendMessage("ThreeDView", "ShowNoMediaRestartWarning", path);
                return;
            }
            Debug.Log("MediaScanner: " + path + " is in the gallery");
            UnityPlayer.UnitySendMessage("ThreeDView", "ShowScanMediaSuccess", path);
        }
    }
}
