/// <summary>
/// One screen-scale rule: screens at least width by height pixels use this many pixels per unit.
/// Rules are listed from the smallest screen up; the last one that fits wins.
/// </summary>
[System.Serializable]
public class ScreenScales
{
    public int width = 0;
    public int height = 0;
    public float scale = 1;
}
