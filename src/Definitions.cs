using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Every definition the game reads: the player's settings (kept in PlayerPrefs), the tuning and
/// catalogues from the server, and the achievement, tutorial and audio definitions shipped in
/// Resources/Definitions.
/// </summary>
public static class Definitions
{
    const string c_settingsKey = "Settings";

    public static bool IsRelease = false;
    public static string VersionString = "1.0.0";
    public static string VersionBundle = "1";

    public static MainControlDefinition MainControl = new MainControlDefinition();
    public static List<PowerupDefinition> Powerups = new List<PowerupDefinition>();
    public static List<IAPDefinition> IAPs = new List<IAPDefinition>();
    public static List<AchievementDefinition> Achievements = new List<AchievementDefinition>();
    public static List<TutorialDefinition> Tutorials = new List<TutorialDefinition>();
    public static AudioDefinitions Audio = new AudioDefinitions();

    static SettingsDefinition s_settings = null;
    public static SettingsDefinition Settings
    {
        get
        {
            if (s_settings == null)
            {
                LoadSettings();
            }
            return s_settings;
        }
    }

    static bool s_loaded = false;
    /// <summary>
    /// Setting it true tells everyone waiting for the definitions.
    /// </summary>
    public static bool Loaded
    {
        get { return s_loaded; }
        set
        {
            s_loaded = value;
            if (value)
            {
                EventController.OnDefinitionLoaded();
            }
        }
    }

    /// <summary>
    /// Starts every list afresh, so loading again never doubles them.
    /// </summary>
    public static void Load()
    {
        MainControl = new MainControlDefinition();
        Powerups.Clear();
        IAPs.Clear();
        Achievements = ReadResource<AchievementDefinitions>("Definitions/achievements").def;
        Tutorials = ReadResource<TutorialDefinitions>("Definitions/tutorials").def;
        Audio = ReadResource<AudioDefinitions>("Definitions/audio");
        LoadSettings();
    }

    /// <summary>
    /// A missing or broken file gives an empty definition and an error in the log.
    /// </summary>
    static T ReadResource<T>(string path) where T : new()
    {
        TextAsset text = Resources.Load<TextAsset>(path);
        if (text != null)
        {
            try
            {
                T result = PlayFab.SimpleJson.DeserializeObject<T>(text.text);
                if (result != null)
                {
                    return result;
                }
            }
            catch (System.Exception e)
            {
                DebugTool.LogError("Definitions: " + path + " unreadable: " + e.Message);
                return new T();
            }
        }
        DebugTool.LogError("Definitions: " + path + " missing");
        return new T();
    }

    static void LoadSettings()
    {
        s_settings = null;
        string json = PlayerPrefs.GetString(c_settingsKey, string.Empty);
        if (!string.IsNullOrEmpty(json))
        {
            try
            {
                s_settings = PlayFab.SimpleJson.DeserializeObject<SettingsDefinition>(json);
            }
            catch (System.Exception e)
            {
                DebugTool.LogError("Definitions: settings unreadable: " + e.Message);
            }
        }
        if (s_settings == null)
        {
            s_settings = new SettingsDefinition();
        }
    }

    public static void SaveSettings()
    {
        PlayerPrefs.SetString(c_settingsKey, PlayFab.SimpleJson.SerializeObject(Settings));
        PlayerPrefs.Save();
    }

    public static PowerupDefinition GetPowerup(string name)
    {
        for (int i = 0; i < Powerups.Count; i++)
        {
            if (Powerups[i].name == name)
            {
                return Powerups[i];
            }
        }
        return null;
    }

    public static IAPDefinition GetIAP(string id)
    {
        for (int i = 0; i < IAPs.Count; i++)
        {
            if (IAPs[i].id == id)
            {
                return IAPs[i];
            }
        }
        return null;
    }

    public static AchievementDefinition GetAchievement(string id)
    {
        for (int i = 0; i < Achievements.Count; i++)
        {
            if (Achievements[i].id == id)
            {
                return Achievements[i];
            }
        }
        return null;
    }

    public static TutorialDefinition GetTutorial(string id)
    {
        for (int i = 0; i < Tutorials.Count; i++)
        {
            if (Tutorials[i].id == id)
            {
                return Tutorials[i];
            }
        }
        return null;
    }
}
