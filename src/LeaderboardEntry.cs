/*
 * Serializable leaderboard row with run statistics; position and loading are excluded from
 * serialization and start at -1 and false.
 */
using UnityEngine;

[System.Serializable]
public class LeaderboardEntry
{
	public string player = "null";
	public int rank;
	public int level;
	public int powerups;
	public float time;
	public int obstacles;
	public int lifeUsed;
	public string uuid = string.Empty;
	public string shaft = string.Empty;
	public string sides = string.Empty;

	[System.NonSerialized]
	public int position = -1;

	[System.NonSerialized]
	public bool loading = false;
}
