using System;
using UnityEngine;

/// <summary>
/// A sound definition is a list of settings that determine how a sound is to be played.
/// Simplyby providing an ID, all these settings can be loaded. Sound defintions are
/// added through the SoundController class, and can be played through AudioPlayer
/// without providing the clip, volume, or pitch.
/// </summary>
[System.Serializable]
public class SoundDefinition
{
    /// <summary>
    /// Not copied by SoundInfo.LoadFromDef, so it has no effect on playback.
    /// </summary>
    public string info = string.Empty;

    /// <summary>
    /// This is the parameter used when playing the sound through AudioPlayer.
    /// </summary>
    public string name;
    /// <summary>
    /// Identifier of the sound.
    /// </summary>
    public string id;
    /// <summary>
    /// If set to false, the sound will be loaded when it is played, if set to true
    /// it will be preloaded.
    /// </summary>
    public bool ForcePreLoad;
    /// <summary>
    /// Collection a sound belongs to.
    /// </summary>
    public int Collection = (int)SoundCollections.SC_NORMAL;
    /// <summary>
    /// Collection the AudioEffects belongs to.
    /// </summary>
    public string EffectCollection = string.Empty;


/// <summary>
/// FilePath the sound can be found at.
/// </summary>
    public string FilePath;
    /// <summary>
    /// If the sound file has to be wait for to load in before playing, or play
    /// it back instantly.
    /// </summary>
    public bool WaitForLoad = true;

    /// <summary>
    /// Determines the volume range. The sounds will differ between these 2 
    /// volumes.
    /// </summary>
    public float MinimumVolume = 1f, MaximumVolume = 1f;
    /// <summary>
    /// Determines the pitch range. The sounds will differ between these 2
    /// pitch values.
    /// </summary>
    public float MinimumPitch = 1f, MaximumPitch = 1f;
    /// <summary>
    /// Determines the panning range. The sounds will differ between these 2
    /// panning values.
    /// </summary>
    public float MinimumPan, MaximumPan;

    /// <summary>
    /// Music is never positioned in the world. A playing music source can be replaced by another
    /// music sound, and EventController.OnMusicFinished fires when it ends.
    /// </summary>
    public bool Music;
    public bool useWWW;
    public int Priority;
    /// <summary>
    /// Passed to AudioSource.loop. A looping clip already playing under the same clip name only has
    /// its levels updated and is not restarted.
    /// </summary>
    public bool Loop;


    /// <summary>
    /// Determines the volume effect when sound is played in the world at a 
    /// distance. When at 0 distance, a value of 1 is full volume, and as 
    /// distance increases, volume is lowered. DropAt determines the minimum
    /// at which no falloff occurs, DropOff determines how much falloff.
    /// </summary>
    public float DropoffVolume = 1f, DropatVolume = 1f;
    /// <summary>
    /// Determines the pitch effect when sound is played in the world at a
    /// distance. When at 0 distance, a value of 1 plays at the base pitch.
    /// DropAt determines when falloff occurs, DropOff determines how much.
    /// </summary>
    public float DropoffPitch = 1f, DropatPitch, DropoffCutoff, DropatCutoff;
    /// <summary>
    /// Determines the returned panning when the sound is played in the world.
    /// When at 0 distance, a value of 0 is returned. When sound is further in
    /// a direction it will increase - DropAt determines when falloff occurs,
    /// DropOff determines how much.
    /// </summary>
    public float DropoffPanning = 1f, DropatPanning = 640f;
}
