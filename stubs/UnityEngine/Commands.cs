// Part of the Unity engine stand-in: the console commands that stand in for the user's fingers and eyes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine.UI;

namespace UnityEngine.Player
{
    /*
     * One command a line; words split on spaces, "double quotes" keep spaces. Each line is echoed as "> line".
     * Messages of the console itself start with "console: ". OBJECT is a name (first in hierarchy order, an active
     * one preferred) or a path from a root ("Canvas/MainView/Title").
     *   tap OBJECT METHOD [ARG]  calls METHOD (any access) of the first component of OBJECT that has it, as a tap
     *                            on its control would; ARG (the rest of the line) is converted to the parameter's type;
     *                            optional parameters may be left out. Refused ("console: tap refused: ...") when OBJECT
     *                            is not active in the hierarchy, or it or a parent CanvasGroup is not interactable.
     *   set OBJECT FIELD VALUE   sets a field (any access) or else a property of the first component that has it;
     *                            VALUE is converted ("null"; an object name for a GameObject or component field).
     *   key KEYCODE              Input.GetKeyDown(KEYCODE) is true for one frame.
     *   drag X1 Y1 X2 Y2         one finger (and the mouse) down at X1,Y1, moved over 10 frames to X2,Y2, then up.
     *   pinch FROM TO            two fingers around the screen's centre, their distance going from FROM to TO.
     *   rotate                   turns the phone; the screen turns with it only under ScreenOrientation.AutoRotation.
     *   wait SECONDS             frames run on, no command for that long.
     *   screen                   "path: text" for each enabled Text on an active object, in hierarchy order.
     *   show OBJECT              "path: active=.. activeSelf=.. position=(..) rotation=(..) scale=(..)" (local values).
     *   show OBJECT MEMBER       "path.MEMBER = value": the field or property `set` would set, read.
     *   show OBJECT METHOD [ARG] "path.METHOD(ARG) = value": what METHOD, called as `tap` calls it, answers.
     *   quit                     Application.Quit().
     */
    internal static class Commands
    {
        const int Steps = 10;

        static void Say(string text) { Debug.Write("console: " + text); }

        // Runs one line; returns the time until which the next command waits.
        internal static double Execute(string line, double now)
        {
            List<string> w = Words(line);
            if (w.Count == 0 || w[0].StartsWith("#")) return now;
            Debug.Write("> " + line.Trim());
            try
            {
                switch (w[0])
                {
                    case "tap": Need(w, 3); Tap(w[1], w[2], w.Count > 3 ? string.Join(" ", w.GetRange(3, w.Count - 3)) : null); break;
                    case "set": Need(w, 4); Set(w[1], w[2], string.Join(" ", w.GetRange(3, w.Count - 3))); break;
                    case "key": Need(w, 2); Input.pending.Enqueue(new Input.Frame { key = (KeyCode)Enum.Parse(typeof(KeyCode), w[1], true) }); break;
                    case "drag": Need(w, 5); Drag(Num(w[1]), Num(w[2]), Num(w[3]), Num(w[4])); break;
                    case "pinch": Need(w, 3); Pinch(Num(w[1]), Num(w[2])); break;
                    case "rotate":
                        Screen.Rotate();
                        Say("phone " + (Screen.phoneLandscape ? "landscape" : "portrait") + ", screen " + Screen.width + "x" + Screen.height);
                        break;
                    case "wait": Need(w, 2); return now + Num(w[1]);
                    case "screen": PrintScreen(); break;
                    case "show": Need(w, 2); if (w.Count > 2) ShowMember(w[1], w[2], w.Count > 3 ? string.Join(" ", w.GetRange(3, w.Count - 3)) : null); else Show(w[1]); break;
                    case "quit": Application.Quit(); break;
                    default: Say("unknown command '" + w[0] + "'"); break;
                }
            }
            catch (Exception e)
            {
                Say("bad command '" + line.Trim() + "': " + e.Message);
            }
            return now;
        }

        static List<string> Words(string line)
        {
            var words = new List<string>();
            var sb = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in line)
            {
                if (c == '"') { quoted = !quoted; any = true; }
                else if (c == ' ' && !quoted)
                {
                    if (any) words.Add(sb.ToString());
                    sb.Clear();
                    any = false;
                }
                else { sb.Append(c); any = true; }
            }
            if (any) words.Add(sb.ToString());
            return words;
        }

        static void Need(List<string> w, int count)
        {
            if (w.Count < count) throw new ArgumentException("too few arguments");
        }

        static float Num(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        static GameObject Obj(string spec)
        {
            GameObject o = GameObject.Find(spec, true);
            if (o == null) throw new ArgumentException("no object '" + spec + "'");
            return o;
        }

        static void Tap(string spec, string method, string arg)
        {
            GameObject o = Obj(spec);
            string path = o.transform.Path();
            if (!o.activeInHierarchy) { Say("tap refused: " + path + " is not active"); return; }
            for (Transform t = o.transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                Selectable s = t == o.transform ? t.GetComponent<Selectable>() : null;
                if ((g != null && (!g.interactable || !g.blocksRaycasts)) || (s != null && !s.interactable))
                {
                    Say("tap refused: " + path + " is not interactable");
                    return;
                }
            }
            if (!Call(o, method, arg, out _)) Say("no method '" + method + "' on " + path);
        }

        // Calls METHOD (any access) of the first component of o that has it, with ARG converted or without; false if none has it.
        static bool Call(GameObject o, string method, string arg, out object answer)
        {
            answer = null;
            foreach (Component c in o.components.ToArray())
                for (Type type = c.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
                    foreach (MethodInfo m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name != method) continue;
                        ParameterInfo[] ps = m.GetParameters();
                        int required = Array.FindAll(ps, p => !p.IsOptional).Length;
                        if (arg == null ? required > 0 : ps.Length == 0 || required > 1) continue;
                        var args = new object[ps.Length];
                        for (int i = 0; i < ps.Length; i++) args[i] = ps[i].IsOptional ? ps[i].DefaultValue : null;
                        if (arg != null) args[0] = Value(arg, ps[0].ParameterType);
                        object result = null;
                        Loop.Guard(() => result = m.Invoke(c, args));
                        answer = result;
                        return true;
                    }
            return false;
        }

        static void Set(string spec, string member, string value)
        {
            GameObject o = Obj(spec);
            foreach (Component c in o.components.ToArray())
            {
                MemberInfo m = Member(c, member);
                if (m is FieldInfo f) { f.SetValue(c, Value(value, f.FieldType)); return; }
                if (m is PropertyInfo p && p.CanWrite)
                {
                    object v = Value(value, p.PropertyType);
                    Loop.Guard(() => p.SetValue(c, v));
                    return;
                }
            }
            Say("no field '" + member + "' on " + o.transform.Path());
        }

        // "path.MEMBER = value" of the first component with that field or property: what `set` sets, read back.
        // Else "path.METHOD(ARG) = answer" of a method called as `tap` calls it.
        static void ShowMember(string spec, string member, string arg)
        {
            GameObject o = Obj(spec);
            foreach (Component c in o.components.ToArray())
            {
                MemberInfo m = arg == null ? Member(c, member) : null;
                if (m == null) continue;
                object v = m is FieldInfo f ? f.GetValue(c) : ((PropertyInfo)m).GetValue(c);
                Debug.Write(o.transform.Path() + "." + member + " = " + Convert.ToString(v ?? "null", CultureInfo.InvariantCulture));
                return;
            }
            if (Call(o, member, arg, out object answer))
                Debug.Write(o.transform.Path() + "." + member + "(" + arg + ") = " + Convert.ToString(answer ?? "null", CultureInfo.InvariantCulture));
            else Say("no field or method '" + member + "' on " + o.transform.Path());
        }

        // A field (any access, up the class chain) or else a property of the component.
        static MemberInfo Member(Component c, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type type = c.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo f = type.GetField(name, flags | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            return c.GetType().GetProperty(name, flags);
        }

        static object Value(string text, Type type)
        {
            if (text == "null" && !type.IsValueType) return null;
            if (typeof(GameObject).IsAssignableFrom(type)) return Obj(text);
            if (typeof(Component).IsAssignableFrom(type))
            {
                foreach (Component c in Obj(text).components)
                    if (type.IsInstanceOfType(c)) return c;
                throw new ArgumentException("no " + type.Name + " on '" + text + "'");
            }
            return Reflect.Convert(text, type);
        }

        static Touch Finger(int id, Vector2 at, Vector2 before, TouchPhase phase)
        {
            return new Touch { fingerId = id, position = at, deltaPosition = at - before, phase = phase };
        }

        static void Drag(float x1, float y1, float x2, float y2)
        {
            Vector2 prev = new Vector2(x1, y1);
            for (int i = 0; i <= Steps + 1; i++)
            {
                float k = Math.Min(i, Steps) / (float)Steps;
                var at = new Vector2(x1 + (x2 - x1) * k, y1 + (y2 - y1) * k);
                TouchPhase phase = i == 0 ? TouchPhase.Began : i <= Steps ? TouchPhase.Moved : TouchPhase.Ended;
                Input.pending.Enqueue(new Input.Frame { touches = new[] { Finger(0, at, prev, phase) } });
                prev = at;
            }
        }

        static void Pinch(float from, float to)
        {
            float cx = Screen.width / 2f, cy = Screen.height / 2f, last = from;
            for (int i = 0; i <= Steps + 1; i++)
            {
                float d = from + (to - from) * Math.Min(i, Steps) / Steps;
                TouchPhase phase = i == 0 ? TouchPhase.Began : i <= Steps ? TouchPhase.Moved : TouchPhase.Ended;
                Input.pending.Enqueue(new Input.Frame
                {
                    touches = new[]
                    {
                        Finger(0, new Vector2(cx - d / 2, cy), new Vector2(cx - last / 2, cy), phase),
                        Finger(1, new Vector2(cx + d / 2, cy), new Vector2(cx + last / 2, cy), phase),
                    }
                });
                last = d;
            }
        }

        static void PrintScreen()
        {
            foreach (GameObject o in GameObject.All())
                if (o.activeInHierarchy)
                    foreach (Component c in o.components)
                        if (c is Text t && t.enabled)
                            Debug.Write(o.transform.Path() + ": " + t.text.Replace("\r", "").Replace("\n", "\\n"));
        }

        static void Show(string spec)
        {
            GameObject o = Obj(spec);
            Transform t = o.transform;
            Debug.Write(string.Format(CultureInfo.InvariantCulture, "{0}: active={1} activeSelf={2} position={3} rotation={4} scale={5}",
                t.Path(), o.activeInHierarchy, o.activeSelf, V(t.localPosition), V(t.localEulerAngles), V(t.localScale)));
        }

        static string V(Vector3 v) { return string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", v.x, v.y, v.z); }
    }
}
