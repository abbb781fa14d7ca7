// Part of the Unity engine stand-in: AndroidJavaObject and friends, dispatching Java class names to the C# classes of stubs/UnityEngine/Android, and MainThread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // Marks a C# class as the stand-in of one or more Java classes.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    internal sealed class JavaClassAttribute : Attribute
    {
        public readonly string[] names;
        public JavaClassAttribute(params string[] names) { this.names = names; }
    }

    // Work handed to the frame loop from other threads; it runs at the start of the next frame.
    internal static class MainThread
    {
        static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

        internal static void Post(Action action) { queue.Enqueue(action); }

        internal static void RunPosted()
        {
            int n = queue.Count;
            while (n-- > 0 && queue.TryDequeue(out Action a)) Player.Loop.Guard(a);
        }
    }

    public delegate void AndroidJavaRunnable();

    public sealed class AndroidJavaException : Exception
    {
        internal AndroidJavaException(string message, Exception inner = null) : base(message, inner) { }
    }

    public class AndroidJavaObject : IDisposable
    {
        static Dictionary<string, Type> classes;

        internal readonly Type type;
        internal readonly object instance;

        public AndroidJavaObject(string className, params object[] args)
        {
            type = ClassOf(className);
            args = args ?? new object[0];
            var c = (ConstructorInfo)Pick(type.GetConstructors(), args);
            if (c != null)
            {
                instance = Run(() => c.Invoke(Unwrap(c.GetParameters(), args)));
                return;
            }
            throw new AndroidJavaException("java.lang.NoSuchMethodError: no constructor of " + className + " with " + args.Length + " arguments");
        }

        internal AndroidJavaObject(Type type, object instance)
        {
            this.type = type;
            this.instance = instance;
        }

        internal static Type ClassOf(string className)
        {
            lock (typeof(AndroidJavaObject))
            {
                if (classes == null)
                {
                    classes = new Dictionary<string, Type>();
                    foreach (Type t in typeof(AndroidJavaObject).Assembly.GetTypes())
                        foreach (JavaClassAttribute a in t.GetCustomAttributes<JavaClassAttribute>())
                            foreach (string n in a.names) classes[n] = t;
                }
                if (classes.TryGetValue(className, out Type found)) return found;
            }
            throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
        }

        string ClassName
        {
            get
            {
                JavaClassAttribute a = type.GetCustomAttribute<JavaClassAttribute>();
                return a != null && a.names.Length > 0 ? a.names[0] : type.FullName;
            }
        }

        public void Call(string methodName, params object[] args) { Invoke(methodName, args, false); }
        public ReturnType Call<ReturnType>(string methodName, params object[] args) { return Result<ReturnType>(Invoke(methodName, args, false)); }
        public void CallStatic(string methodName, params object[] args) { Invoke(methodName, args, true); }
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return Result<ReturnType>(Invoke(methodName, args, true)); }

        public FieldType Get<FieldType>(string fieldName) { return Result<FieldType>(Member(fieldName, false, false, null)); }
        public void Set<FieldType>(string fieldName, FieldType val) { Member(fieldName, false, true, val); }
        public FieldType GetStatic<FieldType>(string fieldName) { return Result<FieldType>(Member(fieldName, true, false, null)); }

        /// <summary>
        /// Dispose does nothing in this stub; in Unity it frees the Java reference the object
        /// holds.
        /// </summary>
        public void Dispose() { }

        object Invoke(string methodName, object[] args, bool isStatic)
        {
            args = args ?? new object[1];
            if (!isStatic && instance == null) throw new AndroidJavaException("java.lang.NullPointerException: " + ClassName + "." + methodName + " called on a class");
            BindingFlags flags = BindingFlags.Public | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
            MethodBase m = Pick(Array.FindAll(type.GetMethods(flags), x => x.Name == methodName), args);
            if (m != null) return Run(() => m.Invoke(isStatic ? null : instance, Unwrap(m.GetParameters(), args)));
            throw new AndroidJavaException("java.lang.NoSuchMethodError: no method " + ClassName + "." + methodName + " with " + args.Length + " arguments");
        }

        object Member(string name, bool isStatic, bool set, object value)
        {
            BindingFlags flags = BindingFlags.Public | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
            object target = isStatic ? null : instance;
            FieldInfo f = type.GetField(name, flags);
            if (f != null)
            {
                if (!set) return f.GetValue(target);
                f.SetValue(target, Java.Convert(Java.Unwrap(value), f.FieldType));
                return null;
            }
            PropertyInfo p = type.GetProperty(name, flags);
            if (p != null)
            {
                if (!set) return Run(() => p.GetValue(target));
                Run(() => { p.SetValue(target, Java.Convert(Java.Unwrap(value), p.PropertyType)); return null; });
                return null;
            }
            throw new AndroidJavaException("java.lang.NoSuchFieldError: no field " + ClassName + "." + name);
        }

        // The overload with as many parameters whose types take the arguments as they are, else one they convert to.
        static MethodBase Pick(MethodBase[] candidates, object[] args)
        {
            foreach (bool strict in new[] { true, false })
                foreach (MethodBase m in candidates)
                    if (Fits(m.GetParameters(), args, strict)) return m;
            return null;
        }

        static bool Fits(ParameterInfo[] ps, object[] args, bool strict)
        {
            if (ps.Length != args.Length) return false;
            for (int i = 0; i < ps.Length; i++)
            {
                object a = Java.Unwrap(args[i]);
                Type t = ps[i].ParameterType;
                bool fits = a == null ? !t.IsValueType : t.IsInstanceOfType(a) || t == typeof(AndroidJavaObject);
                if (!fits && !strict) fits = (a is IConvertible && typeof(IConvertible).IsAssignableFrom(t)) || (a is Delegate && typeof(Delegate).IsAssignableFrom(t));
                if (!fits) return false;
            }
            return true;
        }

        static object[] Unwrap(ParameterInfo[] ps, object[] args)
        {
            var result = new object[args.Length];
            for (int i = 0; i < args.Length; i++) result[i] = Java.Convert(Java.Unwrap(args[i]), ps[i].ParameterType);
            return result;
        }

        // Runs a Java stand-in; what it throws comes out as an AndroidJavaException.
        static object Run(Func<object> call)
        {
            try { return call(); }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                if (e.InnerException is AndroidJavaException) throw e.InnerException;
                throw new AndroidJavaException(e.InnerException.GetType().FullName + ": " + e.InnerException.Message, e.InnerException);
            }
        }

        static T Result<T>(object value)
        {
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)Java.Wrap(value);
            return (T)Java.Convert(Java.Unwrap(value), typeof(T));
        }

        public override string ToString() { return instance != null ? instance.ToString() : ClassName; }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(ClassOf(className), null) { }
    }

    public class AndroidJavaProxy
    {
        public readonly string javaInterface;

        public AndroidJavaProxy(string javaInterface) { this.javaInterface = javaInterface; }

        // A call from the Java side: the proxy's own method of that name (any access) with as many parameters.
        public virtual AndroidJavaObject Invoke(string methodName, object[] args)
        {
            args = args ?? new object[0];
            MethodInfo m = Reflect.Method(GetType(), methodName, args.Length);
            if (m == null || m.GetParameters().Length != args.Length)
                throw new AndroidJavaException("No such proxy method: " + GetType().Name + "." + methodName + " (" + javaInterface + ")");
            ParameterInfo[] ps = m.GetParameters();
            var values = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
                values[i] = ps[i].ParameterType == typeof(AndroidJavaObject) ? Java.Wrap(args[i]) : Java.Convert(Java.Unwrap(args[i]), ps[i].ParameterType);
            try { return Java.Wrap(m.Invoke(this, values)); }
            catch (TargetInvocationException e) when (e.InnerException != null) { throw e.InnerException; }
        }
    }

    // Conversions between the game's values and the Java stand-ins' C# values.
    internal static class Java
    {
        internal static object Unwrap(object value) { return value is AndroidJavaObject o ? o.instance : value; }

        internal static AndroidJavaObject Wrap(object value)
        {
            if (value == null || value is AndroidJavaObject) return (AndroidJavaObject)value;
            return new AndroidJavaObject(value.GetType(), value);
        }

        internal static object Convert(object value, Type type)
        {
            if (value is Delegate d && typeof(Delegate).IsAssignableFrom(type) && !type.IsInstanceOfType(d))
                return Delegate.CreateDelegate(type, d.Target, d.Method);
            if (type == typeof(AndroidJavaObject)) return Wrap(value);
            return Reflect.Convert(value, type);
        }
    }
}
