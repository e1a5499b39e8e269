/// <summary>
/// Who moves a paddle: the pointer, the keys, a bot, or taps.
/// </summary>
public enum PaddleControlType
{
    CURSOR,
    KEYBOARD,
    EASYBOT,
    HARDBOT,
    TAP
}
