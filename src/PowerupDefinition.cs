/*
 * Serializable power-up data, loadable directly or from a PlayFab catalog item.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class PowerupDefinitions
{
    public List<PowerupDefinition> def = new List<PowerupDefinition>();
}

[System.Serializable]
public class PowerupDefinition
{
    public string name = "Invalid";
    public float time = 0;

    public float mod = 1;

    public int priority = 0;
    public bool stack = false;
    public List<string> removes = new List<string>();
    public float spawnWeight = 1;
    public int minLevel = 0;
    public bool otherPlayer = false;

    public PowerupDefinition()
    {
    }

    public PowerupDefinition(PlayFab.ClientModels.CatalogItem item)
    {
        // Parses the item's CustomData JSON into a temporary definition and copies each field
        // over. The removes list is shared with that temporary rather than copied.
        PowerupDefinition p = PlayFab.SimpleJson.DeserializeObject<PowerupDefinition>(item.CustomData);
        name = p.name;
        time = p.time;
        mod = p.mod;
        priority = p.priority;
        stack = p.stack;
        removes = p.removes;
        spawnWeight = p.spawnWeight;
        minLevel = p.minLevel;
        otherPlayer = p.otherPlayer;
    }
}
