/*
 * Shows a left, right or both sprite on a toggle. It keeps the parity of the shared
 * CCGlobal.toggleSinglecount in step with the 3D view's single-eye mode, so each turn-on
 * alternates between left and right.
 */
using UnityEngine;
using UnityEngine.UI;
[RequireComponent(typeof(Toggle))]
public class UIToggleSingle : MonoBehaviour
{
    Toggle toggle;
    public Sprite spriteLeft;
    public Sprite spriteRight;
    public Sprite spriteBoth;
    void Awake()
    {
        toggle = GetComponent<Toggle>();
        toggle.onValueChanged.AddListener(OnToggleClick);
        SetUIToggle();
    }
    void OnToggleClick(bool isOn)
    {
        if (isOn)
        {
            // Odd counts show left and even counts show right: a count of 0 becomes 1 and shows
            // left, and the next on-event makes 2 and shows right.
            CCGlobal.toggleSinglecount++;
            Debug.LogError(CCGlobal.toggleSinglecount);
            toggle.image.sprite = CCGlobal.toggleSinglecount % 2 == 1 ? spriteLeft : spriteRight;
        }
        else
        {
            toggle.image.sprite = spriteBoth;
            Debug.LogError("isOn false :" + CCGlobal.toggleSinglecount);
            // Sets the count so the next on-event shows the current side: Left stores 0 (next is
            // 1, left) and Right stores 1 (next is 2, right).
            if (UIController.GetInstance().mThreeDView.mShowModeType == ThreeDView.ShowModeType.SMT_SINGLE_Left)
            {
                CCGlobal.toggleSinglecount = 0;
            }
            else if (UIController.GetInstance().mThreeDView.mShowModeType == ThreeDView.ShowModeType.SMT_SINGLE_Right)
            {
                CCGlobal.toggleSinglecount = 1;
            }
            else
            {
                CCGlobal.toggleSinglecount = 0;
            }
        }
    }

    /// <summary>
    /// Sets the parity the other way: in Left mode the count becomes 1, so the next on-event makes
    /// 2 and shows right; in Right mode it becomes 0, so the next shows left.
    /// </summary>
    public void SetUIToggle()
    {
        if (UIController.GetInstance().mThreeDView.mShowModeType == ThreeDView.ShowModeType.SMT_SINGLE_Left)
        {
            toggle.image.sprite = spriteLeft;
            CCGlobal.toggleSinglecount = 1;
        }
        else if (UIController.GetInstance().mThreeDView.mShowModeType == ThreeDView.ShowModeType.SMT_SINGLE_Right)
        {
            toggle.image.sprite = spriteRight;
            CCGlobal.toggleSinglecount = 0;
        }
        else
        {
            // The both sprite is applied only when the sprite, toggle and image are all set; the
            // count is reset to 0 regardless.
            if (spriteBoth && toggle && toggle.image)
            {
                toggle.image.sprite = spriteBoth;
            }
            CCGlobal.toggleSinglecount = 0;
        }
    }
}
