using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Game over panel
/// </summary>
public class GameOverPanel : MonoBehaviour {

	[SerializeField]
	private GameObject holderLiferRemainder;

	[SerializeField]
	private Text textLifeRemainder;

	// Container holding our gameobjects
	[SerializeField]
	private RectTransform ContentHolder;
	// Prefab to use for the entries
	[SerializeField]
	private GameObject LeaderboardEntryPrefab;

	[SerializeField]
	private GameObject LoadingText;

	// Entries
	private List<LeaderboardContainer> myEntries = new List<LeaderboardContainer>();

	// Our position on the leaderboard
	private int myPosition = -1;


	/// <summary>
	/// Enabled
	/// </summary>
	private void OnEnable() {
		LoadingText.SetActive(true);
		VeltaliaAdEvents.AdDismissed += HandleAdDismissed;

		// Shown from the cached life count at once; HandleCurrenciesUpdated and ad dismissal
		// refresh it later.
		UpdateLife();

		// Get our leaderboard
		if(SaveController.IsSaving == true) {
			EventController.GameSaved += HandleGameSaved;
		} else {
			EventController.LeaderboardResponseCurrent += HandleLeaderboardResponseCurrent;
			// The handler is subscribed before the request is sent so a response raised
			// synchronously is not missed.
			EventController.OnLeaderboardRequestCurrent(GameSave.RankKey);
			EventController.CurrenciesResponse += HandleCurrenciesUpdated;
		}
	}



	private void UpdateLife(){
		if(GameSave.Lives>0){
			textLifeRemainder.text = "Use Life ("+GameSave.Lives+" Left)";
			holderLiferRemainder.SetActive(true);
		}
		else{
			textLifeRemainder.text = "Store";
			holderLiferRemainder.SetActive(false);
		}
	}

	private void HandleCurrenciesUpdated(Dictionary<string, int> dict){
		if(dict.ContainsKey("lf")==false){
			return;
		}

		// The branch is chosen by the incoming "lf" value, but the label text still reads
		// GameSave.Lives.
		if(dict["lf"]>0){
			textLifeRemainder.text = "Use Life ("+GameSave.Lives+" Left)";
			holderLiferRemainder.SetActive(true);
		}
		else{
			textLifeRemainder.text = "Store";
			holderLiferRemainder.SetActive(false);
		}
	}


	/// <summary>
	/// Listen for our ad options
	/// </summary>
	/// <param name="id"></param>
    /// <param name="extras"></param>
	private void HandleAdDismissed(string id, Dictionary<string, object> extras) {
		UpdateLife();
	}


	/// <summary>
	/// Disabled
	/// </summary>
	private void OnDisable() {
		VeltaliaAdEvents.AdDismissed -= HandleAdDismissed;
		
		// Every request handler is unsubscribed, so a pending request does nothing after the panel
		// closes; OnEnable asks again.
		EventController.GameSaved -= HandleGameSaved;
		EventController.LeaderboardResponseCurrent -= HandleLeaderboardResponseCurrent;
		EventController.LeaderboardResponse -= HandleLeaderboardResponse;
		EventController.CurrenciesResponse -= HandleCurrenciesUpdated;

		// Clear out entries
		for(int i = myEntries.Count; i-- > 0;) {
			LeaderboardContainer entry = myEntries[i];
			Destroy(entry.gameObject);
			myEntries.RemoveAt(i);
		}
	}


	/// <summary>
	/// Game saved event
	/// </summary>
	private void HandleGameSaved() {
		// One-shot: unsubscribes first so a later save does not trigger another rank request.
		EventController.GameSaved -= HandleGameSaved;
		
		EventController.LeaderboardResponseCurrent += HandleLeaderboardResponseCurrent;
		EventController.OnLeaderboardRequestCurrent(GameSave.RankKey);
	}


	/// <summary>
	/// Listen for leaderboard current event
	/// </summary>
	/// <param name="lbe"></param>
	private void HandleLeaderboardResponseCurrent(LeaderboardEntry lbe) {
		// Check if this is us and get our position
		if(lbe.uuid == GameSave.UUID) {
			EventController.LeaderboardResponseCurrent -= HandleLeaderboardResponseCurrent;
			
			 myPosition = lbe.position;

			// Now grab the leaderboard
			EventController.LeaderboardResponse += HandleLeaderboardResponse;
			// Asks for three entries starting one above us, e.g. position 10 gives 9 to 11; at
			// position 0 the start clamps to 0, giving 0 to 2.
			EventController.OnLeaderboardRequest(GameSave.RankKey, Mathf.Max(0, myPosition - 1), 3);
		}

	}


	/// <summary>
	/// Listen for leaderboard response
	/// </summary>
	/// <param name="entries">Entries returned</param>
	private void HandleLeaderboardResponse(List<LeaderboardEntry> entries) {
		LoadingText.SetActive(false);

		// One-shot, so a second response cannot add a duplicate set of rows.
		EventController.LeaderboardResponse -= HandleLeaderboardResponse;

		GameObject obj = null;
		LeaderboardContainer container = null;
		for(int i = 0; i < entries.Count; i++) {
			// Create prefab
			obj = Instantiate(LeaderboardEntryPrefab, Vector3.zero, Quaternion.identity);
			container = obj.GetComponent<LeaderboardContainer>();
			

			// Set hierarchy
			obj.transform.name = "Entry_" + i.ToString("D4");
			// Passing false keeps the prefab's local layout instead of preserving its world
			// position under the layout group.
			obj.transform.SetParent(ContentHolder.transform, false);
			
			// Setup
			container.Setup(entries[i]);

			// Add in an entry
			myEntries.Add(container);
		}
	}

	public void HandleGameOverRewarded () {
		GameController.UseLife();
	}

}
