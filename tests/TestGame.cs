using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Boots the game's own start on the engine stand-in with a fresh data folder, and drives it by name.
/// </summary>
static class TestGame
{
    public static string Boot(string dataPath = null, bool unreachable = false, string facebookName = null)
    {
        if (dataPath == null)
        {
            dataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        }
        Environment.SetEnvironmentVariable("PLAYFAB_UNREACHABLE", unreachable ? "1" : null);
        Environment.SetEnvironmentVariable("FB_FIRST_NAME", facebookName);
        Engine.Boot(dataPath);
        return dataPath;
    }

    /// <summary>
    /// Boots with a fresh data folder, turns tutorials on or off, and names the new player on the
    /// first-time screen.
    /// </summary>
    public static string NamePlayer(string name, bool tutorials)
    {
        string dataPath = Boot();
        Definitions.Settings.Tutorial = tutorials;
        Assert.True(RunUntil(() => Shown("NameField"), 30), "no first-time screen");
        Engine.Type("NameField", name);
        Click("AcceptButton");
        return dataPath;
    }

    public static void Run(float seconds)
    {
        Engine.Run(seconds);
    }

    public static bool RunUntil(Func<bool> condition, float maxSeconds)
    {
        for (float t = 0; t < maxSeconds; t += 1f / 60f)
        {
            if (condition())
            {
                return true;
            }
            Engine.Step();
        }
        return condition();
    }

    public static void Click(string name)
    {
        Assert.True(Engine.Click(name), "no active button " + name);
    }

    public static string Text(string name)
    {
        GameObject go = Engine.Find(name);
        return go == null ? null : go.GetComponent<UnityEngine.UI.Text>().text;
    }

    public static bool Shown(string name)
    {
        return Engine.Find(name) != null;
    }

    /// <summary>
    /// A player as the server stand-in keeps it in the data folder.
    /// </summary>
    public static JToken ServerPlayer(string dataPath, string playFabId)
    {
        JObject server = JObject.Parse(File.ReadAllText(Path.Combine(dataPath, "playfab-server.json")));
        return server["Players"].First(p => (string)p["PlayFabId"] == playFabId);
    }
}
