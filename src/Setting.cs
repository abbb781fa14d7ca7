using UnityEngine;

/**
 * Where the camera and the share server are: read from PlayerPrefs once at start.
 */
public static class Setting {
    public static string DEVICE_IP = "192.168.100.1";
    public static int DEVICE_HTTP_PORT = 80;
    public static int DEVICE_CMD_PORT = 8600;
    public static string SHARE_SERVER = "http://share.example";

    public static void Init()
    {
        DEVICE_IP = PlayerPrefs.GetString("device_ip", DEVICE_IP);
        DEVICE_HTTP_PORT = PlayerPrefs.GetInt("device_http_port", DEVICE_HTTP_PORT);
        DEVICE_CMD_PORT = PlayerPrefs.GetInt("device_cmd_port", DEVICE_CMD_PORT);
        SHARE_SERVER = PlayerPrefs.GetString("share_server", SHARE_SERVER);
    }
}
