using UnityEngine;

/// <summary>
/// UI panel controller for leaderboard
/// </summary>
public class GameOver : MonoBehaviour {

	public LeaderboardContainer container;

	/// <summary>
	/// Startup
	/// </summary>
	private void Awake() {
		// Listen to certain events
		EventController.SceneChanged += HandleSceneChanged;
	}


	/// <summary>
	/// Remove listeners
	/// </summary>
	private void OnDestroy() {
		// Stop listening to events
		EventController.SceneChanged -= HandleSceneChanged;
	}


	/// <summary>
	/// When the scene changes
	/// </summary>
	/// <param name="new_scene">New scene</param>
	/// <param name="old_Scene">Old scene</param>
	private void HandleSceneChanged(GameScenes new_scene, GameScenes old_Scene) {
		// Only the losing scene rebuilds the container; other scene changes leave it as it was.
		if( new_scene == GameScenes.LOSING ) {
			// Needs container assigned in the inspector, otherwise this throws on the first loss.
			container.Setup();
		}
	}

}
