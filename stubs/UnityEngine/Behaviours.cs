// Part of the Unity engine stand-in: MonoBehaviour with its messages, Invoke and coroutines, and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's MonoBehaviour, this one has no public StopCoroutine or StopAllCoroutines, so
    /// a coroutine here ends only by running out, by throwing, or through Scheduler.StopCoroutines
    /// or Scheduler.Forget.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        // A script message (Awake, Update, OnApplicationFocus...) found by name, any access; a returned IEnumerator runs as a coroutine.
        internal override void Message(string method, params object[] args)
        {
            MethodInfo m = Reflect.Method(GetType(), method, args.Length);
            if (m == null) return;
            Player.Loop.Guard(() =>
            {
                // Any message that returns an IEnumerator is started as a coroutine here, Awake
                // included, whereas Unity refuses to run Awake as a coroutine and logs an error
                // instead.
                if (m.Invoke(this, m.GetParameters().Length == 0 ? null : args) is IEnumerator e) StartCoroutine(e);
            });
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Scheduler.Start(this, routine);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Reflect.Method(GetType(), methodName, 1);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object[] args = m.GetParameters().Length == 0 ? null : new[] { Reflect.Convert(value, m.GetParameters()[0].ParameterType) };
            return StartCoroutine((IEnumerator)m.Invoke(this, args));
        }

        public void Invoke(string methodName, float time) { Scheduler.Invoke(this, methodName, time, -1); }

        public void InvokeRepeating(string methodName, float time, float repeatRate) { Scheduler.Invoke(this, methodName, time, repeatRate); }

        public void CancelInvoke() { Scheduler.CancelInvoke(this, null); }

        public void CancelInvoke(string methodName) { Scheduler.CancelInvoke(this, methodName); }

        public bool IsInvoking(string methodName) { return Scheduler.IsInvoking(this, methodName); }
    }

    /// <summary>
    /// Unity's Coroutine derives from YieldInstruction and cannot be created with new; this one has
    /// no base class and a public constructor, though only one made by Scheduler.Start is ever
    /// stepped.
    /// </summary>
    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float resumeAt;
        internal int frame;
        internal bool done;
    }

    /// <summary>
    /// In Unity this class and WaitForEndOfFrame and WaitForFixedUpdate below derive from
    /// YieldInstruction; here none of them has a base class.
    /// </summary>
    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame { }

    public sealed class WaitForFixedUpdate { }

    // Something a coroutine may wait on until it is done (WWW, AsyncOperation).
    internal interface IDone
    {
        bool isDone { get; }
    }

    // The coroutines and Invokes of every MonoBehaviour, run by the frame loop.
    internal static class Scheduler
    {
        internal enum Phase { Fixed, Update, EndOfFrame }

        class Invocation
        {
            public MonoBehaviour owner;
            public string name;
            public MethodInfo method;
            public float at, repeat;
        }

        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        // The frame the loop is in: a coroutine resumes after Update no sooner than the frame after it yielded.
        internal static int frame;
        static bool fixedPhase;
        static readonly List<Invocation> invocations = new List<Invocation>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        // Runs the coroutine until it yields something to wait for, or ends.
        static void Step(Coroutine c)
        {
            c.wait = null;
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) Finish(c);
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                if (y is Coroutine other && other.done) continue;
                c.wait = y;
                c.frame = fixedPhase ? frame - 1 : frame;
                if (y is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
                return;
            }
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            coroutines.Remove(c);
        }

        static bool Ready(Coroutine c, Phase phase)
        {
            object w = c.wait;
            if (w is WaitForFixedUpdate) return phase == Phase.Fixed;
            if (w is WaitForEndOfFrame) return phase == Phase.EndOfFrame;
            if (phase != Phase.Update || c.frame >= frame) return false;
            if (w is WaitForSeconds) return Time.time >= c.resumeAt;
            if (w is Coroutine other) return other.done;
            if (w is IDone d) return d.isDone;
            return true;
        }

        internal static void Resume(Phase phase)
        {
            fixedPhase = phase == Phase.Fixed;
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done && Ready(c, phase)) Step(c);
            fixedPhase = false;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (c.owner == (object)owner) Finish(c);
        }

        internal static void Forget(MonoBehaviour owner)
        {
            StopCoroutines(owner);
            invocations.RemoveAll(i => i.owner == (object)owner);
        }

        internal static void Invoke(MonoBehaviour owner, string name, float time, float repeat)
        {
            MethodInfo m = Reflect.Method(owner.GetType(), name, 0);
            if (m == null)
            {
                Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + name + " couldn't be called.");
                return;
            }
            invocations.Add(new Invocation { owner = owner, name = name, method = m, at = Time.time + Math.Max(0, time), repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string name)
        {
            invocations.RemoveAll(i => i.owner == (object)owner && (name == null || i.name == name));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string name)
        {
            return invocations.Exists(i => i.owner == (object)owner && i.name == name);
        }

        // Calls the Invokes that are due; they keep running while their object is inactive, as in Unity.
        internal static void RunInvokes()
        {
            foreach (Invocation i in invocations.ToArray())
            {
                if (Time.time < i.at || !invocations.Contains(i)) continue;
                if (i.repeat > 0) i.at += Math.Max(i.repeat, Time.deltaTime);
                else invocations.Remove(i);
                Player.Loop.Guard(() => i.method.Invoke(i.owner, null));
            }
        }
    }

    // Reflection shared by messages, SendMessage, Invoke, the console and the Java side.
    internal static class Reflect
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        // The method of that name with `args` parameters (with 1 also one without), searched up the class chain.
        internal static MethodInfo Method(Type type, string name, int args)
        {
            lock (cache)
            {
                if (cache.TryGetValue((type, name, args), out MethodInfo found)) return found;
                found = Find(type, name, args) ?? (args == 1 ? Find(type, name, 0) : null);
                cache[(type, name, args)] = found;
                return found;
            }
        }

        static MethodInfo Find(Type type, string name, int args)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(Any))
                    if (m.Name == name && m.GetParameters().Length == args) return m;
            return null;
        }

        // Converts a value (often a string from the console or a boxed number from Java) to the wanted type.
        internal static object Convert(object value, Type type)
        {
            if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            Type under = Nullable.GetUnderlyingType(type) ?? type;
            if (under.IsEnum)
                return value is string s ? Enum.Parse(under, s, true) : Enum.ToObject(under, value);
            if (under == typeof(string)) return value.ToString();
            return System.Convert.ChangeType(value, under, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
