// Part of the Unity engine stand-in: GameObject, its components and the Transform tree of the one scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class GameObject : Object
    {
        // The scene's root objects in order; `loading` is true while the Player builds the scene (no lifecycle runs).
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static bool loading;

        internal readonly List<Component> components = new List<Component>();
        Transform mTransform;
        bool mActiveSelf = true;

        /// <summary>
        /// Any string is accepted here, whereas Unity throws for a tag not defined in the project's
        /// tag list.
        /// </summary>
        public string tag = "Untagged";

        // As in Unity, `new GameObject(name, typeof(RectTransform))` makes a UI object with a RectTransform.
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            mTransform = rect ? new RectTransform() : new Transform();
            mTransform.go = this;
            this.components.Add(mTransform);
            roots.Add(this);
            foreach (Type t in components)
                if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        public Transform transform { get { return mTransform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return mActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = mTransform; t != null; t = t.parent)
                    if (!t.gameObject.mActiveSelf) return false;
                return !destroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (mActiveSelf == value) return;
            bool was = activeInHierarchy;
            mActiveSelf = value;
            if (was != activeInHierarchy) Propagate(!was);
        }

        // Sends OnEnable (with Awake the first time) or OnDisable through this object and its active children.
        internal void Propagate(bool on)
        {
            if (loading || destroyed) return;
            foreach (Component c in components.ToArray())
            {
                if (on != activeInHierarchy) return;
                if (c is Behaviour b && !b.destroyed)
                {
                    b.SetLive(on);
                    if (!on && b is MonoBehaviour mb) Scheduler.StopCoroutines(mb);
                }
            }
            foreach (Transform child in mTransform.children.ToArray())
                if (child.gameObject.mActiveSelf && child.parent == mTransform) child.gameObject.Propagate(on);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        // As in Unity, the components a script requires ([RequireComponent]) come first when missing.
        public Component AddComponent(Type type)
        {
            foreach (RequireComponentAttribute r in type.GetCustomAttributes(typeof(RequireComponentAttribute), true))
                if (!components.Exists(x => r.type.IsInstanceOfType(x))) AddComponent(r.type);
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            if (!loading && c is Behaviour b && activeInHierarchy) b.SetLive(true);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t) return t;
            return default(T);
        }

        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            foreach (GameObject o in Subtree(this))
                if (includeInactive || o.activeInHierarchy)
                    foreach (Component c in o.components)
                        if (c is T t) found.Add(t);
            return found.ToArray();
        }

        // The object and all below it, depth first, in child order.
        internal static IEnumerable<GameObject> Subtree(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.mTransform.children.ToArray())
                foreach (GameObject o in Subtree(child.gameObject)) yield return o;
        }

        // Every object of the scene in hierarchy order.
        internal static IEnumerable<GameObject> All()
        {
            foreach (GameObject root in roots.ToArray())
                foreach (GameObject o in Subtree(root)) yield return o;
        }

        // Like Unity: a name or a path ("a/b/c", "/a" from a root); active objects only.
        public static GameObject Find(string name) { return Find(name, false); }

        // The first object of that name or path in hierarchy order that is active, else (inactiveToo) the first inactive one.
        internal static GameObject Find(string name, bool inactiveToo)
        {
            GameObject any = null;
            foreach (GameObject o in Named(name))
            {
                if (o.activeInHierarchy) return o;
                if (inactiveToo) any = any ?? o;
            }
            return any;
        }

        // The objects of that name, or at that path from a root, in hierarchy order.
        static IEnumerable<GameObject> Named(string name)
        {
            bool path = name.Contains("/");
            string[] parts = name.TrimStart('/').Split('/', 2);
            foreach (GameObject o in path ? roots.ToArray() : All())
            {
                if (o.name != parts[0]) continue;
                Transform t = parts.Length == 1 ? o.transform : o.transform.Find(parts[1]);
                if (t != null) yield return t.gameObject;
            }
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null); }

        // Calls the method (any access) on every MonoBehaviour of this object, as Unity does; not on inactive objects.
        public void SendMessage(string methodName, object value)
        {
            if (!activeInHierarchy) return;
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (!(c is MonoBehaviour mb)) continue;
                MethodInfo m = Reflect.Method(c.GetType(), methodName, value == null ? 0 : 1) ?? Reflect.Method(c.GetType(), methodName, 1);
                if (m == null) continue;
                received = true;
                object[] args = m.GetParameters().Length == 0 ? new object[0] : new[] { Reflect.Convert(value, m.GetParameters()[0].ParameterType) };
                Player.Loop.Guard(() => m.Invoke(mb, args));
            }
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        internal override void OnDestroyed()
        {
            if (activeInHierarchy) Propagate(false);
            mTransform.Detach();
            roots.Remove(this);
            foreach (GameObject o in Subtree(this))
            {
                foreach (Component c in o.components)
                {
                    c.destroyed = true;
                    if (c is MonoBehaviour mb) Scheduler.Forget(mb);
                }
                o.destroyed = true;
            }
        }
    }

    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform mParent;
        Vector3 mLocalPosition;
        Quaternion mLocalRotation = Quaternion.identity;
        Vector3 mLocalScale = new Vector3(1, 1, 1);

        internal Transform() { }

        public Transform parent { get { return mParent; } }
        public int childCount { get { return children.Count; } }
        public Vector3 localScale { get { return mLocalScale; } set { mLocalScale = value; } }
        public Vector3 localPosition { get { return mLocalPosition; } set { mLocalPosition = value; } }
        public Quaternion localRotation { get { return mLocalRotation; } set { mLocalRotation = value; } }
        public Vector3 localEulerAngles { get { return mLocalRotation.eulerAngles; } set { mLocalRotation = Quaternion.Euler(value.x, value.y, value.z); } }

        public Quaternion rotation
        {
            get { return mParent == null ? mLocalRotation : mParent.rotation * mLocalRotation; }
            set { mLocalRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
        }

        /// <summary>
        /// This is a component-wise product of the scales that ignores rotation. In Unity, a
        /// rotated parent mixes its axes into lossyScale. TransformPoint, and through it position,
        /// inherit this simplification.
        /// </summary>
        public Vector3 lossyScale { get { return mParent == null ? mLocalScale : Vector3.Scale(mParent.lossyScale, mLocalScale); } }

        public Vector3 position
        {
            get { return mParent == null ? mLocalPosition : mParent.TransformPoint(mLocalPosition); }
            set { mLocalPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
        }

        public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale, v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }

        // A child by name, or a path of names ("a/b"), inactive children included.
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.children)
                    if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count) throw new UnityException("Transform child out of bounds");
            return children[index];
        }

        public int GetSiblingIndex() { return mParent == null ? GameObject.roots.IndexOf(go) : mParent.children.IndexOf(this); }

        public void SetSiblingIndex(int index)
        {
            if (mParent == null)
            {
                GameObject.roots.Remove(go);
                GameObject.roots.Insert(Math.Max(0, Math.Min(index, GameObject.roots.Count)), go);
                return;
            }
            mParent.children.Remove(this);
            mParent.children.Insert(Math.Max(0, Math.Min(index, mParent.children.Count)), this);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == mParent) return;
            for (Transform t = parent; t != null; t = t.mParent)
                if (t == this) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool was = go.activeInHierarchy;
            Detach();
            mParent = parent;
            if (parent == null) GameObject.roots.Add(go); else parent.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = parent == null ? new Vector3(1, 1, 1) : parent.lossyScale;
                mLocalScale = new Vector3(ps.x == 0 ? 0 : scale.x / ps.x, ps.y == 0 ? 0 : scale.y / ps.y, ps.z == 0 ? 0 : scale.z / ps.z);
            }
            if (was != go.activeInHierarchy) go.Propagate(!was);
        }

        internal void Detach()
        {
            if (mParent != null) mParent.children.Remove(this); else GameObject.roots.Remove(go);
            mParent = null;
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) mLocalRotation = mLocalRotation * q;
            else rotation = q * rotation;
        }

        // Walks the children by index, as Unity's enumerator does.
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++) yield return children[i];
        }

        // The path from the root, e.g. "Canvas/MainView/Title".
        internal string Path() { return mParent == null ? name : mParent.Path() + "/" + name; }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// The value is only stored: no anchors, pivot or rect react to it, unlike Unity's
        /// RectTransform.
        /// </summary>
        public Vector2 sizeDelta { get; set; }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }
}
