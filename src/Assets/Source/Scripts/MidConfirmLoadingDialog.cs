/*
 * Drives a modal message panel in three modes: a timed loading state with an animation and no
 * buttons, a confirm-only prompt, and a confirm/cancel prompt. Each Show overload first calls
 * HideAll, so every mode starts with hidden buttons and no pending timer before it turns on its
 * own parts. A button click closes the panel and then runs the stored callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class MidConfirmLoadingDialog : MonoBehaviour
{

    public Text mTitle;
    public Button mButton;
    public Button mButtonCancel;
    public GameObject mAniImage;

    private OK mOK;

    private OK mCancel;

    public delegate void OK();

    void Awake()
    {
        mButton.GetComponentInChildren<Text>().text = StringRes.GetStringByName("confirm");
        mButtonCancel.GetComponentInChildren<Text>().text = StringRes.GetStringByName("cancel");
    }

    void HideAll()
    {
        CancelInvoke();
        mButton.gameObject.SetActive(false);
        mButtonCancel.gameObject.SetActive(false);
        mAniImage.SetActive(false);
    }

    public void Show(string str, int timeout)
    {
        // Clears any close still pending from an earlier timed Show, so an old timeout cannot hide
        // this newer message.
        HideAll();

        gameObject.SetActive(true);
        mAniImage.SetActive(true);
        mTitle.text = str;

        // timeout is in seconds; for example, 5 hides the panel after five seconds unless another
        // Show or Close cancels it first.
        Invoke("Close", timeout);
    }

    public void Show(string str, OK ok)
    {
        HideAll();

        gameObject.SetActive(true);
        mButton.gameObject.SetActive(true);
        mTitle.text = str;
        mOK = ok;
    }

    public void Show(string str, OK ok, OK cancel)
    {
        HideAll();

        gameObject.SetActive(true);
        if (ok != null)
        {
            mButton.gameObject.SetActive(true);
        }
        mButtonCancel.gameObject.SetActive(true);
        mTitle.text = str;
        if (ok != null)
        {
            mOK = ok;
        }
        mCancel = cancel;
    }

    public void OnClickOK()
    {
        // The panel closes before the callback runs, so the callback can open it again with a new
        // Show and it will stay open.
        Close();

        if (mOK != null)
        {
            mOK();
        }
    }

    public void OnClickCancel()
    {
        Close();

        if (mCancel != null)
        {
            mCancel();
        }
    }

    public void SetTitle(string str)
    {
        mTitle.text = str;
    }

    public void Close()
    {
        CancelInvoke();
        gameObject.SetActive(false);
    }
}
