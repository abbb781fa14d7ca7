// The start: `Player [--phone DIR] [--pref key=value]...` points the engine at the emulated phone, sets the prefs,
// builds the scene and runs the frame loop with the console on standard input until the app quits or input ends.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
    static int Main(string[] args)
    {
        var prefs = new List<string>();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--phone" && i + 1 < args.Length) Phone.Root = Path.GetFullPath(args[++i]);
            else if (args[i] == "--pref" && i + 1 < args.Length && args[i + 1].Contains('=')) prefs.Add(args[++i]);
            else
            {
                Console.Error.WriteLine("usage: Player [--phone DIR] [--pref key=value]...");
                return 2;
            }
        }
        foreach (string pref in prefs)
        {
            string[] kv = pref.Split('=', 2);
            if (int.TryParse(kv[1], out int n)) PlayerPrefs.SetInt(kv[0], n);
            else PlayerPrefs.SetString(kv[0], kv[1]);
        }
        SceneManager.LoadScene(Scene.Build);
        Scene.Woken();
        UnityEngine.Player.Loop.Run(Console.In);
        return 0;
    }
}
