/*
 * Edits the device's video-recording option (normal, loop duration or slow delay time) with one
 * slider for the chosen option's value. cmdTag tracks which setting the slider edits. The set*View
 * methods set it, choose the slider's range and sprite, and load the stored value from
 * CCGlobal.device. Releasing the slider stores the value on the device and forwards it to the
 * parent PreviewView set through SetParent. Choosing normal zeroes both settings at once.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class OptRecordFragment : MonoBehaviour
{

	
	public Toggle mToggleNormal;                                             
	public Toggle mToggleLoop;
    public Toggle mToggleSlow;

	public Slider mSliderRecode;
	public Image mImageSliderBack;

	public Sprite drawable_duration;
    public Sprite drawable_duration_lan;
    public Sprite drawable_delay_tm;
    public Sprite drawable_delay_tm_lan;


	private PreviewView mParent;

	private IOTYPE cmdTag = IOTYPE.IOTYPE_NULL;

	public void SetParent(PreviewView parent)
	{
		mParent = parent;
	}

	void Awake()
	{
		mSliderRecode.gameObject.SetActive(false);
	}

	void OnEnable()
	{
		if (mParent)
		{
			// Passes page 0 to the parent, where the capture fragment passes 1.
			mParent.refreshPagesView(0);
			refreshViews();
		}
	}

	public void OnClickToggleNormal()
	{
        Debug.Log("OnClickToggleNormal");
        setNormalRecordView();
        // Normal is sent at once; loop and slow only show the slider until it is released.
        sendNormalRecordOption(); 
	}

	public void OnClickToggleLoop()
	{
        Debug.Log("OnClickToggleLoop");
        setDurationView();
	}

    public void OnClickToggleSlow()//延时
    {
        Debug.Log("OnClickToggleSlow");
        setDelayTmView();
    }

    void sendNormalRecordOption()
    {
        // Both duration and delay time are zeroed and sent, so the device ends with neither option
        // active.
        IOTYPE tag = IOTYPE.NAT_CMD_SET_RECORDER_DURATION;
        CCGlobal.device.setRecord_duration(0);
        mParent.handleSeekBarCallBack(tag, 0);
        tag = IOTYPE.NAT_CMD_SET_RECORDER_DELAY_TIME;
        CCGlobal.device.setRecord_delay_tm(0);
        mParent.handleSeekBarCallBack(tag, 0);
        mSliderRecode.value = 0;
    }

    void setNormalRecordView()
    {
        cmdTag = IOTYPE.IOTYPE_NULL;
        mSliderRecode.gameObject.SetActive(false);
    }

    void setDurationView()
    {
        cmdTag = IOTYPE.NAT_CMD_SET_RECORDER_DURATION;
        mSliderRecode.gameObject.SetActive(true);
        mImageSliderBack.sprite = Screen.height > Screen.width ? drawable_duration : drawable_duration_lan;
        // Persistent listener 0 is off while the range and value are loaded, so loading is not
        // reported as a change; it is set back to RuntimeOnly afterwards.
        mSliderRecode.onValueChanged.SetPersistentListenerState(0, UnityEventCallState.Off);
        // The duration slider spans 0 to 3; the delay-time slider spans 0 to 6.
        mSliderRecode.maxValue = 3;
        mSliderRecode.value = CCGlobal.device.getRecord_duration();
        mSliderRecode.onValueChanged.SetPersistentListenerState(0, UnityEventCallState.RuntimeOnly);
    }

    void setDelayTmView()
    {
        cmdTag = IOTYPE.NAT_CMD_SET_RECORDER_DELAY_TIME;
        mSliderRecode.gameObject.SetActive(true);
        mImageSliderBack.sprite = Screen.height > Screen.width ? drawable_delay_tm : drawable_delay_tm_lan;
        mSliderRecode.onValueChanged.SetPersistentListenerState(0, UnityEventCallState.Off);
        mSliderRecode.maxValue = 6;
        mSliderRecode.value = CCGlobal.device.getRecord_delay_tm();
        mSliderRecode.onValueChanged.SetPersistentListenerState(0, UnityEventCallState.RuntimeOnly);
    }

    public void OnStopTrackingTouch(float v)
    {
        // Fractional slider values are truncated, so 2.6 becomes 2.
        int duration = (int)v;
        Debug.Log("OnStopTrackingTouch" + v);
        // Both values are reset before the matching one is set, so this call never leaves both
        // non-zero; for example, a delay-time slider at 4 stores delay 4 and duration 0.
        CCGlobal.device.setRecord_duration(0);
        CCGlobal.device.setRecord_delay_tm(0);
        switch (cmdTag)
        {
            case IOTYPE.NAT_CMD_SET_RECORDER_DURATION:
                CCGlobal.device.setRecord_duration(duration);
                break;
            case IOTYPE.NAT_CMD_SET_RECORDER_DELAY_TIME:
                CCGlobal.device.setRecord_delay_tm(duration);
                break;
        }
        // With cmdTag IOTYPE_NULL (the normal view), the device values are still zeroed but
        // nothing is sent.
        if (cmdTag != IOTYPE.IOTYPE_NULL && null != mParent) {
            mParent.handleSeekBarCallBack(cmdTag, duration);
        }
    }

    public void refreshViews()
    {
        // With CCGlobal.device null, the toggles and slider are left as they are.
        if (CCGlobal.device != null)
        {
            int devDuration = CCGlobal.device.getRecord_duration();

            int devSlow = CCGlobal.device.getRecord_delay_tm();

            // While the fragment is visible, a toggle that is already on also selects its mode, so
            // the user's choice survives a refresh; while hidden, only the stored device values
            // decide. Delay time wins over duration in both cases.
            if (gameObject.activeInHierarchy)
            {
                if (devSlow > 0 || mToggleSlow.isOn)
                {
                    mToggleNormal.isOn = false;
                    mToggleLoop.isOn = false;
                    mToggleSlow.isOn = true;
                    setDelayTmView();
                }
                else if (devDuration > 0 || mToggleLoop.isOn)
                {
                    mToggleNormal.isOn = false;
                    mToggleLoop.isOn = true;
                    mToggleSlow.isOn = false;
                    setDurationView();
                }

                else
                {
                    mToggleNormal.isOn = true;
                    setNormalRecordView();
                }
            }
            else
            {
                if (devSlow > 0)
                {
                    mToggleNormal.isOn = false;
                    mToggleLoop.isOn = false;
                    mToggleSlow.isOn = true;
                    setDelayTmView();
                }
                else if (devDuration > 0)
                {
                    mToggleNormal.isOn = false;
                    mToggleLoop.isOn = true;
                    mToggleSlow.isOn = false;
                    setDurationView();
                }
                else
                {
                    mToggleNormal.isOn = true;
                    setNormalRecordView();
                }
            }
        }
    }
}
