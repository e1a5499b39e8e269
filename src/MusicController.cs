/*
 * Drives particle systems from live audio analysis and chooses which music track plays next.
 * Playback goes through SoundController, and the first non-null audio source gets an
 * AudioProcessor added to its GameObject and registered with this object, so beat and spectrum
 * callbacks land here. Spectrum callbacks set the emission rate and sideways offset for five band
 * groups, and each beat emits one particle per beat system. EventController events are subscribed
 * in Start and removed in OnDestroy, and track choices are saved to settings.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MusicController : MonoBehaviour, AudioProcessor.AudioCallbacks
{
	SoundSource audioSource;
	/// <summary>
	/// Every play path creates a processor only while this is null, so one exists at a time until
	/// muting clears it.
	/// </summary>
	AudioProcessor processor;

	/// <summary>
	/// Element 0 of each group is offset to +x, element 2 to -x, and the others stay at x = 0.
	/// </summary>
	public ParticleSystem[] myLowestParticles;
	public ParticleSystem[] myLowParticles;
	public ParticleSystem[] myMidParticles;
	public ParticleSystem[] myHighParticles;
	public ParticleSystem[] myHightestParticles;

	public ParticleSystem[] myBeatParticles; 

	float[] lastSpectrum = new float[5];
	bool[] lastTrigger = new bool[5];

	void AudioProcessor.AudioCallbacks.onOnbeatDetected()
	{
        for (int i = 0; i < myBeatParticles.Length; i++)
            myBeatParticles[i].Emit(1);
    }

	void AudioProcessor.AudioCallbacks.onSpectrum(float[] spectrum)
	{
		// Each band is guarded by the array length: a 3-value spectrum updates only the lowest,
		// low and mid groups and leaves the rest as they were.
		if (spectrum.Length >= 1)
		{
			for (int i = 0; i < myLowestParticles.Length; i++)
			{
				// Band n reads spectrum[n - 1] and passes n, from 1 to 5, as the band index.
				myLowestParticles[i].SetEmissionRate(GetEmission(spectrum[0], 1));
				float emitDist = GetDistance(spectrum[0], 1);
				// With emitDist 2, element 0 sits at x = 2, element 2 at x = -2 and element 1 at x
				// = 0.
				myLowestParticles[i].transform.localPosition = new Vector3(emitDist * (i == 2 ? -1 : i == 0 ? 1 : 0), 0, 0);
            }
		}

		if (spectrum.Length >= 2)
		{
			for (int i = 0; i < myLowParticles.Length; i++)
			{
				myLowParticles[i].SetEmissionRate(GetEmission(spectrum[1], 2));
				float emitDist = GetDistance(spectrum[1], 2);
				myLowParticles[i].transform.localPosition = new Vector3(emitDist * (i == 2 ? -1 : i == 0 ? 1 : 0), 0, 0);
            }
		}

		if (spectrum.Length >= 3)
		{
			for (int i = 0; i < myMidParticles.Length; i++)
			{
				myMidParticles[i].SetEmissionRate(GetEmission(spectrum[2], 3));
				float emitDist = GetDistance(spectrum[2], 3);
				myMidParticles[i].transform.localPosition = new Vector3(emitDist * (i == 2 ? -1 : i == 0 ? 1 : 0), 0, 0);
			}
		}

		if (spectrum.Length >= 4)
		{
			for (int i = 0; i < myHighParticles.Length; i++)
			{
				myHighParticles[i].SetEmissionRate(GetEmission(spectrum[3], 4));
				float emitDist = GetDistance(spectrum[3], 4);
				myHighParticles[i].transform.localPosition = new Vector3(emitDist * (i == 2 ? -1 : i == 0 ? 1 : 0), 0, 0);
			}
		}

		if (spectrum.Length >= 5)
		{
			for (int i = 0; i < myHightestParticles.Length; i++)
			{
				myHightestParticles[i].SetEmissionRate(GetEmission(spectrum[4], 5));
				float emitDist = GetDistance(spectrum[4], 5);
				myHightestParticles[i].transform.localPosition = new Vector3(emitDist * (i == 2 ? -1 : i == 0 ? 1 : 0), 0, 0);
			}
		}


		lastSpectrum = spectrum;

    }

    private void Start()
    {
		EventController.MenuLoaded += HandleMenuLoaded;
		EventController.MusicChanged += HandleMusicChanged;
		EventController.MusicFinished += HandleMusicFinished;
		EventController.MusicToggled += HandleMuted;
	}

	void HandleMenuLoaded()
	{
        if(Definitions.Settings.MusicVolume == 0)
        {
			HandleMuted(false);
        }
        // Resumes the saved track, or a random definition when none is saved.
        StartCoroutine(WaitToPlay(string.IsNullOrEmpty(Definitions.Settings.MusicPlaying) ? SoundController.GetRandomMusicDef().id : Definitions.Settings.MusicPlaying));
    }

	void HandleMusicChanged(string id)
	{
		Definitions.Settings.MusicPlaying = id;
		Definitions.SaveSettings();
		audioSource = SoundController.PlayMusic(id);
		if (processor == null && audioSource != null)
		{
			processor = audioSource.gameObject.AddComponent<AudioProcessor>();
			processor.addAudioCallback(this);
        }
	}

	/// <summary>
	/// Repeat replays the same id and wins over random; with neither set, the next track in the
	/// list follows.
	/// </summary>
	void HandleMusicFinished(string id)
	{
        // reset next song
        if (Definitions.Settings.MusicRepeat)
        {
            StartCoroutine(WaitToPlay(id));
        }
        else
        {
            if (Definitions.Settings.MusicRandom)
            {
                Definitions.Settings.MusicPlaying = SoundController.GetRandomMusicDef().id;
                Definitions.SaveSettings();
				StartCoroutine(WaitToPlay(Definitions.Settings.MusicPlaying));
            }
            else
            {
                List<SoundDefinition> songs = SoundController.GetMusicDefs();
                for (int i = 0; i < songs.Count; i++)
                {
                    if (songs[i].id == Definitions.Settings.MusicPlaying)
                    {
                        // Modulo wraps around: with 3 songs and the current one at index 2, (2 +
                        // 1) % 3 gives 0. An id missing from the list starts nothing.
                        string newID = songs[(i + 1) % songs.Count].id;
                        Definitions.Settings.MusicPlaying = newID;
                        Definitions.SaveSettings();
                        StartCoroutine(WaitToPlay(newID));
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts the track after two end-of-frame waits, then attaches a processor if none exists.
    /// </summary>
    IEnumerator WaitToPlay(string id)
    {
        yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		audioSource = SoundController.PlayMusic(id);
		if (processor == null && audioSource != null)
		{
			processor = audioSource.gameObject.AddComponent<AudioProcessor>();
			processor.addAudioCallback(this);
		}
	}

	private void OnDestroy()
	{
		// The processor lives on the audio source's object, not on this one, so the callback is
		// removed here.
		if (processor != null) processor.removeAudioCallback(this);
		EventController.MusicChanged -= HandleMusicChanged;
        EventController.MusicFinished -= HandleMusicFinished;
        EventController.MenuLoaded -= HandleMenuLoaded;
		EventController.MusicToggled -= HandleMuted;
	}

	/// <summary>
	/// Squares 1 + value * k, with k taken from the band index, subtracts 1, floors at 0 and scales
	/// by 5; value 0 gives 1 - 1 = 0, so a silent band emits nothing.
	/// </summary>
	public static float GetEmission(float value, int spect)
    {
		return Mathf.Max(0, Mathf.Pow(1 + value * (MathStuff.Pinch01((spect - .5f) / 60f, 20) * 90), 2) - 1) * 5;
    }

	/// <summary>
	/// Linear in the band index, times 200; the second argument to Pinch01 falls as the band rises,
	/// from 45 for band 1 to 25 for band 5.
	/// </summary>
	public float GetDistance(float value, int spect)
    {
		return spect * MathStuff.Pinch01(.0075f - value * .5f, 5  * (10 - spect)) * 200;
	}

	/// <summary>
	/// false detaches and destroys the processor and poses the particles from fixed low levels;
	/// true plays the saved track or a fixed fallback id and reattaches a processor.
	/// </summary>
	void HandleMuted(bool music)
    {
		if (!music)
		{
			if (processor != null)
			{
				processor.removeAudioCallback(this);
				Destroy(audioSource.GetComponent<AudioProcessor>());
				processor = null;
			}
			// Levels fall with the band: 0.005, 0.004, 0.003, 0.002 and 0.001.
			float[] mutedSpectrum = new float[5];
			for (int i = 0; i< 5; i++)
            {
				mutedSpectrum[i] = (5 - i) * .001f;
            }
			for (int i = 0; i < myLowestParticles.Length; i++)
			{
				myLowestParticles[i].SetEmissionRate(GetEmission(mutedSpectrum[0], 2));
				float emitDist = GetDistance(mutedSpectrum[0], 1);
				myLowestParticles[i].transform.localPosition = new Vector3(emitDist * (i == 2 ? -1 : i == 0 ? 1 : 0), 0, 0);
			}

			for (int i = 0; i < myLowParticles.Length; i++)
			{
				myLowParticles[i].SetEmissionRate(GetEmission(mutedSpectrum[1], 3));
				float emitDist = GetDistance(mutedSpectrum[1], 2);
				myLowParticles[i].transform.localPosition = new Vector3(emitDist * (i == 2 ? -1 : i == 0 ? 1 : 0), 0, 0);
			}

			for (int i = 0; i < myMidParticles.Length; i++)
			{
				myMidParticles[i].SetEmissionRate(GetEmission(mutedSpectrum[2], 4));
				float emitDist = GetDistance(mutedSpectrum[2], 3);
				myMidParticles[i].transform.localPosition = new Vector3(emitDist * (i == 2 ? -1 : i == 0 ? 1 : 0), 0, 0);
			}

			for (int i = 0; i < myHighParticles.Length; i++)
			{
				myHighParticles[i].SetEmissionRate(GetEmission(mutedSpectrum[3], 5));
				float emitDist = GetDistance(mutedSpectrum[3], 4);
				myHighParticles[i].transform.localPosition = new Vector3(emitDist * (i == 2 ? -1 : i == 0 ? 1 : 0), 0, 0);
			}

			for (int i = 0; i < myHightestParticles.Length; i++)
			{
				myHightestParticles[i].SetEmissionRate(GetEmission(mutedSpectrum[4], 6));
				float emitDist = GetDistance(mutedSpectrum[4], 5);
				myHightestParticles[i].transform.localPosition = new Vector3(emitDist * (i == 2 ? -1 : i == 0 ? 1 : 0), 0, 0);
			}

		}
		else
        {
			SoundController.PrematurelySetMusic(true);
			audioSource = SoundController.PlayMusic(string.IsNullOrEmpty(Definitions.Settings.MusicPlaying) ? "MUS001" : Definitions.Settings.MusicPlaying);
			if (processor == null && audioSource != null)
			{
				processor = audioSource.gameObject.AddComponent<AudioProcessor>();
				processor.addAudioCallback(this);
			}
		}
    }
}
