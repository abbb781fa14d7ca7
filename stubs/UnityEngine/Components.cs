// Part of the Unity engine stand-in: Camera, AudioSource, Animation, CanvasGroup and the script attributes. Nothing is drawn or played: the renderer and the audio are not rebuilt.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        Rect mRect = new Rect(0, 0, 1, 1);

        // The first enabled camera tagged "MainCamera" on an active object.
        public static Camera main
        {
            get
            {
                foreach (GameObject o in GameObject.All())
                {
                    if (o.tag != "MainCamera" || !o.activeInHierarchy) continue;
                    Camera c = o.GetComponent<Camera>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        public float orthographicSize { get; set; } = 5;
        public float fieldOfView { get; set; } = 60;
        public bool orthographic { get; set; }
        public Rect rect { get { return mRect; } set { mRect = value; } }
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0);
        public RenderTexture targetTexture { get; set; }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(mRect.x * w, mRect.y * h, mRect.width * w, mRect.height * h);
            }
        }

        // The scene is not drawn (no renderer): a render clears the target to the background colour.
        public void Render()
        {
            if (targetTexture != null) targetTexture.Clear(backgroundColor);
        }
    }

    public class AudioSource : Behaviour
    {
        public void Play() { }
    }

    public class Animation : Behaviour
    {
        public bool Play() { return true; }
        public bool Play(string animation) { return true; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ContextMenuAttribute : Attribute
    {
        public ContextMenuAttribute(string itemName) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponentAttribute : Attribute
    {
        public readonly Type type;
        public RequireComponentAttribute(Type requiredComponent) { type = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }
}
