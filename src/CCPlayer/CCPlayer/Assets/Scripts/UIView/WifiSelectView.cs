/*
 * Lists nearby Wi-Fi networks and joins the one the user picks. WifiSelectView polls Android's
 * WifiManager every second while enabled and sorts the results so the current network comes first,
 * then networks whose names start with the camera prefix. It fills searchedWiFis, which WifiItem
 * rows read by position. A tap on a network either opens the connect view directly, reuses a
 * stored password, or asks for one through PasswordDialog. Connect then builds a WPA
 * configuration, enables it, and keeps the SSID and password in static fields that WifiConnectView
 * later reads.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Text;

public class PasswordDialog : MonoBehaviour
{
    public delegate void OK(string s);
    public Text mTitle;
    public InputField mPasswordInput;
    public Text mCancel,mConnect;
    private OK mOK;
    /// <summary>
    /// Each call resets the input. The placeholder is English when CCGlobal.lan is "en" and Chinese
    /// otherwise, and the callback given here replaces any earlier one.
    /// </summary>
    public void Show(string str,OK ok)
    {
        gameObject.SetActive(true);
        mTitle.text = str;
        mPasswordInput.text = string.Empty;
        if (CCGlobal.lan == "en")
        {
            mPasswordInput.placeholder.GetComponent<Text>().text = "Please Input Password...";
        }
        else
        {
            mPasswordInput.placeholder.GetComponent<Text>().text = "请输入密码...";
        }
        mOK = ok;
        mCancel.text = StringRes.GetStringByName("cancel");
        mConnect.text = StringRes.GetStringByName("connect");
    }
    public void OnClickOK()
    {
        // The dialog closes before the callback runs, and only when the password passes the
        // checks; otherwise it stays open.
        if (checkPwdCorrect())
        {
            Close();
            if (mOK != null)
                mOK(mPasswordInput.text);
        }
    }

    public void OnClickCancel()
    {
        Close();
    }
    public void Close()
    {
        gameObject.SetActive(false);
    }
    /// <summary>
    /// Rejects an empty password or one shorter than 8 characters, which is the WPA passphrase
    /// minimum. On rejection it clears the input and shows the reason in the placeholder.
    /// </summary>
    public bool checkPwdCorrect()
    {
        string pwd = mPasswordInput.text;
        if (string.IsNullOrEmpty(pwd))
        {
            mPasswordInput.text = string.Empty;
            mPasswordInput.placeholder.GetComponent<Text>().text = StringRes.GetStringByName("wifi_not_null");
            return false;
        }
        if (pwd.Length < 8)
        {
            mPasswordInput.text = string.Empty;
            mPasswordInput.placeholder.GetComponent<Text>().text = StringRes.GetStringByName("wifi_length_short");
            return false;
        }
        return true;
    }
}

public class WifiItem : ListItem
{
    public const string CAMERA_WIFI_PREFIX = "X360";
    X1WiFi mData;
    WifiSelectView mParent;
    public Text mTitle, mDescText;
    public GameObject mLockImageObj;
    public Image mStrengthImage;
    /// <summary>
    /// Refreshes at once only after an earlier Refresh has set mParent; before that it only stores
    /// the position.
    /// </summary>
    public override void SetPosition(int pos)
    {
        mPosition = pos;
        if (mParent)
        {
            Refresh(mParent);
        }
    }
    public override void Refresh(ListAdapter parent, bool isDownload = false)
    {
        mParent = parent as WifiSelectView;
        mData = null;
        // A position outside the list leaves mData null, and the row's texts and images keep
        // whatever they showed before.
        if (mPosition >= 0 && mPosition < mParent.searchedWiFis.Count)
        {
            mData = mParent.searchedWiFis[mPosition];
        }
        if (mData != null)
        {
            // Networks whose names start with the camera prefix get a colored title and the app
            // name appended, using Unity rich-text color tags.
            bool isXWifi = mData.getName().StartsWith(CAMERA_WIFI_PREFIX);
            mTitle.text = new StringBuilder(isXWifi?"<color=#FEC351FF>":string.Empty).Append(mData.getName())
                .Append(isXWifi ? "(" + StringRes.GetStringByName("app_name") + "相机)</color>" : string.Empty).ToString();
            mDescText.text = mData.isSaved() ? StringRes.GetStringByName("saved") : StringRes.GetStringByName("wifi_protected");
            if (mData.getName() == mParent.currentSSID)
            {
                mDescText.text += new StringBuilder().Append("(").Append(StringRes.GetStringByName("connecting")).Append(")").ToString();
            }
            
            mLockImageObj.SetActive(mData.getSecured());
            int strengh = mData.getStrength();
            // Keeps the index within the range used for mStrengthSprite; scanWiFiOption asks
            // Android for 3 signal levels, which gives values 0 to 2.
            if (strengh > 2) strengh = 2;
            mStrengthImage.sprite = mParent.mStrengthSprite[strengh];
        }
    }
    public void OnClick()
    {
        if (mParent)
        {
            mParent.handleChildClick(mData.getName());
        }
    }
}
public class WifiSelectView : ListAdapter
{
    /// <summary>
    /// These fields are static so the SSID and password from the last Connect call survive a switch
    /// of views. WifiConnectView reads them through GetNeedSavePwd.
    /// </summary>
    private static string needSaveSSID = string.Empty;
    private static string needSavePwd = string.Empty;
    public static string GetNeedSavePwd(string ssid)
    {
        // Returns the password only for the SSID last passed to Connect, and an empty string for
        // any other SSID.
        if (ssid == needSaveSSID) return needSavePwd;
        else return string.Empty;
    }
    public Sprite[] mStrengthSprite;
    public string currentSSID;
    public PasswordDialog mPasswordDialog;
    public List<X1WiFi> searchedWiFis = new List<X1WiFi>();
    public Text mBackText, mTitleText;
    /// <summary>
    /// Raw Android scan results, in display order, rebuilt on every poll; searchedWiFis is then
    /// built from it in the same order.
    /// </summary>
    List<AndroidJavaObject> scanList = new List<AndroidJavaObject>();
    List<string> searchedWiFisSSIDs = new List<string>();
    void Awake()
    {
        mBackText.text = StringRes.GetStringByName("back");
        mTitleText.text = StringRes.GetStringByName("wifi_select");
    }
    private void OnEnable()
    {
        Screen.orientation = ScreenOrientation.Portrait;
        initDatas();
    }
   
    void OnDisable()
    {
        CancelInvoke();
    }
    void initDatas()
    {
        initSavedList();
        initList();
    }
    void initSavedList()
    {
    }
    void initList()
    {
        getScanWifis();
        // Draws whatever list is already held before the first poll fills it.
        refreshList();
    }
    public void getScanWifis()
    {
        Debug.Log("getScanWifis");
        AndroidJavaObject wifiManager_Java = PiMessage.mCurrentActivity.Call<AndroidJavaObject>("getSystemService", "wifi");
        int state = wifiManager_Java.Call<int>("getWifiState");
        Debug.Log("getScanWifis " + state);
        // The first poll runs right away and then once a second until OnDisable cancels it.
        InvokeRepeating("scanWiFiOption", 0, 1);
    }
    void scanWiFiOption()
    {
        AndroidJavaObject wifiManager_Java = PiMessage.mCurrentActivity.Call<AndroidJavaObject>("getSystemService", "wifi");
        int state = wifiManager_Java.Call<int>("getWifiState");
        // State 3 is WifiManager's WIFI_STATE_ENABLED; in any other state the method tries to turn
        // Wi-Fi on instead of scanning.
        if (state == 3)
        {
            currentSSID = PiMessage.getCurrentSSID();
            scanList.Clear();
            wifiManager_Java.Call<bool>("startScan");
            AndroidJavaObject scanResults_Java = wifiManager_Java.Call<AndroidJavaObject>("getScanResults");
            if (scanResults_Java != null)
            {
                int size = scanResults_Java.Call<int>("size");
                for (int i = 0; i < size; i++)
                {
                    AndroidJavaObject wifi = scanResults_Java.Call<AndroidJavaObject>("get", i);
                    string ssid = wifi.Get<string>("SSID");
                    if (string.IsNullOrEmpty(ssid)) continue;
                    // Sorting trace: scan order A, X360b, current, X360c gives [A], then [X360b,
                    // A], then [current, X360b, A], then [current, X360c, X360b, A]. A camera
                    // network is placed after the current one only if the current one is already
                    // first. Networks with an empty SSID are skipped.
                    if (ssid == currentSSID)
                    {
                        scanList.Insert(0, wifi);
                    }
                    else if (ssid.StartsWith(WifiItem.CAMERA_WIFI_PREFIX))
                    {
                        if (scanList.Count > 0 && scanList[0].Get<string>("SSID") == currentSSID)
                        {
                            scanList.Insert(1, wifi);
                        }
                        else
                        {
                            scanList.Insert(0, wifi);
                        }
                    }
                    else
                    {
                        scanList.Add(wifi);
                    }
                }
            }
            searchedWiFisSSIDs.Clear();
            searchedWiFis.Clear();
            foreach (AndroidJavaObject item in scanList)
            {
                string SSID = item.Get<string>("SSID");
                string capabilities = item.Get<string>("capabilities"); //加密方式
                bool secured;
                // The Android capabilities string is reduced to one of three values, WPA_WPA2, WEP
                // or OPEN; only OPEN networks count as unsecured.
                if (capabilities.Contains(X1WiFi.WEP) || capabilities.Contains(X1WiFi.WPA)
                    || capabilities.Contains(X1WiFi.WPA2))
                {
                    secured = true;
                    if (capabilities.Contains(X1WiFi.WPA) || capabilities.Contains(X1WiFi.WPA2))
                    {
                        capabilities = X1WiFi.WPA_WPA2;
                    }
                    else if (capabilities.Contains(X1WiFi.WEP))
                    {
                        capabilities = X1WiFi.WEP;
                    }
                }
                else
                {
                    secured = false;
                    capabilities = X1WiFi.OPEN;
                }
                // calculateSignalLevel is static, so it is called through the instance's class;
                // with 3 levels the RSSI maps to 0 to 2.
                int level = wifiManager_Java.CallStatic<int>("calculateSignalLevel", item.Get<int>("level"), 3);
                X1Device deviceInfo = CCGlobal.getDeviceFromFileBySSID(SSID);
                // A network shows as saved only when the device file has a record for its SSID
                // with a non-empty password.
                bool savedPassword = (deviceInfo != null
                        && !string.IsNullOrEmpty(deviceInfo.getPassword()));
                searchedWiFisSSIDs.Add(SSID);
                searchedWiFis.Add(new X1WiFi(SSID, savedPassword,level, capabilities, secured));
            }
            refreshList();
        }
        else
        {
            // Because the poll repeats every second, the toast in openWifiState repeats for as
            // long as Wi-Fi stays off.
            openWifiState();
        }
    }
    bool openWifiState()
    {
        Toast.getInstance().Show(StringRes.GetStringByName("opening_wifi"));
        bool bRet = true;
        AndroidJavaObject wifiManager_Java = PiMessage.mCurrentActivity.Call<AndroidJavaObject>("getSystemService", "wifi");
        // setWifiEnabled is only called when Wi-Fi is off; otherwise the method returns true
        // without doing anything.
        if (!wifiManager_Java.Call<bool>("isWifiEnabled"))
        {
            bRet = wifiManager_Java.Call<bool>("setWifiEnabled", true);
        }
        return bRet;
    }
    public bool CloseWifi()
    {
        bool bRet = true;
        AndroidJavaObject wifiManager_Java = PiMessage.mCurrentActivity.Call<AndroidJavaObject>("getSystemService", "wifi");
        // Disables and disconnects the current network, then turns Wi-Fi off; bRet holds the
        // result of the last call that ran.
        AndroidJavaObject connectionInfo_Java = wifiManager_Java.Call<AndroidJavaObject>("getConnectionInfo");
        if (connectionInfo_Java != null)
        {
            int net_id = connectionInfo_Java.Call<int>("getNetworkId");
            Debug.LogError("netId: " + net_id);
            bRet = wifiManager_Java.Call<bool>("disableNetwork", net_id); //true 表示操作成功
            bRet = wifiManager_Java.Call<bool>("disconnect");  //true 表示操作成功

            if (wifiManager_Java.Call<bool>("isWifiEnabled"))
            {
                bRet = wifiManager_Java.Call<bool>("setWifiEnabled", false);
            }
            Debug.LogError("bRet: " + bRet);
        }
        return bRet;
    }

    public void JumpToWifiSelect()
    {
        // The intent is created with ACTION_MAIN, then its action is replaced so that the system
        // Wi-Fi picker opens.
        AndroidJavaObject intentObj_Java = new AndroidJavaObject("android.content.Intent", "android.intent.action.MAIN");
        intentObj_Java.Call<AndroidJavaObject>("setAction", "android.net.wifi.PICK_WIFI_NETWORK");
        PiMessage.mCurrentActivity.Call("startActivity", intentObj_Java);
    }
    public void handleChildClick(string selectSSID)
    {
        Debug.Log("currentSSID=" + currentSSID + "selectSSID=" + selectSSID + "device=" + CCGlobal.device);
        // Tapping the network the phone is already on skips joining and goes straight to the
        // connect view.
        if (currentSSID== selectSSID)
        {
            UIController.GetInstance().OpenWifiConnectView();
            return;
        }

        X1Device item = CCGlobal.getDeviceFromFileBySSID(selectSSID);
            // A password is asked for only when the device file has no stored password for this
            // SSID. Both paths then show the progress dialog and switch views 2 s later, without
            // waiting for Connect's result.
            if (item == null || string.IsNullOrEmpty(item.getSsidpwd()))
            {
                mPasswordDialog.Show(selectSSID, delegate (string password)
                {
                    Connect(selectSSID, password);
                    UIController.GetInstance().mMidDialog.Show(StringRes.GetStringByName("connectting_wifi") + selectSSID, 10);
                    Invoke("OpenWifiConnectView", 2);
                });
            }
            else
            {
                Connect(selectSSID, item.getSsidpwd());
                UIController.GetInstance().mMidDialog.Show(StringRes.GetStringByName("connectting_wifi") + selectSSID, 10);
                Invoke("OpenWifiConnectView", 2);
            }
    }
    public void OpenWifiConnectView()
    {
        UIController.GetInstance().mMidDialog.Close();
        UIController.GetInstance().OpenWifiConnectView();
    }
    public bool Connect(string SSID, string Password)
    {
        // The SSID and password are recorded before the configuration is built, so they stay
        // recorded even when Connect returns false.
        needSaveSSID = SSID;
        needSavePwd = Password;
        AndroidJavaObject wifiConfig = CreateWifiInfo(SSID, Password);
        if (wifiConfig == null)
        {
            return false;
        }
        AndroidJavaObject wifiManager_Java = PiMessage.mCurrentActivity.Call<AndroidJavaObject>("getSystemService", "wifi");

        int net_id = wifiManager_Java.Call<int>("addNetwork", wifiConfig);
        // Passing true to enableNetwork makes Android disable other saved networks while joining
        // this one; the method returns that call's result.
        bool bRet = wifiManager_Java.Call<bool>("enableNetwork", net_id, true);

        return bRet;
    }

    AndroidJavaObject CreateWifiInfo(string SSID, string Password)
    {
        AndroidJavaObject config = new AndroidJavaObject("android.net.wifi.WifiConfiguration");

        config.Get<AndroidJavaObject>("allowedAuthAlgorithms").Call("clear");
        config.Get<AndroidJavaObject>("allowedGroupCiphers").Call("clear");
        config.Get<AndroidJavaObject>("allowedKeyManagement").Call("clear");
        config.Get<AndroidJavaObject>("allowedPairwiseCiphers").Call("clear");
        config.Get<AndroidJavaObject>("allowedProtocols").Call("clear");

        // Android expects an ASCII SSID and passphrase wrapped in double quotes, for example
        // "\"MyNet\"".
        config.Set<string>("SSID", "\"" + SSID + "\"");

        config.Set<string>("preSharedKey", "\"" + Password + "\"");
        config.Set<bool>("hiddenSSID", true);
        config.Get<AndroidJavaObject>("allowedAuthAlgorithms").Call("set", 0);

        // Bit indices follow Android's WifiConfiguration constants: protocols WPA and RSN; key
        // management WPA_PSK and WPA_EAP; group and pairwise ciphers TKIP and CCMP; and status
        // ENABLED.
        config.Get<AndroidJavaObject>("allowedProtocols").Call("set", 0);
        config.Get<AndroidJavaObject>("allowedProtocols").Call("set", 1);
        config.Get<AndroidJavaObject>("allowedKeyManagement").Call("set", 1);
        config.Get<AndroidJavaObject>("allowedKeyManagement").Call("set", 2);
        config.Get<AndroidJavaObject>("allowedGroupCiphers").Call("set", 2);
        config.Get<AndroidJavaObject>("allowedGroupCiphers").Call("set", 3);
        config.Get<AndroidJavaObject>("allowedPairwiseCiphers").Call("set", 1);
        config.Get<AndroidJavaObject>("allowedPairwiseCiphers").Call("set", 2);

        config.Set<int>("status", 2);
        return config;
    }
    /// <summary>
    /// The base list uses this count to decide how many WifiItem rows exist; each row reads
    /// searchedWiFis at its own position.
    /// </summary>
    public override int getCount()
    {
        return searchedWiFis.Count;
    }
}
