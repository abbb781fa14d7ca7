/*
 * Once SetParent supplies a PreviewView, enabling refreshes the parent's page 2, and the 1080
 * toggle stores size 0 on the device and forwards it to the parent.
 */
using UnityEngine;
/*
 * *
 * 定时录影辅助解释界面
 */
public class OptSlowRecordFragment : MonoBehaviour
{
    private PreviewView mParent;
    IOTYPE cmdTag = IOTYPE.NAT_CMD_SLOW_RECORD_VEDIO_SIZE;

    public void SetParent(PreviewView parent)
    {
        mParent = parent;
    }

    void OnEnable() {
        // Until SetParent runs, enabling and clicking do nothing.
        if (mParent)
        {
            mParent.refreshPagesView(2);
            refreshViews();
        }
      
    }

    public void OnClickToggle1080() {
        if (mParent) 
        {
            Debug.Log("OnClickToggle1080");
           CCGlobal.device.setSlow_record_video_size(0);
	       mParent.handleSeekBarCallBack(cmdTag, 0);
        }
    }

    public void refreshViews() {
    }

}
