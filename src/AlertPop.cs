/*
 * Runs one popup window that shows a title, a message in one of three layouts and as many buttons
 * as the prefab holds, and queues further alerts while one is up. The static entry points forward
 * to the single instance registered in Start and do nothing before it exists. The private show
 * method either draws an alert or appends it to m_alertQueue. Closing by a button or by Hide runs
 * ProcessQueue, which re-shows the queue head as a priority alert. Pause puts the visible alert
 * back at the queue front and hides the window until Resume.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class AlertPop : MonoBehaviour {
	#region UI

	/// <summary>
	/// Button objects in display order; their count caps how many buttons an alert may have, and
	/// index i pairs with m_buttonTexts[i] and with index i of the colors passed in.
	/// </summary>
	[SerializeField]
	private List<RectTransform> m_buttonList;
	[SerializeField]
	private Text m_textTitle;
    [SerializeField]
    private Text m_textMessage;
    [SerializeField]
    private Text m_textWrapMessage;
    [SerializeField]
    private Text m_textCenteredMessage;
    [SerializeField]
	private List<Text> m_buttonTexts;
    [SerializeField]
    private RectTransform m_window;
    [SerializeField]
    private GameObject m_holderWrap;
    [SerializeField]
    private GameObject m_holderScroll;
    [SerializeField]
    private GameObject m_holderCentered;
    #endregion

    /// <summary>
    /// True while an alert is on screen; show uses it to decide whether a new alert is queued, and
    /// Hide(id) uses it to decide whether to match the visible alert or the queue.
    /// </summary>
    private bool m_isShowing;
    private string m_currentId = string.Empty;
    /// <summary>
    /// Callback of the visible alert, called with its id and the tapped button index before the
    /// window hides.
    /// </summary>
    private Action<string, int> m_onCloseAction;

    /// <summary>
    /// Alerts waiting to be shown, front first; ProcessQueue takes index 0, while Pause and
    /// priority shows insert at index 0.
    /// </summary>
    private List<AlertQueue> m_alertQueue = new List<AlertQueue>();
    /// <summary>
    /// The visible alert's arguments, kept so Pause or a priority show can put it back into the
    /// queue.
    /// </summary>
    private AlertQueue currentAlert;

    private static AlertPop s_instance = null;

    #region standard unity methods
    void Start()
    {
        //better safe than sorry
        DontDestroyOnLoad(gameObject);

        // Static calls made before this line are ignored; Hide then deactivates the window so the
        // popup starts hidden.
        s_instance = this;
        Hide();
    }

    void OnDestroy()
    {
        s_instance = null;
    }
    #endregion

    #region general methods
    public static bool Exists()
    {
        return s_instance != null;
    }

    public static void Destroy()
    {
        if (s_instance == null)
            return;

        UnityEngine.Object.Destroy(s_instance.gameObject);
    }

    /// <summary>
    /// Index 0 is Yes in green and index 1 is No in red; onClose receives that index.
    /// </summary>
    public static void ShowYesNo(string id, string title, string message, Action<string, int> onClose = null, bool priority = false, AlertType type = AlertType.NoScroll, int size = 400)
    {
        if (s_instance == null)
            return;

        string[] buttons = new string[2] { "Yes", "No" };
        Color[] colors = new Color[2]{ Color.green, Color.red };
        s_instance.show(id, title, message, buttons, colors, onClose, priority, type, size);
    }

    public static void ShowConfirmCancel(string id, string title, string message, Action<string, int> onClose = null, bool priority = false, AlertType type = AlertType.NoScroll, int size = 400)
    {
        if (s_instance == null)
            return;

        string[] buttons = new string[2] { "Confirm", "Cancel" };
        Color[] colors = new Color[2] { Color.green, Color.red };
        s_instance.show(id, title, message, buttons, colors, onClose, priority, type, size);
    }

    public static void ShowAlert(string id, string title, string message, Action<string, int> onClose = null, bool priority = false, AlertType type = AlertType.NoScroll, int size = 400)
    {
        if (s_instance == null)
            return;

        string[] buttons = new string[1] { "Okay" };
        Color[] colors = new Color[1] { Color.green };
        s_instance.show(id, title, message, buttons, colors, onClose, priority, type, size);
    }

    /// <summary>
    /// With zero buttons nothing on the window can be tapped, so the alert stays until Hide or
    /// Hide(id) closes it.
    /// </summary>
    public static void ShowBlocker(string id, string title, string message, Action<string, int> onClose = null, bool priority = false, AlertType type = AlertType.NoScroll, int size = 400)
    {
        if (s_instance == null)
            return;

        string[] buttons = new string[0];
        Color[] colors = new Color[0];
        s_instance.show(id, title, message, buttons, colors, onClose, priority, type, size);
    }

    public static void Show(string id, string title, string message, string[] buttons = null, Action<string,int> onClose = null, bool priority = false, AlertType type = AlertType.NoScroll, int size = 400)
    {
        if (s_instance == null)
            return;

        if (buttons == null)
        {
            buttons = new string[0];
        }

        // Every button gets green.
        Color[] colors = new Color[buttons.Length];
        for (int i = 0; i < colors.Length; i++)
        {
            colors[i] = Color.green;
        }

        s_instance.show(id, title, message, buttons, colors, onClose, priority, type, size);
    }

	/// <summary>
	/// Closes the alert if it is the visible one, which brings up the next queued alert; otherwise
	/// it drops every queued alert with that id and leaves the screen as it is.
	/// </summary>
	public static void Hide(string id)
	{
        if (s_instance == null)
            return;

        if ( s_instance.m_isShowing && s_instance.m_currentId == id )
        {
            s_instance.InternalHide();
        }
        else
        {
            for (int i = 0; i < s_instance.m_alertQueue.Count; ++i)
            {
                if (s_instance.m_alertQueue[i].id == id)
                {
                    // The i-- keeps the loop from skipping the element that shifts into the
                    // removed slot.
                    s_instance.m_alertQueue.RemoveAt(i--);
                }
            }
        }
    }

    /// <summary>
    /// Closes whatever is visible whatever its id, without calling its onClose, then shows the next
    /// queued alert.
    /// </summary>
    public static void Hide()
    {
        if (s_instance == null)
            return;

        s_instance.InternalHide();
    }

    public static void Show(string id, string title, string message, string[] buttons = null, Color[] buttonsColor = null, Action<string, int> onClose = null, bool priority = false, AlertType type = AlertType.NoScroll, int size = 400)
    {
        if (s_instance == null)
            return;

        if ( buttons == null )
        {
            buttons = new string[0];
        }

        s_instance.show(id, title, message, buttons, buttonsColor, onClose, priority, type, size);
    }

    private void show(string id, string title, string message, string[] buttons, Color[] buttonsColor, Action<string, int> onClose = null, bool priority = false, AlertType type = AlertType.NoScroll, int size = 400)
    {
        // An alert with more buttons than the prefab holds is logged and dropped, not queued.
        if ( m_buttonList.Count < buttons.Length)
        {
            DebugTool.LogError("Trying to display more buttons than we've designed!\nAdd more to the alert pop prefab.", null);
            return;
        }

        if ( m_isShowing )
        {
            if (priority)
            {
                // The visible alert goes back to the queue front and this one replaces it on
                // screen, so the older alert is shown again once this one closes.
                m_alertQueue.Insert(0, currentAlert);

            }
            else
            {
                // Non-priority alerts wait at the back while another is up.
                AlertQueue alert = new AlertQueue(id, title, message, buttons, buttonsColor, onClose, type, size);
                m_alertQueue.Add(alert);
                return;
            }
        }
        else
        {
            // Nothing is on screen while the queue holds alerts only when paused, so this call's
            // alert waits behind them for Resume; a priority one (as ProcessQueue re-shows the head
            // it took) goes straight on.
            if (!priority && m_alertQueue.Count > 0 )
            {
                m_alertQueue.Add(new AlertQueue(id, title, message, buttons, buttonsColor, onClose, type, size));
                return;
            }
        }

        m_textTitle.text = title;
        Vector2 wSize = m_window.sizeDelta;
        // Height is capped at 700: size 900 gives 700, and the default 400 stays 400. Width keeps
        // its prefab value.
        wSize.y = Mathf.Min(700, size);
        m_window.sizeDelta = wSize;

        // Only one holder is active for each type, and the message goes only to that holder's
        // Text; the others keep whatever they held.
        m_holderScroll.SetActive(type == AlertType.FreeScroll);
        m_holderWrap.SetActive(type == AlertType.VerticalScroll);
        m_holderCentered.SetActive(type == AlertType.NoScroll);

        switch (type)
        {
            case AlertType.FreeScroll:
                m_textMessage.text = message;
                break;
            case AlertType.NoScroll:
                m_textCenteredMessage.text = message;
                break;
            case AlertType.VerticalScroll:
                m_textWrapMessage.text = message;
                break;
        }

        m_currentId = id;
        m_onCloseAction = onClose;
        currentAlert = new AlertQueue(id, title, message, buttons, buttonsColor, onClose, type, size);

        for( int i = 0; i < m_buttonList.Count; i++)
        {
            if( i < buttons.Length )
            {
                m_buttonList[i].gameObject.SetActive(true);
                m_buttonTexts[i].text = buttons[i];
                // With null colors each button keeps the color it already had.
                if (buttonsColor != null)
                    m_buttonList[i].GetComponent<Graphic>().color = buttonsColor[i];
            }
            else
            {
                m_buttonList[i].gameObject.SetActive(false);
            }
        }
        
        m_isShowing = true;
        this.gameObject.SetActive(true);

        // The event fires only after the window is active and the state is set.
        EventController.OnAlertPopShowing(m_currentId);
    }

    public void ButtonTap(int button)
    {
        ButtonTapped(m_currentId, button);
    }

    private void ButtonTapped(string id, int button)
    {
        if (!m_isShowing)
        {
            DebugTool.LogError("Button got tapped when not showing alert?", null);
            return;
        }

        // The callback runs while m_isShowing is still true, so a non-priority alert it shows is
        // queued and then popped by InternalHide; the dismissed event fires after any next alert
        // is already up.
        if( m_onCloseAction != null )
        {
            m_onCloseAction(id, button);
        }

        InternalHide();

        EventController.OnAlertPopDismissed(id, button);
    }

    public static void Pause()
    {
        if (s_instance == null)
            return;

        s_instance.pause();
    }

    /// <summary>
    /// Only re-shows the queue head when nothing is visible.
    /// </summary>
    public static void Resume()
    {
        if (s_instance == null)
            return;

        s_instance.ProcessQueue();
    }

    /// <summary>
    /// Does nothing if no alert is visible; otherwise it hides without calling onClose and puts the
    /// visible alert first in the queue so Resume re-shows it.
    /// </summary>
    private void pause()
    {
        if (!m_isShowing)
            return;

        m_isShowing = false;
        this.gameObject.SetActive(false);
        m_alertQueue.Insert(0, currentAlert);
    }

    /// <summary>
    /// Every hide tries the queue, so closing one alert shows the next.
    /// </summary>
    private void InternalHide()
    {
        m_isShowing = false;
        this.gameObject.SetActive(false);
        ProcessQueue();
    }

    private void ProcessQueue()
    {
        if( !m_isShowing && m_alertQueue.Count > 0 )
        {
            AlertQueue a = m_alertQueue[0];
            m_alertQueue.RemoveAt(0);
            // Re-shown with the colours it was queued with, at height 400 whatever size it was
            // queued with.
            Show(a.id, a.title, a.message, a.buttons, a.buttonsColor, a.onClose, true, a.type, 400);
        }
    }

    #endregion

    
}
