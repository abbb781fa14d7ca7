/*
 * Drives the screen shown while the app connects to the camera over Wi-Fi. Enabling the view
 * starts a dot animation and a search loop that sends a device search every 3.5 s and shows the
 * error panel after four attempts. Replies arrive through handleUNToolCallback. A search reply
 * records the device's uid, IP and any Wi-Fi password in CCGlobal and the device file, then sends
 * a connect request. A connect success stores the session id, requests config and image parameters
 * and opens the main view. Connect failures and timeouts show the error panel, and an offline
 * reply restarts the search.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Text;
using UnityEngine.UI;

public class WifiConnectView : MonoBehaviour {

	public GameObject mConnectingObj, mConnectErrorObj, mCancelButtonObj;
    public Text mConnectingText;
    public Text mTitleText,mHelpText,mOfflineText;

    /// <summary>
    /// Cycles through 0 to 3 to set how many leading spaces and trailing dots the connecting label
    /// shows.
    /// </summary>
    private int mPointCount = 0;
    /// <summary>
    /// Limit on search sends; the fifth call to VideoSearchDevice shows the error panel instead of
    /// searching.
    /// </summary>
    private readonly int SEARCH_MX_COUNT = 4;
    private int searchDeviceCount = 0;
    private float firstChechDeviceTime;
    private string mConnectString;

    void Awake()
    {
        mOfflineText.text = StringRes.GetStringByName("enter_offline_mode");
        CCGlobal.initDirs();
        mTitleText.text = StringRes.GetStringByName("connect_failed");
        mHelpText.text = StringRes.GetStringByName("connect_failed_help");
        // Reports the stored uid from the last successful search, together with this phone's
        // device id, to a web endpoint. Nothing is sent until a search has saved a uid.
        StartCoroutine(SendId());
    }
    IEnumerator SendId()
    {
        string uid = PlayerPrefs.GetString("device_uid", string.Empty);
        if (!string.IsNullOrEmpty(uid))
        {
            string uri = string.Format("http://s.device-portal.example/api/pano/devicelogin/did/{0}/cid/{1}", uid, SystemInfo.deviceUniqueIdentifier);
            using (WWW www = new WWW(uri))
            {
                yield return www;
                Debug.Log("SendId ok " + uid);
            }
        }
    }
	private void OnEnable(){
		Screen.orientation = ScreenOrientation.Portrait;
        mConnectingObj.SetActive (true);
		mConnectErrorObj.SetActive (false);
		// The network client is initialised only when the service is disabled, so re-entering this
		// view does not initialise it a second time.
		if (!UNService.getInstance().enabled) {
			UNService.getInstance ().enabled = true;
			UNJni.UnityInitNetClient ();
		}
        SetConnecting();
    }
    /// <summary>
    /// OnClickRefreshButton calls CancelInvoke before calling this; otherwise a second
    /// InvokeRepeating would run the animation twice.
    /// </summary>
    private void SetConnecting()
    {
        mConnectString = StringRes.GetStringByName("waiting_connect");
        InvokeRepeating("Connecting", 0, 0.5f);
        searchDeviceCount = 0;
        firstChechDeviceTime = Time.time;
        mCancelButtonObj.SetActive(true);
        StartCoroutine(CheckDevice());
    }
    /// <summary>
    /// Shows the error panel when more than 15 s have passed since SetConnecting recorded its start
    /// time; otherwise it begins the search loop.
    /// </summary>
    IEnumerator CheckDevice()
    {
        if (Time.time - firstChechDeviceTime > 15)
        {
            mConnectErrorObj.SetActive(true);
            yield break;
        }
        VideoSearchDevice();
    }
    private void OnDisable()
    {
        // Stops the label animation and any pending search retry, so neither keeps running while
        // the view is hidden.
        CancelInvoke();
    }
	/// <summary>
	/// Runs every 0.5 s. For example, when mPointCount is 2 the label becomes two spaces, then the
	/// waiting text and the current SSID, then "..". When the count reaches 4 it wraps back to 0.
	/// </summary>
	void Connecting(){
		if (mPointCount > 3)
			mPointCount = 0;
		StringBuilder sb = new StringBuilder ();
		for (int i = 0; i < mPointCount; i++) {
			sb.Append (" ");
		}
        sb.Append(mConnectString + PiMessage.getCurrentSSID());
		for (int i = 0; i < mPointCount; i++) {
			sb.Append (".");
		}
		mConnectingText.text = sb.ToString ();
		mPointCount++;
    }
        
    /// <summary>
    /// Each call counts one attempt and schedules the next call 3.5 s later. Sends go out at
    /// roughly 0 s, 3.5 s, 7 s and 10.5 s, and the call at about 14 s shows the error panel. Calls
    /// from the callback handler also count toward this limit.
    /// </summary>
    public void VideoSearchDevice()
    {
        searchDeviceCount++;
        Debug.Log("searchDevCount is ==" + searchDeviceCount);
        if (searchDeviceCount > SEARCH_MX_COUNT)
        {
            mConnectErrorObj.SetActive(true);
            return;
        }
        UNTool.getInstance().sendSearchDevice();
        Invoke("VideoSearchDevice", 3.5f);
    }

    public void handleUNToolCallback(IOCtrlReturnMsg rtnMsg)
    {
        if (rtnMsg.getIOCTRLType() != IOTYPE.IOTYPE_NULL)
        {
            // A deinit reply is ignored. A VIDEO_SEARCH_DEVICE event triggers one more search,
            // which also counts as an attempt.
            if ((int)rtnMsg.getIOCTRLType() == UNTool.RESP_DEINIT_SUCCESS) {
				return;
			} else if (Events.VIDEO_SEARCH_DEVICE == (int)rtnMsg.getIOCTRLType()) {
                //快接上开发版wifi老是收不到回应
                Debug.Log("search twice more");
                VideoSearchDevice();
                return;
            }
            switch (rtnMsg.getIOCTRLType())
            {
                case IOTYPE.AW_IOTYPE_USER_IPCAM_SEARCH_DEVICE:
                    {
                        respSearchDevice(rtnMsg);
                        // A search reply ends the retry loop, so no further search is sent while
                        // the connect request is pending.
                        CancelInvoke("VideoSearchDevice");
                        break;
                    }
                case IOTYPE.AW_IOTYPE_USER_IPCAM_CONNECT_SUCESS:
                    {
                        respConnectDevSuccess(rtnMsg);
                        break;
                    }
                case IOTYPE.AW_IOTYPE_USER_IPCAM_CONNECT_FAILED_TOO_MANY_CLIENTS:
                    respConnectDevFail(rtnMsg);
                    break;
                case IOTYPE.AW_IOTYPE_USER_IPCAM_CONNECT_FAILED:
                    {
                        respConnectDevFail(rtnMsg);
                        break;
                    }
                case IOTYPE.AW_IOTYPE_USER_IPCAM_TIMEOUT_RECONNECT_RESP:
                    {
                        Debug.Log("sendConnectDevice()again");
                        // A reconnect-timeout reply resends the connect request for the device
                        // that is already stored in CCGlobal.device.
                        sendConnectDevice(CCGlobal.device);
                        break;
                    }
                case IOTYPE.AW_IOTYPE_USER_IPCAM_OFF_LINE:
                    {
                        Debug.Log("Research Device.");
                        // When the device goes offline, the attempt count is reset so the search
                        // gets a full new set of four tries.
                        searchDeviceCount = 0;
                        VideoSearchDevice();
                        break;
                    }
                case IOTYPE.NAT_CMD_GET_IQPARAM_RESP:
                    {
                        // The reply is UTF-8 text padded with NUL characters. Unless it contains
                        // "Param is Null", the trimmed text is applied to the renderer and saved
                        // as CCGlobal.DefaultUV.
                        if (!Encoding.UTF8.GetString(rtnMsg.getData()).Contains("Param is Null"))
                        {
                            PreRenderManager.Instance.UpdateUV(Encoding.UTF8.GetString(rtnMsg.getData()).Trim('\0'));
                            CCGlobal.DefaultUV = Encoding.UTF8.GetString(rtnMsg.getData()).Trim('\0');
                        }
                        else
                        {
                            Debug.LogError(Encoding.UTF8.GetString(rtnMsg.getData()));
                        }
                        break;
                    }
                default:
                    break;
            }
        }
    }
    /// <summary>
    /// Only the first LanSearchInfo record, at offset 0, is read; pNum is only written to the log.
    /// </summary>
    private void respSearchDevice(IOCtrlReturnMsg rtnMsg)
    {
        int pNum = rtnMsg.getLen()
              / UNIOCtrlDefs.LanSearchInfo.getTotalSize();
        UNIOCtrlDefs.LanSearchInfo info = new UNIOCtrlDefs.LanSearchInfo(
            rtnMsg.getData(), 0);
        string tmpID = string.Empty;
        string tmpIP = string.Empty;

        tmpID = System.Text.Encoding.UTF8.GetString(info.UID).Trim('\0');
        // A reply with an empty uid is dropped, so no device record is created or changed.
        if (string.IsNullOrEmpty(tmpID))
        {
            Debug.LogError("respSearchDevice() uid null error!");
            return;
        }
        tmpIP = System.Text.Encoding.UTF8.GetString(info.IP).Trim('\0');
        string ssid = PiMessage.getCurrentSSID();
        // The device is matched by the phone's current SSID. If none is found, a new record is
        // made for that SSID and added before its fields are updated.
        CCGlobal.device = CCGlobal.getDeviceFromFileBySSID(ssid);
        Debug.Log(new StringBuilder("respSearchDevice() num==").Append(pNum)
                .Append(" uid=").Append(tmpID).Append(" ip=").Append(tmpIP).Append(" device=").Append(CCGlobal.device));
        if (CCGlobal.device == null)
        {
            CCGlobal.device = new X1Device(ssid, string.Empty, string.Empty);
            CCGlobal.addDevices(CCGlobal.device);
        }
        CCGlobal.modifyDevValueInFileBySSID(ssid, "uid", tmpID);
        CCGlobal.device.setUid(tmpID);
        // Non-empty only when WifiSelectView.Connect last joined this same SSID; that password is
        // then stored with the device.
        string ssidpwd = WifiSelectView.GetNeedSavePwd(PiMessage.getCurrentSSID());
        if (!string.IsNullOrEmpty(ssidpwd))
        {
            CCGlobal.device.setSsidpwd(ssidpwd);
            CCGlobal.modifyDevValueInFileBySSID(ssid, "ssidpwd", ssidpwd);
        }
        // Saved here so SendId can report this uid the next time the view wakes.
        PlayerPrefs.SetString("device_uid", tmpID);
        CCGlobal.device.setIp(tmpIP);
        CCGlobal.device.setState(0);
        sendConnectDevice(CCGlobal.device);
    }

    private void sendConnectDevice(X1Device device)
    {
        Debug.Log("sendConnectDevice() device = " + device);
        // The UNTool reply to this request arrives later in handleUNToolCallback as a connect
        // success or failure type.
        UNTool.getInstance().sendConnectDevice(device.getUid(), device.getPassword());
    }

    private void respConnectDevSuccess(IOCtrlReturnMsg rtnMsg)
    {
        Debug.Log(string.Format("respConnectDevSuccess() rtnMsg ={0:g}", rtnMsg.getIOCTRLType()));
        CCGlobal.device.setSid(rtnMsg.getSid());     
        // State 2 marks the device as connected, as the inline comment says; respSearchDevice sets
        // it to 0 before connecting.
        CCGlobal.device.setState(2);//设置连接完成
        CCGlobal.isOffLineMode = false;
        // These requests use the session id stored just above, so setSid must run first.
        // OpenMainView(0) is the connected mode, while SetVideoOfflineState uses 1.
        getAllConfig();
        CCGlobal.sendConnectState(1);
        CCGlobal.getDeviceIqparam();
        Debug.Log("**** send getDeviceIqparam OK");
        UIController.GetInstance().OpenMainView(0);
    }

    private void respConnectDevFail(IOCtrlReturnMsg rtnMsg)
    {
        Debug.Log("respConnectDevFail() rtnMsg = " + rtnMsg);
        CCGlobal.device.setSid(rtnMsg.getSid());
        // The session id is stored and then the global device is cleared, so code that reads
        // CCGlobal.device afterwards sees null.
        CCGlobal.device = null;
        mConnectErrorObj.SetActive(true);
    }
    public void SetVideoOfflineState()
    {
        CCGlobal.isOffLineMode = true;
        UIController.GetInstance().OpenMainView(1);
    }
    private void getAllConfig()
    {
        Debug.Log("getAllConfig()");
        IOCtrlMessage msg = new IOCtrlMessage(CCGlobal.device.getSid(),
                IOTYPE.NAT_CMD_GET_CONFIG, null, 0);
        // Requests the device configuration using the stored session id and a message with no
        // payload.
        handleSendIOCtrlMsgToDevs(msg);
    }

    private void handleSendIOCtrlMsgToDevs(IOCtrlMessage msg)
    {
        if (msg == null)
        {
            Debug.LogError("sendIOCtrlMsgToDevs() error msg == null");
            return;
        }
        UNTool.getInstance().sendIOCtrlMsg(msg);
    }
    public void OnClickCancelButton()
    {
        // Cancel stops the animation and the search retries, then shows the error panel, which
        // holds the refresh and offline actions.
        CancelInvoke();
        mConnectErrorObj.SetActive(true);
    }
    public void OnClickRefreshButton()
    {
        // Opens the system Wi-Fi picker and restarts the connecting cycle from a fresh start time
        // and a zero attempt count.
        UIController.GetInstance().mWifiSelectView.JumpToWifiSelect();
        CancelInvoke();
        SetConnecting();
        mConnectErrorObj.SetActive(false);
    }
}
