/*
 * Popup offering file operations that hands the user's choice back through three OK callbacks
 * stored by Show. Show activates the panel and hides the share and download buttons, then re-shows
 * download only for FOT_DEVICE. Each click handler hides the panel before invoking its callback
 * and skips a null one. Awake fills the labels from StringRes and loads the hardware-video toggle
 * from the "video_hardware" PlayerPrefs key, which OnClickVideoHardwareToggle writes back.
 */
using UnityEngine;
using UnityEngine.UI;

public class FileOptSelectDialog : MonoBehaviour
{
    public GameObject mShareButton;
    public GameObject mDownLoadButton;
   

    /// <summary>
    /// Parameterless callback type shared by the left, right and cancel buttons.
    /// </summary>
    public delegate void OK();

    public enum FileOptType
    {
        FOT_LOCALE, FOT_DEVICE
    }
    private OK mCancel, mLeftButton, mRightButton;
    public Text mHardwareText;
    public Text mDeleteText;
    public Text mDownloadText;
    public Text mShareText;
    public Toggle mVideoHardwareToggle;

    void Awake()
    {
        mDeleteText.text = StringRes.GetStringByName("file_opt_delete");
        mDownloadText.text = StringRes.GetStringByName("file_opt_download");
        mShareText.text = StringRes.GetStringByName("file_opt_share");
        // A missing key defaults to on; a stored 1 means on and any other value off.
        mVideoHardwareToggle.isOn = PlayerPrefs.HasKey("video_hardware") ? PlayerPrefs.GetInt("video_hardware", 1) == 1 : true;
        mHardwareText.text = StringRes.GetStringByName("setting_open_hardware");
    }

    public void Show(FileOptType type, OK leftButton, OK rightButton, OK cancel)
    {
        gameObject.SetActive(true);
        mDownLoadButton.SetActive(false);
        mShareButton.SetActive(false);
        if (type == FileOptType.FOT_LOCALE)
        {
        }
        else if (type == FileOptType.FOT_DEVICE)
        {
            mDownLoadButton.SetActive(true);
        }

        mLeftButton = leftButton;
        mRightButton = rightButton;
        mCancel = cancel;
    }

    public void OnLeftButtonClick()
    {
        // Hiding before the callback lets a callback that calls Show again leave the panel
        // visible.
        gameObject.SetActive(false);
        if (mLeftButton != null)
        {
            mLeftButton();
        }
    }

    public void OnRightButtonClick()
    {
        gameObject.SetActive(false);
        if (mRightButton != null)
        {
            mRightButton();
        }
    }

    public void OnCancelClick()
    {
        gameObject.SetActive(false);
        if (mCancel != null)
        {
            mCancel();
        }
    }

    public void OnClickVideoHardwareToggle(bool b)
    {
        PlayerPrefs.SetInt("video_hardware", b ? 1 : 0);
        // Written to storage at once instead of waiting for the application to quit.
        PlayerPrefs.Save();
    }

}
