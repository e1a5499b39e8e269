/*
 * A List that Unity can serialize. Its contents are copied into the serialized inner list before
 * saving and copied back after loading, replacing whatever the list held.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ListWrap<TValue> : List<TValue>, ISerializationCallbackReceiver
{
    [SerializeField]
    private List<TValue> list = new List<TValue>();

    public ListWrap()
    {
    }

    public void OnBeforeSerialize()
    {
        if (list == null)
            list = new List<TValue>();
        list.Clear();
        list.AddRange(this);
    }

    public void OnAfterDeserialize()
    {
        Clear();
        if (list != null)
            AddRange(list);
    }
}
