/*
 * Keeps a toggle group in step with the 3D view's show mode. OnEnable maps the current mode to a
 * toggle index, SetToggleOn turns on the matching child, and OnShowModeChange writes a picked mode
 * back to the view. Both paths then pass the gravity and camera-direction toggles to the view.
 */
using UnityEngine;
using UnityEngine.UI;
/* *
 * 竖屏功能设置界面控制器
 */
public class PortraitPanel : MonoBehaviour
{
    public ToggleGroup mToggleGroup;
    public Text mTitleText;
    public Toggle mGravityToggle;
    public Toggle mCamDevDirToggle;
    public UIToggleSingle uiToggleSingle;

    void OnEnable()
    {
        //切换panel后的视图模式如果是直播模式(two-way),模式需要切换成oned
        if (UIController.GetInstance().mThreeDView.mShowModeType == ThreeDView.ShowModeType.SMT_ONE_EYE_PANO)
        {
            UIController.GetInstance().mThreeDView.mShowModeType = ThreeDView.ShowModeType.SMT_ONED;
        }
        mTitleText.text = StringRes.GetStringByName("app_name");
        if (UIController.GetInstance().mThreeDView.mShowModeType >= ThreeDView.ShowModeType.SMT_SINGLE_Right)
        {
            // Modes from SMT_SINGLE_Right upward sit one toggle lower, so a mode of value n
            // selects toggle n-1.
            SetToggleOn((int)UIController.GetInstance().mThreeDView.mShowModeType -1);
        }
        else
        {
            SetToggleOn((int)UIController.GetInstance().mThreeDView.mShowModeType);
        }
        uiToggleSingle.SetUIToggle();
    }

    private void SetToggleOn(int i)
    {
        mToggleGroup.SetAllTogglesOff();
        Toggle[] toggles = mToggleGroup.GetComponentsInChildren<Toggle>();
        foreach(Toggle t in toggles)
        {
            t.isOn = false;
        }
        // The index is 1-based: i=1 turns on the first child, while 0 or a value past childCount
        // leaves every toggle off.
        if (i > 0 && i <= mToggleGroup.transform.childCount)
        {
            mToggleGroup.transform.GetChild(i - 1).
            GetComponent<Toggle>().isOn = true;
        }
        UIController.GetInstance().mThreeDView.SetGravityAndCamDirToggle(mGravityToggle, mCamDevDirToggle);
    }

    public void OnShowModeChange(int v)
    {
        // When toggleSinglecount is even, a SMT_SINGLE_Left choice becomes the next mode value.
        if(v == (int)ThreeDView.ShowModeType.SMT_SINGLE_Left && CCGlobal.toggleSinglecount %2 == 0)
        {
            v ++;
        }

        // A value of 0 is not applied as a mode; the toggles are reset to show the current mode
        // instead.
        if(v == 0)
        {
            SetToggleOn((int)UIController.GetInstance().mThreeDView.mShowModeType);
            return;
        }
        UIController.GetInstance().mThreeDView.mShowModeType = (ThreeDView.ShowModeType)v;
        UIController.GetInstance().mThreeDView.SetGravityAndCamDirToggle(mGravityToggle, mCamDevDirToggle);
    }
	
	public void OnClickInfoButton() {
       
        // The info view opens only when the preview is neither recording nor count-capturing.
        if (!UIController.GetInstance().mMainView.mPreviewView.CheckIsRecordingOrCountCapture())
        {
            UIController.GetInstance().OpenInfoView();
        }
        
	}
}
