/*
 * Drives a camera device's live preview screen. It starts and stops the device video stream as the
 * view is enabled, disabled or loses app focus, and shows a waiting overlay by polling a native
 * stream-state integer every frame. Button handlers for record, capture and slow-motion toggle
 * state in CCGlobal.device and send IO-control commands. Device responses come back through
 * refreshUI, which updates the buttons, the counters and the static flags (isRecording,
 * isSlowRecording, isCountCapture and others). Other code reads those flags to block new actions
 * while one is running. Capture countdowns and the recording clock run on Invoke timers that
 * re-schedule themselves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


/// <summary>
/// Three pages sit under the portrait layout: index 0 is record (por_one), 1 is capture (por_two)
/// and 2 is slow record (por_three). currentIndex, setPorViewPager and refreshMiddleTipsView all
/// use this same numbering.
/// </summary>
public class PreviewView : MonoBehaviour
{
	/// <summary>
	/// Minimum remaining card space for a photo. checkDevStorageEnougth compares it with
	/// device.getRemain() and needs remain to be strictly greater.
	/// </summary>
	private const int DEV_LIMIT_SIZE = 103;
	/// <summary>
	/// Minimum remaining card space for recording and slow recording, in the same units as
	/// getRemain(). A remain of 500 passes the photo check but fails this one.
	/// </summary>
	private const int DEV_RECORD_LIMIT_SIZE = 1024;
	public GameObject mPortraitObj;
	public GameObject mLandscapeObj;
	/// <summary>
	/// Indexed 0 for portrait and 1 for landscape by OnWindowsSizeChanged, so it needs at least two
	/// entries. The same holds for mModeStatePanelRoot.
	/// </summary>
	public Transform[] mPreviewRootTrans;
	public Transform mPreviewTrans;
	public GameObject mWaitingObj;
	public Text video_por_middle_tips;
	public Text tv_counter;
	public Transform[] mModeStatePanelRoot;
	public CanvasGroup mModeStatePanelCanvasGroup;
	/// <summary>
	/// Element 0 and element 1 are always updated together with the same sprite, one for each
	/// layout. The same holds for btnPorRecord and btnPorSlowGraphy.
	/// </summary>
	public Button[] btnPorCapture;
	public Button[] btnPorRecord;
	public Button[] btnPorSlowGraphy;
	public GameObject mSwitchPoint;
	public GameObject video_record_counter_tips_bg;
	//mode_state_panel
	public Text tv_video_counter;
	//por
	public OptRecordFragment por_one;
	public OptCaptureFragment por_two;
	public OptSlowRecordFragment por_three;

	public int currentIndex = 0;
	//lan
	public LandscapePanel mLandscapePanel;

	public Text[] mRecordModeText;
	public Text[] mCaptureModeText;
	/// <summary>
	/// These flags are static, so all instances and outside classes share them. They describe the
	/// capture countdown that refreshTakePhoto and handleRefreshCounterTxt drive.
	/// </summary>
	public static bool isTimeCapture;
	public static bool isAutoCapture;
	/// <summary>
	/// True for a timed capture that fires once. False for auto capture, which restarts its
	/// countdown after each shot.
	/// </summary>
	bool isCountOnce = false;
	public static bool isCountCapture = false;//是否正在倒数拍照 获取动作拍照的图片
	public static bool isLostVideoPackage = false;
	public static bool isCapturenotion = false;
	/// <summary>
	/// Pointer to a native int that holds a VideoStreamState value. It is read with
	/// Marshal.ReadInt32 every frame and whenever startVideoAnim runs.
	/// </summary>
	private IntPtr mVideoStreamState;

	void Awake()
	{
		// Fetched in Awake so the pointer exists before OnEnable and Update first read it.
		mVideoStreamState = UNJni.UnityGetVideoStreamState();
	}

	void Start()
	{
		por_one.SetParent(this);
		por_two.SetParent(this);
		por_three.SetParent(this);

		// Splits the localized string on ';' and fills only as many labels as both arrays allow,
		// so a short list leaves the extra labels unchanged.
		string[] records = StringRes.GetStringByName("opt_record_strings").Split(';');
		for (int i = 0; i < mRecordModeText.Length && i < records.Length; i++)
		{
			mRecordModeText[i].text = records[i];
		}
		string[] captures = StringRes.GetStringByName("opt_capture_strings").Split(';');
		for (int i = 0; i < mCaptureModeText.Length && i < captures.Length; i++)
		{
			mCaptureModeText[i].text = captures[i];
		}

		// Always opens on the record page, whatever currentIndex holds.
		setPorViewPager(0);
		UIController.GetInstance().CheckDevice();
	}

	void Update()
	{
		// Polled every frame. The overlay is hidden only once the stream reports started and
		// SetMaterial has finished its 0.5 s wait (isPrepared). It is shown again whenever the
		// stream reports stopped.
		VideoStreamState state = (VideoStreamState)Marshal.ReadInt32(mVideoStreamState);
		if (state == VideoStreamState.VSS_STARTED && mWaitingObj.activeSelf && isPrepared)
		{
			stopVideoAnim();
		}
		else if (state == VideoStreamState.VSS_STOP && !mWaitingObj.activeSelf)
		{
			startVideoAnim();
		}
	}

	public void OnWindowsSizeChanged()
	{
		int index = 0;
		// Portrait means height is strictly greater than width, so a square screen counts as
		// landscape (index 1).
		mPortraitObj.SetActive(Screen.height > Screen.width);
		index = Screen.height > Screen.width ? 0 : 1;
		mLandscapeObj.SetActive(!mPortraitObj.activeSelf);
		// worldPositionStays false keeps the local layout, so the panel and preview fit the new
		// parent's space.
		mModeStatePanelCanvasGroup.transform.SetParent(mModeStatePanelRoot[index], false);
		mPreviewTrans.SetParent(mPreviewRootTrans[index], false);
	}

	void OnEnable()
	{
		// Playback starts only while the view is enabled; OnDisable stops it again.
		Screen.orientation = ScreenOrientation.AutoRotation;
		startVideoStream();
		// One-eye panorama mode is swapped for the plain mode on entry; other modes are left as
		// they are.
		if (UIController.GetInstance().mThreeDView.mShowModeType == ThreeDView.ShowModeType.SMT_ONE_EYE_PANO)
		{
			UIController.GetInstance().mThreeDView.mShowModeType = ThreeDView.ShowModeType.SMT_ONED;
		}
		StartCoroutine(SetMaterial());
	}
	
	/// <summary>
	/// Coroutine started from OnEnable. It holds isPrepared false for 0.5 s so Update cannot hide
	/// the waiting overlay on the first frames. It then opens the 3D view in preview mode, passing
	/// whether the capture page is current.
	/// </summary>
	IEnumerator SetMaterial()
	{
		isPrepared = false;
		startVideoAnim();
		yield return new WaitForSeconds(0.5f);
		// wait decode 3 video frame
		isPrepared = true;

		UIController.GetInstance().mThreeDView.Open(ThreeDView.ThreeDType.TDT_PREVIEW, currentIndex == 1);
		yield return null;
	}

	void OnDisable()
	{
		// The null check matters because during shutdown the 3D view may already be destroyed when
		// OnDisable runs.
		if (UIController.GetInstance().mThreeDView)
		{
			UIController.GetInstance().mThreeDView.Close();
		}
		stopVideoStream();
	}

	void OnApplicationFocus(bool focus)
	{
		Debug.Log("OnApplicationFocus");
		// Focus-driven stream control applies only on mobile platforms. In the editor or on
		// desktop the stream keeps running when focus is lost.
		if (Application.isMobilePlatform)
		{
			if (focus)
			{
				startVideoStream();
			}
			else
			{
				stopVideoStream();
			}
		}
	}
	public void refreshUI(IOCtrlReturnMsg rtnMsg)
	{
		handleRefreshUI(rtnMsg);
	}

	public void refreshPagesView(int index)
	{
		Debug.Log("refreshPagesView index = " + index);
		// Clears every page-indicator toggle and then turns on the child at index, so exactly one
		// stays on. This requires mSwitchPoint to have a child at that index with a Toggle.
		Toggle[] toggles = mSwitchPoint.GetComponentsInChildren<Toggle>();
		foreach (Toggle toggle in toggles)
		{
			toggle.isOn = false;
		}
		mSwitchPoint.transform.GetChild(index).GetComponent<Toggle>().isOn = true;
		currentIndex = index;
		refreshMiddleTipsView(index);
	}

	/********************all view methods .*****************************/
	void handleRefreshUI(IOCtrlReturnMsg rtnMsg)
	{
		// Device search results are matched on the raw int before the switch and leave for the
		// Wi-Fi connect view without further handling.
		if (Events.VIDEO_SEARCH_DEVICE == (int)rtnMsg.getIOCTRLType())
		{
			Debug.Log("search twice more");
			UIController.GetInstance().OpenWifiConnectView();
			return;
		}
		IOTYPE ctrlEvent = rtnMsg.getIOCTRLType();
		int result = -1;
		switch (ctrlEvent)
		{
		case IOTYPE.NAT_CMD_RECORD_ON_OFF_RESP:
			UNIOCtrlDefs.AW_cdr_cmd_resp respMsg = new UNIOCtrlDefs.AW_cdr_cmd_resp(rtnMsg.getData());
			result = respMsg.value;
			Debug.Log("NAT_CMD_RECORD_ON_OFF_RESP -- result = " + result);
			// A value of 0 means the device accepted the command. Any other value forces the local
			// switch back to 0 so the buttons show "not recording".
			if (result == 0)
			{
				refreshRecordSwitch();
				if (CCGlobal.device.getRecord_switch() == 1)
				{
					Debug.Log("NAT_CMD_RECORD_ON_OFF_RESP  -- is recording!");
					// Starts the on-screen recording clock only after the device confirms, not
					// when the button is pressed.
					startCountingVideo();
				}
				else
				{
					Debug.Log("NAT_CMD_RECORD_ON_OFF_RESP  -- is closing recording!");
					stopCoutingVideo();	
					//隐藏截图View
					getShotCutView();
					//默认获取一次tf卡的容量
					handleSendIOCtrlCmdToDevs(IOTYPE.NAT_CMD_CHECK_TF_CARD, 1);
				}
			}
			else
			{
				CCGlobal.device.setRecord_switch(0);
				refreshRecordSwitch();
				Toast.getInstance().Show(StringRes.GetStringByName("record_error_check_tfcard"));
			}
			break;
		// The device stopped recording on a full card. Flipping the local switch and sending it
		// makes the device and the UI agree again, then the view returns to the record page.
		case IOTYPE.NAT_CMD_RECORD_TO_FULL_DISK:
			Toast.getInstance().Show(StringRes.GetStringByName("record_tfcard_full"));
			CCGlobal.device.setRecord_switch(CCGlobal.getOppValue(CCGlobal.device.getRecord_switch()));
			setRecordSwitch(CCGlobal.device.getRecord_switch());
			refreshRecordSwitch();
			setPorViewPager(0);
			break;
		//capture -- IOTYPE.NAT_CMD_TAKE_PHOTO_RESP
		case IOTYPE.NAT_CMD_TAKE_PHOTO_RESP:
			respMsg = new UNIOCtrlDefs.AW_cdr_cmd_resp(rtnMsg.getData());
			result = respMsg.value;
			Debug.Log(" ------------- ONCLICK POR CAPTURE RESP-------------");
			// Only ordinary captures (motion capture setting 0) go through refreshTakePhoto.
			// Motion captures just refresh card capacity, and their loading dialog closes on
			// NAT_CMD_MOTION_TAKE_PHOTO_FINISH.
			if (result == 0 && CCGlobal.device.getCapture_notion() == 0)
			{
				// The loading dialog is shown only for a single-shot photo. If a countdown was
				// running before the response or started because of it, the dialog is skipped.
				bool wasCountCapture = isCountCapture;
				refreshTakePhoto();
				if (isCountCapture == false && wasCountCapture == false)
				{
					showCommonCapLoadingDialog();
				}
			}
			else if (result == 0 && CCGlobal.device.getCapture_notion() != 0)
			{
				handleSendIOCtrlCmdToDevs(IOTYPE.NAT_CMD_CHECK_TF_CARD, 1);
			}
			else
			{
				Toast.getInstance().Show(StringRes.GetStringByName("capture_error_check_tfcard"));
			}
			break;
		//set record and capture opts 
		case IOTYPE.NAT_CMD_SET_RECORDER_QUALITY_RESP:
			refreshMiddleTipsView(currentIndex);
			break;
		// Slow-record size affects both the middle tips text and the slow record page, so both are
		// refreshed.
		case IOTYPE.NAT_CMD_SLOW_RECORD_VEDIO_SIZE_RESP:
			refreshMiddleTipsView(currentIndex);
			refreshSlowRecordFragmentsView();
			break;
		case IOTYPE.NAT_CMD_SET_PHOTO_QUALITY_RESP:
			refreshMiddleTipsView(currentIndex);
			break;
		//other 
		case IOTYPE.NAT_CMD_SET_SLOW_GRAPHY_RESP:
			respMsg = new UNIOCtrlDefs.AW_cdr_cmd_resp(rtnMsg.getData());
			result = respMsg.value;
			Debug.Log("NAT_CMD_SET_SLOW_GRAPHY_RESP -- result = " + result);
			if (result == 0)
			{
				refreshSlowGraphy();
				if (CCGlobal.device.getSlowgraphy() == 1)
				{
					//记录时间到MiddleTips
					startCountingVideo();
				}
				else
				{
					//隐藏截图View or DIsmiss Process dialog
					getShotCutView();
					// Mirrors the record response: a confirmed start begins the clock, a confirmed
					// stop clears it and re-queries card capacity.
					stopCoutingVideo();
					//默认获取一次tf卡的容量
					handleSendIOCtrlCmdToDevs(IOTYPE.NAT_CMD_CHECK_TF_CARD, 1);
				}
			}
			else
			{
				CCGlobal.device.setSlowgraphy(0);
				refreshSlowGraphy();
				Toast.getInstance().Show(StringRes.GetStringByName("slow_record_error_check_tfcard"));
			}
			break;
		// host opt call back
		case IOTYPE.NAT_CMD_GET_CONFIG_RESP:
			// Loads the full device configuration, which rebuilds all local settings and pages.
			UNIOCtrlDefs.AW_cdr_net_config configMsg = new UNIOCtrlDefs.AW_cdr_net_config(rtnMsg.getData());
			respGetAllConfig(configMsg);
			break;
		case IOTYPE.NAT_CMD_SET_RECORDER_DELAY_TIME_RESP:
			refreshRecordFragmentsView();
			break;
		case IOTYPE.NAT_CMD_SET_RECORDER_DURATION_RESP:
			refreshRecordFragmentsView();
			break;
		case IOTYPE.NAT_CMD_AUTO_TIME_TAKE_PHOTO_RESP:
			refreshCaptureFragmentsView();
			break;
		case IOTYPE.NAT_CMD_TIME_TAKE_PHOTO_RESP:
			refreshCaptureFragmentsView();
			break;
		//tfcard
		case IOTYPE.NAT_CMD_REMOVE_TF_CARD:
			// Card removal cancels every running recording, capture countdown and slow recording.
			cancelAllOpts();
			break;
		case IOTYPE.NAT_CMD_NOTION_TAKE_PHOTO_RESP:
			refreshCaptureFragmentsView();
			break;
		case IOTYPE.NAT_CMD_INSERT_TF_CARD:
			break;
		case IOTYPE.NAT_CMD_CHECK_TF_CARD_RESP:
			// Stores the capacity figures that the storage checks and showLimitStorageTips read
			// before the next record or capture.
			UNIOCtrlDefs.AW_cdr_tf_capacity tfResp = new UNIOCtrlDefs.AW_cdr_tf_capacity(rtnMsg.getData());
			CCGlobal.device.setRemain(tfResp.remain);
			CCGlobal.device.setTotal(tfResp.total);
			break;
		case IOTYPE.AW_IOTYPE_USER_IPCAM_LOSTVIDEOPACK_RESP:
			// Only sets the static flag here; nothing in this view reads it.
			isLostVideoPackage = true;
			break;
		case IOTYPE.NAT_CMD_MOTION_TAKE_PHOTO_FINISH:
			dismissMotionCapLoadingDialog();
			break;
		default:
			break;
		}
	}

	void handleSendIOCtrlMsgToDevs(IOCtrlMessage msg)
	{
		// A null message is logged and dropped, not sent.
		if (msg == null)
		{
			Debug.LogError("sendIOCtrlMsgToDevs() error msg == null");
			return;
		}
		UNTool.getInstance().sendIOCtrlMsg(msg);
	}

	void startVideoAnim()
	{
		// Reads the same native state as Update. If the stream is already running the overlay
		// stays hidden, which avoids a flash on re-enable.
		VideoStreamState state = (VideoStreamState)Marshal.ReadInt32(mVideoStreamState);
		
		if (state == VideoStreamState.VSS_STARTED)
		{
			return;
		}
		mWaitingObj.SetActive(true);
	}

	void stopVideoAnim()
	{
		mWaitingObj.SetActive(false);
	}

	/// <summary>
	/// The explicit int values must match what the native side writes to mVideoStreamState.
	/// </summary>
	public enum VideoStreamState : int
	{
		VSS_STOP = 0,
		VSS_STARTING = 1,
		VSS_STARTED = 2,
		VSS_STOPING = 3,
	}

	void startVideoStream()
	{
		// With no device selected, both stream calls log and do nothing.
		if (CCGlobal.device == null)
		{
			Debug.Log("startVideoStream device == null");
			return;
		}
		UNTool.getInstance().sendStartVideoStream(CCGlobal.device.getSid());
	}

	public void stopVideoStream()
	{
		Debug.Log("stopVideoStream()");
		if (CCGlobal.device == null)
		{
			Debug.Log("stopVideoStream CCGlobal.device == null!");
			return;
		}
		UNTool.getInstance().sendStopVideoStream(CCGlobal.device.getSid());
	}


	void refreshSlowGraphy()
	{
		Debug.Log("refreshSlowGraphy()");
		// The button sprite, the static isSlowRecording flag and the settings panel lock all
		// follow the device's slow-graphy value. Any value other than 0 counts as active.
		if (CCGlobal.device.getSlowgraphy() == 0)
		{
			btnPorSlowGraphy[0].image.sprite = btnPorSlowGraphy[0].spriteState.disabledSprite;
			btnPorSlowGraphy[1].image.sprite = btnPorSlowGraphy[1].spriteState.disabledSprite;
			isSlowRecording = false;
			showPorOptSettingView();
		}
		else
		{
			btnPorSlowGraphy[0].image.sprite = btnPorSlowGraphy[0].spriteState.pressedSprite;
			btnPorSlowGraphy[1].image.sprite = btnPorSlowGraphy[1].spriteState.pressedSprite;
			isSlowRecording = true;
			hidePorOptSettingView();
		}
	}

	/// <summary>
	/// tag is a page index. The current device setting selects an entry in the matching localized
	/// array. For a null device or an unknown tag the label is set to an empty string.
	/// </summary>
	void refreshMiddleTipsView(int tag)
	{
		string tips = string.Empty;
		int index = 0;
		if (CCGlobal.device != null)
		{
			switch (tag)
			{
			case 0:
				index = CCGlobal.device.getRecord_quality();
				tips = StringRes.GetArrayByName("record_quality")[index];
				break;
			case 1:
				index = CCGlobal.device.getPhoto_quality();
				tips = StringRes.GetArrayByName("photo_resolutions")[index];
				break;
			case 2:
				index = CCGlobal.device.getSlow_record_video_size();
				tips = StringRes.GetArrayByName("slow_record_video_sizes")[index];
				break;
			default:
				break;
			}
		}
		video_por_middle_tips.text = tips;
	}

	/// <summary>
	/// Exactly one page is active for index 0–2. Any other index hides all three.
	/// </summary>
	private void setPorViewPager(int index)
	{
		por_one.gameObject.SetActive(index == 0);
		por_two.gameObject.SetActive(index == 1);
		por_three.gameObject.SetActive(index == 2);
	}

	public static bool isRecording;
	public static bool isSlowRecording;

	/************************* 所有OnClick监听方法 ****************************/
	/** 判断是否正在录像中 or 倒数拍照中 */
	public bool CheckIsRecordingOrCountCapture()
	{
		// An inactive view never blocks, so callers elsewhere get false while preview is hidden.
		if (!isActiveAndEnabled)
			return false;
		if (isSlowRecording || isCountCapture || isRecording)
		{
			showOptionsNotPermittedView();
			return true;
		}
		return false;
	}

	public void OnClickVideoPorRecord()
	{
		// If a recording is running, the check is skipped so this press can stop it. If another
		// operation is running, the press is refused with a toast.
		if (!isRecording && CheckIsRecordingOrCountCapture())
		{
			return;
		}
		UIController.GetInstance().mThreeDView.OnPreviewModeChange(false);
		// In portrait, the first press on a different page only switches to that page. In
		// landscape, the same press switches and also acts.
		if (currentIndex != 0)
		{
			setPorViewPager(0);
			if (Screen.height > Screen.width)
			{
				return;
			}
		}
		if (!checkDevRecordStorageEnougth())
		{
			//show storage limit dialog
			showLimitStorageTips();
			return;
		}
		// The switch is replaced with getOppValue of itself and then sent. The buttons update at
		// once, but the clock waits for the device response.
		CCGlobal.device.setRecord_switch(CCGlobal.getOppValue(CCGlobal.device.getRecord_switch()));
		setRecordSwitch(CCGlobal.device.getRecord_switch());
		if (CCGlobal.device.getRecord_switch() == 1)
		{
			UIController.GetInstance().mMidDialog.Show(StringRes.GetStringByName("record_setting_preper"), 4);
		}
		refreshRecordSwitch();
		setPorViewPager(0);

	}

	public void OnClickVideoPorCapture()
	{
		// While a countdown runs, pressing capture is allowed through so the response can stop or
		// restart it in refreshTakePhoto.
		if (!isCountCapture && CheckIsRecordingOrCountCapture())
		{
			return;
		}
		UIController.GetInstance().mThreeDView.OnPreviewModeChange(true);
		if (currentIndex != 1)
		{
			setPorViewPager(1);
			if (Screen.height > Screen.width)
			{
				return;
			}
		}
		if (!checkDevStorageEnougth())
		{
			//show storage limit dialog
			showLimitStorageTips();
			return;
		}
		// The take-photo command always carries 0. What happens next depends on the device's
		// response and on the capture-time and auto settings.
		CCGlobal.device.setTake_photo(0);
		setTakePhoto(CCGlobal.device.getTake_photo());
		if (CCGlobal.device.getCapture_notion() != 0)
		{
			showMotionCapLoadingDialog();
			playMotionCapSound();
		}
	}

	private void playMotionCapSound()
	{
		// Motion setting 1, 2 and 3 play 3, 5 and 10 shutter sounds. Any other value gives 0, so
		// the coroutine ends at once.
		int motion = CCGlobal.device.getCapture_notion();
		int playCount = 0;
		if (motion == 1)
		{
			playCount = 3;
		}
		else if (motion == 2)
		{
			playCount = 5;
		}
		else if (motion == 3)
		{
			playCount = 10;
		}
		StartCoroutine("playSound", playCount);
	}

	IEnumerator playSound(int playCount)
	{
		// Plays are spaced 0.4 s apart, so 10 plays take about 4 s.
		while (playCount > 0)
		{
			UIController.GetInstance().mThreeDView.PlayCaptureAudio();
			yield return new WaitForSeconds(0.4f);
			playCount--;
		}
		yield return null;
	}

	public void OnClickVideoPorSlowgraphy()
	{
		// Same flow as the record button. Here the button state is refreshed before the command is
		// sent, and unlike record the switch is not reverted until the device replies.
		if (!isSlowRecording && CheckIsRecordingOrCountCapture())
		{
			return;
		}
		UIController.GetInstance().mThreeDView.OnPreviewModeChange(false);
		if (currentIndex != 2)
		{
			setPorViewPager(2);
			if (Screen.height > Screen.width)
			{
				return;
			}
		}
		if (!checkDevRecordStorageEnougth())
		{
			//show storage limit dialog
			showLimitStorageTips();
			return;
		}
		CCGlobal.device.setSlowgraphy(CCGlobal.getOppValue(CCGlobal.device.getSlowgraphy()));
		refreshSlowGraphy();
		setSlowGraphy(CCGlobal.device.getSlowgraphy());
		setPorViewPager(2);
	}

	public void showOptionsNotPermittedView()
	{
		string tips = string.Empty;
		// Recording takes priority in the message. If no flag is set, an empty toast is shown.
		if (isRecording || isSlowRecording)
		{
			tips = StringRes.GetStringByName("recording_not_allow_doing_anything");
		}
		else if (isCountCapture)
		{
			tips = StringRes.GetStringByName("capturing_not_allow_doing_anything");
		}
		Toast.getInstance().Show(tips);
		return;
	}

	/*************************** 录像判断卡空间策略 *****************************/
	private bool isPrepared = false;
	private bool checkDevStorageEnougth()
	{
		bool isEnougth = false;
		// A total of 0 is treated as "no card", which matches showLimitStorageTips.
		if (CCGlobal.device.getTotal() == 0)
		{
			isEnougth = false;
		}
		else if (CCGlobal.device.getRemain() <= DEV_LIMIT_SIZE)
		{
			isEnougth = false;
		}
		else
		{
			isEnougth = true;
		}
		Debug.Log("checkDevStrongEncougth() isEnougth is == " + isEnougth + " Total=" + CCGlobal.device.getTotal() + " Remain=" + CCGlobal.device.getRemain());
		return isEnougth;
	}

	private bool checkDevRecordStorageEnougth()
	{
		bool isEnougth = false;
		// Same rule as the photo check but with the larger record limit.
		if (CCGlobal.device.getTotal() == 0)
		{
			isEnougth = false;
		}
		else if (CCGlobal.device.getRemain() <= DEV_RECORD_LIMIT_SIZE)
		{
			isEnougth = false;
		}
		else
		{
			isEnougth = true;
		}
		Debug.Log("checkDevStrongEncougth() isEnougth is == " + isEnougth + " Total=" + CCGlobal.device.getTotal() + " Remain=" + CCGlobal.device.getRemain());
		return isEnougth;
	}

	private void showLimitStorageTips()
	{
		string tips = string.Empty;
		if (CCGlobal.device.getTotal() == 0)
		{
			//无SD卡
			tips = StringRes.GetStringByName("file_dev_has_no_card");
		}
		else
		{
			//卡空间不足
			tips = StringRes.GetStringByName("dev_storage_limit");
		}
		Toast.getInstance().Show(tips);
	}

	/*************************** all Opt Setting methods .*****************************/
	private void setRecordSwitch(int record_switch)
	{
		if (record_switch == 1)
		{
			// When quality is 1, the quality setting is sent again through the settings view
			// before the record command. respGetAllConfig always stores quality 1.
			if (CCGlobal.device.getRecord_quality() == 1)
			{
				UIController.GetInstance().mMainView.mSettingView.handleDialogCallback(CCGlobal.device.getRecord_quality(), IOTYPE.NAT_CMD_SET_RECORDER_QUALITY);
				Debug.LogError("**** send setRecord_quality " + CCGlobal.device.getRecord_quality() + " record_switch " + record_switch);
			}
		}
		Debug.Log("setRecordSwitch(" + record_switch + ")");
		// The record command carries the switch value as a single packed int.
		IOCtrlMessage msg = new IOCtrlMessage(CCGlobal.device.getSid(), IOTYPE.NAT_CMD_RECORD_ON_OFF,
			UNIOCtrlDefs.AW_cdr_set_cmd.combindContent(record_switch), UNIOCtrlDefs.AW_cdr_set_cmd.getTotalSize());
		handleSendIOCtrlMsgToDevs(msg);
	}

	private void refreshRecordSwitch()
	{
		Debug.Log("refreshRecordSwitch()");
		// The button sprites, isRecording and the settings panel lock all follow the device record
		// switch.
		if (CCGlobal.device.getRecord_switch() == 0)
		{
			btnPorRecord[0].image.sprite = btnPorRecord[0].spriteState.disabledSprite;
			btnPorRecord[1].image.sprite = btnPorRecord[1].spriteState.disabledSprite;
			isRecording = false;
			showPorOptSettingView();
		}
		else
		{
			btnPorRecord[0].image.sprite = btnPorRecord[0].spriteState.pressedSprite;
			btnPorRecord[1].image.sprite = btnPorRecord[1].spriteState.pressedSprite;
			hidePorOptSettingView();
			isRecording = true;
		}
	}

	private void setTakePhoto(int take_photo)
	{
		Debug.Log("setTakePhoto(" + take_photo + ")");
		IOCtrlMessage msg = new IOCtrlMessage(CCGlobal.device.getSid(), IOTYPE.NAT_CMD_TAKE_PHOTO,
			UNIOCtrlDefs.AW_cdr_set_cmd.combindContent(take_photo), UNIOCtrlDefs.AW_cdr_set_cmd.getTotalSize());
		handleSendIOCtrlMsgToDevs(msg);
	}

	private void hidePorOptSettingView()
	{
		// Half transparency together with no interaction or raycasts locks the mode settings panel
		// while an operation runs.
		mModeStatePanelCanvasGroup.alpha = 0.5f;
		mModeStatePanelCanvasGroup.interactable = false;
		mModeStatePanelCanvasGroup.blocksRaycasts = false;
	}

	private void showPorOptSettingView()
	{
		mModeStatePanelCanvasGroup.alpha = 1f;
		mModeStatePanelCanvasGroup.interactable = true;
		mModeStatePanelCanvasGroup.blocksRaycasts = true;
	}

	/************************* all  device call back methods ******************************/
	private void respGetAllConfig(UNIOCtrlDefs.AW_cdr_net_config config)
	{
		Debug.Log("respGetAllConfig config = " + config.toString());
		// Record quality is set to 1 and the record switch to 0, whatever the config holds. The
		// other fields are copied straight from the config.
		CCGlobal.device.setRecord_quality(1);
		CCGlobal.device.setRecord_duration(config.record_duration);
		CCGlobal.device.setRecord_delay_tm(config.record_delayp);
		CCGlobal.device.setSlow_record_video_size(config.record_slowp);
		CCGlobal.device.setRecord_sound(config.record_sound);
		CCGlobal.device.setPhoto_quality(config.photo_quality);
		CCGlobal.device.setCapture_time(config.photo_timetakephotos);
		CCGlobal.device.setCapture_auto(config.photo_automatictakephotos);
		CCGlobal.device.setCapture_notion(config.photo_motiontakephotos);
		CCGlobal.device.setExposure(config.exposure);
		CCGlobal.device.setWhite_balance(config.white_balance);
		CCGlobal.device.setImage_rotation(config.image_rotation);
		CCGlobal.device.setLed_freq(config.led_freq);
		CCGlobal.device.setLed_on_off(config.led_on_off);
		CCGlobal.device.setScreen_sleep(config.screen_sleep);

		CCGlobal.device.setRecord_switch(0);
		CCGlobal.device.setSlowgraphy(config.slow_record_switch);

		CCGlobal.device.setLanguage(config.language);
		CCGlobal.device.setWatermark(config.watermark);
		CCGlobal.device.setDev_type(config.dev_type);

		// The firmware bytes are decoded as UTF-8 and trailing NULs are trimmed. The result is
		// then stored in the device and in the saved device file under its UID.
		string firmWare = System.Text.Encoding.UTF8.GetString(config.firmware_version).Trim(new char[] { '\0' });
		CCGlobal.device.setFirmware_version(firmWare);
		CCGlobal.modifyDevValueInFileByUID(CCGlobal.device.getUid(), "version", CCGlobal.device.getFirmware_version());
		
		// All pages and the record page tips are rebuilt from the new settings, then card capacity
		// is requested.
		refreshRecordSwitch();
		refreshCaptureFragmentsView();
		refreshSlowRecordFragmentsView();
		refreshRecordFragmentsView();
		refreshMiddleTipsView(0);
		handleSendIOCtrlCmdToDevs(IOTYPE.NAT_CMD_CHECK_TF_CARD, 1);
	}

	private void showConnectOverTmDialog()
	{
		UIController.GetInstance().mMidDialog.Show(StringRes.GetStringByName("device_connect_overtime"), new MidConfirmLoadingDialog.OK(delegate() { }));
	}

	private void refreshRecordFragmentsView()
	{
		por_one.refreshViews();
	}

	private void refreshSlowRecordFragmentsView()
	{
		por_three.refreshViews();
	}
	
	private void refreshCaptureFragmentsView()
	{
		por_two.refreshViews();
	}

	private void showMotionCapLoadingDialog()
	{
		UIController.GetInstance().mMidDialog.Show(StringRes.GetStringByName("motion_capture_loading"), 15);
	}

	private void showCommonCapLoadingDialog()
	{
		UIController.GetInstance().mMidDialog.Show(StringRes.GetStringByName("motion_capture_loading"), 2);
	}

	private void dismissMotionCapLoadingDialog()
	{
		UIController.GetInstance().mMidDialog.Close();
	}

	/**********************显示回调方法***********************/
	private void handleSendIOCtrlCmdToDevs(IOTYPE cmd, int value)
	{
		// Each simple command is sent with one int value in the shared set-command layout.
		IOCtrlMessage msg = new IOCtrlMessage(CCGlobal.device.getSid(), cmd,
			UNIOCtrlDefs.AW_cdr_set_cmd.combindContent(value), UNIOCtrlDefs.AW_cdr_set_cmd.getTotalSize());
		handleSendIOCtrlMsgToDevs(msg);
	}

	public void cancelAllOpts()
	{
		if (isRecording)
		{
			CCGlobal.device.setRecord_switch(0);
			refreshRecordSwitch();
			stopCoutingVideo();
		}
		// Closes the motion dialog and sends the net-record preview start whenever motion capture
		// is enabled, even if no capture is running.
		if (CCGlobal.device.getCapture_notion() != 0)
		{
			dismissMotionCapLoadingDialog();
			//发送开启networkRecord
			handleSendIOCtrlCmdToDevs(IOTYPE.NAT_CMD_START_NET_RECORD_PREVIEW, 1);
		}
		if (isCountCapture)
		{
			// Setting isAutoCapture makes refreshTakePhoto take its reset branch, which stops the
			// countdown and unlocks the panel.
			isTimeCapture = false;
			isAutoCapture = true;
			refreshTakePhoto();
		}
		if (isSlowRecording)
		{
			// The slow-graphy value is flipped locally only; no command is sent to the device.
			CCGlobal.device.setSlowgraphy(CCGlobal.getOppValue(CCGlobal.device.getSlowgraphy()));
			refreshSlowGraphy();
			stopCoutingVideo();
		}
	}

	public void handleSeekBarCallBack(IOTYPE cmdTag, int value)
	{
		handleSendIOCtrlCmdToDevs(cmdTag, value);
	}

	/**************************** 录像和拍照设置回调 *********************************/
	/** 拍照设置回调 */
	private void refreshTakePhoto()
	{
		Debug.Log("refreshTakePhoto()");
		int time = CCGlobal.device.getCapture_time();
		int auto = CCGlobal.device.getCapture_auto();
		// A countdown is already running, so this response cancels it or restarts it. With
		// isAutoCapture it stops fully and resets the counters. With isTimeCapture it starts the
		// same countdown again from the top.
		if (isCountCapture)
		{
			CancelInvoke("handleRefreshCounterTxt");
			if (isAutoCapture)
			{
				btnPorCapture[0].image.sprite = btnPorCapture[0].spriteState.disabledSprite;
				btnPorCapture[1].image.sprite = btnPorCapture[1].spriteState.disabledSprite;
				tv_counter.gameObject.SetActive(false);
				showPorOptSettingView();
				counter_tm = -1;
				counter_tm_max = -1;
				isCountCapture = false;
				isAutoCapture = false;
				return;
			}
			//并且timed为true
			if (isTimeCapture)
			{
				string tms = StringRes.GetArrayByName("capture_timings")[time];
				// The last character of the timing entry is dropped and the rest is parsed. An
				// entry of the form "10x" gives 10, and a non-numeric remainder throws.
				tms = tms.Substring(0, tms.Length - 1);
				counter_tm_max = int.Parse(tms);
				if (counter_tm_max != -1)
				{
					counter_tm = counter_tm_max;
					startCoutingCapture();
				}
				return;
			}
		}
		isCountOnce = true;
		counter_tm_max = -1;
		counter_tm = -1;
		// With both settings at 0 the photo was a single shot. That path plays the shutter sound
		// locally and refreshes capacity.
		if (time == 0 && auto == 0)
		{
			isCountCapture = false;
			getShotCutView();
			handleSendIOCtrlCmdToDevs(IOTYPE.NAT_CMD_CHECK_TF_CARD, 1);
			//拍照或者延时录像
			UIController.GetInstance().mThreeDView.PlayCaptureAudio();
		}
		else
		{
			isCountCapture = true;
			btnPorCapture[0].image.sprite = btnPorCapture[0].spriteState.pressedSprite;
			btnPorCapture[1].image.sprite = btnPorCapture[1].spriteState.pressedSprite;
			hidePorOptSettingView();
			// A timed capture takes priority over auto. Timed fires once (isCountOnce true); auto
			// repeats.
			if (time > 0)
			{
				isTimeCapture = true;
				string tms = StringRes.GetArrayByName("capture_timings")[time];
				tms = tms.Substring(0, tms.Length - 1);
				counter_tm_max = int.Parse(tms);
				isCountOnce = true;
			}
			else if (auto > 0)
			{
				isAutoCapture = true;
				string ams = StringRes.GetArrayByName("capture_autos")[auto];
				ams = ams.Substring(0, ams.Length - 1);
				counter_tm_max = int.Parse(ams);
				isCountOnce = false;
			}
			if (counter_tm_max != -1)
			{
				counter_tm = counter_tm_max;
				startCoutingCapture();
			}
		}
	}

	private int counter_tm_max = -1;
	private int counter_tm = -1;

	private void startCoutingCapture()
	{
		//start count
		Invoke("handleRefreshCounterTxt", 0.5f);
	}

	/// <summary>
	/// Shows counter_tm and then decrements it, so a value of 3 displays 3, 2, 1 and 0 at 0.5, 1.5,
	/// 2.5 and 3.5 s. The shot fires on the tick that shows 0.
	/// </summary>
	private void handleRefreshCounterTxt()
	{
		tv_counter.gameObject.SetActive(true);
		tv_counter.text = counter_tm.ToString();
		counter_tm--;
		if (counter_tm < 0)
		{
			Debug.Log("counter_tm <0  + isAutoCapture   " + isCountCapture);
			if (isAutoCapture || isCountCapture)
			{
				//发送sound
				IOCtrlMessage msg = new IOCtrlMessage(CCGlobal.device.getSid(), IOTYPE.NAT_CMD_TAKE_PIC_SOUND,
					UNIOCtrlDefs.AW_cdr_set_cmd.combindContent(1), UNIOCtrlDefs.AW_cdr_set_cmd.getTotalSize());
				handleSendIOCtrlMsgToDevs(msg);
				//拍完take photo 拍照声音
				UIController.GetInstance().mThreeDView.PlayCaptureAudio();
			}
			getShotCutView();
			tv_counter.gameObject.SetActive(false);
			//重置注解计数器
			if (isCountOnce)
			{
				isCapturenotion = false;
				isTimeCapture = false;
				isAutoCapture = true;
				refreshTakePhoto();
				//show commonly loading dialog
				showCommonCapLoadingDialog();
			}
			else
			{
				counter_tm = counter_tm_max;
				Invoke("handleRefreshCounterTxt", 1f);
			}
		}
		else
		{
			Invoke("handleRefreshCounterTxt", 1f);
		}
	}

	/** 录像设置回调 */
	private void startCountingVideo()
	{
		Debug.Log("startCountingVideo()");
		// The start time is taken locally, so the clock counts from when the device response
		// arrives.
		video_counter = System.DateTime.Now;
		video_record_counter_tips_bg.SetActive(true);
		Invoke("handleRefreshVideoCounterTxt", 1f);
	}
	
	private void stopCoutingVideo()
	{
		Debug.Log("stopCoutingVideo()");
		//隐藏路径 or 停止录像
		video_record_counter_tips_bg.SetActive(false);
		// Cancels the pending tick so the self-scheduling loop in handleRefreshVideoCounterTxt
		// stops.
		CancelInvoke("handleRefreshVideoCounterTxt");
		tv_video_counter.text = "00:00";
	}

	private System.DateTime video_counter;
	
	private string toTime(TimeSpan timeSpan)
	{
		// Total minutes are not capped at 59, so 75 min 5 s shows as "75:05".
		return string.Format("{0:D2}:{1:D2}", (int)timeSpan.TotalMinutes, timeSpan.Seconds);
	}
	
	/** 慢动作设置回调 */
	private void setSlowGraphy(int slow_graphy)
	{
		Debug.Log("setSlowGraphy(" + slow_graphy + ")");
		IOCtrlMessage msg = new IOCtrlMessage(CCGlobal.device.getSid(), IOTYPE.NAT_CMD_SET_SLOW_GRAPHY,
			UNIOCtrlDefs.AW_cdr_set_cmd.combindContent(slow_graphy), UNIOCtrlDefs.AW_cdr_set_cmd.getTotalSize());
		handleSendIOCtrlMsgToDevs(msg);
	}

	private void handleRefreshVideoCounterTxt()
	{
		tv_video_counter.text = toTime(System.DateTime.Now - video_counter);
		// The duration setting maps 1, 2 and 3 to 60, 180 and 300 s. Any other non-zero value is
		// used as seconds unchanged, and 0 turns off segmenting.
		int counter = CCGlobal.device.getRecord_duration();
		if (counter != 0)
		{
			//自动分段
			switch (counter)
			{
			case 1:
				counter = 60;
				break;
			case 2:
				counter = 180;
				break;
			case 3:
				counter = 300;
				break;
			default:
				break;
			}
			// When a segment length is reached the start time is reset, so the display returns to
			// 00:00 for the next segment.
			if ((System.DateTime.Now - video_counter).TotalSeconds >= counter)
			{
				//自动新建Record文件  restart counter
				video_counter = System.DateTime.Now;
			}
		}
		// Re-schedules itself every second until stopCoutingVideo cancels it.
		Invoke("handleRefreshVideoCounterTxt", 1f);

	}
	


	private void getShotCutView()
	{
	}

	/**
	 *调用横版的操作模式 
	 */
	public void OnClickVideoLanOptSettingButton()
	{
		// Landscape settings open only while no recording, slow recording or capture countdown is
		// running.
		if (CheckIsRecordingOrCountCapture())
		{
			return;
		}
		mLandscapePanel.showLanOptSettingView();
	}
}
