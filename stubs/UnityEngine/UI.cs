// Part of the Unity engine stand-in: the state of UnityEngine.UI controls (nothing is drawn) and their events, as Unity's controls keep them.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        string mText = "";
        public string text { get { return mText; } set { mText = value ?? ""; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public struct SpriteState
    {
        public Sprite disabledSprite { get; set; }
        public Sprite pressedSprite { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public Image image { get; set; }
        public SpriteState spriteState { get; set; }
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable { }

    public class Toggle : Selectable
    {
        bool mIsOn;
        ToggleGroup mGroup;

        public UnityEvent<bool> onValueChanged { get; } = new UnityEvent<bool>();

        public bool isOn { get { return mIsOn; } set { Set(value); } }

        // Joining a group while on turns the group's other toggles off.
        public ToggleGroup group
        {
            get { return mGroup; }
            set
            {
                SetGroup(value);
                mGroup = value;
            }
        }

        void SetGroup(ToggleGroup g)
        {
            ToggleGroup old = mGroup;
            if (old != null) old.toggles.Remove(this);
            if (g == null || !isActiveAndEnabled) return;
            if (!g.toggles.Contains(this)) g.toggles.Add(this);
            if (g != old && mIsOn) g.NotifyToggleOn(this);
        }

        // As Unity's Toggle: only active toggles belong to their group.
        void OnEnable() { SetGroup(mGroup); }
        void OnDisable() { if (mGroup != null) mGroup.toggles.Remove(this); }

        // As Unity: the last toggle on in a group that does not allow switching off stays on.
        void Set(bool value)
        {
            if (mIsOn == value) return;
            mIsOn = value;
            if (mGroup != null && isActiveAndEnabled && (mIsOn || (!mGroup.AnyTogglesOn() && !mGroup.allowSwitchOff)))
            {
                mIsOn = true;
                mGroup.NotifyToggleOn(this);
            }
            onValueChanged.Invoke(mIsOn);
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }

        /// <summary>
        /// Unity throws an ArgumentException when the toggle passed in is not registered with the
        /// group. This stub does no such check and simply turns every other member off.
        /// </summary>
        internal void NotifyToggleOn(Toggle toggle)
        {
            foreach (Toggle t in toggles.ToArray())
                if (t != toggle) t.isOn = false;
        }

        internal bool AnyTogglesOn() { return toggles.Exists(t => t.isOn); }

        public void SetAllTogglesOff()
        {
            bool old = allowSwitchOff;
            allowSwitchOff = true;
            foreach (Toggle t in toggles.ToArray()) t.isOn = false;
            allowSwitchOff = old;
        }
    }

    public class Slider : Selectable
    {
        float mValue, mMax = 1;

        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();
        public bool wholeNumbers { get; set; }
        public float maxValue { get { return mMax; } set { mMax = value; Set(mValue); } }
        public float value { get { return wholeNumbers ? (float)System.Math.Round(mValue) : mValue; } set { Set(value); } }

        void Set(float input)
        {
            // This stub has no minValue, so the lower bound is always 0. Unity clamps between
            // minValue and maxValue, which comes to the same only while minValue keeps its default
            // of 0.
            float v = System.Math.Max(0, System.Math.Min(mMax, input));
            if (wholeNumbers) v = (float)System.Math.Round(v);
            if (v == mValue) return;
            mValue = v;
            onValueChanged.Invoke(v);
        }
    }

    public class InputField : Selectable
    {
        string mText = "";

        public UnityEvent<string> onValueChanged { get; } = new UnityEvent<string>();
        public Graphic placeholder { get; set; }
        public Text textComponent { get; set; }

        // Setting the text shows it in the text component (the placeholder only while empty) and fires onValueChanged.
        public string text
        {
            get { return mText; }
            set
            {
                string v = value ?? "";
                if (v == mText) return;
                mText = v;
                if (textComponent != null) textComponent.text = v;
                if (placeholder != null) placeholder.enabled = v.Length == 0;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }

            public string text { get; set; }
            public Sprite image { get; set; }
        }

        int mValue;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public UnityEvent<int> onValueChanged { get; } = new UnityEvent<int>();
        public Image captionImage { get; set; }

        // Like Unity: the value stays within the options, the caption shows the chosen option, listeners hear the change.
        public int value
        {
            get { return mValue; }
            set
            {
                if (value == mValue || options.Count == 0) return;
                mValue = System.Math.Max(0, System.Math.Min(options.Count - 1, value));
                RefreshShownValue();
                onValueChanged.Invoke(mValue);
            }
        }

        /// <summary>
        /// Only the caption image is updated. Unity's RefreshShownValue also writes the chosen
        /// option's text into the dropdown's captionText, which this stub does not have.
        /// </summary>
        void RefreshShownValue()
        {
            Sprite image = options[mValue].image;
            if (captionImage != null)
            {
                captionImage.sprite = image;
                captionImage.enabled = image != null;
            }
        }

        // The option list is never drawn open, so there is nothing to close.
        public void Hide() { }
    }

    public class CanvasScaler : MonoBehaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
    }
}
