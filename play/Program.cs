// The host example: boots the engine stand-in on the game and reads one command a line from
// standard input; prints what a screen would show. The data folder is GAME_DATA, else ./data.
using System;
using System.Globalization;
using UnityEngine;

static class Program
{
    static int Main()
    {
        Engine.Boot();
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            string[] a = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0 || a[0].StartsWith("#"))
                continue;
            bool ok = true;
            switch (a[0])
            {
                case "wait": Engine.Run(Num(a, 1, 1)); break;
                case "show":
                    Console.WriteLine("--- screen at " + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + " s");
                    foreach (string s in Engine.Show()) Console.WriteLine(s);
                    break;
                case "click": ok = Engine.Click(a.Length > 2 ? a[1] + " " + a[2] : Arg(a, 1)); Engine.Step(); break;
                case "toggle": ok = Engine.SetToggle(Arg(a, 1), Arg(a, 2) != "off"); Engine.Step(); break;
                case "type": ok = Engine.Type(Arg(a, 1), Arg(a, 2)); Engine.Step(); break;
                case "touch": Engine.Touch(Num(a, 1, 0), Num(a, 2, 0)); Engine.Step(); break;
                case "release": Engine.Release(); Engine.Step(); break;
                case "key":
                    KeyCode key;
                    ok = Enum.TryParse(Arg(a, 1), true, out key);
                    if (ok) { Engine.Key(key, Arg(a, 2) != "up"); Engine.Step(); }
                    break;
                case "pause": Engine.SendApplicationPause(true); Engine.Step(); break;
                case "resume": Engine.SendApplicationPause(false); Engine.Step(); break;
                case "fbmenu":
                    Type pay = typeof(GameController).Assembly.GetType("Facebook.Unity.Example.Pay");
                    ok = pay != null;
                    if (ok) { new GameObject("Pay").AddComponent(pay); Engine.Step(); }
                    break;
                case "quit": return 0;
                default: ok = false; break;
            }
            if (!ok)
                Console.WriteLine("? " + line);
        }
        return 0;
    }

    static string Arg(string[] a, int i) { return i < a.Length ? a[i] : ""; }

    static float Num(string[] a, int i, float fallback)
    {
        float v;
        return float.TryParse(Arg(a, i), NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : fallback;
    }
}
