/*
 * Acts as the central screen controller. On wake it loads strings and settings, prepares the views
 * and the 3D view, and opens the Wi-Fi connect screen. It then checks once a second that the phone
 * is still on the device's Wi-Fi. Each Open method hides all views through CloseAll before showing
 * one, so only one main view is active at a time. Update routes the Android back key to the active
 * screen and rescales the canvas when the screen size changes. Device verification polls an HTTP
 * endpoint on the device, and quitting tears down the stream and the service connection.
 */
using UnityEngine;
using System.Collections;

public class UIController : MonoBehaviour {
    /// <summary>
    /// Set in Awake; GetInstance returns null before that.
    /// </summary>
    private static UIController mInstance;


    public WifiConnectView mWifiConnectView;
    public WifiSelectView mWifiSelectView;
    public WiFiSettingView mWiFiSettingView;
    public MainView mMainView;
    public ShowPhotosView mShowPhotosView;
    public InfoView mInfoView;
    public ThreeDView mThreeDView;
    public MidConfirmLoadingDialog mMidDialog;
    public EditorDialog mEditorDialog;
    public ShareDialog mShareDialog;

    private float mLastPressEscapeTime;

    public UnityEngine.UI.CanvasScaler mCanvasScaler;

    public GetExif mGetExif;

    private int mLastScreenWidth, mLastScreenHeight;

    public static UIController GetInstance()
    {
        return mInstance;
    }

	/// <summary>
	/// Strings are loaded before Setting.Init and the view set-up, since anything that reads
	/// StringRes earlier would get empty text.
	/// </summary>
	void Awake () {
        mInstance = this;
        // Keeps the screen on while the app runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        string appId = string.Empty;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            appId = "YOUR_IOS_UMENG_APP_KEY";
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            appId = "YOUR_ANDROID_UMENG_APP_KEY";
        }
        // Analytics starts only on mobile platforms.
        if (Application.isMobilePlatform)
        {
            Umeng.Analytics.StartWithAppKeyAndChannelId(appId, "null");
            Umeng.GA.StartLevel("main");
        }
        StringRes.Init();
        Setting.Init();

        mMainView.mSettingView.initDatas();

        mThreeDView.InitMode();
        mThreeDView.mShowModeType = ThreeDView.ShowModeType.SMT_SPHERE_OUT;
        // Writes the default of 1 only on first run, leaving a stored choice untouched.
        if (!PlayerPrefs.HasKey("video_hardware"))
        {
            PlayerPrefs.SetInt("video_hardware", 1);
        }
        OpenWifiConnectView();
        // Starts the Wi-Fi match check after one second and repeats it every second until
        // NotifyWifiChange cancels it.
        InvokeRepeating("NotifyWifiChange", 1.0f, 1.0f);
    }

    /// <summary>
    /// Hides the switchable views only; dialogs are not touched and keep their state.
    /// </summary>
    private void CloseAll()
    {
        mWifiConnectView.gameObject.SetActive(false);
        mWifiSelectView.gameObject.SetActive(false);
        mMainView.gameObject.SetActive(false);
        mInfoView.gameObject.SetActive(false);
        mShowPhotosView.gameObject.SetActive(false);
        mWiFiSettingView.gameObject.SetActive(false);
        mThreeDView.Close();
    }

    public void OpenWifiConnectView()
    {
        CloseAll();
        mWifiConnectView.gameObject.SetActive(true);
    }

    public void OpenWifiSelectView()
    {
        CloseAll();
        mWifiSelectView.gameObject.SetActive(true);
    }

    public void OpenWifiSettingView()
    {
        CloseAll();
        mWiFiSettingView.gameObject.SetActive(true);
    }

    public void OpenMainView()
    {
        CloseAll();
        mMainView.gameObject.SetActive(true);
    } 

    /// <summary>
    /// Page 0 opens preview, 1 gallery and 2 settings; any other value just shows the main view
    /// with whatever page it had.
    /// </summary>
    public void OpenMainView(int page)
    {
        CloseAll();
        mMainView.gameObject.SetActive(true);

        if (page == 0)
        {
            mMainView.OpenPreviewView();
        } else if (page == 1)
        {
            mMainView.OpenGalleryView();
        }else if (page == 2)
        {
            mMainView.OpenSettingView();
        }
    }

    public void OpenInfoView()
    {
        CloseAll();
        mInfoView.gameObject.SetActive(true);
    }

    /// <summary>
    /// The photo view is not activated here; making it visible is left to its Open call.
    /// </summary>
    public void OpenShowPhotoView(ThreeDView.ThreeDType threedType,string[] names, string[] urls, int index, bool isStreamingFile)
    {
        CloseAll();
        mShowPhotosView.Open(threedType,names,urls,index,isStreamingFile);
    }

    void Update()
    {
        // The back key is ignored while recording or a capture countdown runs, and whenever the
        // middle dialog is open.
        if (Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape) && !GetInstance().mMainView.mPreviewView.CheckIsRecordingOrCountCapture())
        {
            if (!mMidDialog.isActiveAndEnabled)
            {
                // Screens are checked in priority order, and the first active one handles back;
                // the double-press exit applies only when none does.
                if (mWifiSelectView.isActiveAndEnabled)
                {
                    OpenWifiConnectView();
                    
                } else if (mInfoView.isActiveAndEnabled)
                {
                    mInfoView.OnClickBack();
                } else if (mShowPhotosView.isActiveAndEnabled)
                {
                    mShowPhotosView.OnClickBack();
                }else if (mWiFiSettingView.isActiveAndEnabled)
                {
                    mWiFiSettingView.OnClickBack();
                }else if (mMainView.mPreviewView.mLandscapePanel.mBackButtonObj.activeInHierarchy)
                {
                    mMainView.mPreviewView.mLandscapePanel.OnClickBack();
                }
                else
                {
                    // Two presses within 2.5 s exit. A press at 10.0 s shows the toast, a second
                    // press at 11.5 s quits, and one at 13.0 s just shows the toast again.
                    // Resetting to 0 stops a stale time from counting.
                    if (Time.time - mLastPressEscapeTime < 2.5f)
                    {
                        mLastPressEscapeTime = 0;
                        totalExit();
                    }
                    else
                    {
                        mLastPressEscapeTime = Time.time;
                        Toast.getInstance().Show(StringRes.GetStringByName("main_double_click_return_desktop"));
                    }
                }
                
            }
        }

        // The stored size starts at 0, so this runs on the first frame and then after each
        // rotation or resize.
        if (mLastScreenWidth != Screen.width || mLastScreenHeight != Screen.height)
        {
            mLastScreenWidth = Screen.width;
            mLastScreenHeight = Screen.height;
            if (Screen.height > Screen.width)
            {
                // Portrait uses an 800x1280 reference and landscape 1280x800, so the canvas scales
                // against the same short and long sides.
                mCanvasScaler.referenceResolution = new Vector2(800, 1280);
            }
            else
            {
                mCanvasScaler.referenceResolution = new Vector2(1280, 800);
            }
            mMainView.OnWindowsSizeChanged();
            mThreeDView.OnWindowsSizeChanged();
        }
    }

    /// <summary>
    /// Reports connect state 0, then starts the Android home screen through an intent so the app
    /// goes to the background without quitting.
    /// </summary>
    private void enterBackgroundView()
    {
        CCGlobal.sendConnectState(0);
        AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", "android.intent.action.MAIN");
        intent.Call<AndroidJavaObject>("setFlags", 0x10000000);
        intent.Call<AndroidJavaObject>("addCategory", "android.intent.category.HOME");
        PiMessage.mCurrentActivity.Call("startActivity", intent);
    }

    /// <summary>
    /// Re-checks on regaining focus instead of waiting for the next timed check.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            NotifyWifiChange();
        }
    }

    private void NotifyWifiChange()
    {
        if (CCGlobal.device != null)
        {
            // Skipped while a factory reset is flagged.
            if (SettingView.isFactoryReset)
            {
                return;
            }

            // On a mismatch between the device SSID and the phone's current SSID, CancelInvoke
            // stops all pending Invoke calls on this object, including the repeating check, so the
            // restart dialog appears once; confirming it quits.
            if (CCGlobal.device.getSsid() != PiMessage.getCurrentSSID())
            {
                CancelInvoke();
                mMidDialog.Show(StringRes.GetStringByName("wifi_change_restart_app"), delegate () { totalExit();});
            }
        }
    }

    public void CheckDevice()
    {
        // The start time bounds all retries of the coroutine to about 15 s.
        firstChechDeviceTime = Time.time;
        StartCoroutine(IECheckDevice());
    }
    float firstChechDeviceTime;
    /// <summary>
    /// Written as a field lambda that goes through GetInstance because an instance field
    /// initialiser cannot refer to this.
    /// </summary>
    System.Action<string> onCheckFailed = (string str) =>
    {
        GetInstance().mMidDialog.Show(str, () =>
        {
            GetInstance().totalExit();
        });
    };

    /// <summary>
    /// Each failed request waits 1 s and starts a fresh coroutine. With the device unreachable,
    /// attempts repeat about every second until one begins more than 15 s after CheckDevice, which
    /// shows the timeout dialog instead.
    /// </summary>
    private IEnumerator IECheckDevice()
    {
        if (Time.time - firstChechDeviceTime > 15)
        {
            onCheckFailed(StringRes.GetStringByName("verify_device_overtime"));
            yield break;
        }
        using (WWW www = new WWW("http://" + Setting.DEVICE_IP + ":" + Setting.DEVICE_HTTP_PORT + "/system/build.prop"))
        {
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.Log("CheckDevice Failed: " + www.error);
                yield return new WaitForSeconds(1);
                StartCoroutine(IECheckDevice());
            }
            else
            {
                // A reachable device whose build properties lack the expected marker line is
                // reported as not verified; the dialog's confirm quits.
                if (!www.text.Contains("ro.product.brandcx=sunchip"))
                {
                    Debug.LogError("!www.text.Contains");
                    onCheckFailed(StringRes.GetStringByName("verify_device_false"));
                }
                else
                {
                    Debug.Log("CheckDevice Success:\r\n " + www.text);
                }
            }
        }
    }

    /// <summary>
    /// Stops the stream and disconnects only when a device is set; the service is shut down in
    /// every case.
    /// </summary>
    public void OnApplicationQuit()
    {
        Debug.Log("OnApplicationQuit()");
        if (CCGlobal.device != null)
        {
            mMainView.mPreviewView.stopVideoStream();
            UNService.getInstance().disConnectDevice(CCGlobal.device.getSid());
        }
        UNService.getInstance().deInitService();
    }

    public void totalExit()
    {
        Debug.Log("totalExit()");
        Application.Quit();
    }
}
