/// <summary>
/// The source pools sounds play from; SoundDefinition.Collection holds the value as an int.
/// </summary>
public enum SoundCollections
{
    SC_MUSIC = 0,
    SC_UI = 1,
    SC_ALERT = 2,
    SC_NORMAL = 3,
    SC_AMBIENT = 4
}
