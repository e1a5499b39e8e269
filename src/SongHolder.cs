using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the name of the track the music player is on.
/// </summary>
public class SongHolder : MonoBehaviour
{
    [SerializeField]
    private Text m_textName;

    public void Setup(SoundDefinition def)
    {
        // An unknown or missing track leaves the holder blank.
        m_textName.text = def == null ? string.Empty : def.name;
    }
}
