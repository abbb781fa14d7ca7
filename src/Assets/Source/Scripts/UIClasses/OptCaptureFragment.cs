/*
 * Edits the device's photo-capture option (normal, timing, lapse or auto) with one slider for the
 * value of the chosen option. cmdTag records which option the slider edits. The set*View methods
 * set it, choose the slider's range and background, and load the stored value from
 * CCGlobal.device. When the user releases the slider, OnStopTrackingTouch stores the value on the
 * device and hands it to the parent PreviewView. The parent must be supplied through SetParent
 * before the fragment is enabled, or the refresh is skipped.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class OptCaptureFragment : MonoBehaviour
{
    public Toggle mToggleNormal;
    public Toggle mToggleTiming;                                             
    public Toggle mToggleLapse;
    public Toggle mToggleAuto;
    public Slider mSlider;
    public Image mImageSliderBack;

    public Sprite drawable_auto;
    public Sprite drawable_auto_lan;
    public Sprite drawable_timing;
    public Sprite drawable_timing_lan;
    public Sprite drawable_lapse;
    public Sprite drawable_lapse_lan;

    private PreviewView mParent;

    private IOTYPE cmdTag = IOTYPE.IOTYPE_NULL;

    public void SetParent(PreviewView parent)
    {
        mParent = parent;
    }

    void Awake()
    {
        mSlider.gameObject.SetActive(false);
    }

    void OnEnable()
    {
        // Unity's object test skips the refresh when the parent is missing or destroyed; page
        // number 1 is passed to refreshPagesView.
        if (mParent)
        {
            mParent.refreshPagesView(1);
            refreshViews();
        }
    }

    public void OnClickToggleNormal()
    {
        Debug.Log("OnClickToggleNormal");
        setNormalCaptureView();
        // Only the normal choice sends commands at once; the other toggles just show the slider
        // and wait for OnStopTrackingTouch.
        sendNormalCaptureOption();
    }

    public void OnClickToggleTiming()
    {
        Debug.Log("OnClickToggleTiming");
        setTimingView();
    }

    public void OnClickToggleLapse()
    {
        Debug.Log("OnClickToggleLapse");
        setLapseView();
    }

    public void OnClickToggleAuto()
    {
        Debug.Log("OnClickToggleAuto");
        setAutoView();
    }

    public void OnStopTrackingTouch(float v)
    {
        // The cast drops the fraction, so 3.8 becomes 3.
        int time = (int)v;
        Debug.Log("OnStopTrackingTouch" + v);
        // All three values are zeroed first, so at most one capture option is non-zero afterwards;
        // for example, timing with v = 2 leaves time 2, notion 0 and auto 0.
        CCGlobal.device.setCapture_time(0);
        CCGlobal.device.setCapture_notion(0);
        CCGlobal.device.setCapture_auto(0);
        switch (cmdTag)
        {
            case IOTYPE.NAT_CMD_TIME_TAKE_PHOTO:
                CCGlobal.device.setCapture_time(time);
                break;
            case IOTYPE.NAT_CMD_AUTO_TIME_TAKE_PHOTO:
                CCGlobal.device.setCapture_auto(time);
                break;
            case IOTYPE.NAT_CMD_NOTION_TAKE_PHOTO:
                CCGlobal.device.setCapture_notion(time);
                break;
        }
        // In normal mode cmdTag is IOTYPE_NULL, so the values are zeroed but nothing is sent to
        // the parent.
        if (cmdTag != IOTYPE.IOTYPE_NULL && null != mParent) {
            mParent.handleSeekBarCallBack(cmdTag, time);
        }
    }

    void setNormalCaptureView()
    {
        cmdTag = IOTYPE.IOTYPE_NULL;
        mSlider.gameObject.SetActive(false);
    }

    void sendNormalCaptureOption()
    {
        // Sends a zero for each of the three commands so that no timing, auto or lapse setting
        // stays active on the device side.
        IOTYPE tag = IOTYPE.NAT_CMD_TIME_TAKE_PHOTO;
        CCGlobal.device.setCapture_time(0);
        mParent.handleSeekBarCallBack(tag, 0);
        tag = IOTYPE.NAT_CMD_AUTO_TIME_TAKE_PHOTO;
        CCGlobal.device.setCapture_auto(0);
        mParent.handleSeekBarCallBack(tag, 0);
        tag = IOTYPE.NAT_CMD_NOTION_TAKE_PHOTO;
        CCGlobal.device.setCapture_notion(0);
        mParent.handleSeekBarCallBack(tag, 0);
        mSlider.value = 0;
    }

    void setAutoView()
    {
        cmdTag = IOTYPE.NAT_CMD_AUTO_TIME_TAKE_PHOTO;
        mSlider.gameObject.SetActive(true);
        // Portrait (height greater than width) uses the plain sprite, landscape the _lan one.
        mImageSliderBack.sprite = Screen.height > Screen.width ? drawable_auto : drawable_auto_lan;
        // Persistent listener 0 is muted while the range and value are loaded, so these
        // programmatic changes do not fire it; it is set back to RuntimeOnly afterwards.
        mSlider.onValueChanged.SetPersistentListenerState(0, UnityEventCallState.Off);
        // The auto slider spans 0 to 5; timing uses 4 and lapse uses 3.
        mSlider.maxValue = 5;
        mSlider.value = CCGlobal.device.getCapture_auto();
        mSlider.onValueChanged.SetPersistentListenerState(0, UnityEventCallState.RuntimeOnly);
    }

    void setTimingView()
    {
        cmdTag = IOTYPE.NAT_CMD_TIME_TAKE_PHOTO;
        mSlider.gameObject.SetActive(true);
        mImageSliderBack.sprite = Screen.height > Screen.width ? drawable_timing : drawable_timing_lan;
        mSlider.onValueChanged.SetPersistentListenerState(0, UnityEventCallState.Off);
        mSlider.maxValue = 4;
        mSlider.value = CCGlobal.device.getCapture_time();
        mSlider.onValueChanged.SetPersistentListenerState(0, UnityEventCallState.RuntimeOnly);
    }

    void setLapseView()
    {
        cmdTag = IOTYPE.NAT_CMD_NOTION_TAKE_PHOTO;
        mSlider.gameObject.SetActive(true);
        mImageSliderBack.sprite = Screen.height > Screen.width ? drawable_lapse : drawable_lapse_lan;
        mSlider.onValueChanged.SetPersistentListenerState(0, UnityEventCallState.Off);
        mSlider.maxValue = 3;
        mSlider.value = CCGlobal.device.getCapture_notion();
        mSlider.onValueChanged.SetPersistentListenerState(0, UnityEventCallState.RuntimeOnly);
    }

    public void refreshViews()
    {
        int devTime = CCGlobal.device.getCapture_time();
        int devAuto = CCGlobal.device.getCapture_auto();

        int devLapse = CCGlobal.device.getCapture_notion();
        // Priority runs timing, lapse, auto, then normal. A non-zero stored value or an already-on
        // toggle selects a mode, so with time 0 and lapse 2 the lapse view is shown.
        if (devTime > 0 || mToggleTiming.isOn)
        {
            mToggleNormal.isOn = false;
            mToggleTiming.isOn = true;
            mToggleLapse.isOn = false;
            mToggleAuto.isOn = false;
            setTimingView();
        }
        else if (devLapse > 0 || mToggleLapse.isOn)
        {
            mToggleNormal.isOn = false;
            mToggleTiming.isOn = false;
            mToggleLapse.isOn = true;
            mToggleAuto.isOn = false;
            setLapseView();
        }
        else if (devAuto > 0 || mToggleAuto.isOn)
        {
            mToggleNormal.isOn = false;
            mToggleTiming.isOn = false;
            mToggleLapse.isOn = false;
            mToggleAuto.isOn = true;
            setAutoView();
        }
        else
        {
            mToggleNormal.isOn = true;
            setNormalCaptureView();
        }
    }
}
