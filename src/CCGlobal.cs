/**
 * The app's shared state, its folders, the saved device records and small helpers.
 */
public static class CCGlobal {
    public static X1Device device;
    public static string lan = "en";
    public static int toggleSinglecount = 0;
    public static bool isSliderDrag = false;
    public static bool isOffLineMode = false;
    public static bool isLastExitVR = false;
    public static string DefaultUV = string.Empty;
    public static string MEDIA_DIR = string.Empty;
    public static string DOWNLOAD_DIR = string.Empty;
    public static string THUMB_DIR = string.Empty;
    public static string MAIN_DIR = string.Empty;
    public static string ExternalStorageDirectory = string.Empty;

    public static void sendConnectState(int state) {
        throw new System.NotImplementedException("issue 3");
    }
    public static void deleteDevInfoInFileByUID(string uid) {
        throw new System.NotImplementedException("issue 3");
    }
    public static void initDirs() {
        throw new System.NotImplementedException("issue 3");
    }
    public static X1Device getDeviceFromFileBySSID(string ssid) {
        throw new System.NotImplementedException("issue 3");
    }
    public static void addDevices(X1Device device) {
        throw new System.NotImplementedException("issue 3");
    }
    public static void modifyDevValueInFileBySSID(string ssid, string key, string value) {
        throw new System.NotImplementedException("issue 3");
    }
    public static void modifyDevValueInFileByUID(string uid, string key, string value) {
        throw new System.NotImplementedException("issue 3");
    }
    public static void getDeviceIqparam() {
        throw new System.NotImplementedException("issue 3");
    }
    public static string getFileSizeInByte2M(long size) {
        throw new System.NotImplementedException("issue 3");
    }
    public static string getFileSizeInM2G(long size) {
        throw new System.NotImplementedException("issue 3");
    }
    public static void checkDir(string path) {
        throw new System.NotImplementedException("issue 3");
    }
    public static string getFileNameNoEx(string filename) {
        throw new System.NotImplementedException("issue 3");
    }
    public static string FormatFileSize(long size) {
        throw new System.NotImplementedException("issue 3");
    }
    public static int getOppValue(int value) {
        throw new System.NotImplementedException("issue 3");
    }
    public static bool copyFile(string src, string dest) {
        throw new System.NotImplementedException("issue 3");
    }
}
