/// <summary>
/// Every screen the HUD can show; NONE is the state before the first change.
/// </summary>
public enum GameScenes
{
    NONE,
    LOADING,
    MENU,
    GAME,
    OPTIONS,
    HELP,
    LEADERBOARD,
    STORE,
    LOSING,
    PAUSE,
    FIRSTTIME,
    MEDIA,
    SOCIAL,
    PLAYLIST,
    COLORPICK
}
