/*
 * Connects the game to PlayFab as a persistent singleton and turns EventController requests into
 * PlayFab client calls, then reports the results back as EventController events. Startup is one
 * chain of callbacks: log in, then title data, then the powerup catalog, then the IAP and ad
 * catalog, then the player's data and currencies. Each stage starts the next from its success
 * handler. Saves run one kind at a time through SendData, and each success calls SendData again
 * until nothing is pending. Every request is counted with the inherited query counters, and each
 * error path finishes enough queries to balance what was set up.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using PlayFab;
using PlayFab.ClientModels;

public class PlayFabClientPlugin: QueryTriggered{

	string c_titleID= "YOUR_TITLE_ID";


	bool m_loggedIn = false;
	/// <summary>
	/// Both static accessors return a default (false or empty) when no instance exists, so callers
	/// can query them before the component has awakened or after it is destroyed.
	/// </summary>
	public static bool IsLoggedIn{get{if(s_instance == null)return false; return s_instance.m_loggedIn;}}

	bool m_initialized = false;

	static PlayFabClientPlugin s_instance = null;
	public static bool Exists(){return s_instance != null;}

	bool m_facebookReset = false;
	public static string PFID{get{if(s_instance == null)return string.Empty; return s_instance.m_pfid;}}

	string m_pfid = string.Empty;

	public PlayFabClientPlugin(){}

	string m_lastJob = string.Empty;
	/// <summary>
	/// Holds the label of the most recent stage that was started, so a progress display can show
	/// what is being waited on.
	/// </summary>
	public override string CurrentJob{get{return m_lastJob;}}

	//----------------------------------------------------------
	// Initialization
	//----------------------------------------------------------
	protected override void OnAwake() {
		// The static accessors and Initialize all go through this reference, and OnDestroyed
		// clears it.
		s_instance = this;
		DontDestroyOnLoad(gameObject);
		EventController.SaveGameRequest+=HandleSaveRequest;
		EventController.SaveCurrencyRequest += HandleCurrenciesSaveRequest;
		EventController.LeaderboardRequest+=HandleLeaderboardRequest;
		EventController.LeaderboardRequestCurrent +=HandleLeaderboardRequestCurrent;
		EventController.CloudScriptRequest+=HandleCloudScriptRequest;
		EventController.CurrenciesRequest+=HandleCurrenciesRequest;
		EventController.EventReported += HandleEventReported;
		// The title id has to be set before any PlayFabClientAPI call, which is why it is set here
		// in OnAwake rather than in Initialize.
		PreInit ();
	}

	public static void Initialize(){
		
		// Reads s_instance without a null check, so this must only be called once an instance has
		// run OnAwake; otherwise it throws a NullReferenceException.
		s_instance._Initialize ();
	}

	protected override void OnDestroyed() {
		s_instance = null;
		EventController.SaveGameRequest-=HandleSaveRequest;
		EventController.SaveCurrencyRequest -= HandleCurrenciesSaveRequest;
		EventController.LeaderboardRequest-=HandleLeaderboardRequest;
		EventController.LeaderboardRequestCurrent -=HandleLeaderboardRequestCurrent;
		// FacebookAuthenticationResult is removed here even though it is added in _Initialize, not
		// OnAwake; removing a handler that was never added does nothing.
		EventController.FacebookAuthenticationResult -=HandleFacebookAuthenticationResult;
		EventController.CloudScriptRequest-=HandleCloudScriptRequest;
		EventController.CurrenciesRequest-=HandleCurrenciesRequest;
		EventController.EventReported -= HandleEventReported;
	}
		

	void PreInit(){
		PlayFabSettings.TitleId = c_titleID;
	}

	void _Initialize(){
		// Makes repeated Initialize calls do nothing, so the login chain and the Facebook
		// subscription happen at most once per instance.
		if (m_initialized)
			return;

		m_initialized = true;

		// Six queries are set up for the whole startup chain; each stage's error handler finishes
		// a shrinking count (5, 4, 3, 2, 1) so that the stages never reached are counted as
		// finished.
		SetupNewQueries(6);
		StartQuery(1);
		EventController.FacebookAuthenticationResult +=HandleFacebookAuthenticationResult;

		// A player already signed in to Facebook logs in with the Facebook token; anyone else logs
		// in by device id. CreateAccount makes the first login create the PlayFab account.
		if(Facebook.Unity.FB.IsLoggedIn){
		PlayFabClientAPI.LoginWithFacebook(new LoginWithFacebookRequest{
			AccessToken = Facebook.Unity.AccessToken.CurrentAccessToken.TokenString,
			CreateAccount = true},LoggedIn,LogInError);
			m_lastJob="Login Into Facebook";
		}
		else{
			PlayFabClientAPI.LoginWithAndroidDeviceID(new LoginWithAndroidDeviceIDRequest
				{
					AndroidDeviceId = SystemInfo.deviceUniqueIdentifier,
					OS = SystemInfo.operatingSystem,
					AndroidDevice = SystemInfo.deviceModel,
					CreateAccount = true,
				},LoggedIn,LogInError);

		m_lastJob="Login";
		}
	}

	void LoggedIn(LoginResult result){
		m_loggedIn = true;
		// The PlayFab id is kept because the leaderboard-around-player code finds the player's own
		// row by comparing against it.
		m_pfid = result.PlayFabId;
		EventController.OnGameServerLoggedIn (m_pfid);
		FinishQuery (1);
		StartQuery (1);
		m_lastJob="Loading Game Data";
		PlayFabClientAPI.GetTitleData(new GetTitleDataRequest(),HandleTitleData,(PlayFabError e)=>{FinishQuery(4);HandleError(e);});
	}

	void HandleTitleData(GetTitleDataResult result){
		// Keys are copied into a list so they can be walked by index. Because they come from a
		// dictionary, no key repeats and custom_info.Add cannot throw.
		List<string> all_result_keys = new List<string> (result.Data.Keys);
		Dictionary<string,string> custom_info = new Dictionary<string, string>();
		float single_float = 0f;
		bool single_bool = false;
		for (int i = 0; i < all_result_keys.Count; i++) {
			single_float = 0f;
			single_bool = false;
			switch (all_result_keys[i]) {
			case "ball_speed_init":
				// TryParse sets the out value to 0 when the text is not a number, so a malformed
				// value is stored as 0 rather than keeping the earlier setting; the invariant
				// culture makes "1.5" parse the same on every device.
				float.TryParse (result.Data [all_result_keys [i]], NumberStyles.Float, CultureInfo.InvariantCulture, out single_float);
				Definitions.MainControl.ball_speed_init = single_float;
				break;
			case "ball_speed_scale":
				float.TryParse (result.Data [all_result_keys [i]], NumberStyles.Float, CultureInfo.InvariantCulture, out single_float);
				Definitions.MainControl.ball_speed_scale = single_float;
				break;
			case "ball_speed_trigger":
				float.TryParse (result.Data [all_result_keys [i]], NumberStyles.Float, CultureInfo.InvariantCulture, out single_float);
				Definitions.MainControl.ball_speed_trigger = single_float;
			break;
			case "disableScreenScales":
				bool.TryParse (result.Data [all_result_keys [i]], out single_bool);
				Definitions.MainControl.disableScreenScales = single_bool;
			break;
			case "paddle_speed_init":
				float.TryParse (result.Data [all_result_keys [i]], NumberStyles.Float, CultureInfo.InvariantCulture, out single_float);
				Definitions.MainControl.paddle_speed_init = single_float;
			break;
			case "paddle_speed_scale":
				float.TryParse (result.Data [all_result_keys [i]], NumberStyles.Float, CultureInfo.InvariantCulture, out single_float);
				Definitions.MainControl.paddle_speed_scale = single_float;
			break;
			case "screen_scales":
				Definitions.MainControl.screen_scales = SimpleJson.DeserializeObject<List<ScreenScales>>(result.Data [all_result_keys [i]]);
			break;
			case "ui_scales":
					Definitions.MainControl.ui_scales = SimpleJson.DeserializeObject<List<ScreenScales>>(result.Data [all_result_keys [i]]);
			break;
			default:
				// Any key not handled above is passed on whole through OnCustomTitleData, so new
				// title-data entries reach other code without changes here.
				custom_info.Add (all_result_keys [i], result.Data [all_result_keys [i]]);
			break;
			}
		}
		EventController.OnCustomTitleData (custom_info);
		FinishQuery (1);
		StartQuery(1);
		m_lastJob="Loading Items Data";
		PlayFabClientAPI.GetCatalogItems(new GetCatalogItemsRequest(){ CatalogVersion="Powerups"} , HandleCatalogueItems,(PlayFabError e)=>{FinishQuery(3);HandleError(e);});
	}

	void HandleCatalogueItems(GetCatalogItemsResult result){
		FinishQuery (1);
		StartQuery (1);
		for(int i=0; i<result.Catalog.Count; i++){
			Definitions.Powerups.Add(new PowerupDefinition(result.Catalog[i]));
		}
		m_lastJob="Loading Purchase Data";
		PlayFabClientAPI.GetCatalogItems(new GetCatalogItemsRequest(){ CatalogVersion="Iap"} , HandleCatalogueItemsStoreItems,(PlayFabError e)=>{FinishQuery(2);HandleError(e);});
	}

	void HandleCatalogueItemsStoreItems(GetCatalogItemsResult result){
		for(int i=0; i<result.Catalog.Count; i++){
			// Entries in this catalog are sorted by ItemClass: "iap" entries become purchase
			// definitions, "ad" entries become ad campaigns, and any other class is dropped.
			if (result.Catalog [i].ItemClass == "iap") {
				Definitions.IAPs.Add (new IAPDefinition (result.Catalog [i]));
			} else if (result.Catalog[i].ItemClass == "ad") {
				VeltaliaAdSystem.AdCampaignDefinitions.Add(new AdCampaignDefinition(result.Catalog[i]));
			}
		}
		FinishQuery (1);
		StartQuery (1);
		m_lastJob="Loading User Data";
		PlayFabClientAPI.GetPlayerCombinedInfo(new GetPlayerCombinedInfoRequest(){
			InfoRequestParameters = new GetPlayerCombinedInfoRequestParams{
				GetUserVirtualCurrency = true,
			GetUserData = true}},HandleUserData,(PlayFabError e)=>{FinishQuery(1);HandleError(e);});
	}

	void HandleUserData(GetPlayerCombinedInfoResult result){
		m_lastJob="Loaded";
		Dictionary<string,SaveValue> loaded = new Dictionary<string, SaveValue> ();
		List<string> keys = new List<string> (result.InfoResultPayload.UserData.Keys);
		for (int i = 0; i < keys.Count; i++) {
			// Each value is marked public only when its stored permission is Public; a missing
			// permission would throw when Value is read on the empty nullable.
			SaveValue sv = new SaveValue (result.InfoResultPayload.UserData [keys [i]].Value, result.InfoResultPayload.UserData [keys [i]].Permission.Value == UserDataPermission.Public, false);
			loaded.Add (keys [i], sv);
		}
		FinishQuery (1);
		// First-load data is raised before the currency balances. The same handler also runs again
		// after a Facebook link, so OnGameFirstLoad can fire more than once.
		EventController.OnGameFirstLoad (loaded);
		EventController.OnCurrenciesResponse (result.InfoResultPayload.UserVirtualCurrency);

	}

	void HandleError(PlayFabError error){
		// Passes the numeric HTTP code joined directly to the status text as the error code, the
		// message as the description, and the full error text as the detail.
		EventController.OnGameServerError (error.HttpCode.ToString()+error.HttpStatus, error.ErrorMessage, error.ToString ());
	}

	void LogInError(PlayFabError error){
		m_loggedIn = false;
		FinishQuery(5);
		EventController.OnGameServerError (error.HttpCode.ToString()+error.HttpStatus, error.ErrorMessage, error.ToString ());
	}
	//----------------------------------------------------------
	// Data Saving
	//----------------------------------------------------------
	bool sending_public = false;
	bool sending_private = false;
	bool sending_rank = false;
	bool sending_currency_add = false;
	int sent_currency_add = 0;
	bool sending_currency_sub = false;
	int sent_currency_sub = 0;

	Dictionary<string,string> save_public;
	Dictionary<string,string> save_private;
	Dictionary<string,int> save_rank;
	Dictionary<string,int> save_currency_add;
	Dictionary<string,int> save_currency_sub;
	/// <summary>
	/// Rebuilds the three pending-save buckets on every call. Rank values go to statistics, and all
	/// other values go to public or private user data by their flag.
	/// </summary>
	void HandleSaveRequest(Dictionary<string, SaveValue> data){

		save_public = new Dictionary<string, string> ();
		save_private = new Dictionary<string, string> ();
		save_rank = new Dictionary<string, int> ();
		List<string> all_keys = new List<string> (data.Keys);
		SaveValue single_data = null;
		for (int i = 0; i < all_keys.Count; i++) {
			single_data = data [all_keys [i]];
			if (single_data.IsRank) {
				if (!save_rank.ContainsKey (all_keys [i])) {
					save_rank.Add (all_keys [i], single_data.GetInt ());
				}
			} else if (single_data.IsPublic) {
				if (!save_public.ContainsKey (all_keys [i])) {
					save_public.Add (all_keys [i], single_data.StringValue);
				}
			} else {
				if (!save_private.ContainsKey (all_keys [i])) {
					save_private.Add (all_keys [i], single_data.StringValue);
				}
			}
		}

		if (save_rank.Count > 0) {
			sending_rank = true;
		}
		if (save_private.Count > 0) {
			sending_private = true;
		}
		if (save_public.Count > 0) {
			sending_public = true;
		}

		// SendData sends only one kind per call, so the flags set above decide which kinds get
		// sent later in the chain.
		SendData ();
	}

	void HandleCurrenciesSaveRequest(Dictionary<string,CurrencyValue> data){
		save_currency_add = new Dictionary<string, int> ();
		save_currency_sub = new Dictionary<string, int> ();
		List<string> all_keys = new List<string> (data.Keys);
		CurrencyValue single_data = null;
		for (int i = 0; i < all_keys.Count; i++) {
			single_data = data [all_keys [i]];

			// Only the net change is sent. For example, a Difference of -30 is queued as a
			// subtraction of 30, and a Difference of 0 is not sent at all and is not marked as
			// saving.
			if (single_data.Difference > 0) {
				if (!save_currency_add.ContainsKey (all_keys [i])) {
					save_currency_add.Add (all_keys [i], single_data.Difference);
					single_data.Saving ();
				}
			} else if(single_data.Difference<0){
				if (!save_currency_sub.ContainsKey (all_keys [i])) {
					save_currency_sub.Add (all_keys [i], -single_data.Difference);
					single_data.Saving ();
				}
			}
		}

		if (save_currency_add.Count > 0) {
			sending_currency_add = true;
		}

		if (save_currency_sub.Count > 0) {
			sending_currency_sub = true;
		}
		SendData ();
	}

	void SendData(){
		// While currency requests are out, their last answer sends the rest, so none goes twice.
		if (sent_currency_sub > 0 || sent_currency_add > 0)
			return;
		// The order is fixed: subtractions, then additions, then private data, then public data,
		// then statistics. Each success handler clears its bucket and calls SendData again, and
		// only when every flag is false does OnGameSaved fire.
		if (sending_currency_sub) {
			List<string> all_keys = new List<string> (save_currency_sub.Keys);
			// One query per currency is set up because each currency is a separate PlayFab
			// request, and sent_currency_sub counts how many are still outstanding.
			SetupNewQueries (all_keys.Count);
			StartQuery (1);
			m_lastJob="Saving Currencies";
			for (int i = 0; i < all_keys.Count; i++) {
				sent_currency_sub++;
				PlayFabClientAPI.SubtractUserVirtualCurrency (new SubtractUserVirtualCurrencyRequest{ VirtualCurrency = all_keys [i], Amount = save_currency_sub [all_keys [i]] }, HandleCurrencySubstract, (PlayFabError e) => {
					FinishQuery(1);sent_currency_sub--;
					EventController.OnCurrenciesSaveFailed ();
					HandleError (e);
				});
			}

		} else if (sending_currency_add) {
			List<string> all_keys = new List<string> (save_currency_add.Keys);
			SetupNewQueries (all_keys.Count);
			StartQuery (1);
			m_lastJob="Saving Currencies";
			for (int i = 0; i < all_keys.Count; i++) {
				sent_currency_add++;
				PlayFabClientAPI.AddUserVirtualCurrency (new AddUserVirtualCurrencyRequest{ VirtualCurrency = all_keys [i], Amount = save_currency_add [all_keys [i]] }, HandleCurrencyAdd, (PlayFabError e) => {
					FinishQuery(1);sent_currency_add--;
					EventController.OnCurrenciesSaveFailed ();
					HandleError (e);
				});
			}

		}else if (sending_private) {
			SetupNewQueries (1);
			StartQuery (1);
			m_lastJob="Saving Private Data";
			PlayFabClientAPI.UpdateUserData (new UpdateUserDataRequest{ Data = save_private, Permission = UserDataPermission.Private }, (UpdateUserDataResult r) => {
				FinishQuery (1);
				sending_private = false;
				save_private = null;
				SendData ();
			}, (PlayFabError e) => {
				FinishQuery (1);
				EventController.OnGameSaveFailed ();
				HandleError (e);
			});
			// The flag is cleared as soon as the request goes out so that another SendData call
			// while it is in flight moves on to the next kind. After a failure, OnGameSaveFailed
			// fires and the chain stops, because no further SendData call is made.
			sending_private = false;
		} else if (sending_public) {
			SetupNewQueries (1);
			StartQuery (1);
			m_lastJob="Saving Public Data";
			PlayFabClientAPI.UpdateUserData (new UpdateUserDataRequest{ Data = save_public, Permission = UserDataPermission.Public }, (UpdateUserDataResult r) => {
				FinishQuery (1);
				sending_public = false;
				save_public = null;
				SendData ();
			}, (PlayFabError e) => {
				FinishQuery (1);EventController.OnGameSaveFailed ();
				HandleError (e);
			});
			sending_public = false;
		} else if (sending_rank) {
			SetupNewQueries (1);
			StartQuery (1);
			m_lastJob="Saving Ranking";
			List<StatisticUpdate> stat = new List<StatisticUpdate> ();
			List<string> all_keys = new List<string> (save_rank.Keys);
			for (int i = 0; i < all_keys.Count; i++) {
				stat.Add (new StatisticUpdate{ StatisticName = all_keys [i], Value = save_rank [all_keys [i]] });
			}
			PlayFabClientAPI.UpdatePlayerStatistics (new UpdatePlayerStatisticsRequest{ Statistics = stat }, (UpdatePlayerStatisticsResult r) => {
				FinishQuery (1);
				sending_rank = false;
				save_rank = null;
				SendData ();
			}, (PlayFabError e) => {
				FinishQuery (1);EventController.OnGameSaveFailed ();
				HandleError (e);
			});
			sending_rank = false;
		} else {
			EventController.OnGameSaved ();
		}
	}

	void HandleCurrencySubstract(ModifyUserVirtualCurrencyResult result){
		FinishQuery (1);
		sent_currency_sub--;
		// Only the last outstanding subtraction clears the bucket and moves on. With three
		// currencies, the first two replies just decrement the count from 3 to 1, and the third
		// continues the chain.
		if (sent_currency_sub <= 0) {
			sent_currency_sub = 0;
			sending_currency_sub = false;
			save_currency_sub = null;
			SendData ();
		}
	}

	void HandleCurrencyAdd(ModifyUserVirtualCurrencyResult result){
		FinishQuery (1);
		sent_currency_add--;
		if (sent_currency_add <= 0) {
			sent_currency_add = 0;
			sending_currency_add = false;
			save_currency_add = null;
			SendData ();
		}
	}

	//----------------------------------------------------------
	// Leaderboard
	//----------------------------------------------------------

	void HandleLeaderboardRequest(string rank, int position, int count){
		// One query covers the leaderboard call, plus one for each row's user-data lookup. For
		// example, count 5 sets up 6. On error, the 5 row queries are started and then all 6 are
		// finished, so the counts match.
		SetupNewQueries (1+count);
		StartQuery (1);
		PlayFabClientAPI.GetLeaderboard (new GetLeaderboardRequest{ StatisticName = rank, StartPosition = position, MaxResultsCount = count }, HandleGetLeaderboardResult, (PlayFabError e) => {StartQuery(count);FinishQuery(1+count);
			HandleError (e);
		});
	}

	void HandleGetLeaderboardResult(GetLeaderboardResult result){
		FinishQuery (1);
		List<PlayerLeaderboardEntry> store = result.Leaderboard;
		List<LeaderboardEntry> entries = new List<LeaderboardEntry> ();
		List<string> required_keys = new List<string> ()
		{
			"player",
			"lbLevel",
			"lbPowerups",
			"lbTime",
			"lbRetry",
			"colorShaft",
			"colorSides",
		};
		for(int i=0; i<store.Count; i++){
			// Each row gets its own user-data request. lbe is declared inside the loop, so every
			// callback fills in its own entry.
			StartQuery(1);
			LeaderboardEntry lbe = new LeaderboardEntry ();
			lbe.uuid = store [i].PlayFabId;
			lbe.loading = true;
			lbe.position = store [i].Position;
			entries.Add (lbe);
			PlayFabClientAPI.GetUserData (new GetUserDataRequest { Keys=required_keys, PlayFabId = store [i].PlayFabId }, (GetUserDataResult r) => {
				// A failed row is still marked as not loading, so one bad lookup does not keep the
				// whole list from being reported.
				HandleGetLeaderboardUserResult(r, lbe, entries);}, (PlayFabError e) => {FinishQuery(1);HandleError(e);lbe.loading = false;CheckAllEntries(entries);});
		}
		// With no rows, no callback will ever call CheckAllEntries, so it is called here to report
		// an empty list.
		if (store.Count == 0)
			CheckAllEntries(entries);
	}

	void HandleGetLeaderboardUserResult(GetUserDataResult result, LeaderboardEntry lbe, List<LeaderboardEntry> entries){
		FinishQuery (1);
		EntryFromUserData (result, lbe);
		lbe.loading = false;
		CheckAllEntries (entries);
	}

	void CheckAllEntries(List<LeaderboardEntry> entries){
		// Reports the list only when no entry is still loading. Every row's callback calls this,
		// and only the last one to finish gets past the loop.
		for(int i=0; i<entries.Count; i++){
			if (entries [i].loading)
				return;
		}
		EventController.OnLeaderboardResponse (entries);
	}

	void HandleLeaderboardRequestCurrent(string rank){
		// Two queries are set up: one for the nearby rows and one for the player's own user data.
		SetupNewQueries (2);
		StartQuery (1);
		PlayFabClientAPI.GetLeaderboardAroundPlayer (new GetLeaderboardAroundPlayerRequest{ MaxResultsCount = 3, StatisticName = rank }, HandleGetLeaderboardCurrentUserResult, (PlayFabError e) => {StartQuery(1);FinishQuery(2);
			HandleError (e);
		});
	}
		
	void HandleGetLeaderboardCurrentUserResult(GetLeaderboardAroundPlayerResult result){
		FinishQuery (1);
		List<string> required_keys = new List<string> ()
		{
			"player",
			"lbLevel",
			"lbPowerups",
			"lbTime",
			"lbRetry",
			"colorShaft",
			"colorSides",
		};
		
		PlayerLeaderboardEntry user_q_result = null;
		LeaderboardEntry lbe = new LeaderboardEntry ();
		for(int i=0; i<result.Leaderboard.Count; i++){
			// Up to three rows around the player are fetched, and the player's row is found by
			// matching the id stored at login.
			if (result.Leaderboard [i].PlayFabId == m_pfid) {
				user_q_result= result.Leaderboard[i];
				break;
			}
		}
		if (user_q_result == null) {
			// The second query is started and finished at once to keep the counts even, and an
			// empty entry is reported when the player has no row.
			StartQuery (1);
			FinishQuery (1);
			EventController.OnLeaderboardResponseCurrent (lbe);
			return;
		}


		lbe.uuid = m_pfid;						
		lbe.position = user_q_result.Position;					
		
		StartQuery(1);
		// No PlayFabId is given, so this reads the logged-in player's own data.
		PlayFabClientAPI.GetUserData (new GetUserDataRequest { Keys=required_keys }, (GetUserDataResult r) => {HandleGetLeaderboardCurrentDataResult(r, lbe);}, (PlayFabError e) => {FinishQuery(1);
			HandleError (e);
		});
	}

	void HandleGetLeaderboardCurrentDataResult(GetUserDataResult result, LeaderboardEntry lbe){
		FinishQuery (1);
		EntryFromUserData (result, lbe);
		EventController.OnLeaderboardResponseCurrent (lbe);
	}

	//----------------------------------------------------------
	// Facebook
	//----------------------------------------------------------
	void HandleFacebookAuthenticationResult(bool success,bool triggerlink){
		// Results that should not change the link are ignored. Otherwise a successful Facebook
		// login links the account and a failed one unlinks it.
		if (!triggerlink)
			return;
		SetupNewQueries (2);
		StartQuery (1);
		if (success) {
			PlayFabClientAPI.LinkFacebookAccount (new LinkFacebookAccountRequest {
				AccessToken = Facebook.Unity.AccessToken.CurrentAccessToken.TokenString
			}, HandlePlayfabLinkSuccess, (PlayFabError e) => {
				FinishQuery(2);EventController.OnPlayfabFacebookLinkedResult (false);					
				HandleError (e); });
		} else {
			PlayFabClientAPI.UnlinkFacebookAccount (new UnlinkFacebookAccountRequest (), HandlePlayfabUnlinkSuccess, (PlayFabError e) => {
				FinishQuery(2);
				EventController.OnPlayfabFacebookLinkedResult (false);					
				HandleError (e); });
		}
	}

	void HandlePlayfabLinkSuccess(LinkFacebookAccountResult result){
		EventController.OnPlayfabFacebookLinkedResult (true);	
		FinishQuery (1);

		StartQuery (1);

		// After linking, the player's data and currencies are reloaded through HandleUserData,
		// which is the second of the two queries set up for this flow.
		PlayFabClientAPI.GetPlayerCombinedInfo(new GetPlayerCombinedInfoRequest(){InfoRequestParameters = new GetPlayerCombinedInfoRequestParams{GetUserData = true,GetUserVirtualCurrency = true}},HandleUserData,(PlayFabError e)=>{FinishQuery(1);HandleError(e);});
	}

	void HandlePlayfabUnlinkSuccess(UnlinkFacebookAccountResult result){
		EventController.OnPlayfabFacebookLinkedResult (false);
		// Both queries are finished here because an unlink does not reload any data.
		FinishQuery (2);
	}

	LeaderboardEntry EntryFromUserData(GetUserDataResult result, LeaderboardEntry lbe){
		
		// Each field is set only when its key exists, so missing keys leave the entry's existing
		// values. int.Parse and float.Parse throw on text that is not a number, unlike the
		// TryParse used for title data.
		if(result.Data.ContainsKey ("lbLevel"))
			lbe.level = int.Parse(result.Data["lbLevel"].Value);
		
		if(result.Data.ContainsKey ("lbPowerups"))
			lbe.powerups = int.Parse(result.Data["lbPowerups"].Value);
		
		if(result.Data.ContainsKey ("lbTime"))
			lbe.time = float.Parse(result.Data["lbTime"].Value, CultureInfo.InvariantCulture);

		if(result.Data.ContainsKey ("player"))
			lbe.player =  result.Data["player"].Value;

		if(result.Data.ContainsKey ("lbRetry"))
			lbe.lifeUsed = int.Parse(result.Data["lbRetry"].Value);


		// Players who never stored colors get fixed default color arrays, so the shaft and sides
		// strings are never left unset.
		if(result.Data.ContainsKey ("colorShaft"))
			lbe.shaft = result.Data ["colorShaft"].Value;
		else
			lbe.shaft = "[1,0,0,1]";

		if(result.Data.ContainsKey ("colorSides"))
			lbe.sides = result.Data ["colorSides"].Value;
		else
			lbe.sides = "[0,0,1,1]";

		return lbe;
	}

	//----------------------------------------------------------
	// Cloud Scripting
	//----------------------------------------------------------
	void HandleCloudScriptRequest(string function, object arguments){
		SetupNewQueries (1);
		StartQuery(1);
		m_lastJob="Executing "+function;
		PlayFabClientAPI.ExecuteCloudScript (new ExecuteCloudScriptRequest
			{ FunctionName = function,FunctionParameter = arguments, GeneratePlayStreamEvent = true},HandleExecuteCloudScriptResponse,(PlayFabError e) => {FinishQuery(1);HandleError (e);});			
	}

	void HandleExecuteCloudScriptResponse(ExecuteCloudScriptResult result){
		FinishQuery (1);
		// A script that runs but fails on the server still returns success at the HTTP level. Its
		// error is reported through OnGameServerError together with the serialized script logs.
		if (result.Error == null) {
			EventController.OnCloudScriptResponse (result.FunctionName, result.FunctionResult);
		} else {
			EventController.OnGameServerError (result.Error.Error, result.Error.Message + "\n\n" + SimpleJson.SerializeObject (result.Logs), result.Error.StackTrace);
		}
	}

	//----------------------------------------------------------
	// Consume Virtual Currencies
	//----------------------------------------------------------
	void HandleCurrenciesRequest(){
		SetupNewQueries (1);
		StartQuery (1);
		m_lastJob="Loading Currencies";
		PlayFabClientAPI.GetPlayerCombinedInfo(new GetPlayerCombinedInfoRequest(){
			InfoRequestParameters = new GetPlayerCombinedInfoRequestParams{
				GetUserVirtualCurrency = true
			  }},HandleGetUserCombinedInfo,(PlayFabError e) => {FinishQuery(1);HandleError (e);});
	}

	/// <summary>
	/// Used only for the standalone currency refresh. It raises the same currency event as the
	/// startup load, without any user data.
	/// </summary>
	void HandleGetUserCombinedInfo(GetPlayerCombinedInfoResult result){
		FinishQuery (1);
		EventController.OnCurrenciesResponse (result.InfoResultPayload.UserVirtualCurrency);
	}

	private void HandleEventReported (string event_name, Dictionary<string, object> parameters){
	}
}
