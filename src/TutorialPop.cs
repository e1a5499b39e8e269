using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a tutorial's messages one at a time next to the object it explains. Each tutorial is shown
/// once: it is marked viewed in the save when its last message is dismissed. Tutorials asked for
/// while one is on screen wait in a queue. GameController pauses on TutorialShowing and resumes on
/// TutorialDismissed, so every showing is matched by exactly one dismissal.
/// </summary>
public class TutorialPop : MonoBehaviour
{
    [SerializeField]
    private GameObject m_panel;
    [SerializeField]
    private RectTransform m_window;
    [SerializeField]
    private Text m_textMessage;

    private string m_currentId = string.Empty;
    private List<string> m_messages;
    private int m_messageIndex;

    private List<KeyValuePair<string, GameObject>> m_queue = new List<KeyValuePair<string, GameObject>>();

    private static TutorialPop s_instance = null;

    void Awake()
    {
        s_instance = this;
    }

    void OnDestroy()
    {
        if (s_instance == this)
            s_instance = null;
    }

    public static void Show(string id, GameObject target)
    {
        if (s_instance == null || !Definitions.Settings.Tutorial || GameSave.TutorialDone.Contains(id))
            return;

        TutorialDefinition def = Definitions.GetTutorial(id);
        if (def == null || def.message.Count == 0)
            return;

        if (s_instance.IsShowing())
        {
            if (s_instance.m_currentId == id)
                return;

            for (int i = 0; i < s_instance.m_queue.Count; i++)
            {
                if (s_instance.m_queue[i].Key == id)
                    return;
            }

            s_instance.m_queue.Add(new KeyValuePair<string, GameObject>(id, target));
            return;
        }

        s_instance.show(def, target);
    }

    /// <summary>
    /// Closes the tutorial on screen without marking it viewed, so it comes back next time, and
    /// drops the queue.
    /// </summary>
    public static void ForceHide()
    {
        if (s_instance == null)
            return;

        s_instance.m_queue.Clear();
        if (s_instance.IsShowing())
        {
            string id = s_instance.m_currentId;
            s_instance.hide();
            EventController.OnTutorialDismissed(id);
        }
    }

    /// <summary>
    /// Wired to the pop-up's button: shows the next message, or closes the tutorial after the last.
    /// </summary>
    public void TutorialNext()
    {
        if (!IsShowing())
            return;

        m_messageIndex++;
        if (m_messageIndex < m_messages.Count)
        {
            m_textMessage.text = m_messages[m_messageIndex];
            return;
        }

        string id = m_currentId;
        GameSave.TutorialViewed(id);
        hide();
        EventController.OnTutorialDismissed(id);

        // Queued tutorials are checked again, as one may have been viewed or turned off meanwhile.
        while (!IsShowing() && m_queue.Count > 0)
        {
            KeyValuePair<string, GameObject> next = m_queue[0];
            m_queue.RemoveAt(0);
            Show(next.Key, next.Value);
        }
    }

    bool IsShowing()
    {
        return !string.IsNullOrEmpty(m_currentId);
    }

    void show(TutorialDefinition def, GameObject target)
    {
        m_currentId = def.id;
        m_messages = def.message;
        m_messageIndex = 0;
        m_textMessage.text = m_messages[0];

        // A target destroyed while its tutorial waited leaves the window where it was.
        if (target != null)
        {
            m_window.position = target.transform.position;
        }

        m_panel.SetActive(true);
        EventController.OnTutorialShowing(m_currentId);
    }

    void hide()
    {
        m_currentId = string.Empty;
        m_messages = null;
        m_panel.SetActive(false);
    }
}
