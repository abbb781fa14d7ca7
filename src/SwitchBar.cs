/*
 * Sets the three tab captions from localized strings on wake; StringRes must already be
 * initialised, or every caption is blank.
 */
using UnityEngine;

public class SwitchBar : MonoBehaviour {
    public UnityEngine.UI.Text mPreviewText, mGalleryText, mSettingText;

    private void Awake()
    {
        mPreviewText.text = StringRes.GetStringByName("main_video");
        mGalleryText.text = StringRes.GetStringByName("main_file");
        mSettingText.text = StringRes.GetStringByName("main_setting");
    }
}
