/*
 * Drives a modal edit toolbar. Show activates it, stores the caller's callback and picks a heading
 * for the operation. The count setters update the bottom labels, and the OK, cancel and select-all
 * buttons report a ClickType through that callback. The isChooseAll flag tracks what the
 * select-all button currently offers, so the toggle label and the reported click type stay in
 * step.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class EditorDialog : MonoBehaviour
{
    /// <summary>
    /// Callback that receives which button was pressed; Show stores it and every click handler
    /// invokes it only when it is set.
    /// </summary>
    public delegate void OK(ClickType ct);

    public Text tap_top_tips; //工具栏顶部TIPs

    public Text tap_bottom_tips; //工具栏底部TIPs

    public Text tap_bottom_choose; //工具栏选择

    public enum ClickType
    {
        CT_OK = 0,
        CT_CANCEL = 1,
        CT_SELECT_ALL = 2,
        CT_SELECT_NONE = 3
    }

    public Text mCancelText;
    public Text mConfirmText;

    void Awake()
    {
        mCancelText.text = StringRes.GetStringByName("cancel");
        mConfirmText.text = StringRes.GetStringByName("confirm");
    }

    /// <summary>
    /// True while the select-all button offers "choose all". Show sets it true, each select-all
    /// click flips it, and setTapBottomTips(count, isSelectAll) overwrites it.
    /// </summary>
    bool isChooseAll = false;

    OK mOK = null;

    /// <summary>
    /// Indices 0, 1, 2 and 4 pick a heading, and any other index leaves the previous heading text.
    /// The toggle is reset here, so the first select-all click after opening selects everything.
    /// </summary>
    public void Show(int index, OK ok)
    {
        gameObject.SetActive(true);
        mOK = ok;
        isChooseAll = true;
        tap_bottom_choose.text = StringRes.GetStringByName("main_choose_all");
        switch (index)
        {
            case 0:
                setTapTopTips(StringRes.GetStringByName("file_opt_loc_delete"));
                break;
            case 1:
                setTapTopTips(StringRes.GetStringByName("file_opt_share"));
                break;
            case 2:
                setTapTopTips(StringRes.GetStringByName("file_opt_download"));
                break;
            case 4:
                setTapTopTips(StringRes.GetStringByName("file_opt_dev_delete"));
                break;
        }
    }

    /// <summary>
    /// The count is substituted into the localized "has select" template through String.Format.
    /// </summary>
    public void setTapBottomTips(int count)
    {
        string tapBottomTips = StringRes.GetStringByName("main_has_select");

        tapBottomTips = String.Format(tapBottomTips, count);
        tap_bottom_tips.text = tapBottomTips;
    }

    /// <summary>
    /// Keeps the toggle in step with a selection the caller made. When everything is selected,
    /// isChooseAll becomes false, so the next click reports CT_SELECT_NONE.
    /// </summary>
    public void setTapBottomTips(int count, bool isSelectAll)
    {
        setTapBottomTips(count);
        isChooseAll = !isSelectAll;
        if (!isSelectAll)
        {
            tap_bottom_choose.text = StringRes.GetStringByName("main_choose_all");
        }
        else
        {
            tap_bottom_choose.text = StringRes.GetStringByName("main_choose_none");
        }
    }

    public void setTapChooseText(string text)
    {
        tap_bottom_choose.text = text;
    }

    void setTapTopTips(string text)
    {
        tap_top_tips.text = text;
    }

    public void OnClickOK()
    {
        // The dialog is hidden before the callback runs, so a callback that calls Show again
        // leaves it visible.
        gameObject.SetActive(false);
        if (mOK != null)
        {
            mOK(ClickType.CT_OK);
        }
    }

    public void OnClickCancel()
    {
        gameObject.SetActive(false);
        if (mOK != null)
        {
            mOK(ClickType.CT_CANCEL);
        }
    }

    /// <summary>
    /// The flag is flipped first and then reported. From the state Show sets, the first click makes
    /// isChooseAll false, shows the choose-none label and reports CT_SELECT_ALL; the next click
    /// reverses both.
    /// </summary>
    public void OnClickSelectAll()
    {
        isChooseAll = !isChooseAll;
        if (!isChooseAll)
        {
            tap_bottom_choose.text = StringRes.GetStringByName("main_choose_none");
            if (mOK != null)
            {
                mOK(ClickType.CT_SELECT_ALL);
            }
        }
        else
        {
            tap_bottom_choose.text = StringRes.GetStringByName("main_choose_all");
            if (mOK != null)
            {
                mOK(ClickType.CT_SELECT_NONE);
            }
        }
    }
}
