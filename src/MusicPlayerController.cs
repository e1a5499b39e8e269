/*
 * Music player panel: mirrors the repeat and random settings on its toggles, shows the current
 * track, and turns prev and next presses into EventController music events. Next raises
 * MusicFinished with the current id, so the same handler that reacts to a track ending picks what
 * plays next.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MusicPlayerController : MonoBehaviour
{
    [SerializeField] public Toggle toggleRepeat;
    [SerializeField] public Toggle toggleRandom;
    [SerializeField] public GameObject holderPrev;
    [SerializeField] public SongHolder currentSong;  


    bool locked = false;

    private void OnEnable()
    {
        EventController.MusicChanged += HandleMusicChanged;
        EventController.MusicFinished += MusicFinished;
        toggleRepeat.isOn = Definitions.Settings.MusicRepeat;
        toggleRandom.isOn = Definitions.Settings.MusicRandom;
        // The previous button is hidden whenever random play is on.
        holderPrev.SetActive(!Definitions.Settings.MusicRandom);
        HandleMusicChanged(Definitions.Settings.MusicPlaying);
    }

    private void OnDisable()
    {
        EventController.MusicFinished -= MusicFinished;
        EventController.MusicChanged -= HandleMusicChanged;
    }


    public void HandleRepeat(bool value)
    {
        Definitions.Settings.MusicRepeat = value;
        EventController.OnMusicRepeatToggled(value);
    }

    public void HandleRandom(bool value)
    {
        Definitions.Settings.MusicRandom = value;
        EventController.OnMusicRandomToggled(value);
        holderPrev.SetActive(!value);
    }

    void HandleMusicChanged(string id)
    {
        currentSong.Setup(SoundController.GetDef(id));
    }

    public void HandlePrevButton()
    {
        List<SoundDefinition> songs = SoundController.GetMusicDefs();
        for (int i = 0; i < songs.Count; i++)
        {
            if (songs[i].id == Definitions.Settings.MusicPlaying)
            { 
                // Steps back one place with wrap-around: index 0 goes to the last song and index 3
                // to 2. An id missing from the list raises nothing.
                string newID = songs[i-1 < 0 ? songs.Count - 1 : --i].id;
                EventController.OnMusicChanged(newID);

                break;
            }
        }
    }

    public void HandleNextButton()
    {
        EventController.OnMusicFinished(Definitions.Settings.MusicPlaying);
    }

    void MusicFinished(string id)
    {
        HandleMusicChanged(Definitions.Settings.MusicPlaying);
    }
}
