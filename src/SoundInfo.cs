/*
 * Holds the runtime playback settings of one sound, copied from a SoundDefinition by LoadFromDef,
 * together with its loaded AudioClip. Clips come from Resources, or, when UseWWW is set, from a
 * local file through a coroutine run on a MonoBehaviour the caller supplies. References and
 * lastUsedAt are public, and SoundSource updates them as sources start and finish with the sound.
 */
using UnityEngine;
using System.Collections;

public class SoundInfo {

	//Have minimum as default, as that can be used for sounds instead of looping minimum/maximum
	protected string name = string.Empty, id = string.Empty;
	protected string pathToFile = string.Empty;
    protected bool music, useWWW;
    protected AudioClip audioFile;
	protected SoundCollections collection = SoundCollections.SC_NORMAL;
	/// <summary>
	/// Count of sources currently using this sound; SoundSource adds one on play and takes one away
	/// when playback ends.
	/// </summary>
	public int References;
	protected bool waitForLoad = true;
	protected Vector2 volume = new Vector2(1,1), pitch = new Vector2(1,1), pan = new Vector2(0,0);
    protected bool loop;
    protected int priority;
    protected string effectCollection = string.Empty;

    protected float dropoffVolume = 1f, dropoffPitch = 1f, dropoffCutoff = 1f, dropoffPanning = 1f, dropatPanning = 640f;
    protected float dropatVolume = 1f, dropatPitch = 1f, dropatCutoff;

    /// <summary>
    /// Realtime second at which the last reference was released; LoadFromDef starts it far in the
    /// future.
    /// </summary>
    public float lastUsedAt;

    public string Name { get { return name; } }
    public string ID { get { return id; } }
    public string PathToFile { get { return pathToFile; } }
    public bool Music
    {
        get { return music; }
    }

    public bool UseWWW
    {
        get { return useWWW; }
    }

    /// <summary>
    /// True only once a clip exists and Unity reports its data as loaded, so a clip still arriving
    /// through LoadFromWWW reads as not loaded. Setting false unloads and drops the clip; setting
    /// true does nothing.
    /// </summary>
    public bool LoadedInMemory
    {
        get { return audioFile != null && audioFile.loadState == AudioDataLoadState.Loaded; }
        set
        {
            if(!value)
            {
                Resources.UnloadAsset(audioFile);
                audioFile = null;
            }
        }
    }

    public AudioClip AudioFile
    {
        get { return audioFile; }
    }

    public SoundCollections Collection { get { return collection; } }

    public bool WaitForLoad { get { return waitForLoad; } }

    public Vector2 Volume { get { return volume; } }
    public Vector2 Pitch { get { return pitch; } }
    public Vector2 Pan { get { return pan; } }

    public bool Loop { get { return loop; } }

    public int Priority { get { return priority; } }

    public string EffectCollection { get { return effectCollection; } }

    public float DropoffVolume { get { return dropoffVolume; } }

    public float DropoffPitch { get { return dropoffPitch; } }

    public float DropoffCutoff { get { return dropoffCutoff; } }

    public float DropatVolume { get { return dropatVolume; } }

    public float DropatPitch { get { return dropatPitch; } }

    public float DropatCutoff { get { return dropatCutoff; } }

    public float DropoffPanning
    {
        get { return dropoffPanning; }
    }

    public float DropatPanning
    {
        get { return dropatPanning; }
    }

    public int LoadFromDef(SoundDefinition def, MonoBehaviour source)
    {
        if(def != null)
        {
            pathToFile = def.FilePath;
            id = def.id;
            name = def.name;
            useWWW = def.useWWW;
			music = def.Music;
			waitForLoad = def.WaitForLoad;
			collection = (SoundCollections)def.Collection;

            References = 0;
            // 24 * 24 * 60 * 60 is 2,073,600 seconds, about 24 days past the current time.
            lastUsedAt = Time.realtimeSinceStartup + 24 * 24 * 60 * 60;
			
			// Min and max order each range so that x is the low bound and y the high one, whatever
			// order the definition uses. For example, MinimumPitch 1.2 and MaximumPitch 0.8 give
			// pitch (0.8, 1.2).
			pitch.x = Mathf.Min(def.MinimumPitch, def.MaximumPitch);
			pitch.y = Mathf.Max(def.MinimumPitch, def.MaximumPitch);
			
			volume.x = Mathf.Min(def.MinimumVolume, def.MaximumVolume);
            volume.y = Mathf.Max(def.MinimumVolume, def.MaximumVolume);
			
			pan.x = Mathf.Min(def.MinimumPan, def.MaximumPan);
			pan.y = Mathf.Max(def.MinimumPan, def.MaximumPan);

            loop = def.Loop;
            priority = def.Priority;

            dropoffPitch = def.DropoffPitch;
            dropoffVolume = def.DropoffVolume;
            dropoffCutoff = def.DropoffCutoff;

            dropatPitch = def.DropatPitch;
            dropatCutoff = def.DropatCutoff;
            dropatVolume = def.DropatVolume;

            dropoffPanning = def.DropoffPanning;
            dropatPanning = def.DropatPanning;

            effectCollection = def.EffectCollection;

			// Only preloaded definitions return a load result; otherwise -1 is returned after
			// copying, the same value as for a null definition.
			if(def.ForcePreLoad)
				return LoadIntoMemory(true, source);
		}
		return -1;
	}

    IEnumerator LoadFromWWW(string path)
    {
        audioFile = null;
        WWW loader = new WWW("file://" + path);

        if (!string.IsNullOrEmpty(loader.error))
        {
            AlertPop.ShowAlert("sound", "Couldn't load audio file!", loader.error, null, false, AlertType.NoScroll, 400);
            yield break;
        }

        // The clip is taken before the download finishes and is filled in as data arrives, so
        // LoadedInMemory stays false until Unity marks it loaded.
        audioFile = loader.GetAudioClip(false, true);

        while( !loader.isDone )
        {
            yield return null;
        }

        if(!string.IsNullOrEmpty(loader.error))
        {
            AlertPop.ShowAlert("sound", "Couldn't load audio file!", loader.error, null, false, AlertType.NoScroll, 400);
        }
    }
	
    /// <summary>
    /// Returns -2 when there is no path, 1 when a clip is already held and _overrideOld is false,
    /// -1 when a Resources load gives no clip, and 0 otherwise. With UseWWW, 0 only means the
    /// coroutine was started.
    /// </summary>
    public int LoadIntoMemory(bool _overrideOld, MonoBehaviour source)
    {
        if(string.IsNullOrEmpty(pathToFile))
        {
            DebugTool.LogError("Nothing to load.");
            return -2;
        }

        if (audioFile != null && !_overrideOld)
            return 1;

        if (useWWW)
        {
            source.StartCoroutine(LoadFromWWW(pathToFile));
        }
        else
        {
            audioFile = (AudioClip)Resources.Load(pathToFile, typeof(AudioClip));
        }

        if (AudioFile == null && !useWWW)
        {
            DebugTool.LogError("Couldn't load file at: " + pathToFile);
            return -1;
        }

        return 0;
    }

	/// <summary>
	/// Returns 1 if no clip is held, and 0 after unloading it.
	/// </summary>
	public int Unload()
	{
		if(audioFile == null)
			return 1;
		
		Resources.UnloadAsset(audioFile);
		audioFile = null;

        return 0;
	}
}
