/// <summary>
/// How an alert lays out its message: centred, scrolling freely, or scrolling vertically.
/// </summary>
public enum AlertType
{
    NoScroll,
    FreeScroll,
    VerticalScroll
}
