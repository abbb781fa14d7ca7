/*
 * Screen for changing the device's Wi-Fi password. It localises its labels, shows the device SSID
 * when opened and validates the inputs in a fixed order. When they all pass, it sends a
 * set-password command to the device. It then removes the device's saved info, shows a waiting
 * dialog and, six seconds later, a dialog whose confirm quits the app. Validation failures appear
 * one at a time through Toast.
 */
using UnityEngine;
using System.Text;
using System;

public class WiFiSettingView : MonoBehaviour{
    public UnityEngine.UI.InputField wifi_dev, wifi_new, wifi_confirm, wifi_old;
    public UnityEngine.UI.Text mSettingText, mTitleText, mOldPasswordText, mNewPasswordText, mConfirmPasswordText, mConfirmText,
        mOldPasswordTipText, mNewPasswordTipText, mConfirmPasswordTipText;

    private void Awake()
    {
        mSettingText.text = StringRes.GetStringByName("setting_title_tips");
        mTitleText.text = StringRes.GetStringByName("set_wifi_pwd");
        mOldPasswordText.text = StringRes.GetStringByName("old_password");
        mNewPasswordText.text = StringRes.GetStringByName("new_password");
        mConfirmPasswordText.text = StringRes.GetStringByName("confirm_password");
        mConfirmText.text = StringRes.GetStringByName("confirm");

        mNewPasswordTipText.text = StringRes.GetStringByName("set_pwd_hint");
        mConfirmPasswordTipText.text = StringRes.GetStringByName("set_pwd_hint");
    }

    /// <summary>
    /// Runs on every opening, refilling the SSID from the connected device and reporting connect
    /// state 1.
    /// </summary>
    void OnEnable()
    {
        if (CCGlobal.device != null)
        {
            wifi_dev.text = CCGlobal.device.getSsid();
        }
        CCGlobal.sendConnectState(1);
    }

    /// <summary>
    /// Back always returns to the main view.
    /// </summary>
    public void OnClickBack()
    {
        UIController.GetInstance().OpenMainView();
    }

    public void OnClickConfirm()
    {
        handleConfirmWiFiSet();
    }

    /// <summary>
    /// 检查输入的内容是否合法
    /// 合法的话则返回空
    /// 不合法的话返回不合法的原因
    /// </summary>
    /// <param name="editText"></param>
    /// <returns></returns>
    private string checkInput(string editText)
    {
        // Input is trimmed first, so surrounding spaces neither count toward the length nor make a
        // blank entry valid. "   " gives the empty error, "abc" (3) and any 17-character entry
        // give the length error, and 8 to 16 characters pass.
        string error = string.Empty;
        string trimEdit = editText.Trim();

        if (string.IsNullOrEmpty(trimEdit))
        {
            error = StringRes.GetStringByName("wifi_is_null");
        }
        else if (8> trimEdit.Length || 16 < trimEdit.Length)
        {
            error = StringRes.GetStringByName("wifi_wrong_regx");
        }

        return error;
    }

    /// <summary>
    /// Stops at the first failure and toasts it, checking SSID, old password, new password rules,
    /// then the confirmation match; returns true only when all pass.
    /// </summary>
    private bool checkEnters()
    {
        Debug.Log("checkEnters()");
        bool isAllCorrect = true;

        // The SSID follows the same 8 to 16 character rule as passwords; its error is prefixed
        // with the localized device label.
        string error = checkInput(wifi_dev.text);
        if (!string.IsNullOrEmpty(error))
        {
            isAllCorrect = false;
            Toast.getInstance().Show(StringRes.GetStringByName("device_id") + error);
            return isAllCorrect;
        }

        string trimOldPassword = wifi_old.text.Trim();
        // The old password must equal the device's stored one, except when the device has none
        // stored, in which case any entry is accepted; CCGlobal.device must be set.
        if (CCGlobal.device.getSsidpwd() != trimOldPassword)
        {
            if (string.IsNullOrEmpty(CCGlobal.device.getSsidpwd()))
            {
                //Do nothing.
            }
            else
            {
                isAllCorrect = false;
                Debug.LogError("Wrong Old PassWord");
                Toast.getInstance().Show(StringRes.GetStringByName("wifi_oldwifi_error"));
                return isAllCorrect;
            }
          
        }

        error = checkInput(wifi_new.text);
        if (!string.IsNullOrEmpty(error))
        {
            isAllCorrect = false;
            Toast.getInstance().Show(StringRes.GetStringByName("new_password") + error);
            return isAllCorrect;
        }


        string pwd = wifi_new.text.Trim();
        string cpwd = wifi_confirm.text.Trim();
        // Compared after trimming, so "password1 " matches "password1".
        if (pwd != cpwd)
        {
            isAllCorrect = false;
            Toast.getInstance().Show(StringRes.GetStringByName("wifi_not_equal"));
            return isAllCorrect;
        }
        return isAllCorrect;
    }

    private void handleConfirmWiFiSet()
    {
        if (checkEnters())
        {
            // Values are re-read and trimmed here, the same way checkEnters validated them.
            string ssid = wifi_dev.text.Trim();
            string oldPwd = wifi_old.text.Trim();
            string newPwd = wifi_new.text.Trim();
            byte[] ssidBytes = System.Text.Encoding.UTF8.GetBytes(ssid);
            byte[] oldPwdBytes = System.Text.Encoding.UTF8.GetBytes(oldPwd);
            byte[] newPwdBytes = System.Text.Encoding.UTF8.GetBytes(newPwd);
            if (ssidBytes == null || oldPwdBytes == null || newPwdBytes == null)
            {
                Debug.LogError("handleConfirmWiFiSet() ssid oldPwd newPwd == null!");
                return;
            }
            Toast.getInstance().Show("正在修改....");
            // The three UTF-8 values are packed by combindContent into a buffer of getTotalSize
            // bytes and sent with the device's getSid value.
            IOCtrlMessage msg = new IOCtrlMessage(CCGlobal.device.getSid(), IOTYPE.NAT_CMD_SET_WIFI_PWD,UNIOCtrlDefs.AW_cdr_wifi_setting.combindContent(ssidBytes,oldPwdBytes,newPwdBytes), UNIOCtrlDefs.AW_cdr_wifi_setting.getTotalSize());
            handleSendIOCtrlMsgToDevs(msg);
            // Saved info for this device is removed right after sending, before any outcome is
            // known.
            CCGlobal.deleteDevInfoInFileByUID(CCGlobal.device.getUid());
            UIController.GetInstance().mMidDialog.Show(StringRes.GetStringByName("wifi_setting_wifi"), 10);
            // The success dialog follows a fixed 6 s after sending.
            Invoke("OnSetWifiPassword", 6);

        }
    }

    void OnSetWifiPassword()
    {
        UIController.GetInstance().mMidDialog.Close();
        UIController.GetInstance().mMidDialog.Show(StringRes.GetStringByName("wifi_set_success_restart_app"), delegate () { UIController.GetInstance().totalExit(); });

    }


    /// <summary>
    /// A null message is logged and dropped; any other message is sent through the UNTool
    /// singleton.
    /// </summary>
    private void handleSendIOCtrlMsgToDevs(IOCtrlMessage msg)
    {
        if (msg == null)
        {
            Debug.LogError("sendIOCtrlMsgToDevs() error msg == null");
            return;
        }
        Debug.Log("sendIOCtrlMsgToDevs() type = " + msg.getIOCtrlType());

        UNTool.getInstance().sendIOCtrlMsg(msg);
    }

}
