/*
 * Serializable player settings: music playback options and selection, music and sound volumes
 * defaulting to 1, PlayerA's control type, left and right keys for two players, and a tutorial
 * flag.
 */
using UnityEngine;

[System.Serializable]
public class SettingsDefinition
{
	public bool MusicRepeat = false;
	public PaddleControlType PlayerA = PaddleControlType.CURSOR;

	public KeyCode Key_PlayerALeft = KeyCode.LeftArrow;
	public KeyCode Key_PlayerARight = KeyCode.RightArrow;
	public KeyCode Key_PlayerBLeft = KeyCode.A;
	public KeyCode Key_PlayerBRight = KeyCode.D;

	public float MusicVolume = 1;
	public float SoundVolume = 1;
	public bool MusicRandom = true;
	
	public string MusicPlaying = string.Empty;
	public string SelectedMusic = string.Empty;

	public bool Tutorial = true;
}
