/*
 * Runs the landscape overlay for the preview. It labels the mode toggles and keeps the show-mode
 * toggle group in step with ThreeDView.mShowModeType. A single tap outside the UI shows or hides
 * the button panel. Enabling the panel hides both sub-panels and re-syncs the toggles. Toggle and
 * button callbacks write the chosen mode back to ThreeDView through UIController and refresh its
 * gravity and camera-direction toggles.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LandscapePanel : MonoBehaviour {

    public GameObject mButtonPanelObj;

    public GameObject mStatePanelObj;

    public Toggle[] mSwitchToggles;

    public ToggleGroup mToggleGroup;

    public Toggle mGravityToggle;
    public Toggle mCamDevDirToggle;

    public GameObject mBackButtonObj;
    public UIToggleSingle uiToggleSingle;

    private Vector3 mMouseButtonDownPos;

    public void Awake()
    {
        mBackButtonObj.GetComponentInChildren<Text>().text = StringRes.GetStringByName("back");

        // Indexes 0, 1 and 2 must exist; every child Text of each gets the record, capture or
        // slow-photography label.
        Text[] texts = mSwitchToggles[0].GetComponentsInChildren<Text>();
        foreach (Text t in texts)
        {
            t.text = StringRes.GetStringByName("video_record");
        }
        texts = mSwitchToggles[1].GetComponentsInChildren<Text>();
        foreach (Text t in texts)
        {
            t.text = StringRes.GetStringByName("video_capture");
        }
        texts = mSwitchToggles[2].GetComponentsInChildren<Text>();
        foreach (Text t in texts)
        {
            t.text = StringRes.GetStringByName("video_slow_photography");
        }
    }

    void OnEnable()
    {
        // The one-eye pano mode is not kept in this view and falls back to SMT_ONED on enable.
        if (UIController.GetInstance().mThreeDView.mShowModeType == ThreeDView.ShowModeType.SMT_ONE_EYE_PANO)
        {
            UIController.GetInstance().mThreeDView.mShowModeType = ThreeDView.ShowModeType.SMT_ONED;
        }

        mButtonPanelObj.SetActive(false);
        mStatePanelObj.SetActive(false);

        UpdateSettingToggleGroup();

        uiToggleSingle.SetUIToggle();
    }

    public void UpdateSettingToggleGroup()
    {
        int index = UIController.GetInstance().mMainView.mPreviewView.currentIndex;
        // Selects the switch toggle that matches the preview page; an index past the array leaves
        // the switch toggles unchanged.
        if (index < mSwitchToggles.Length)
        {
            mSwitchToggles[index].isOn = true;
        }
        // Modes at or above SMT_SINGLE_Right are shifted down by one before a toggle is chosen;
        // for example, a mode with value 5 selects the toggle for 4.
        if (UIController.GetInstance().mThreeDView.mShowModeType >= ThreeDView.ShowModeType.SMT_SINGLE_Right)
        {
            SetToggleOn((int)UIController.GetInstance().mThreeDView.mShowModeType - 1);
        }
        else
        {
            SetToggleOn((int)UIController.GetInstance().mThreeDView.mShowModeType);
        }
    }

    void Update()
	{
        if (Input.GetMouseButtonDown(0) && 
            !EventSystem.current.IsPointerOverGameObject() &&
            !EventSystem.current.IsPointerOverGameObject(0))
        {
            mMouseButtonDownPos = Input.mousePosition;
        }
        else if (Input.GetMouseButtonUp(0))
		{
            // A second release within 0.25 s cancels the pending toggle, so a quick double tap
            // leaves the button panel as it was.
            if (IsInvoking("OpenUIObj"))
			{
                CancelInvoke("OpenUIObj");
			}
            else if (!EventSystem.current.IsPointerOverGameObject() &&
                (Input.mousePosition - mMouseButtonDownPos).sqrMagnitude < 100)
			{
                Invoke("OpenUIObj", 0.25f);
			}
            mMouseButtonDownPos = Vector3.zero;
		}	
	}

    void OpenUIObj()
    {
        if (mButtonPanelObj.activeSelf)
        {
            mButtonPanelObj.SetActive(false);
        }
        else
        {
            mButtonPanelObj.SetActive(true);
            transform.GetComponent<Animation>().Play();
        }
    }

    public void showLanOptSettingView()
    {
        mButtonPanelObj.SetActive(false);
        mStatePanelObj.SetActive(true);
        UpdateSettingToggleGroup();
    }

    void SetToggleOn(int i)
    {
        mToggleGroup.SetAllTogglesOff();
        foreach (Toggle toggle in mToggleGroup.GetComponentsInChildren<Toggle>())
        {
            toggle.isOn = false;
        }
        // i is 1-based: i = 3 turns on the third child of the group, while 0 or an out-of-range
        // value leaves every toggle off.
        if (i > 0 && i <= mToggleGroup.transform.childCount)
        {
            mToggleGroup.transform.GetChild(i - 1).GetComponent<Toggle>().isOn = true;
        }
        UIController.GetInstance().mThreeDView.SetGravityAndCamDirToggle(mGravityToggle, mCamDevDirToggle);

        // The back button appears only when toggle 9 is the one chosen.
        mBackButtonObj.SetActive(i == 9);
    }

    public void OnShowModeChange(int v)
    {
        // A request for SMT_SINGLE_Left moves to the next mode value when
        // CCGlobal.toggleSinglecount is even.
        if (v == (int)ThreeDView.ShowModeType.SMT_SINGLE_Left && CCGlobal.toggleSinglecount % 2 == 0)
        {
            v++;
        }

        // A value of 0 changes no mode; it only restores the toggles to match the current mode.
        if (v == 0)
        {
            SetToggleOn((int)UIController.GetInstance().mThreeDView.mShowModeType);
        }
        else
        {
            mBackButtonObj.SetActive(v == (int)ThreeDView.ShowModeType.SMT_VR);
            UIController.GetInstance().mThreeDView.mShowModeType = (ThreeDView.ShowModeType)v;
            UIController.GetInstance().mThreeDView.SetGravityAndCamDirToggle(mGravityToggle, mCamDevDirToggle);
        }
    }

    public void OnClickInfoButton()
    {
        if (!UIController.GetInstance().mMainView.mPreviewView.CheckIsRecordingOrCountCapture()) {
            UIController.GetInstance().OpenInfoView();
        }
    }

    public void OnClickBack()
    {
        // Re-selects the previous mode's toggle and then applies that mode, as if the user had
        // chosen it.
        SetToggleOn((int)UIController.GetInstance().mThreeDView.mLastShowModeType);
        OnShowModeChange((int)UIController.GetInstance().mThreeDView.mLastShowModeType);
    }
}
