using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One leaderboard row: position, player, level reached, time played, power-ups collected and the
/// player's paddle colours.
/// </summary>
public class LeaderboardContainer : MonoBehaviour
{
    [SerializeField]
    private Text m_textPosition;
    [SerializeField]
    private Text m_textName;
    [SerializeField]
    private Text m_textLevel;
    [SerializeField]
    private Text m_textTime;
    [SerializeField]
    private Text m_textPowerups;
    [SerializeField]
    private Image m_imageShaft;
    [SerializeField]
    private Image m_imageSides;

    /// <summary>
    /// Shows the entry of the match just lost.
    /// </summary>
    public void Setup()
    {
        Setup(GameController.CurrentLeaderboardEntry);
    }

    public void Setup(LeaderboardEntry entry)
    {
        if (entry == null)
        {
            entry = new LeaderboardEntry() { player = string.Empty };
        }

        // Positions come zero-based from the server; an entry without one shows a dash.
        m_textPosition.text = entry.position >= 0 ? (entry.position + 1).ToString() : "-";
        m_textName.text = entry.player;
        m_textLevel.text = "Level " + entry.level;

        int totalTime = (int)entry.time;
        int sec = totalTime % 60;
        int min = (totalTime % 3600) / 60;
        int hrs = totalTime / 3600;
        m_textTime.text = (hrs > 0 ? hrs.ToString("D2") + "h" : "") + (hrs > 0 || min > 0 ? min.ToString("D2") + "m" : "") + sec.ToString("D2") + "s";

        m_textPowerups.text = entry.powerups.ToString();

        // The player's own entry carries no colours; the saved ones are shown instead.
        bool own = entry.uuid == GameSave.UUID;
        m_imageShaft.color = string.IsNullOrEmpty(entry.shaft) && own ? GameSave.ShaftColor : SaveValue.GetColorS(entry.shaft);
        m_imageSides.color = string.IsNullOrEmpty(entry.sides) && own ? GameSave.SideColor : SaveValue.GetColorS(entry.sides);
    }
}
