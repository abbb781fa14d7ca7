// Stands in for Unity's Android activity: com.unity3d.player.UnityPlayer (currentActivity, UnitySendMessage), the
// activity itself and its android.content.pm.PackageManager.
namespace UnityEngine.AndroidJava
{
    [JavaClass("com.unity3d.player.UnityPlayer")]
    internal class UnityPlayer
    {
        public static readonly Activity currentActivity = new Activity();

        // Java calls into the game: delivered on the main thread at the next frame, as Unity does.
        internal static void UnitySendMessage(string objectName, string methodName, string arg)
        {
            MainThread.Post(() =>
            {
                GameObject target = GameObject.Find(objectName);
                if (target == null)
                    Debug.LogWarning("UnitySendMessage: object " + objectName + " not found");
                else
                    target.SendMessage(methodName, arg);
            });
        }
    }

    [JavaClass("android.app.Activity")]
    internal class Activity
    {
        WifiManager wifi;

        public object getSystemService(string name)
        {
            if (name != "wifi") return null;
            return wifi ??= new WifiManager();
        }

        public void startActivity(Intent intent)
        {
            Debug.Log("startActivity " + intent + (intent.IsHome() ? ": the home screen, the app goes to the background" : string.Empty));
        }

        // The UI thread is the caller's here.
        public void runOnUiThread(AndroidJavaRunnable runnable)
        {
            runnable();
        }

        public PackageManager getPackageManager()
        {
            return new PackageManager();
        }
    }

    [JavaClass("android.content.pm.PackageManager")]
    internal class PackageManager
    {
        // This app is the only one installed on the phone.
        public Intent getLaunchIntentForPackage(string packageName)
        {
            if (packageName != Application.bundleIdentifier) return null;
            return new Intent(Intent.ACTION_MAIN).addCategory("android.intent.category.LAUNCHER");
        }
    }
}
