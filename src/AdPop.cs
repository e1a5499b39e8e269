using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Persistent blocking pop-up that shows one plain message while the game waits on something. A new
/// Show replaces the message on screen; there is no queue and no button.
/// </summary>
public class AdPop : MonoBehaviour
{
    [SerializeField]
    private GameObject m_panel;
    [SerializeField]
    private Text m_textMessage;

    private static AdPop s_instance = null;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        s_instance = this;
    }

    void OnDestroy()
    {
        if (s_instance == this)
            s_instance = null;
    }

    public static bool Exists()
    {
        return s_instance != null;
    }

    public static void Destroy()
    {
        if (s_instance == null)
            return;

        UnityEngine.Object.Destroy(s_instance.gameObject);
        s_instance = null;
    }

    public static void Show(string message)
    {
        if (s_instance == null)
            return;

        s_instance.m_textMessage.text = message;
        s_instance.m_panel.SetActive(true);
    }

    public static void Hide()
    {
        if (s_instance == null)
            return;

        s_instance.m_panel.SetActive(false);
    }
}
