using System.Collections.Generic;
using System.IO;
using UnityEngine;

/**
 * The app's shared state, its folders, the saved device records and small helpers.
 */
public static class CCGlobal {
    /// <summary>
    /// The connected camera. While it is null, sendIOCtrlMsg drops every message.
    /// </summary>
    public static X1Device device;
    public static string lan = "en";
    public static int toggleSinglecount = 0;
    public static bool isSliderDrag = false;
    public static bool isOffLineMode = false;
    public static bool isLastExitVR = false;
    /** the lens calibration the camera reported (IQ parameters); empty until one has come */
    public static string DefaultUV = string.Empty;
    /** the app's own folder in the phone's gallery: DCIM/X1-DV */
    public static string MAIN_DIR = string.Empty;
    /** MAIN_DIR with a closing '/': "../Camera/" beside it is the gallery's DCIM/Camera */
    public static string ExternalStorageDirectory = string.Empty;
    /** the downloaded and saved media the phone tab lists */
    public static string MEDIA_DIR = string.Empty;

    /** the download cache of the last camera found (its uid), apart from other cameras' files of the same name */
    public static string DOWNLOAD_DIR { get { return getCameraDir() + "/download"; } }
    /** the thumbnails of the last camera's files */
    public static string THUMB_DIR { get { return getCameraDir() + "/thumb"; } }

    /// <summary>
    /// Read from PlayerPrefs on every use, so DOWNLOAD_DIR and THUMB_DIR follow a new device_uid at
    /// once. With no uid saved, they use the folder "none".
    /// </summary>
    private static string getCameraDir() {
        return MAIN_DIR + "/" + PlayerPrefs.GetString("device_uid", "none");
    }

    private static string getDevicesFile() {
        return MAIN_DIR + "/devices.txt";
    }

    /// <summary>
    /// Must run before any folder is used, since until then MAIN_DIR and MEDIA_DIR are empty. It
    /// works only on Android. Only the current uid's download and thumb folders are created.
    /// </summary>
    public static void initDirs() {
        using (AndroidJavaClass environmentClass = new AndroidJavaClass("android.os.Environment")) {
            string sdcard = environmentClass.CallStatic<AndroidJavaObject>("getExternalStorageDirectory").Call<string>("getPath");
            MAIN_DIR = sdcard + "/DCIM/X1-DV";
        }
        ExternalStorageDirectory = MAIN_DIR + "/";
        MEDIA_DIR = MAIN_DIR + "/media";
        checkDir(MEDIA_DIR);
        checkDir(DOWNLOAD_DIR);
        checkDir(THUMB_DIR);
    }

    /** tells the camera whether the app is in front (1) or gone to the background (0) */
    public static void sendConnectState(int state) {
        sendIOCtrlMsg(IOTYPE.NAT_CMD_NET_CONNECT_STATE, UNIOCtrlDefs.AW_cdr_set_cmd.combindContent(state), UNIOCtrlDefs.AW_cdr_set_cmd.getTotalSize());
    }

    /** asks the camera for its lens calibration; WifiConnectView takes the answer */
    public static void getDeviceIqparam() {
        sendIOCtrlMsg(IOTYPE.NAT_CMD_GET_IQPARAM, null, 0);
    }

    /// <summary>
    /// With no device the message is logged and dropped, and the caller gets no error.
    /// </summary>
    private static void sendIOCtrlMsg(IOTYPE type, byte[] data, int len) {
        if (device == null) {
            Debug.Log("sendIOCtrlMsg() " + type + " no device connected");
            return;
        }
        UNTool.getInstance().sendIOCtrlMsg(new IOCtrlMessage(device.getSid(), type, data, len));
    }

    /*************** device records: one line per device, tab-separated key=value fields (ssid, ssidpwd, uid, version) ***************/
    private static List<Dictionary<string, string>> readDevices() {
        // A missing file gives an empty list. A field is split at its first '=', so a value may
        // hold '=' but not a tab or line break, since writeDevices does not escape them. Fields
        // with no key are skipped, a repeated key keeps its last value, and a line with no valid
        // field is dropped.
        List<Dictionary<string, string>> devices = new List<Dictionary<string, string>>();
        if (!File.Exists(getDevicesFile())) {
            return devices;
        }
        foreach (string line in File.ReadAllLines(getDevicesFile())) {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string field in line.Split('\t')) {
                int index = field.IndexOf('=');
                if (index > 0) {
                    values[field.Substring(0, index)] = field.Substring(index + 1);
                }
            }
            if (values.Count > 0) {
                devices.Add(values);
            }
        }
        return devices;
    }

    /// <summary>
    /// Rewrites the whole file, creating it if missing, even for an empty list.
    /// </summary>
    private static void writeDevices(List<Dictionary<string, string>> devices) {
        List<string> lines = new List<string>();
        foreach (Dictionary<string, string> values in devices) {
            List<string> fields = new List<string>();
            foreach (KeyValuePair<string, string> pair in values) {
                fields.Add(pair.Key + "=" + pair.Value);
            }
            lines.Add(string.Join("\t", fields.ToArray()));
        }
        File.WriteAllLines(getDevicesFile(), lines.ToArray());
    }

    private static string getValue(Dictionary<string, string> values, string key) {
        string value;
        return values.TryGetValue(key, out value) ? value : string.Empty;
    }

    /// <summary>
    /// The first record with that ssid wins; returns null if there is none.
    /// </summary>
    public static X1Device getDeviceFromFileBySSID(string ssid) {
        foreach (Dictionary<string, string> values in readDevices()) {
            if (getValue(values, "ssid") == ssid) {
                return new X1Device(ssid, getValue(values, "ssidpwd"), getValue(values, "uid"));
            }
        }
        return null;
    }

    /// <summary>
    /// Appends without checking for an existing ssid or uid, so duplicates can build up. Lookups
    /// then take the first, while modify and delete touch all of them.
    /// </summary>
    public static void addDevices(X1Device device) {
        List<Dictionary<string, string>> devices = readDevices();
        Dictionary<string, string> values = new Dictionary<string, string>();
        values["ssid"] = device.getSsid();
        values["ssidpwd"] = device.getSsidpwd();
        values["uid"] = device.getUid();
        devices.Add(values);
        writeDevices(devices);
    }

    public static void modifyDevValueInFileBySSID(string ssid, string key, string value) {
        modifyDevValueInFile("ssid", ssid, key, value);
    }

    public static void modifyDevValueInFileByUID(string uid, string key, string value) {
        modifyDevValueInFile("uid", uid, key, value);
    }

    /// <summary>
    /// Every matching record is changed, and a key not yet present is added. With no match the file
    /// is still rewritten unchanged.
    /// </summary>
    private static void modifyDevValueInFile(string byKey, string byValue, string key, string value) {
        List<Dictionary<string, string>> devices = readDevices();
        foreach (Dictionary<string, string> values in devices) {
            if (getValue(values, byKey) == byValue) {
                values[key] = value;
            }
        }
        writeDevices(devices);
    }

    public static void deleteDevInfoInFileByUID(string uid) {
        List<Dictionary<string, string>> devices = readDevices();
        devices.RemoveAll(values => getValue(values, "uid") == uid);
        writeDevices(devices);
    }

    /*************** helpers ***************/
    public static int getOppValue(int value) {
        // 0 gives 1; any other value, such as 2 or -1, gives 0.
        return value == 0 ? 1 : 0;
    }

    /** a file size in bytes, in MB */
    public static string getFileSizeInByte2M(long size) {
        // 1572864 bytes gives "1.50MB".
        return (size / 1024f / 1024f).ToString("0.00") + "MB";
    }

    /** a card capacity in MB, in GB */
    public static string getFileSizeInM2G(long size) {
        // The input is already in MB: 1536 gives "1.50GB".
        return (size / 1024f).ToString("0.00") + "GB";
    }

    /** a size in bytes in the largest unit it reaches */
    public static string FormatFileSize(long size) {
        string[] units = { "B", "KB", "MB", "GB", "TB" };
        double value = size;
        int unit = 0;
        // Divides until below 1024 or at TB: 1536 gives "1.5KB" and 1023 gives "1023B". A negative
        // size stays in bytes.
        while (value >= 1024 && unit < units.Length - 1) {
            value /= 1024;
            unit++;
        }
        return value.ToString("0.##") + units[unit];
    }

    public static string getFileNameNoEx(string filename) {
        return Path.GetFileNameWithoutExtension(filename);
    }

    public static void checkDir(string path) {
        // Creates missing parents too, and does nothing if the folder exists.
        Directory.CreateDirectory(path);
    }

    public static bool copyFile(string src, string dest) {
        try {
            // Overwrites dest. Any failure is logged and returns false instead of throwing.
            File.Copy(src, dest, true);
            return true;
        } catch (System.Exception e) {
            Debug.LogError("copyFile() " + src + " -> " + dest + " failed: " + e.Message);
            return false;
        }
    }
}
