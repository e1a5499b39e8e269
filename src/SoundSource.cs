/*
 * Plays one SoundInfo on its own AudioSource, either flat or as a world sound whose volume, pitch
 * and panning depend on its distance from a listener. Play records the info, takes a reference on
 * it and starts loading when needed; if the info waits for load, playback is deferred to Update.
 * Update reapplies distance effects and starts deferred playback. When playback ends, Update
 * releases the reference, deactivates the object and signals that music has finished. Playback
 * needs audioSource, which ForceStart adds.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SoundSource : MonoBehaviour {

    public bool Playing;
    public AudioSource audioSource;
    public SoundInfo soundInfo;
    public float playedAt;

    /// <summary>
    /// Set while playback waits for the clip to load. During that time _volume, _panning and _pitch
    /// hold the caller's values, until InternalPlay replaces them with randomised base values.
    /// </summary>
    bool playWhenReady;
    float _volume, _panning, _pitch;
    bool _worldpos, _updatepos;
    GameObject _listener;

    bool _paused;

    public float SecondsLeft
    {
        get
        {
            if (soundInfo == null || soundInfo.AudioFile == null)
                return 0f;

            // Clip length minus the time since playedAt, floored at zero; a 10 second clip started
            // 3 seconds ago gives 7.
            return Mathf.Max(0, soundInfo.AudioFile.length - (Time.realtimeSinceStartup - playedAt));
        }
    }

    public bool IsWorldSound { get { return _worldpos; } }

    public GameObject Listener
    {
        get
        {
            return _listener;
        }
        set
        {
            _listener = value;
        }
    }

    public void ForceStart()
    {
        audioSource = gameObject.AddComponent<AudioSource>();
        gameObject.SetActive(false);
    }

    public void Play(SoundInfo info, Vector3 position, GameObject listener, bool keep_updated = false, float volume = 1, float panning = 0, float pitch = 1)
    {
        // Music ignores position and goes through the flat overload with zero panning.
        if(info.Music)
        {
            Play(info, volume, 0, pitch);
            return;
        }

        if (!Playing)
        {
            soundInfo = info;
            Playing = true;
            _updatepos = keep_updated;
            _worldpos = true;
            transform.position = position;
            _listener = listener;
            gameObject.SetActive(true);
            info.References += 1;

            if (!info.LoadedInMemory)
            {
                info.LoadIntoMemory(false, this);
                if (info.WaitForLoad)
                {
                    playWhenReady = true;
                    _volume = volume;
                    _panning = panning;
                    _pitch = pitch;
                }
                else
                {
                    InternalPlay(soundInfo.AudioFile, volume, panning, pitch, soundInfo.Loop);
                }
            }
            else
            {
                InternalPlay(soundInfo.AudioFile, volume, panning, pitch, soundInfo.Loop);
            }
        }
    }

    public void Play(SoundInfo info, float volume = 1, float panning = 0, float pitch = 1)
    {
        // A playing source is reused only when both the current and the new sound are music, which
        // lets a track be switched on the same source. soundInfo is read only when Playing is set.
        if (!Playing || soundInfo.Music && info.Music)
        {
            soundInfo = info;
            Playing = true;
            _worldpos = false;
            _updatepos = false;
            transform.localPosition = Vector3.zero;
            gameObject.SetActive(true);
            info.References += 1;

            if (info.UseWWW)
                AnalyticSystem.ReportEvent("custom_song");

            if (!info.LoadedInMemory)
            {
                info.LoadIntoMemory(false, this);
                if (info.WaitForLoad)
                {
                    playWhenReady = true;
                    _volume = volume;
                    _panning = panning;
                    _pitch = pitch;
                }
                else
                {
                    InternalPlay(soundInfo.AudioFile, volume, panning, pitch, soundInfo.Loop);
                }
            }
            else
            {
                InternalPlay(soundInfo.AudioFile, volume, panning, pitch, soundInfo.Loop);
            }
        }
    }

    public void Stop()
    {
        if(audioSource != null)
        {
            audioSource.Stop();
        }
    }

    public void Pause()
    {
        if (audioSource != null)
        {
            audioSource.Pause();
        }
    }

    public void Resume()
    {
        if (audioSource != null)
        {
            audioSource.Play();
        }
    }

    void InternalPlay(AudioClip Clip, float Volume, float Panning, float pitch, bool Loop)
    {
        // Base values are drawn through RandomController from each range's bounds. Volume and
        // pitch are used as factors and pan as an offset, and all three are stored so Update can
        // reapply distance effects to them.
        _volume = Volume * RandomController.GetFloat(soundInfo.Volume.y, soundInfo.Volume.x);
        _pitch = pitch * RandomController.GetFloat(soundInfo.Pitch.y, soundInfo.Pitch.x);
        _panning = Panning + RandomController.GetFloat(soundInfo.Pan.y, soundInfo.Pan.x);

        Volume = CalculateVolume(_volume, this);
        pitch = CalculatePitch(_pitch, this);
        Panning = CalculatePanning(_panning, this);
       
        // When the same looping clip, matched by name, is already playing, only its settings
        // change, so it carries on without restarting and playedAt is kept.
        if(Loop && audioSource.clip != null && audioSource.clip.name == Clip.name && audioSource.isPlaying)
        {
            audioSource.volume = Volume;
            audioSource.panStereo = Panning;
            audioSource.loop = Loop;
            audioSource.pitch = pitch;
            return;
        }

        audioSource.clip = Clip;
        audioSource.volume = Volume;
        audioSource.panStereo = Panning;
        audioSource.loop = Loop;
        audioSource.pitch = pitch;

        audioSource.Play();

        playedAt = Time.realtimeSinceStartup;
    }

    void OnApplicationPause(bool pause)
    {
        _paused = pause;
    }

    void Update()
    {
        if (_paused)
            return;

        // Only world sounds started with keep_updated follow distance changes after they start.
        if (_worldpos && _updatepos)
        {
            audioSource.volume = CalculateVolume(_volume, this);
            audioSource.pitch = CalculatePitch(_pitch, this);
            audioSource.panStereo = CalculatePanning(_panning, this);
        }

        if (playWhenReady)
        {
            if (soundInfo.LoadedInMemory)
            {
                playWhenReady = false;
                InternalPlay(soundInfo.AudioFile, _volume, _panning, _pitch, soundInfo.Loop);
            }
            else if (soundInfo.AudioFile == null)
            {
                // Finished on the next Update, which releases the reference and hides the source.
                playWhenReady = false;
            }

            // While a play is deferred, the end-of-playback check below is skipped for this frame.
            return;
        }

        if (!Playing)
            return;

        // A stopped AudioSource marks the end, including a clip that never loaded. The reference
        // is released, and lastUsedAt is stamped when the count reaches zero.
        if(!audioSource.isPlaying && !playWhenReady)
        {
            if (soundInfo != null)
            {
                soundInfo.References -= 1;
                if (soundInfo.References <= 0)
                {
                    soundInfo.lastUsedAt = Time.realtimeSinceStartup;
                }
            }

            Playing = false;
            audioSource.Stop();
            gameObject.SetActive(false);

            if(soundInfo != null && soundInfo.Music)
            {
                EventController.OnMusicFinished(soundInfo.ID);
            }
        }
    }

    /// <summary>
    /// Scales by the distance beyond DropatVolume times DropoffVolume, clamped to 0..1. With the
    /// defaults 1 and 1, a listener 0.5 units away gives 0 and one 2 units away gives full volume.
    /// Without a listener or a main camera, the value is unchanged.
    /// </summary>
    static float CalculateVolume(float v, SoundSource inst)
    {
        if (!inst._worldpos)
            return v;

        GameObject listener = inst.Listener;
        if (listener == null && Camera.main != null)
            listener = Camera.main.gameObject;

        if (listener == null)
            return v;

        float distance = Vector3.Distance(inst.transform.position, listener.transform.position);

        return v * Mathf.Clamp01((distance - inst.soundInfo.DropatVolume) * inst.soundInfo.DropoffVolume);
    }

    /// <summary>
    /// Uses the same clamped formula with the pitch settings. With DropatPitch 0 and DropoffPitch
    /// 1, a listener 0.5 units away halves the pitch, and from 1 unit away the base pitch is kept.
    /// </summary>
    static float CalculatePitch(float v, SoundSource inst)
    {
        if (!inst._worldpos)
            return v;

        GameObject listener = inst.Listener;
        if (listener == null && Camera.main != null)
            listener = Camera.main.gameObject;

        if (listener == null)
            return v;

        float distance = Vector3.Distance(inst.transform.position, listener.transform.position);

        return v * Mathf.Clamp01((distance - inst.soundInfo.DropatPitch) * inst.soundInfo.DropoffPitch);
    }

    static float CalculatePanning(float v, SoundSource inst)
    {
        if (!inst._worldpos)
            return v;

        GameObject listener = inst.Listener;
        Camera cam = Camera.main;
        float distance = 0f;

        if (cam == null)
            return v;

        if (listener == null)
            listener = cam.gameObject;

        // Horizontal offset as a fraction of the orthographic view width, which is
        // orthographicSize * aspect * 2. Camera.main is required even when a listener is set.
        distance = (listener.transform.position.x - inst.transform.position.x) / (cam.orthographicSize * cam.aspect * 2);

        // For example, DropatPanning 0.1, DropoffPanning 2 and an offset of 0.3 give (0.3 - 0.1) *
        // 2 = 0.4, which is added to v and clamped to -1..1; an offset of -0.3 gives -0.4.
        return Mathf.Max(-1, Mathf.Min(1, v + (distance - inst.soundInfo.DropatPanning * Mathf.Sign(distance)) * inst.soundInfo.DropoffPanning));
    }

}
