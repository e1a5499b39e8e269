using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Persistent owner of every playing sound. Builds one SoundInfo per audio definition and a pool of
/// SoundSources per collection (sizes from the audio definitions, one source for music), then
/// raises SoundControllerReady. Effects are silent while sound is off, music while music is off.
/// </summary>
public class SoundController : MonoBehaviour
{
    private Dictionary<SoundCollections, List<SoundSource>> m_pools = new Dictionary<SoundCollections, List<SoundSource>>();
    private Dictionary<string, SoundInfo> m_infos = new Dictionary<string, SoundInfo>();
    private bool m_ready;
    private bool m_musicOn;

    private static SoundController s_instance = null;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        s_instance = this;

        EventController.SoundToggled += HandleSoundToggled;
        EventController.MusicToggled += HandleMusicToggled;
    }

    void Start()
    {
        // The definitions are normally read by the time the first frame runs; otherwise the pools
        // wait for them.
        if (Definitions.Audio != null && Definitions.Audio.def.Count > 0)
        {
            Setup();
        }
        else
        {
            EventController.DefinitionLoaded += HandleDefinitionLoaded;
        }
    }

    void OnDestroy()
    {
        if (s_instance == this)
            s_instance = null;

        EventController.SoundToggled -= HandleSoundToggled;
        EventController.MusicToggled -= HandleMusicToggled;
        EventController.DefinitionLoaded -= HandleDefinitionLoaded;
    }

    void HandleDefinitionLoaded()
    {
        EventController.DefinitionLoaded -= HandleDefinitionLoaded;
        Setup();
    }

    void Setup()
    {
        if (m_ready || Definitions.Audio == null)
            return;

        AudioDefinitions audio = Definitions.Audio;
        for (int i = 0; i < audio.def.Count; i++)
        {
            // The first definition of an id wins, as GetDef finds the first too.
            if (m_infos.ContainsKey(audio.def[i].id))
                continue;

            SoundInfo info = new SoundInfo();
            info.LoadFromDef(audio.def[i], this);
            m_infos.Add(audio.def[i].id, info);
        }

        CreatePool(SoundCollections.SC_UI, audio.UI_Count);
        CreatePool(SoundCollections.SC_ALERT, audio.Alert_Count);
        CreatePool(SoundCollections.SC_NORMAL, audio.Normal_Count);
        CreatePool(SoundCollections.SC_AMBIENT, audio.Ambient_Count);
        CreatePool(SoundCollections.SC_MUSIC, 1);

        m_musicOn = Definitions.Settings.MusicVolume > 0;
        m_ready = true;
        EventController.OnSoundControllerReady();
    }

    void CreatePool(SoundCollections collection, int count)
    {
        List<SoundSource> pool = new List<SoundSource>();
        for (int i = 0; i < count; i++)
        {
            GameObject go = new GameObject(collection + "_" + i.ToString("D2"));
            go.transform.SetParent(transform, false);
            SoundSource source = go.AddComponent<SoundSource>();
            source.ForceStart();
            pool.Add(source);
        }
        m_pools[collection] = pool;
    }

    /// <summary>
    /// Stops a source without it reporting a finished track.
    /// </summary>
    static void Release(SoundSource source)
    {
        if (!source.Playing)
            return;

        source.Stop();
        source.Playing = false;
        if (source.soundInfo != null)
        {
            source.soundInfo.References -= 1;
        }
        source.gameObject.SetActive(false);
    }

    /// <summary>
    /// A free source of the sound's collection, or, when all are busy, the one playing longest.
    /// </summary>
    SoundSource GetSource(SoundInfo info)
    {
        List<SoundSource> pool;
        if (!m_pools.TryGetValue(info.Collection, out pool) || pool.Count == 0)
            return null;

        SoundSource oldest = pool[0];
        for (int i = 0; i < pool.Count; i++)
        {
            if (!pool[i].Playing)
                return pool[i];

            if (pool[i].playedAt < oldest.playedAt)
                oldest = pool[i];
        }

        Release(oldest);
        return oldest;
    }

    /// <summary>
    /// Null when nothing plays: no definition has the id, sound is off, or the pools are not ready.
    /// </summary>
    SoundInfo GetEffectInfo(string id)
    {
        SoundInfo info;
        if (!m_ready || string.IsNullOrEmpty(id) || !m_infos.TryGetValue(id, out info))
            return null;

        if (Definitions.Settings.SoundVolume <= 0)
            return null;

        return info;
    }

    public static SoundSource PlayEffect(string id, float volume = 1, float pan = 0, float pitch = 1)
    {
        SoundInfo info;
        SoundSource source = GetEffectSource(id, out info);
        if (source != null)
            source.Play(info, volume * Definitions.Settings.SoundVolume, pan, pitch);
        return source;
    }

    public static SoundSource PlayEffect(string id, Vector3 position, GameObject listener, bool keepUpdated = false, float volume = 1, float pan = 0, float pitch = 1)
    {
        SoundInfo info;
        SoundSource source = GetEffectSource(id, out info);
        if (source != null)
            source.Play(info, position, listener, keepUpdated, volume * Definitions.Settings.SoundVolume, pan, pitch);
        return source;
    }

    static SoundSource GetEffectSource(string id, out SoundInfo info)
    {
        info = s_instance == null ? null : s_instance.GetEffectInfo(id);
        return info == null ? null : s_instance.GetSource(info);
    }

    /// <summary>
    /// Plays the track on the music source, replacing the one playing. Asking for the track already
    /// playing leaves it running. Null while music is off or when no definition has the id.
    /// </summary>
    public static SoundSource PlayMusic(string id)
    {
        if (s_instance == null || !s_instance.m_ready || !s_instance.m_musicOn || string.IsNullOrEmpty(id))
            return null;

        SoundInfo info;
        if (!s_instance.m_infos.TryGetValue(id, out info))
            return null;

        SoundSource source = s_instance.m_pools[SoundCollections.SC_MUSIC][0];
        if (source.Playing && source.soundInfo == info)
            return source;

        Release(source);
        source.Play(info, Definitions.Settings.MusicVolume, 0, 1);
        return source;
    }

    /// <summary>
    /// Sets the music state before the MusicToggled event reaches this controller, for listeners
    /// that play music from their own handler of that event.
    /// </summary>
    public static void PrematurelySetMusic(bool on)
    {
        if (s_instance == null)
            return;

        s_instance.HandleMusicToggled(on);
    }

    public static SoundDefinition GetDef(string id)
    {
        if (Definitions.Audio == null || string.IsNullOrEmpty(id))
            return null;

        List<SoundDefinition> defs = Definitions.Audio.def;
        for (int i = 0; i < defs.Count; i++)
        {
            if (defs[i].id == id)
                return defs[i];
        }
        return null;
    }

    /// <summary>
    /// The music definitions in file order.
    /// </summary>
    public static List<SoundDefinition> GetMusicDefs()
    {
        List<SoundDefinition> songs = new List<SoundDefinition>();
        if (Definitions.Audio == null)
            return songs;

        List<SoundDefinition> defs = Definitions.Audio.def;
        for (int i = 0; i < defs.Count; i++)
        {
            if (defs[i].Music)
                songs.Add(defs[i]);
        }
        return songs;
    }

    public static SoundDefinition GetRandomMusicDef()
    {
        List<SoundDefinition> songs = GetMusicDefs();
        if (songs.Count == 0)
            return null;

        return songs[RandomController.GetInt(songs.Count)];
    }

    void HandleSoundToggled(bool on)
    {
        if (on)
            return;

        foreach (KeyValuePair<SoundCollections, List<SoundSource>> pool in m_pools)
        {
            if (pool.Key == SoundCollections.SC_MUSIC)
                continue;

            for (int i = 0; i < pool.Value.Count; i++)
            {
                Release(pool.Value[i]);
            }
        }
    }

    void HandleMusicToggled(bool on)
    {
        m_musicOn = on;
        if (!on && m_pools.ContainsKey(SoundCollections.SC_MUSIC))
        {
            Release(m_pools[SoundCollections.SC_MUSIC][0]);
        }
    }
}
