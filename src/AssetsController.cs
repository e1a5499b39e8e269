using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Creates objects from the game's prefabs, each registered under its folder and name (e.g.
/// "Engine/EffectsController") when the game starts.
/// </summary>
public static class AssetsController
{
    static Dictionary<string, GameObject> s_prefabs = new Dictionary<string, GameObject>();

    /// <summary>
    /// A later prefab for the same path replaces the earlier one.
    /// </summary>
    public static void Register(string path, GameObject prefab)
    {
        s_prefabs[path] = prefab;
    }

    /// <summary>
    /// The new object is named after the prefab's name; null when nothing is registered there.
    /// </summary>
    public static GameObject CreateObject(string name, string folder)
    {
        GameObject prefab;
        if (!s_prefabs.TryGetValue(folder + name, out prefab) || prefab == null)
        {
            DebugTool.LogError("AssetsController: no prefab at " + folder + name);
            return null;
        }
        GameObject obj = Object.Instantiate(prefab);
        obj.name = name;
        return obj;
    }
}
