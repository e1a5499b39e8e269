/*
 * Serializable tutorial data: a list of entries, each an id paired with its message strings.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable()]
public class TutorialDefinitions
{
    public List<TutorialDefinition> def = new List<TutorialDefinition>();
}

[Serializable()]
public class TutorialDefinition
{
    public string id = string.Empty;
    public List<string> message = new List<string>();
}
