using UnityEngine;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

/// <summary>
/// Manage Google Play game services and achievements
/// </summary>
public class GameServicesGooglePlay : GameServices {

	protected override bool automaticAchievementRetrieve {
		get {
			return true;
		}
	}

	protected override bool automaticAuthentication {
		get {
			return true;
		}
	}



	/// <summary>
	/// Initialize
	/// </summary>
	protected override void Initialize() {
		// Activate
		PlayGamesPlatform.Activate();
	}

	
	/// <summary>
	/// Authenticate
	/// </summary>
	protected override void Authenticate() {
		// Login if we're not already authenticated
		if(UnityEngine.Social.localUser.authenticated == false) {
			// Result goes through EventController so the base class updates its state.
			UnityEngine.Social.localUser.Authenticate((bool success) => {
				EventController.OnGameServiceAuthenticationResult(success);
			});
		} else {
			// Already signed in is reported as a sign-in, so the base class clears its flag.
			EventController.OnGameServiceAuthenticationResult(true);
		}
	}


	/// <summary>
	/// Destroyed
	/// </summary>
	protected override void Destroyed() {

	}
	
	
	/// <summary>
	/// Unlock achievement
	/// </summary>
	protected override void InternalUnlockAchievement(string id) {
		// Make sure we're authenticated and we haven't unlocked this yet
		if(UnityEngine.Social.localUser.authenticated == true && unlockedAchievements.Contains(id) == false) {
			// Report the progress
			UnityEngine.Social.ReportProgress(id, 100d, (bool b)=>{});
			// Recorded right away, without waiting for the report callback, so a failed report is
			// not retried this session.
			unlockedAchievements.Add(id);
		}
	}
	
	
	/// <summary>
	/// Retrieve achiecements
	/// </summary>
	protected override void InternalRetrieveAchievements() {
		UnityEngine.Social.LoadAchievements((UnityEngine.SocialPlatforms.IAchievement[] achievements) => {
			for(int i = 0; i < achievements.Length; i++) {
				if(achievements[i].completed == true) {
					// Completed ids are appended without a duplicate check.
					unlockedAchievements.Add(achievements[i].id);
				}
			}
		});
	}
	
	
	/// <summary>
	/// Sign Out
	/// </summary>
	protected override void InternalSignout() {
		// Make sure we're logged in
		if(UnityEngine.Social.localUser.authenticated == true) {
			((PlayGamesPlatform)UnityEngine.Social.Active).SignOut();
		}
	}
	
	/// <summary>
	/// Achievements
	/// </summary>
	protected override void InternalShowAchievements() {
		// Make sure we're logged in
		if(UnityEngine.Social.localUser.authenticated == true) {
			UnityEngine.Social.ShowAchievementsUI();
		}
	}

}
