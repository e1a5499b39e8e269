/*
 * Keeps one persistent MonoBehaviour that wraps the Facebook Unity SDK and reports its state
 * through EventController. Awake registers the instance, keeps it alive across scene loads and
 * starts SDK initialization. HandleInit then raises FacebookInitialized, replays a login result if
 * a session already exists, and initializes PlayFabClientPlugin. The static Login, LoginPublish
 * and Logout methods forward to the instance and do nothing when no instance exists. A successful
 * login requests the user's first name, caches it and reports it through FacebookNameResult.
 */
using System.Collections.Generic;
using UnityEngine;

public class FacebookController : MonoBehaviour {
#region STATIC
	/// <summary>
	/// The most recent Awake wins; OnDestroy clears it, after which UserName returns "" and NameGot
	/// returns false.
	/// </summary>
	private static FacebookController s_instance = null;
	public static bool Exists() {
		return s_instance != null;
	}
	
	/// <summary>
	/// Reads the SDK directly, so unlike the other properties it works even when no instance
	/// exists.
	/// </summary>
	public static bool LoggedIn { get { return Facebook.Unity.FB.IsLoggedIn; } }
	public static string UserName { get { if(s_instance == null) return ""; return s_instance.m_userName; } } 
	public static bool NameGot { get { if(s_instance == null) return false; return s_instance.m_nameGot; } } 
#endregion

	private bool m_nameGot = false;
	private string m_userName = "";
	private bool m_loggingIn = false;

	private void Awake() {
		DontDestroyOnLoad(gameObject);

		s_instance = this;

		Initialize();
	}

	public static void Initialize() {
		if(s_instance == null)
			return;

		// HandleInit runs when the SDK calls back, not synchronously here.
		Facebook.Unity.FB.Init(s_instance.HandleInit);
	}

	void OnDestroy() {
		s_instance = null;
	}

	void HandleInit() {
		EventController.OnFacebookInitialized();

		if(Facebook.Unity.FB.IsLoggedIn) {
			// force callback from login result
			EventController.OnFacebookAuthenticationResult(true, true);
		}

		PlayFabClientPlugin.Initialize();
	}

	void InternalLogin() {
		DebugTool.Log("FB " + Facebook.Unity.FB.IsInitialized + " " + Facebook.Unity.FB.IsLoggedIn);

		if(Facebook.Unity.FB.IsInitialized && !Facebook.Unity.FB.IsLoggedIn) {
			// Runs only when the SDK is initialized and no one is logged in; otherwise the call
			// does nothing, and HandleLoginResult is not called.
			Facebook.Unity.FB.LogInWithReadPermissions(new List<string>() { "public_profile", "email", "user_friends" }, HandleLoginResult);
		}
	}

	void InternalLoginPublish() {
		if(Facebook.Unity.FB.IsInitialized) {
			// No callback is passed, so the result of this publish login is not handled here.
			Facebook.Unity.FB.LogInWithPublishPermissions(new List<string>() { "publish_actions" });
		}
	}

	void InternalLogout() {
		if(Facebook.Unity.FB.IsInitialized && Facebook.Unity.FB.IsLoggedIn) {
			Facebook.Unity.FB.LogOut();
			// Clearing m_nameGot makes the next login fetch the name again; m_userName is kept
			// until that fetch replaces it.
			m_nameGot = false;
			EventController.OnFacebookAuthenticationResult(false, true);
		}
	}

	// callback from the login
	protected void HandleLoginResult(Facebook.Unity.IResult result) {
		if(result == null) {
			return;
		}

		// An error shows an alert with id "facebookError"; a cancelled login falls through and
		// raises no event at all.
		if(!string.IsNullOrEmpty(result.Error)) {
			DebugTool.Log(result.Error);
			AlertPop.Hide();
			AlertPop.ShowAlert(
				"facebookError",
				"Facebook error",
				result.Error,
				null,
				false,
				AlertType.NoScroll,
				400);
		} else if(!result.Cancelled) {
			if(!string.IsNullOrEmpty(result.RawResult)) {
				// m_nameGot makes this run once per login; a logout clears it, so the next login
				// takes the same path.
				if(!m_nameGot) {
					m_nameGot = true;

					Facebook.Unity.FB.LogInWithPublishPermissions(new List<string>() { "publish_actions" });

					Facebook.Unity.FB.API("me?fields=first_name", Facebook.Unity.HttpMethod.GET, UserCallBack);

					EventController.OnFacebookAuthenticationResult(true, true);
				}
			}
		}
	}

	private void UserCallBack(Facebook.Unity.IResult result) {
		// On error, listeners get "" as the name and the cached m_userName stays unchanged.
		if(result.Error != null) {
			EventController.OnFacebookNameResult("");
			return;
		}

		var dict = result.ResultDictionary;

		// If the response has no first_name key, "" is reported and m_userName is left as it was.
		if(dict.ContainsKey("first_name")) {
			var name = dict["first_name"].ToString();
			m_userName = name;

			EventController.OnFacebookNameResult(name);
		} else {
			EventController.OnFacebookNameResult("");
		}
	}

	// main interface to start logging in with fb
	public static void Login() {
		DebugTool.Log("FB login " + Facebook.Unity.FB.IsInitialized + " " + Facebook.Unity.FB.IsLoggedIn);
		if(s_instance != null)
			s_instance.InternalLogin();
	}

	public static void LoginPublish() {
		DebugTool.Log("FB publish login " + Facebook.Unity.FB.IsInitialized + " " + Facebook.Unity.FB.IsLoggedIn);
		if(s_instance != null)
			s_instance.InternalLoginPublish();
	}

	//main interface to logout of game, and fb
	public static void Logout() {
		DebugTool.Log("FB logout " + Facebook.Unity.FB.IsInitialized + " " + Facebook.Unity.FB.IsLoggedIn);
		if(s_instance != null)
			s_instance.InternalLogout();
	}
}
