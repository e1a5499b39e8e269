using System;
using UnityEngine;

/// <summary>
/// One alert waiting for its turn in AlertPop, kept as it was asked for.
/// </summary>
public class AlertQueue
{
    public string id;
    public string title;
    public string message;
    public string[] buttons;
    public Color[] buttonsColor;
    public Action<string, int> onClose;
    public AlertType type;
    public int size;

    public AlertQueue(string id, string title, string message, string[] buttons, Color[] buttonsColor, Action<string, int> onClose, AlertType type, int size)
    {
        this.id = id;
        this.title = title;
        this.message = message;
        this.buttons = buttons;
        this.buttonsColor = buttonsColor;
        this.onClose = onClose;
        this.type = type;
        this.size = size;
    }
}
