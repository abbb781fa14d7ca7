// Part of the Unity engine stand-in: the frame loop that runs the scene, with the console between frames.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace UnityEngine.Player
{
    /*
     * The Player builds the scene inside SceneManager.LoadScene(build), then calls Loop.Run(Console.In).
     * Run plays frames (~60 a second, or Application.targetFrameRate) while a background thread reads console lines;
     * between two frames one command runs (see Commands). It returns when Application.Quit() was called ("quit") or
     * the input has ended and every command read has run; OnApplicationQuit goes out first and PlayerPrefs are saved.
     * A frame: work posted from other threads (MainThread.Post), the console's input for this frame, coroutines waiting
     * for WaitForFixedUpdate, Start then Update of active and enabled behaviours, due Invokes, coroutines, then those
     * waiting for WaitForEndOfFrame.
     */
    public static class Loop
    {
        internal static volatile bool quitting;
        static readonly Stopwatch clock = new Stopwatch();
        static bool focused;

        public static void Run(TextReader input)
        {
            var lines = new ConcurrentQueue<string>();
            bool ended = false;
            var reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null) lines.Enqueue(line);
                Volatile.Write(ref ended, true);
            }) { IsBackground = true };
            reader.Start();
            quitting = focused = false;
            Time.now = 0;
            clock.Restart();
            double waitUntil = 0;
            while (!quitting)
            {
                double start = clock.Elapsed.TotalSeconds;
                Frame();
                if (!quitting && Input.pending.Count == 0 && clock.Elapsed.TotalSeconds >= waitUntil)
                {
                    bool inputEnded = Volatile.Read(ref ended);
                    if (lines.TryDequeue(out string line)) waitUntil = Commands.Execute(line, clock.Elapsed.TotalSeconds);
                    else if (inputEnded && lines.IsEmpty) quitting = true;
                }
                double period = 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
                double rest = start + period - clock.Elapsed.TotalSeconds;
                if (rest > 0 && !quitting) Thread.Sleep(TimeSpan.FromSeconds(rest));
            }
            Broadcast("OnApplicationQuit");
            foreach (Behaviour b in Behaviours()) b.SetLive(false);
            PlayerPrefs.Save();
            Console.Out.Flush();
        }

        static void Frame()
        {
            float now = (float)clock.Elapsed.TotalSeconds;
            Time.delta = Time.now == 0 && now < 0.1f ? 1f / 60 : now - Time.now;
            Time.now = now;
            Scheduler.frame++;
            MainThread.RunPosted();
            Input.NextFrame();
            Scheduler.Resume(Scheduler.Phase.Fixed);
            List<MonoBehaviour> live = Behaviours().ConvertAll(b => b as MonoBehaviour).FindAll(b => b != null && b.isActiveAndEnabled);
            foreach (MonoBehaviour b in live)
                if (!b.started && b.isActiveAndEnabled && !b.destroyed)
                {
                    b.started = true;
                    b.Message("Start");
                }
            if (!focused)
            {
                focused = true;
                Broadcast("OnApplicationFocus", true);
            }
            foreach (MonoBehaviour b in live)
                if (b.started && b.isActiveAndEnabled && !b.destroyed) b.Message("Update");
            Scheduler.RunInvokes();
            Scheduler.Resume(Scheduler.Phase.Update);
            Scheduler.Resume(Scheduler.Phase.EndOfFrame);
        }

        // The awoken behaviours of active objects, in hierarchy order.
        static List<Behaviour> Behaviours()
        {
            var found = new List<Behaviour>();
            foreach (GameObject o in GameObject.All())
                if (o.activeInHierarchy)
                    foreach (Component c in o.components)
                        if (c is Behaviour b && b.awoken) found.Add(b);
            return found;
        }

        // Sends an application message (OnApplicationFocus, OnApplicationQuit...) to every awoken behaviour of an active object.
        internal static void Broadcast(string message, params object[] args)
        {
            foreach (Behaviour b in Behaviours())
                if (!b.destroyed) b.Message(message, args);
        }

        // Runs a callback of the game; an exception is logged and the loop goes on, as in Unity.
        internal static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Debug.LogException(e);
            }
        }
    }
}
