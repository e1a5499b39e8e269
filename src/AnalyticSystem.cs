/*
 * Forwards game analytics to Flurry, AppsFlyer, Firebase and Facebook, and records the session
 * lifecycle. Awake starts the Flurry and AppsFlyer sessions and tags both with the saved UUID. It
 * then counts the launch and reports launch, session-start and day-since-install events. Pausing
 * and resuming report a session end and start, and destruction reports a final session end. All
 * static ReportEvent overloads funnel into the dictionary version, which converts values for each
 * SDK and then raises EventController.OnEventReported. Launch and session counters and the install
 * date live in GameSave, so they carry over between runs.
 */
using UnityEngine;
using System.Collections.Generic;
using PlayFab;

using Prime31;

using Firebase.Analytics;
using Facebook.Unity;

public class AnalyticSystem : MonoBehaviour 
{
	string flurryKey 	= "YOUR_FLURRY_API_KEY";


	string appsFlyerKey = "YOUR_APPSFLYER_DEV_KEY";
	string appsFlyerID  = "YOUR_APPSFLYER_APP_ID";

	/// <summary>
	/// Launch count captured in ConnectEvents, reported again with the session_end sent from
	/// OnDestroy.
	/// </summary>
	int launches = 0;
	
	/// <summary>
	/// Armed only by FirstLaunch (the run where Sessions started at zero) and cleared once
	/// first_game_load is reported, so that event is sent at most once.
	/// </summary>
	private bool m_firstGameLoad = false;
	private bool m_firstHo = false;
	/// <summary>
	/// Time.realtimeSinceStartup at the first launch; first_game_load reports the seconds elapsed
	/// since this.
	/// </summary>
	private float m_firstLaunch = 0;

	/// <summary>
	/// Set by ConnectEvents; OnApplicationPause ignores pause changes until it is true.
	/// </summary>
	private bool m_connect = false;
	float m_sessionStarted = 0;
	Coroutine m_events = null;
	/// <summary>
	/// Set in Awake and cleared in OnDestroy. ReportEvent is static and does not use it; Exists
	/// only tells callers whether a live instance is present.
	/// </summary>
	static AnalyticSystem s_instance = null;

	public static bool Exists()
	{
		return s_instance != null;
	}

	void Awake() 
	{

		// Each SDK session is started before its user ID is set, and both are started before
		// ConnectEvents sends the first events.
		s_instance = this;

		InitFlurry();
		FlurryAnalytics.setUserID(GameSave.UUID);

		InitAppsFlyer();
		AppsFlyer.setCustomerUserID(GameSave.UUID);

		ConnectEvents();

		EventController.StorePurchaseInitiated += HandleStorePurchaseInitiated;
		EventController.SceneChanged += HandleSceneFullyChanged;

	}
	void OnDestroy() {
		s_instance = null;
		DisconnectEvents();

		EventController.StorePurchaseInitiated -= HandleStorePurchaseInitiated;
		EventController.SceneChanged -= HandleSceneFullyChanged;

	}

	void HandleStorePurchaseInitiated (string id, string orderId, string data, string signature)
	{
		// The store item definition supplies the sku, real price and currency that the receipt is
		// validated with.
		IAPDefinition idef = Definitions.GetIAP(id);

		AppsFlyer.validateReceipt(idef.sku, data, signature, idef.realAmount.ToString(), idef.realCurrency, new Dictionary<string, string>());
		// The first argument names the callbacks object created in InitAppsFlyer, so that object
		// must exist under this exact name.
		AppsFlyer.createValidateInAppListener("AppsFlyerTrackerCallbacks",
		                                      "onInAppBillingSuccess",
		                                      "onInAppBillingFailure");

		// The purchase is recorded only after this, so no recorded purchase together with the
		// trigger-once flag reports conversion for the first purchase only.
		if (GameSave.IAPs.Count == 0 && !GameSave.HasTriggeredOnce("FirstPurchase"))
		{
			GameSave.TriggerOnce("FirstPurchase");
			ReportEvent("conversion", new Dictionary<string,object>
			            {
							{"date", System.DateTime.UtcNow.ToShortDateString()},
							{"sessions", GameSave.Sessions}
			            });
		}
	}

	void ConnectEvents() 
	{

		this.m_connect = true;
		// Sessions is zero only on the first run. FirstLaunch then sets LaunchDate before the day
		// difference below is taken, so that run reports day_0.
		if (GameSave.Sessions == 0) 
		{
			FirstLaunch();
		}


		
		GameSave.GameLaunch += 1;
		launches = GameSave.GameLaunch;

		GameSave.Sessions += 1;
		
		System.TimeSpan d = System.DateTime.UtcNow - GameSave.LaunchDate;
		
		ReportEvent("launch", "launches", GameSave.GameLaunch);
		ReportEvent("session_start", "launches", GameSave.GameLaunch);
		m_sessionStarted = Time.realtimeSinceStartup;
		// Whole days since LaunchDate, rounded down. A launch 3.6 days after install gives dayN 3
		// and sends day_3; from day 29 on, no day event is sent.
		int dayN = Mathf.FloorToInt((float)d.TotalDays);
		if(dayN <= 28)
			ReportEvent("day_" + dayN, "launches", GameSave.GameLaunch);
	}
	
	void DisconnectEvents () 
	{
		ReportEvent("session_end", new Dictionary<string, object> 
		            {{"launches", launches}, {"length_seconds", Time.realtimeSinceStartup - m_sessionStarted}});
	}


	//Keep Track of session start
	void OnApplicationPause(bool paused) 
	{
		if (!m_connect) return;
		
		// A pause closes the current session with its length in seconds. Resuming counts a new
		// session in GameSave and restarts the timer.
		if (paused)
		{
			ReportEvent("session_end", new Dictionary<string, object> 
			            {{"launches", GameSave.GameLaunch}, {"length_seconds", Time.realtimeSinceStartup - m_sessionStarted}});
		}
		else
		{
			GameSave.Sessions += 1;
			ReportEvent("session_start", "launches", GameSave.GameLaunch);
			m_sessionStarted = Time.realtimeSinceStartup;
		}
	}

	void HandleSceneFullyChanged (GameScenes new_scene, GameScenes old_scene)
	{
		// Sent only when FirstLaunch armed the flag in this run and a FIRSTTIME scene has finished
		// loading; clearing the flag keeps later scene changes from resending it.
		if(m_firstGameLoad && new_scene == GameScenes.FIRSTTIME)
		{
			m_firstGameLoad = false;
			ReportEvent("first_game_load", "seconds", (Time.realtimeSinceStartup - m_firstLaunch).ToString());
		}
	}


	void FirstLaunch()
	{
		string time = System.DateTime.UtcNow.ToShortDateString() + " " + System.DateTime.UtcNow.ToShortTimeString();
		ReportEvent("first_launch", "date", time);
		GameSave.LaunchDate = System.DateTime.UtcNow;
		m_firstLaunch = Time.realtimeSinceStartup;
		m_firstGameLoad = true;
	}

	public static void ReportUserData(string param, string value)
	{
		
		DebugTool.Log("<color=#FF8F00FF>Sending UserData: </color>: " + param 
		          +  "\nParameters: \"" + value 
		          + "\"", null);



		

		// Facebook and Flurry both receive the value under the key "value"; Firebase stores it as
		// a user property named after param instead of logging an event.
		Dictionary<string, object> dicFB = new Dictionary<string, object>();
		Dictionary<string, string> dicFlurry = new Dictionary<string, string>();
		
		dicFB.Add("value", value);
		
		
		dicFlurry.Add("value", value);


		FB.LogAppEvent(param, null, dicFB);
		
		AppsFlyer.trackEvent(param, value);
		
		FlurryAnalytics.logEvent(param, dicFlurry);
		
		FirebaseAnalytics.SetUserProperty(param, value);
	}

	public static void ReportEvent(string event_name)
	{
		ReportEvent(event_name, new Dictionary<string, object>());
	}
	
	public static void ReportEvent(string event_name, Dictionary<string, object> param)
	{
		
		DebugTool.Log("<color=#FF8F00FF>Sending Event: </color>: " + event_name 
		          +  "\nParameters: \"" + SimpleJson.SerializeObject(param), null);
		
		// Flurry and AppsFlyer take only string values, so every value is turned into text for
		// them, while Firebase gets typed parameters.
		float? paramValue = null;
		Dictionary<string, string> paramNew = new Dictionary<string, string>();
		
		List<string> keys = new List<string>(param.Keys);
		
		for (int i = 0; i < keys.Count; i++)
		{
			paramValue = param[keys[i]] as float?;
			if (paramValue != null)
				break;
		}
		
		for (int i = 0; i < keys.Count; i++)
		{
			paramNew.Add(keys[i], param[keys[i]] is string ? param[keys[i]] as string : param[keys[i]].ToString());
		}
		
		if (paramValue == null)
		{
			for (int i = 0; i < keys.Count; i++)
			{
				int? pint = param[keys[i]] as int?;
				paramValue = pint != null ? (float)pint : (float?)null;
				if (paramValue != null)
					break;
			}
		}
		
		// One Firebase parameter per key, in key order: strings stay strings, int widens to long,
		// float to double, and any other type is sent as its ToString text.
		Parameter[] p = new Parameter[param.Count];
		Dictionary<string, string> dicAppsFlyer = new Dictionary<string, string>();

		for (int i = 0; i < keys.Count; i++)
		{
			dicAppsFlyer.Add(keys[i], param[keys[i]].ToString());
			if (param[keys[i]] is string)
			{
				p[i] = new Parameter(keys[i], (param[keys[i]] as string));
			}
			else if (param[keys[i]] is int)
			{
				p[i] = new Parameter(keys[i], (long)(int)(param[keys[i]]));
			}
			else if (param[keys[i]] is float)
			{
				p[i] = new Parameter(keys[i], (double)(float)(param[keys[i]]));
			}
			else
			{
				p[i] = new Parameter(keys[i], param[keys[i]].ToString());
			}
		}
		
		FlurryAnalytics.logEvent(event_name, paramNew);
		
		AppsFlyer.trackRichEvent(event_name, dicAppsFlyer);

		FirebaseAnalytics.LogEvent(event_name, p);

		// Listeners get the original object dictionary after all SDK calls have been made.
		EventController.OnEventReported (event_name, param);
	}
	
	/// <summary>
	/// This overload and the int and float versions below each wrap one name/value pair into a
	/// dictionary and pass it to the dictionary overload.
	/// </summary>
	public static void ReportEvent(string event_name, string param_name, string value)
	{
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add(param_name, value);
		ReportEvent(event_name, param);
	}
	public static void ReportEvent(string event_name, string param_name, int value)
	{
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add(param_name, value);
		ReportEvent(event_name, param);
	}
	public static void ReportEvent(string event_name, string param_name, float value)
	{
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add(param_name, value);
		ReportEvent(event_name, param);
	}

	void InitFlurry()
	{
		// The second argument is true in non-release builds.
		FlurryAnalytics.startSession(flurryKey, !Definitions.IsRelease);
	}

	void InitAppsFlyer()
	{
		AppsFlyer.setAppsFlyerKey (appsFlyerKey);
		if (!Definitions.IsRelease)
			AppsFlyer.setIsDebug (true);
		AppsFlyer.setAppID (appsFlyerID);
		// The object's name matches the callback object name given to loadConversionData and
		// createValidateInAppListener. Parenting it here destroys it together with this
		// component's object.
		GameObject callbacks = new GameObject ("AppsFlyerTrackerCallbacks", typeof(AppsFlyerTrackerCallbacks));
		callbacks.transform.SetParent (this.transform);
		AppsFlyer.loadConversionData ("AppsFlyerTrackerCallbacks",
		                             "didReceiveConversionData",
		                             "didReceiveConversionDataWithError");
	}
	
}
