/*
 * Switches the gallery between the FileLocalFragment one and the FileDevFragment two, and runs the
 * edit flow that the top-right button starts. Every edit action is routed to whichever fragment is
 * active, tested by one.isActiveAndEnabled and falling back to two. The flow goes from
 * OnClickFileTopRightButton to showFileOptDialog, then a button callback calls refreshTapTips with
 * an index, and the editor dialog's clicks use the stored optIndex. While
 * FileDevFragment.isDownLoad is set, switching to the phone view and opening the dialog show a
 * toast instead. In offline mode the phone view opens first, and asking for the device view
 * prompts Wi-Fi selection.
 */
using UnityEngine;
using UnityEngine.UI;

public class GalleryView : MonoBehaviour
{

    public FileLocalFragment one;
    public FileDevFragment two;

    public GameObject mFileItemPrefab;
    public GameObject mGroupItemPrefab;
    public Texture2D default_icon;
    public Toggle btnTopRight;
    public Toggle mPhoneToggle;
    public Toggle mDVToggle;
    public FileOptSelectDialog mFileOptSelectDialog;
    public Text mLocalToggleText;

    void Awake ()
    {
        mLocalToggleText.text = Application.isMobilePlatform ? StringRes.GetStringByName("file_top_local") : StringRes.GetStringByName("file_top_pc");
        mDVToggle.transform.GetComponentInChildren<Text>().text = StringRes.GetStringByName("app_name");
        initData();
        mLocalToggleText.text = StringRes.GetStringByName("offline");
        // Offline mode starts on the phone view; otherwise the device view opens.
        if (CCGlobal.isOffLineMode)
        {
            OpenPhoneView();
        }else
            OpenDVView();
    }
	void OnEnable()
	{
		// Forced to portrait every time the gallery is enabled, not just the first time.
		Screen.orientation = ScreenOrientation.Portrait;
	}

    void CloseAll()
    {
        // Both toggles are reset and both fragments hidden so that each Open method can enable
        // exactly one.
        mPhoneToggle.isOn = false;
        mDVToggle.isOn = false;
        one.gameObject.SetActive(false);
        two.gameObject.SetActive(false);
    }

    public void OpenPhoneView()
    {
        if (FileDevFragment.isDownLoad)
        {
            // While a device download runs, switching views is refused with a toast.
            Toast.getInstance().Show(StringRes.GetStringByName("file_download_no_opt"));
            return;
        }
        CloseAll();
        mPhoneToggle.isOn = true;
        one.gameObject.SetActive(true);
    }

    public void OpenDVView()
    {
        if (CCGlobal.isOffLineMode)
        {
            // Confirming jumps to Wi-Fi selection and opens the connect view; the empty second
            // delegate leaves the current view unchanged.
            UIController.GetInstance().mMidDialog.Show(StringRes.GetStringByName("current_is_offline"),delegate
            {
                UIController.GetInstance().mWifiSelectView.JumpToWifiSelect();
                UIController.GetInstance().OpenWifiConnectView();
            },delegate
            {
                
            });
        }
        else
        {
            CloseAll();
            mDVToggle.isOn = true;
            two.gameObject.SetActive(true);
        }
    }

    void initData()
    {
       checkDirs();
    }

    /// <summary>
    /// 检测目录
    /// </summary>
    private void checkDirs()
    {
        // Both fragments are refreshed only when a device with a non-empty uid exists and the app
        // is not offline.
        if((CCGlobal.device != null && 
			!string.IsNullOrEmpty(CCGlobal.device.getUid()) 
		 	&& !CCGlobal.isOffLineMode)){
			one.refreshValues();
		    two.refreshValues();
        }
    }

    /// <summary>
    /// 通知回调
    /// </summary>
    public void refreshUI(IOCtrlReturnMsg rtnMsg)
    {
        IOTYPE msgType = rtnMsg.getIOCTRLType();
        if ((int)msgType == Events.VIDEO_SEACH_SUCCESS)
        {
            checkDirs();
        }

        // Every message is forwarded to two; the Unity bool conversion is false if two was never
        // assigned or has been destroyed.
        if(two){
			two.refreshMsgCallBack(rtnMsg);
		}
    }

    public void OnClickFileTopRightButton()
    {
        if (FileDevFragment.isDownLoad)
        {
            Toast.getInstance().Show(StringRes.GetStringByName("file_download_no_opt"));
            return;
        }
        btnTopRight.isOn = true;
        showFileOptDialog();

    }



    #region 编辑界面

    /// <summary>
    /// Kept in a field so the editor dialog's OK callback uses the index last chosen.
    /// </summary>
    private int optIndex = 0;                                              // 编辑界面操作类型

    void showFileOptDialog()
    {
        // The type is captured once when the dialog opens, and all three lambdas compare against
        // this value.
        FileOptSelectDialog.FileOptType type = one.isActiveAndEnabled ?  FileOptSelectDialog.FileOptType.FOT_LOCALE:FileOptSelectDialog.FileOptType.FOT_DEVICE;

        mFileOptSelectDialog.Show(type, () =>
        {
            // Left button: local gives 0, which the refreshTapTips doc calls delete; device gives
            // 4.
            if (type == FileOptSelectDialog.FileOptType.FOT_LOCALE)
                refreshTapTips(0);
            else if (type == FileOptSelectDialog.FileOptType.FOT_DEVICE)
                refreshTapTips(4);
        }, () =>
        {
            // Right button: local gives 1 (share) and device gives 2 (download).
            if (type == FileOptSelectDialog.FileOptType.FOT_LOCALE)
                refreshTapTips(1);
            else if (type == FileOptSelectDialog.FileOptType.FOT_DEVICE)
                refreshTapTips(2);
        }, () =>
        {
            btnTopRight.isOn = false;
        });
    }

    /// <summary>
    /// 刷新编辑界面的提示功能
    /// </summary>
    /// <param name="index">传0，删除 1，分享 2 下载  3.取消下载</param>
    void refreshTapTips(int index)
    {
        UnityEngine.Debug.Log("refreshTapTips(" + index + ")");
        // The top-right toggle, tip count and select-all label are reset before the active
        // fragment enters edit mode.
        btnTopRight.isOn = false;
        optIndex = index;
        UIController.GetInstance().mEditorDialog.setTapBottomTips(0);
        UIController.GetInstance().mEditorDialog.setTapChooseText(StringRes.GetStringByName("main_choose_all"));
        if (one.isActiveAndEnabled)
        {
            one.setEditMode(true);
        }
        else
        {
            two.setEditMode(true);
        }
        UIController.GetInstance().mEditorDialog.Show(index, delegate (EditorDialog.ClickType ct)
        {
            switch (ct)
            {
                case EditorDialog.ClickType.CT_CANCEL:
                    dismissAllTaps();
                    break;
                case EditorDialog.ClickType.CT_OK:
                    // Reads the field optIndex at click time, which equals the index passed in
                    // unless a later refreshTapTips call has changed it.
                    confirmClickReturn(optIndex);
                    break;
                case EditorDialog.ClickType.CT_SELECT_ALL:
                    chooseAllReturn();
                    break;
                case EditorDialog.ClickType.CT_SELECT_NONE:
                    disChooseAllReturn();
                    break;
            }
        });
    }

    private void dismissAllTaps()
    {
        // Cancel leaves edit mode, which clears the active fragment's selection flags.
        if (one.isActiveAndEnabled)
        {
            one.setEditMode(false);
        }
        else
        {
            two.setEditMode(false);
        }
    }

    /// <summary>
    /// 全选
    /// </summary>
    void chooseAllReturn()
    {
        if (one.isActiveAndEnabled)
        {
            one.chooseAllRtn();
        }
        else
        {
            two.chooseAllRtn();
        }
    }
    /// <summary>
    /// 全不选
    /// </summary>
    void disChooseAllReturn()
    {
        if (one.isActiveAndEnabled)
        {
            one.disChooseAllRtn();
        }
        else
        {
            two.disChooseAllRtn();
        }
    }


    /// <summary>
    ///选择操作类型  optIndex 0 删除 1 分享 2 下载  3 取消下载  
    /// </summary>
    public void confirmClickReturn(int optIndex)
    {
        // If one is inactive, two receives the action even when two is also inactive.
        if (one.isActiveAndEnabled)
        {
            one.onChildClickConfirm(optIndex);
        }
        else
        {
            two.onChildClickConfirm(optIndex);
        }
    }
    #endregion
    /// <summary>
    /// Refreshes two directly, without the device and offline checks that checkDirs applies.
    /// </summary>
    public void handleRefreshCdrList(){
		two.refreshValues();
    }
    public void handleRefreshLocalList(){
		one.refreshValues();
	}
}
