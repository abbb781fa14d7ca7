/*
 * Lets the toggle for dropdown entry 7 switch the single-eye view between left and right, updating
 * that entry's image, text and the dropdown caption to match.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
[RequireComponent(typeof(Toggle))]
public class UIToggleChangeMode : MonoBehaviour
{

    Toggle toggle;
    /// <summary>
    /// Counts on-events. Only the on-event seen while it is 1 swaps sides; the first turn-on and
    /// every later one only increment it.
    /// </summary>
    private int count = 0;
    void Awake()
    {
        toggle = GetComponent<Toggle>();
        toggle.onValueChanged.AddListener(OnToggleClick);
    }
    void OnToggleClick(bool isOn)
    {
        // Acts only when this object's name contains "7" and the photo view's mode dropdown is at
        // index 7.
        if (this.name.Contains("7") && UIController.GetInstance().mShowPhotosView.mShowModeDropdown.value == 7)
        {
            if (isOn)
            {
                if (count == 1)
                {
                    // Left becomes Right with text "8" and the right sprite, and Right becomes
                    // Left with "7" and the left sprite; other modes stay as they are. The caption
                    // image is set again because editing an option does not refresh the caption
                    // already shown.
                    if (UIController.GetInstance().mThreeDView.mShowModeType == ThreeDView.ShowModeType.SMT_SINGLE_Left)
                    {
                        UIController.GetInstance().mShowPhotosView.mShowModeDropdown.options[7].image = UIController.GetInstance().mShowPhotosView.spriteRight;
                        UIController.GetInstance().mShowPhotosView.mShowModeDropdown.options[7].text = "8";
                        UIController.GetInstance().mShowPhotosView.mShowModeDropdown.captionImage.sprite = UIController.GetInstance().mShowPhotosView.mShowModeDropdown.options[7].image;
                        UIController.GetInstance().mThreeDView.mShowModeType = ThreeDView.ShowModeType.SMT_SINGLE_Right;
                    }
                    else if (UIController.GetInstance().mThreeDView.mShowModeType == ThreeDView.ShowModeType.SMT_SINGLE_Right)
                    {
                        UIController.GetInstance().mShowPhotosView.mShowModeDropdown.options[7].image = UIController.GetInstance().mShowPhotosView.spriteLeft;
                        UIController.GetInstance().mShowPhotosView.mShowModeDropdown.options[7].text = "7";
                        UIController.GetInstance().mShowPhotosView.mShowModeDropdown.captionImage.sprite = UIController.GetInstance().mShowPhotosView.mShowModeDropdown.options[7].image;
                        UIController.GetInstance().mThreeDView.mShowModeType = ThreeDView.ShowModeType.SMT_SINGLE_Left;
                    }
                    Debug.LogError("******1： " + UIController.GetInstance().mThreeDView.mShowModeType);
                }
                count++;
            }
        }

    }



}
