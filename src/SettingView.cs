using UnityEngine;

/**
 * The camera's settings page.
 */
public class SettingView : MonoBehaviour {
    public static bool isFactoryReset = false;

    public void initDatas() {
        throw new System.NotImplementedException("issue 3");
    }
    public void refreshUI(IOCtrlReturnMsg rtnMsg) {
        throw new System.NotImplementedException("issue 3");
    }
    public void handleDialogCallback(int value, IOTYPE type) {
        throw new System.NotImplementedException("issue 3");
    }
}
