using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// String-keyed dictionary that Unity can serialize: entries are copied to parallel key and value
/// lists before saving and back after loading.
/// </summary>
[System.Serializable]
public class SerializableStringDictionary<TValue> : Dictionary<string, TValue>, ISerializationCallbackReceiver
{
    [SerializeField]
    private List<string> keys = new List<string>();
    [SerializeField]
    private List<TValue> values = new List<TValue>();

    public void OnBeforeSerialize()
    {
        if (keys == null)
            keys = new List<string>();
        if (values == null)
            values = new List<TValue>();
        keys.Clear();
        values.Clear();
        foreach (KeyValuePair<string, TValue> pair in this)
        {
            keys.Add(pair.Key);
            values.Add(pair.Value);
        }
    }

    public void OnAfterDeserialize()
    {
        Clear();
        if (keys == null || values == null)
            return;
        // A key without a value (lists of different lengths) is dropped.
        for (int i = 0; i < Mathf.Min(keys.Count, values.Count); i++)
        {
            this[keys[i]] = values[i];
        }
    }
}
