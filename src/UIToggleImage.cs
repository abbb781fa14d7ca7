/*
 * Swaps the toggle's sprite between the on and off images as the toggle changes.
 */
using UnityEngine;
using UnityEngine.UI;
[RequireComponent(typeof(Toggle))]
public class UIToggleImage : MonoBehaviour
{
    Toggle toggle;
    public Sprite spriteOn;
    public Sprite spriteOff;

    void Awake()
    {
        toggle = GetComponent<Toggle>();
        toggle.onValueChanged.AddListener(OnToggleClick);
        // The starting sprite follows the 3D view's camera-direction flag, not the toggle's isOn,
        // so the two can differ until the first change.
        toggle.image.sprite = UIController.GetInstance().mThreeDView.GetCamDevDirDwon() ? spriteOn : spriteOff;
    }
    void OnToggleClick(bool isOn)
    {
        toggle.image.sprite = isOn ? spriteOn : spriteOff;
    }


}
