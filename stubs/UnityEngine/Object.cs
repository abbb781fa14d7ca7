// Part of the Unity engine stand-in: Object, Component and Behaviour, the bases of everything in a scene.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        string mName = "";
        internal bool destroyed;

        public virtual string name { get { return mName; } set { mName = value; } }

        // Like Unity: an object that was destroyed compares equal to null and converts to false.
        public static implicit operator bool(Object exists) { return !ReferenceEquals(exists, null) && !exists.destroyed; }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = !x, yNull = !y;
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public static void Destroy(Object obj)
        {
            if (!obj) return;
            // Destruction happens at once here, whereas Unity defers it to after the current
            // Update loop, so the object turns null within the same call.
            obj.OnDestroyed();
        }

        internal virtual void OnDestroyed() { destroyed = true; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public override string name { get { return go.name; } set { go.name = value; } }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
        public void SendMessage(string methodName) { go.SendMessage(methodName); }

        internal override void OnDestroyed()
        {
            // Destroying a Transform just marks it destroyed, where Unity refuses and logs an
            // error.
            if (go == null || go.transform == this) { base.OnDestroyed(); return; }
            if (this is Behaviour b && go.activeInHierarchy) b.SetLive(false);
            if (this is MonoBehaviour mb) Scheduler.Forget(mb);
            go.components.Remove(this);
            base.OnDestroyed();
        }
    }

    public class Behaviour : Component
    {
        bool mEnabled = true;
        // Whether OnEnable has fired (and OnDisable not since).
        internal bool live;
        internal bool awoken;

        public bool enabled
        {
            get { return mEnabled; }
            set
            {
                if (mEnabled == value) return;
                mEnabled = value;
                if (awoken && go != null && go.activeInHierarchy) SetLive(value);
            }
        }

        public bool isActiveAndEnabled { get { return mEnabled && go != null && go.activeInHierarchy; } }

        // Awake (once) and OnEnable/OnDisable as the behaviour comes to life or leaves it.
        internal void SetLive(bool on)
        {
            if (on)
            {
                if (!awoken) { awoken = true; Message("Awake"); }
                if (mEnabled && !live && !destroyed && go.activeInHierarchy) { live = true; Message("OnEnable"); }
            }
            else if (live)
            {
                live = false;
                Message("OnDisable");
            }
        }

        internal virtual void Message(string method, params object[] args) { }
    }
}
