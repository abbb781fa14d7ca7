/*
 * Switches the screen among three views (preview, gallery, settings), keeps three toggles in step
 * with them, and forwards device response messages to all three views. Each Open method first
 * returns if its view is already active, then runs its blocking checks. Only after every check
 * passes does it call CloseAll and activate the one view, so a refused switch leaves the current
 * view and toggles untouched.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainView : MonoBehaviour
{
	public PreviewView mPreviewView;
	public GalleryView mGalleryView;
	public SettingView mSettingView;
	public Toggle mPreviewToggle;
	public Toggle mGalleryToggle;
	public Toggle mSettingToggle;
	public GameObject mSwitchBar;
	
	/// <summary>
	/// Turns every toggle off and hides every view; callers then turn exactly one pair back on.
	/// </summary>
	void CloseAll()
	{
		mPreviewToggle.isOn = false;
		mGalleryToggle.isOn = false;
		mSettingToggle.isOn = false;
		
		mPreviewView.gameObject.SetActive(false);
		mGalleryView.gameObject.SetActive(false);
		mSettingView.gameObject.SetActive(false);
	}
	
	public void OpenPreviewView()
	{
		// Re-asserts the toggle without calling CloseAll, so the active view is never hidden and
		// shown again.
		if (mPreviewView.gameObject.activeSelf)
		{
			mPreviewToggle.isOn = true;
			return;
		}
		
		// While a download is running no switch happens; a toast explains why.
		if (FileDevFragment.isDownLoad) {
			Toast.getInstance ().Show(StringRes.GetStringByName("file_download_no_opt"));
			return;
		}
		
		if (CCGlobal.isOffLineMode) {
			// In offline mode a dialog is shown instead; its confirm action opens Wi-Fi selection
			// and its cancel action does nothing.
			UIController.GetInstance().mMidDialog.Show(StringRes.GetStringByName("current_is_offline"), delegate () {
				UIController.GetInstance().mWifiSelectView.JumpToWifiSelect();
				UIController.GetInstance().OpenWifiConnectView();
			}, delegate() {
			});
			return;
		}
		CloseAll();			
		mPreviewToggle.isOn = true;
		mPreviewView.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Unlike the other two views, this one has no download or offline check.
	/// </summary>
	public void OpenGalleryView()
	{
		if (mGalleryView.gameObject.activeSelf)
		{
			mGalleryToggle.isOn = true;
			return;
		}

		// Refused while the preview is recording or in a counted capture.
		if (mPreviewView.CheckIsRecordingOrCountCapture())
		{
			return;
		}		
		
		CloseAll();		
		mGalleryToggle.isOn = true;
		mGalleryView.gameObject.SetActive(true);
	}
	
	public void OpenSettingView()
	{
		if (mSettingView.gameObject.activeSelf)
		{
			mSettingToggle.isOn = true;
			return;
		}
		
		if (FileDevFragment.isDownLoad) {
			Toast.getInstance ().Show(StringRes.GetStringByName("file_download_no_opt"));
			return;
		}
		
		if (CCGlobal.isOffLineMode) {
			UIController.GetInstance().mMidDialog.Show(StringRes.GetStringByName("current_is_offline"), delegate () {
				UIController.GetInstance().mWifiSelectView.JumpToWifiSelect();
				UIController.GetInstance().OpenWifiConnectView();
			}, delegate() {
			});
			return;
		}
		
		// The recording check comes last, after the download and offline checks.
		if (mPreviewView.CheckIsRecordingOrCountCapture())
		{
			return;
		}		
		
		CloseAll();		
		mSettingToggle.isOn = true;
		mSettingView.gameObject.SetActive(true);
	}
	
	public void handleUNToolCallback(IOCtrlReturnMsg rtnMsg) { 
		// Messages of type IOTYPE_NULL are dropped here.
		if (rtnMsg.getIOCTRLType() != IOTYPE.IOTYPE_NULL ) {
			if (rtnMsg.getIOCTRLType() != (IOTYPE) UNTool.RESP_DEINIT_SUCCESS) { //因为UNTool会发出一个DEINIT消息，所以不是该command类型可以更新UI
				RefreshUICallBack(rtnMsg);
			}
		}
	}

	/// <summary>
	/// Every assigned view gets the same message, whether or not it is active.
	/// </summary>
	private void RefreshUICallBack(IOCtrlReturnMsg rtnMsg) {
		if (null != mPreviewView)
		{		
			mPreviewView.refreshUI(rtnMsg);
		}
		if (null != mGalleryView)
		{
			mGalleryView.refreshUI(rtnMsg);
		}
		if (null != mSettingView)
		{
			mSettingView.refreshUI(rtnMsg);
		}
	}
	
	public void OnWindowsSizeChanged()
	{
		// The switch bar shows only in portrait; at 1080x1920 it is shown, at 1920x1080 hidden.
		mSwitchBar.SetActive(Screen.height > Screen.width);
		mPreviewView.OnWindowsSizeChanged();
	}	
}
