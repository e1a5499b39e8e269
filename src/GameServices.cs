using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base game services
/// </summary>
public abstract class GameServices : MonoBehaviour {

	// Current instance
	private static GameServices s_instance = null;

	// Keep track of unlockes
	protected List<string> unlockedAchievements = new List<string>();

	// Default to not authenticating
	private bool authenticating = false;
	/// <summary>
	/// Written only by HandleAuthenticationResult, so it reflects the last reported login result.
	/// </summary>
	private bool authenticated = false;


	/// <summary>
	/// Overrides
	/// </summary>
	protected abstract bool automaticAuthentication { get; }
	protected abstract bool automaticAchievementRetrieve { get; }


	/// <summary>
	/// Abstract
	/// </summary>
	protected abstract void Initialize();
	protected abstract void Destroyed();
	protected abstract void Authenticate();
	protected abstract void InternalUnlockAchievement(string id);
	protected abstract void InternalRetrieveAchievements();
	protected abstract void InternalSignout();
	protected abstract void InternalShowAchievements();


	/// <summary>
	/// Exists
	/// </summary>
	/// <returns></returns>
	public static bool Exists() {
		return s_instance != null;
	}


	/// <summary>
	/// Authenticating
	/// </summary>
	public static bool Authenticating {
		get {
			// Throws when no instance exists, unlike the static methods that check for null.
			return s_instance.authenticating;
		}
	}

	/// <summary>
	/// Authenticated
	/// </summary>
	public static bool Authenticated {
		get {
			return s_instance.authenticated;
		}
	}


	/// <summary>
	/// Startup
	/// </summary>
	private void Awake() {
		// Don't destroy on load
		DontDestroyOnLoad(gameObject);
		// Set before Initialize and Authenticate so calls made from them find the instance.
		s_instance = this;

		// Execute
		EventController.GameServiceAuthenticationResult += HandleAuthenticationResult;

		Initialize();

		// Login automatically if need be
		if(automaticAuthentication == true) {
			// Automatic login skips InternalLogin, so the authenticating flag is set here.
			authenticating = true;
			Authenticate();
		}
	}


	/// <summary>
	/// Destroyed
	/// </summary>
	private void OnDestroy() {
		EventController.GameServiceAuthenticationResult -= HandleAuthenticationResult;
		EventController.DefinitionLoaded -= HandleDefinitionsLoaded;

		Destroyed();
		s_instance = null;
	}

	protected void InternalLogin() {
		// Don't do it twice
		if(authenticating == true) {
			return;
		}

		// Say we are authenticating
		authenticating = true;
		Authenticate();
	}

	/// <summary>
	/// Listen for login result
	/// </summary>
	/// <param name="success"></param>
	private void HandleAuthenticationResult(bool success) {
		authenticating = false;
		authenticated = success;

		// Retrieve achievements if definitions loaded
		if(success == true) {
			// Achievements are fetched only once definitions exist; otherwise it waits for them.
			if(Definitions.Loaded == true) {
				InternalRetrieveAchievements();
			} else {
				EventController.DefinitionLoaded += HandleDefinitionsLoaded;
			}
		}
	}


	/// <summary>
	/// Handle definitions loaded
	/// </summary>
	private void HandleDefinitionsLoaded() {
		// One-shot: the achievements put off until the definitions arrived are retrieved now.
		EventController.DefinitionLoaded -= HandleDefinitionsLoaded;
		InternalRetrieveAchievements();
	}


	/// <summary>
	/// Login
	/// </summary>
	public static void Login() {
		if(s_instance == null) return;
		s_instance.InternalLogin();
	}


	/// <summary>
	/// Unlock achievement
	/// </summary>
	public static void UnlockAChievement(string id) {
		if(s_instance == null) return;
		s_instance.InternalUnlockAchievement(id);
	}


	/// <summary>
	/// Retrieve achievements
	/// </summary>
	public static void RetrieveAchievements() {
		if(s_instance == null) return;
		s_instance.InternalRetrieveAchievements();
	}


	/// <summary>
	/// Sign out of service
	/// </summary>
	public static void Signout() {
		if(s_instance == null) return;
		s_instance.InternalSignout();
	}


	/// <summary>
	/// Show achivements
	/// </summary>
	public static void ShowAchievements() {
		if(s_instance == null) return;
		s_instance.InternalShowAchievements();
	}

	public static void TriggerAchivement(string id)
	{

		// Unknown ids are logged and skipped; the platform receives the definition's useId, not
		// the id passed in.
		AchievementDefinition ad = Definitions.GetAchievement(id);
		DebugTool.Log("<color=#FF7F00FF>Achievement Trigger: "+id+" "+(ad==null?"null":"triggering")+"</color>", null);
		if(ad!=null)
		{
			UnlockAChievement(ad.useId);
		}
	}
}
