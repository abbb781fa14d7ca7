using UnityEngine;

/**
 * The camera's settings page. Its controls hand their choice to handleDialogCallback, which keeps it on the device
 * and sends it to the camera.
 */
public class SettingView : MonoBehaviour {
    /** while true, UIController lets the camera's Wi-Fi go without a restart; no control of this app resets the camera */
    public static bool isFactoryReset = false;

    /** called once at start: the page keeps no data of its own, the camera's values come onto CCGlobal.device */
    public void initDatas() {
    }

    /** every message from the camera: the answers to this page's commands */
    public void refreshUI(IOCtrlReturnMsg rtnMsg) {
        if (rtnMsg.getIOCTRLType() == IOTYPE.NAT_CMD_SET_RECORDER_QUALITY_RESP) {
            UNIOCtrlDefs.AW_cdr_cmd_resp respMsg = new UNIOCtrlDefs.AW_cdr_cmd_resp(rtnMsg.getData());
            Debug.Log("NAT_CMD_SET_RECORDER_QUALITY_RESP -- result = " + respMsg.value);
        }
    }

    public void handleDialogCallback(int value, IOTYPE type) {
        if (CCGlobal.device == null) {
            Debug.LogError("handleDialogCallback() device == null");
            return;
        }
        switch (type) {
            case IOTYPE.NAT_CMD_SET_RECORDER_QUALITY:
                CCGlobal.device.setRecord_quality(value);
                break;
        }
        IOCtrlMessage msg = new IOCtrlMessage(CCGlobal.device.getSid(), type,
            UNIOCtrlDefs.AW_cdr_set_cmd.combindContent(value), UNIOCtrlDefs.AW_cdr_set_cmd.getTotalSize());
        UNTool.getInstance().sendIOCtrlMsg(msg);
    }
}
