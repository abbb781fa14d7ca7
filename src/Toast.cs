/*
 * Writes a message to every assigned text label and plays a slide animation chosen by screen
 * orientation; a static reference set in Awake gives global access.
 */
using UnityEngine;

public class Toast : MonoBehaviour {

    private static Toast mSingle;
    public UnityEngine.UI.Text[] mTitle;

    public static Toast getInstance()
    {
        return mSingle;
    }

    void Awake () {
        mSingle = this;
    }

    public void Show(string str)
    {
        foreach(UnityEngine.UI.Text text in mTitle)
        {
            text.text = str;
        }
        // Portrait plays the top clip; landscape and square play the bottom one.
        if (Screen.height > Screen.width)
        {
            GetComponent<Animation>().Play("TosatTop");
        }
        else
        {
            GetComponent<Animation>().Play("TosatButtom");
        }
    }

    /// <summary>
    /// Hides every direct child so no toast stays visible across a resize.
    /// </summary>
    public void OnWindowsSizeChanged()
    {
        foreach(Transform trans in transform)
        {
            trans.gameObject.SetActive(false);
        }
    }
}
