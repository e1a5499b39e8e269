/*
 * Batches save data and currency changes, sends them through EventController requests, and reacts
 * to the success and failure events. SaveValue holds one entry as text plus public and rank flags,
 * and CurrencyValue tracks an amount and its change since the last save. SaveController keeps a
 * pending game buffer, a second buffer that takes writes while a game save is in flight, and a
 * currency buffer. Update debounces SaveGame calls, while the handlers swap or merge buffers and
 * flag a retry. Game data and currencies have separate in-flight locks.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SaveValue
{
    /// <summary>
    /// Holds the string constructor's text as given; every other constructor stores JSON.
    /// </summary>
    string m_value = string.Empty;
    bool m_isPublic;
    bool m_isRank;

    public SaveValue(string value, bool isPublic = false, bool isRank = false)
    {
        m_value = value;
        m_isPublic = isPublic;
        m_isRank = isRank;
    }

    public SaveValue(int value, bool isPublic = false, bool isRank = false)
    {
        m_value = PlayFab.SimpleJson.SerializeObject(value);
        m_isPublic = isPublic;
        m_isRank = isRank;
    }

    public SaveValue(float value, bool isPublic = false, bool isRank = false)
    {
        m_value = PlayFab.SimpleJson.SerializeObject(value);
        m_isPublic = isPublic;
        m_isRank = isRank;
    }

    public SaveValue(Color value, bool isPublic = false, bool isRank = false)
    {
        // A colour is stored as a four-float JSON array in r, g, b, a order.
        m_value = PlayFab.SimpleJson.SerializeObject(new float[] { value.r, value.g, value.b, value.a });
        m_isPublic = isPublic;
        m_isRank = isRank;
    }

    public SaveValue(System.DateTime value, bool isPublic = false, bool isRank = false)
    {
        m_value = PlayFab.SimpleJson.SerializeObject(value);
        m_isPublic = isPublic;
        m_isRank = isRank;
    }

    public string GetString() { return m_value; }

    /// <summary>
    /// Any parse failure yields 0 rather than an exception.
    /// </summary>
    public int GetInt()
    {
        try
        {
            return PlayFab.SimpleJson.DeserializeObject<int>(m_value);
        }
        catch
        {
            return 0;
        }
    }

    public float GetFloat()
    {
        try
        {
            return PlayFab.SimpleJson.DeserializeObject<float>(m_value);
        }
        catch
        {
            return 0.0f;
        }
    }

    /// <summary>
    /// Static form of GetColor for a raw string. Missing trailing components stay 0 because
    /// Color.clear is all zero, so "[1,0.5]" gives (1, 0.5, 0, 0); unparseable text gives
    /// Color.clear.
    /// </summary>
    public static Color GetColorS(string value)
    {
        try
        {
            float[] t = PlayFab.SimpleJson.DeserializeObject<float[]>(value);

            Color c = Color.clear;

            if (t.Length >= 1) c.r = t[0];
            if (t.Length >= 2) c.g = t[1];
            if (t.Length >= 3) c.b = t[2];
            if (t.Length >= 4) c.a = t[3];

            return c;
        }
        catch
        {
            return Color.clear;
        }
    }


    public Color GetColor()
    {
        try
        {
            float[] t = PlayFab.SimpleJson.DeserializeObject<float[]>(m_value);

            Color c = Color.clear;

            if (t.Length >= 1) c.r = t[0];
            if (t.Length >= 2) c.g = t[1];
            if (t.Length >= 3) c.b = t[2];
            if (t.Length >= 4) c.a = t[3];

            return c;
        }
        catch
        {
            return Color.clear;
        }
    }

    public System.DateTime GetDate()
    {
        try
        {
            return PlayFab.SimpleJson.DeserializeObject<System.DateTime>(m_value);
        }
        catch
        {
            // An unparseable date falls back to the current UTC time.
            return System.DateTime.UtcNow;
        }
    }

    public string StringValue { get { return m_value; } }
    public bool IsPublic { get { return m_isPublic; } }
    public bool IsRank { get { return m_isRank; } }
}

[System.Serializable]
public class CurrencyValue
{
    int m_value;
    /// <summary>
    /// Net change accumulated since the last Saving call.
    /// </summary>
    int m_dif;
    /// <summary>
    /// Change handed to the last save, which Failed restores.
    /// </summary>
    int m_lastDif;

    public CurrencyValue(int set_value)
    {
        m_value = set_value;
        m_dif = 0;
        m_lastDif = 0;
    }

    public int Value
    {
        get { return m_value; }
        // Setting the value records the delta: going from 100 to 130 adds 30 to the difference,
        // and a later drop to 120 brings it to 20.
        set
        {
            m_dif += (value - m_value);
            m_value = value;
        }
    }

    public int Difference { get { return m_dif; } }

    /// <summary>
    /// Marks the start of a send: the pending change moves to m_lastDif and counting restarts at 0.
    /// </summary>
    public void Saving()
    {
        m_lastDif = m_dif;
        m_dif = 0;
    }

    /// <summary>
    /// Puts the failed send's change back on top of anything added since. Example: 30 sent, then 5
    /// more added, then a failure leaves 35.
    /// </summary>
    public void Failed()
    {
        m_dif += m_lastDif;
    }

    /// <summary>
    /// A value from the server replaces the amount and drops any pending change.
    /// </summary>
    public int Loaded
    {
        set
        {
            m_dif = 0;
            m_value = value;
        }
    }

    /// <summary>
    /// Sets the amount without counting toward Difference.
    /// </summary>
    public int NewValue
    {
        set
        {
            m_value = value;
        }
    }
}

public class SaveController : MonoBehaviour
{
    static SaveController s_instance = null;
    public static bool Exists() { return s_instance != null; }

    /// <summary>
    /// Set through SaveLocked; while true, Update starts no save.
    /// </summary>
    bool m_forceLock;
    /// <summary>
    /// True while a game save request is in flight; new writes then go to m_lockBuffer.
    /// </summary>
    bool m_saveLocked;
    /// <summary>
    /// True while a currency save request is in flight.
    /// </summary>
    bool m_currencyLocked;
    /// <summary>
    /// Requests a save after the shorter 3 second wait instead of 15.
    /// </summary>
    bool m_retriggerSave;
    /// <summary>
    /// When false, an in-flight game save also makes SaveLocked report true.
    /// </summary>
    bool m_allowLockedWrite = true;
    /// <summary>
    /// Times come from Time.realtimeSinceStartup, so they keep advancing when timeScale is 0.
    /// </summary>
    float m_lastSave;
    float m_lastTrigger;
    /// <summary>
    /// Pending entries; this is also the buffer handed to the request while one is in flight.
    /// </summary>
    Dictionary<string, SaveValue> m_saveBuffer = new Dictionary<string, SaveValue>();
    /// <summary>
    /// Writes made during an in-flight save; after success it becomes the pending buffer.
    /// </summary>
    Dictionary<string, SaveValue> m_lockBuffer = new Dictionary<string, SaveValue>();

    Dictionary<string, CurrencyValue> m_currencyBuffer = new Dictionary<string, CurrencyValue>();

    /// <summary>
    /// Only positive differences count, so a currency whose net change is zero or a decrease is not
    /// treated as pending.
    /// </summary>
    bool CurrencyUpdatesAvailable()
    {
        List<string> keys = new List<string>(m_currencyBuffer.Keys);
        for (int i = 0; i < keys.Count; i++)
        {
            if (m_currencyBuffer[keys[i]].Difference > 0)
                return true;
        }
        return false;
    }
 
    /// <summary>
    /// Reports true when forced, or when a game save is in flight and locked writes are disallowed;
    /// with no instance it is false and setting it does nothing.
    /// </summary>
    public static bool SaveLocked
    {
        get
        {
            if (s_instance != null)
                return (!s_instance.m_allowLockedWrite && s_instance.m_saveLocked) || s_instance.m_forceLock;
            else
                return false;
        }
        set
        {
            if (s_instance != null)
                s_instance.m_forceLock = value;
        }
    }

    public static bool IsSaving { get { if (s_instance == null) return false; return s_instance.m_saveLocked; } }

    void Awake()
    {
        s_instance = this;
        DontDestroyOnLoad(this.gameObject);

        m_lastSave = Time.realtimeSinceStartup;
        m_lastTrigger = Time.realtimeSinceStartup;

        EventController.GameSaved += HandleGameSaved;
        EventController.GameSaveFailed += HandleGameSaveFailed;

        EventController.CurrenciesSaved += HandleCurrenciesSaved;
        EventController.CurrenciesSaveFailed += HandleCurrenciesSaveFailed;
        EventController.CurrenciesResponse += HandleCurrencyResponse;
    }

    private void OnDestroy()
    {
        s_instance = null;

        EventController.GameSaved -= HandleGameSaved;
        EventController.GameSaveFailed -= HandleGameSaveFailed;

        EventController.CurrenciesSaved -= HandleCurrenciesSaved;
        EventController.CurrenciesSaveFailed -= HandleCurrenciesSaveFailed;
        EventController.CurrenciesResponse -= HandleCurrencyResponse;
    }

    Dictionary<string, SaveValue> GetActiveBuffer()
    {
        // Routes writes away from the buffer the in-flight request was given.
        if (m_saveLocked)
            return m_lockBuffer;
        return m_saveBuffer;
    }

    public static void SaveGame()
    {
        if (s_instance == null)
            return;

        // Only sets a flag and a timestamp. Update waits for 3 quiet seconds, so a burst of calls
        // becomes one save.
        s_instance.m_retriggerSave = true;
        s_instance.m_lastTrigger = Time.realtimeSinceStartup;
    }

    public static void ForceSave()
    {
        if (s_instance == null)
            return;

        // Bypasses the Update timers and m_forceLock, but Save still won't restart a channel that
        // is already in flight.
        s_instance.Save();
    }

    public static void UpdateKey(string key, SaveValue value)
    {
        // Null values are dropped, and a repeated key keeps only its newest value.
        if (s_instance == null || value == null)
            return;

        s_instance._UpdateKey(key, value);
    }

    void _UpdateKey(string key, SaveValue value)
    {
        Dictionary<string, SaveValue> activeBuffer = GetActiveBuffer();

        if (!activeBuffer.ContainsKey(key))
            activeBuffer.Add(key, value);
        else
            activeBuffer[key] = value;
    }

    public static void UpdateCurrency(string key, int value, bool dontAdd = false)
    {
        if (s_instance == null)
            return;

        s_instance._UpdateCurrency(key, value, dontAdd);
    }

    void _UpdateCurrency(string key, int value, bool dontAdd = false)
    {
        if (!m_currencyBuffer.ContainsKey(key))
        {
            // A new currency starts at 0, so adding 50 to an unknown key records a difference of
            // 50; with dontAdd the difference stays 0.
            CurrencyValue newCurrency = new CurrencyValue(0);
            if(dontAdd)
                newCurrency.NewValue = value;
            else
                newCurrency.Value = value;

            m_currencyBuffer.Add(key, newCurrency);
        }
        else
        {
            if (dontAdd)
                m_currencyBuffer[key].NewValue = value;
            else
                m_currencyBuffer[key].Value = value;
        }
    }

    void Save()
    {
        // Each channel starts only when it isn't already in flight and has something to send. The
        // pending buffer itself is passed, and writes made before the result arrives go to
        // m_lockBuffer.
        if (!m_saveLocked && m_saveBuffer.Count > 0)
        {
            m_saveLocked = true;
            m_retriggerSave = false;

            EventController.OnSaveGameRequest(m_saveBuffer);
        }

        if(!m_currencyLocked && CurrencyUpdatesAvailable())
        {
            m_currencyLocked = true;
            m_retriggerSave = false;

            EventController.OnSaveCurrencyRequest(m_currencyBuffer);
        }
    }

    void HandleGameSaved()
    {
        if (m_saveLocked)
        {
            // On success the sent entries are dropped and writes made during the save become the
            // new pending set; a retry is flagged if anything remains.
            m_saveBuffer = m_lockBuffer;
            m_saveLocked = false;
            m_lockBuffer = new Dictionary<string, SaveValue>();
            m_lastSave = Time.realtimeSinceStartup;

            if (m_saveBuffer.Count > 0 || CurrencyUpdatesAvailable())
                m_retriggerSave = true;
        }
    }

    void HandleCurrenciesSaved()
    {
        if (m_currencyLocked)
        {
            m_currencyLocked = false;
            m_lastSave = Time.realtimeSinceStartup;

            // Pending game data counts only if no game save is in flight.
            if((!m_saveLocked && m_saveBuffer.Count > 0) || CurrencyUpdatesAvailable())
                m_retriggerSave = true;
        }
    }

    void HandleGameSaveFailed()
    {
        if (m_saveLocked)
        {
            // On failure the sent entries are kept and writes made during the save are laid over
            // them, so the newest value per key wins.
            List<string> keys = new List<string>(m_lockBuffer.Keys);
            for (int i = 0; i < keys.Count; i++)
            {
                if (m_saveBuffer.ContainsKey(keys[i]))
                    m_saveBuffer[keys[i]] = m_lockBuffer[keys[i]];
                else
                    m_saveBuffer.Add(keys[i], m_lockBuffer[keys[i]]);
            }

            m_saveLocked = false;
            m_lockBuffer.Clear();
            m_lockBuffer = new Dictionary<string, SaveValue>();
            m_retriggerSave = true;
        }
    }

    void HandleCurrenciesSaveFailed()
    {
        if (m_currencyLocked)
        {
            List<string> keys = new List<string>(m_currencyBuffer.Keys);
            for (int i = 0; i < keys.Count; i++)
            {
                // Each currency adds back the change from the failed send.
                m_currencyBuffer[keys[i]].Failed();
            }

            m_currencyLocked = false;
            m_retriggerSave = true;
        }
    }

    /// <summary>
    /// Amounts loaded from the server clear pending differences, and unknown currencies are added
    /// with none.
    /// </summary>
    void HandleCurrencyResponse(Dictionary<string, int> currencies)
    {
        List<string> keys = new List<string>(currencies.Keys);
        for (int i = 0; i < keys.Count; i++)
        {
            if (m_currencyBuffer.ContainsKey(keys[i]))
            {
                m_currencyBuffer[keys[i]].Loaded = currencies[keys[i]];
            }
            else
            {
                m_currencyBuffer.Add(keys[i], new CurrencyValue(currencies[keys[i]]));
            }
        }
    }

    void Update()
    {
        if (m_forceLock)
            return;

        // Nothing happens while the game buffer is empty or in flight, or within 3 seconds of the
        // last SaveGame call. After that, a flagged retry saves once the last save is over 3
        // seconds old, and anything else waits 15. Example: SaveGame at 100 s with the last save
        // at 90 s sends just after 103 s. Currency changes alone don't start a save here; they go
        // out with the next Save call.
        if (m_saveBuffer.Count > 0 && !m_saveLocked)
        {
            if (Time.realtimeSinceStartup - m_lastTrigger <= 3)
                return;

            if (m_retriggerSave && (Time.realtimeSinceStartup - m_lastSave) > 3)
            {
                Save();
            }
            else if ((Time.realtimeSinceStartup - m_lastSave) > 15)
            {
                Save();
            }
        }
    }
}
