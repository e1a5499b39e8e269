using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The leaderboard screen: each time it opens it asks for the top of the leaderboard and shows one
/// row per entry, in the server's order.
/// </summary>
public class LeaderboardPanel : MonoBehaviour
{
    [SerializeField]
    private RectTransform m_content;
    [SerializeField]
    private GameObject m_rowPrefab;

    private List<GameObject> m_rows = new List<GameObject>();

    void OnEnable()
    {
        EventController.LeaderboardResponse += HandleLeaderboardResponse;
        EventController.OnLeaderboardRequest(GameSave.RankKey, 0, 10);
    }

    void OnDisable()
    {
        EventController.LeaderboardResponse -= HandleLeaderboardResponse;
        for (int i = 0; i < m_rows.Count; i++)
        {
            // Hidden at once, since Destroy only takes effect at the end of the frame.
            m_rows[i].SetActive(false);
            Destroy(m_rows[i]);
        }
        m_rows.Clear();
    }

    void HandleLeaderboardResponse(List<LeaderboardEntry> entries)
    {
        EventController.LeaderboardResponse -= HandleLeaderboardResponse;
        for (int i = 0; i < entries.Count; i++)
        {
            GameObject row = Instantiate(m_rowPrefab, Vector3.zero, Quaternion.identity);
            row.transform.name = "Entry_" + i.ToString("D4");
            row.transform.SetParent(m_content, false);
            row.GetComponent<LeaderboardContainer>().Setup(entries[i]);
            m_rows.Add(row);
        }
    }
}
