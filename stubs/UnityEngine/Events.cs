// Part of the Unity engine stand-in: UnityEvent with persistent (scene) and runtime listeners, EventSystem, and scene loading.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    public enum UnityEventCallState { Off = 0, EditorAndRuntime = 1, RuntimeOnly = 2 }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> persistent = new List<UnityAction<T0>>();
        readonly List<UnityEventCallState> states = new List<UnityEventCallState>();
        readonly List<UnityAction<T0>> runtime = new List<UnityAction<T0>>();

        // A listener the scene sets up (the Inspector's list); the Player adds these while building the scene.
        public void AddPersistentListener(UnityAction<T0> call)
        {
            persistent.Add(call);
            states.Add(UnityEventCallState.RuntimeOnly);
        }

        public void SetPersistentListenerState(int index, UnityEventCallState state) { states[index] = state; }

        public void AddListener(UnityAction<T0> call) { runtime.Add(call); }

        // Persistent listeners first (those not Off), then runtime ones, as Unity calls them; an exception goes to the caller.
        public void Invoke(T0 arg0)
        {
            var calls = new List<UnityAction<T0>>();
            for (int i = 0; i < persistent.Count; i++)
                if (states[i] != UnityEventCallState.Off) calls.Add(persistent[i]);
            calls.AddRange(runtime);
            foreach (UnityAction<T0> call in calls) call(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        static readonly EventSystem instance = new EventSystem();

        public static EventSystem current { get { return instance; } }

        // Nothing is laid out or drawn, so no pointer is ever over a UI object: console drags act on the scene.
        public bool IsPointerOverGameObject() { return false; }
        public bool IsPointerOverGameObject(int pointerId) { return false; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Builds the scene with no lifecycle running (as a scene file is read), then wakes it as Unity loads a scene:
        // Awake and OnEnable of each active object's behaviours, in hierarchy order. Start comes before the first Update.
        // The objects of a scene loaded before are destroyed first.
        public static void LoadScene(Action build)
        {
            foreach (GameObject old in GameObject.roots.ToArray()) Object.Destroy(old);
            GameObject.loading = true;
            try { build(); }
            finally { GameObject.loading = false; }
            foreach (GameObject o in GameObject.All())
                foreach (Component c in o.components.ToArray())
                    if (c is Behaviour b && o.activeInHierarchy) b.SetLive(true);
        }
    }
}
