/*
 * Acts as a program-wide static event hub: each event here is paired with an On... method that
 * code anywhere calls to announce something, and listeners subscribe to the event with += and
 * detach with -=. Every raise method works the same way: it optionally logs the event name and
 * arguments, then invokes the event if it has at least one subscriber. Raising an event that
 * nobody has subscribed to yet is silently dropped, so listeners must attach before the matching
 * On... call. Handlers run synchronously on the caller's thread, in subscription order, and an
 * exception in one handler propagates back to the raiser and stops the handlers after it. The only
 * shared state is the static event fields themselves, which live for the whole program.
 */
using UnityEngine;
using PlayFab;
using System.Collections.Generic;

public class EventController {
	/// <summary>
	/// Returns the constant false, so every logging branch in this class is skipped. Turning it on
	/// enables logging for all events at once, and each raise then serializes its payload with
	/// SimpleJson or calls members on its arguments before any subscriber runs. For example, a null
	/// Paddle passed to OnPowerupActivated would then throw inside the log line.
	/// </summary>
	private static bool enableEventDebugging { get { return false; } }

	// - EVENT DELEGATES
	public delegate void AnalyticDelegate(string event_name, Dictionary<string, object> parameters);
	/// <summary>
	/// The parameters dictionary is passed by reference to every subscriber, so a handler that adds
	/// or removes keys changes what later handlers see.
	/// </summary>
	public static event AnalyticDelegate EventReported;
	/// <summary>
	/// Both the event name and the parameters are forwarded unchanged; this method adds nothing
	/// beyond the optional log line.
	/// </summary>
	public static void OnEventReported(string event_name, Dictionary<string, object> parameters) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: EventReported</color>\nevent: " + event_name + ", parameters: " + SimpleJson.SerializeObject(parameters));
		// The null check is what makes raising with no subscribers a no-op; invoking a null
		// delegate directly would throw NullReferenceException.
		if(EventReported != null)
			EventReported(event_name, parameters);
	}

	/// <summary>
	/// Shared by every parameterless notification below, so one handler method with no arguments
	/// can listen to any of them.
	/// </summary>
	public delegate void VoidDelegate();

	/// <summary>
	/// Each load notification below is an independent event; nothing in this class orders them or
	/// remembers that one has already fired, so a listener that attaches late misses it.
	/// </summary>
	public static event VoidDelegate DefinitionLoaded;
	public static void OnDefinitionLoaded() {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: DefinitionLoaded</color>");
		if(DefinitionLoaded != null)
			DefinitionLoaded();
	}

	public static event VoidDelegate GameLoaded;
	public static void OnGameLoaded() {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: GameLoaded</color>");
		if(GameLoaded != null)
			GameLoaded();
	}

	public static event VoidDelegate SaveLoaded;
	public static void OnSaveLoaded() {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: SaveLoaded</color>");
		if(SaveLoaded != null)
			SaveLoaded();
	}

	public static event VoidDelegate SettingsLoaded;
	public static void OnSettingsLoaded() {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: SettingsLoaded</color>");
		if(SettingsLoaded != null)
			SettingsLoaded();
	}

	public static event VoidDelegate MenuLoaded;
	public static void OnMenuLoaded() {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: MenuLoaded</color>");
		if(MenuLoaded != null)
			MenuLoaded();
	}

	/// <summary>
	/// Argument order is new scene first, then the previous one; handlers that swap them will read
	/// the transition backwards.
	/// </summary>
	public delegate void GameScenesGameScenesDelegate(GameScenes new_scene, GameScenes old_scene);
	public static event GameScenesGameScenesDelegate SceneChanged;
	public static void OnSceneChanged(GameScenes new_scene, GameScenes old_scene) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: SceneChanged</color>\nnew_scene: " + EnumConvert.ToString(new_scene) + ", old_scene: " + EnumConvert.ToString(old_scene));
		if(SceneChanged != null)
			SceneChanged(new_scene, old_scene);
	}

	public delegate void DetailLevelChangedDelegate(int new_level, int old_level);

	/// <summary>
	/// for_seconds is a duration in seconds, and player identifies which Paddle the powerup applies
	/// to.
	/// </summary>
	public delegate void PowerupActivatedDelegate(string powerup, float for_seconds, Paddle player);
	public static event PowerupActivatedDelegate PowerupActivated;
	public static void OnPowerupActivated(string powerup, float for_seconds, Paddle player) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: Powerup</color>\npowerup: \"" + powerup + "\", for_seconds: \"" + for_seconds + ", player: " + (player.IsTop() ? "B" : "A"));
		if(PowerupActivated != null)
			PowerupActivated(powerup, for_seconds, player);
	}

	public delegate void PowerupDoneDelegate(string powerup, Paddle player);
	/// <summary>
	/// Carries the same powerup string and Paddle as the activation, so listeners can match the two
	/// by those values.
	/// </summary>
	public static event PowerupDoneDelegate PowerupDone;
	public static void OnPowerupDone(string powerup, Paddle player) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: PowerupDone</color>\npowerup: \"" + powerup + ", player: " + (player.IsTop() ? "B" : "A"));
		if(PowerupDone != null)
			PowerupDone(powerup, player);
	}

	/// <summary>
	/// Scoring has one parameterless event per side rather than a single event with a player
	/// argument, so a listener that needs both must subscribe to each.
	/// </summary>
	public static event VoidDelegate PlayerAScore;
	public static void OnPlayerAScore() {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: PlayerAScore</color>");
		if(PlayerAScore != null)
			PlayerAScore();
	}

	public static event VoidDelegate PlayerBScore;
	public static void OnPlayerBScore() {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: PlayerBScore</color>");
		if(PlayerBScore != null)
			PlayerBScore();
	}

	public static event VoidDelegate LevelIncreased;
	public static void OnLevelIncreased() {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: LevelIncreased</color>");
		if(LevelIncreased != null)
			LevelIncreased();
	}

	/// <summary>
	/// Carries both final scores, the level reached and the time played as a float, all in one
	/// call.
	/// </summary>
	public delegate void GameOverDelegate(int player_a, int player_b, int level, float time_played);
	public static event GameOverDelegate GameOver;
	public static void OnGameOver(int player_a, int player_b, int level, float time_played) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: GameOver</color>\nplayer_a: " + player_a + ", player_b: " + player_b + ", level: " + level + ", time_played: " + time_played);
		if(GameOver != null)
			GameOver(player_a, player_b, level, time_played);
	}

	// - LEADERBOARD
	public delegate void LeaderboardRequestDelegate(string rank, int position, int count);
	/// <summary>
	/// Request and response are separate events, and nothing here links them; a request listener is
	/// expected to answer by raising LeaderboardResponse or LeaderboardResponseCurrent itself.
	/// </summary>
	public static event LeaderboardRequestDelegate LeaderboardRequest;
	public static void OnLeaderboardRequest(string rank, int position, int count) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: LeaderboardRequest</color>\nrank: \"" + rank + "\", position: " + position + ", count: " + count);
		if(LeaderboardRequest != null)
			LeaderboardRequest(rank, position, count);
	}

	public delegate void LeaderboardResponseDelegate(List<LeaderboardEntry> entries);
	public static event LeaderboardResponseDelegate LeaderboardResponse;
	/// <summary>
	/// The list is shared by reference with every subscriber, and logging serializes the whole
	/// list.
	/// </summary>
	public static void OnLeaderboardResponse(List<LeaderboardEntry> entries) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: LeaderboardResponse</color>\nentries:\n" + SimpleJson.SerializeObject(entries));
		if(LeaderboardResponse != null)
			LeaderboardResponse(entries);
	}

	/// <summary>
	/// Reused for several unrelated events below (rank, music id, alert id, player id, name,
	/// tutorial id), so the meaning of the string depends on which event it is.
	/// </summary>
	public delegate void StringDelegate(string value);
	public static event StringDelegate LeaderboardRequestCurrent;
	public static void OnLeaderboardRequestCurrent(string rank) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: LeaderboardRequestCurrent</color>\nrank: \"" + rank + "\"");
		if(LeaderboardRequestCurrent != null)
			LeaderboardRequestCurrent(rank);
	}

	public delegate void LeaderboardResponseCurrentDelegate(LeaderboardEntry entry);
	public static event LeaderboardResponseCurrentDelegate LeaderboardResponseCurrent;
	public static void OnLeaderboardResponseCurrent(LeaderboardEntry entry) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: LeaderboardResponseCurrent</color>\nentry:\n" + SimpleJson.SerializeObject(entry));
		if(LeaderboardResponseCurrent != null)
			LeaderboardResponseCurrent(entry);
	}

	// - PLAYER AND MUSIC
	public static event VoidDelegate PlayerControlsUpdated;
	public static void OnPlayerControlsUpdated() {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: PlayerControlsUpdated</color>");
		if(PlayerControlsUpdated != null)
			PlayerControlsUpdated();
	}

	/// <summary>
	/// Reused by the music, sound, authentication and link-result events; the bool is a new on/off
	/// state or a success flag, depending on the event.
	/// </summary>
	public delegate void BoolDelegate(bool value);
	public static event BoolDelegate MusicToggled;
	public static void OnMusicToggled(bool value) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: MusicToggled</color>\nvalue: " + value);
		if(MusicToggled != null)
			MusicToggled(value);
	}

	public static event BoolDelegate MusicRepeatToggled;
	public static void OnMusicRepeatToggled(bool value) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: MusicRepeatToggled</color>\nvalue: " + value);
		if(MusicRepeatToggled != null)
			MusicRepeatToggled(value);
	}

	public static event BoolDelegate MusicRandomToggled;
	public static void OnMusicRandomToggled(bool value) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: MusicRandomToggled</color>\nvalue: " + value);
		if(MusicRandomToggled != null)
			MusicRandomToggled(value);
	}

	/// <summary>
	/// MusicFinished and MusicChanged both pass a string id and are raised independently; neither
	/// implies the other.
	/// </summary>
	public static event StringDelegate MusicFinished;
	public static void OnMusicFinished(string id) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: MusicFinished</color>\nvalue: " + id);
		if(MusicFinished != null)
			MusicFinished(id);
	}

	public static event StringDelegate MusicChanged;
	public static void OnMusicChanged(string id) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: MusicChanged</color>\nvalue: " + id);
		if(MusicChanged != null)
			MusicChanged(id);
	}

	public static event BoolDelegate SoundToggled;
	public static void OnSoundToggled(bool value) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: SoundToggled</color>\nvalue: " + value);
		if(SoundToggled != null)
			SoundToggled(value);
	}
	// END - PLAYER AND MUSIC
		
	// - BUNDLES
	public static event VoidDelegate BundlesLoaded;
	public static void OnBundlesLoaded() {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: BundlesLoaded</color>");
		if(BundlesLoaded != null)
			BundlesLoaded();
	}
	// END - BUNDLES

	// - ALERT POP
	public static event StringDelegate AlertPopShowing;
	public static void OnAlertPopShowing(string id) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: AlertPopShowing</color>\nid: \"" + id + "\"");
		if(AlertPopShowing != null)
			AlertPopShowing(id);
	}

	/// <summary>
	/// Passes the alert id together with the int for the button that closed it, so one handler can
	/// tell alerts and buttons apart.
	/// </summary>
	public delegate void StringIntDelegate(string value1, int value2);
	public static event StringIntDelegate AlertPopDismissed;
	public static void OnAlertPopDismissed(string id, int button) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: AlertPopDismissed</color>\nid: \"" + id + ", button: " + button);
		if(AlertPopDismissed != null)
			AlertPopDismissed(id, button);
	}
	// END - ALERT POP

	// - SOUND CONTROLLER
	public static event VoidDelegate SoundControllerReady;
	public static void OnSoundControllerReady() {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: SoundControllerReady</color>");
		if(SoundControllerReady != null)
			SoundControllerReady();
	}
	// END - SOUND CONTROLLER

	// - RESPONSIVE SCREEN
	public static event VoidDelegate ScreenResized;
	public static void OnScreenResized() {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: ScreenResized</color>");
		if(ScreenResized != null)
			ScreenResized();
	}
	// END - RESPONSIVE SCREEN

	// - GAME SERVER
	public static event StringDelegate GameServerLoggedIn;
	public static void OnGameServerLoggedIn(string player_id) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: GameServerLoggedIn</color>\nplayer_id: \"" + player_id + "\"");
		if(GameServerLoggedIn != null)
			GameServerLoggedIn(player_id);
	}

	/// <summary>
	/// Three strings: an error, a message and object_string. The log quotes each one, so an empty
	/// value still shows up as "".
	/// </summary>
	public delegate void StringStringStringDelegate(string value1, string value2, string value3);
	public static event StringStringStringDelegate GameServerError;
	public static void OnGameServerError(string error, string message, string object_string) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: GameServerError</color>\nerror: \"" + error + "\", message: \"" + message + "\", object_string: \"" + object_string + "\"");
		if(GameServerError != null)
			GameServerError(error, message, object_string);
	}

	// - GAME SAVE/LOAD
	public delegate void StringSaveValueDictionaryDelegate(Dictionary<string, SaveValue> dict);
	/// <summary>
	/// The dictionary of SaveValue entries goes to listeners by reference; success or failure is
	/// reported separately through GameSaved or GameSaveFailed.
	/// </summary>
	public static event StringSaveValueDictionaryDelegate SaveGameRequest;
	public static void OnSaveGameRequest(Dictionary<string, SaveValue> data) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: SaveGameRequest</color>\ndata:\n" + SimpleJson.SerializeObject(data));
		if(SaveGameRequest != null)
			SaveGameRequest(data);
	}

	public static event VoidDelegate GameSaved;
	public static void OnGameSaved() {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: GameSaved</color>");
		if(GameSaved != null)
			GameSaved();
	}

	public static event VoidDelegate UserLoaded;
	public static void OnUserLoaded() {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: UserLoaded</color>");
		if(UserLoaded != null)
			UserLoaded();
	}

	public static event VoidDelegate GameSaveFailed;
	public static void OnGameSaveFailed() {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: GameSaveFailed</color>");
		if(GameSaveFailed != null)
			GameSaveFailed();
	}

	// - GAME FIRST LOAD
	public static event StringSaveValueDictionaryDelegate GameFirstLoad;
	/// <summary>
	/// Uses the same delegate type as SaveGameRequest, so one handler signature can serve both
	/// events.
	/// </summary>
	public static void OnGameFirstLoad(Dictionary<string, SaveValue> data) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: GameFirstLoad</color>\ndata:\n" + SimpleJson.SerializeObject(data));
		if(GameFirstLoad != null)
			GameFirstLoad(data);
	}

	// - GAME PAUSE/UNPAUSE
	public static event VoidDelegate GamePaused;
	/// <summary>
	/// The raise method is named OnGamePause, but the event subscribers attach to is GamePaused;
	/// the same pattern holds for OnGameUnpause and GameUnpaused.
	/// </summary>
	public static void OnGamePause() {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: GamePaused</color>");
		if(GamePaused != null)
			GamePaused();
	}

	public static event VoidDelegate GameUnpaused;
	public static void OnGameUnpause() {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: GameUnpaused</color>");
		if(GameUnpaused != null)
			GameUnpaused();
	}

	// - STORE
	public static event VoidDelegate StoreInitialized;
	public static void OnStoreInitialized() {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: StoreInitialized</color>");
		if(StoreInitialized != null)
			StoreInitialized();
	}

	public delegate void StringBoolStringDelegate(string id, bool success, string message);
	/// <summary>
	/// id, a success flag and a message are delivered together, so a handler gets both the outcome
	/// and the message from a single event.
	/// </summary>
	public static event StringBoolStringDelegate StorePurchaseResult;
	public static void OnStorePurchaseResult(string id, bool success, string message) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: StorePurchaseResult</color>\nid: \"" + id + "\", success: " + success + ", message: \"" + message + "\"");
		if(StorePurchaseResult != null)
			StorePurchaseResult(id, success, message);
	}

	public delegate void StringStringDelegate(string value1, string value2);
	public static event StringStringDelegate StorePurchaseRequest;
	public static void OnStorePurchaseRequest(string id, string orderId) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: StorePurchaseRequest</color>\nid: \"" + id + "\", orderID: \"" + orderId + "\"");
		if(StorePurchaseRequest != null)
			StorePurchaseRequest(id, orderId);
	}

	public delegate void StringStringStringStringDelegate(string value1, string value2, string value3, string value4);
	/// <summary>
	/// Forwards the four purchase strings in order: id, orderId, data, signature.
	/// </summary>
	public static event StringStringStringStringDelegate StorePurchaseInitiated;
	public static void OnStorePurchaseInitiated(string id, string orderId, string data, string signature) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: StorePurchaseRequest</color>\nid: \"" + id + "\", orderID: \"" + orderId + "\", data: \n" + data + "\nsignature: \n" + signature);
		if(StorePurchaseInitiated != null)
			StorePurchaseInitiated(id, orderId, data, signature);
	}

	// - GAME SERVICES
	public static event BoolDelegate GameServiceAuthenticationResult;
	public static void OnGameServiceAuthenticationResult(bool success) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: GameServiceAuthenticationResult</color>\nsuccess: \"" + success + "\"");
		if(GameServiceAuthenticationResult != null)
			GameServiceAuthenticationResult(success);
	}

	public delegate void BoolBoolDelegate(bool v1, bool v2);
	public static event BoolBoolDelegate FacebookAuthenticationResult;
	/// <summary>
	/// The second bool is the trigger-link flag. FacebookController raises this with (true, true)
	/// after a login or an existing session, and with (false, true) after a logout.
	/// </summary>
	public static void OnFacebookAuthenticationResult(bool success, bool triggerlink) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: FacebookAuthenticationResult</color>\nsuccess: \"" + success + "\", trigger link: \"" + triggerlink + "\"");
		if(FacebookAuthenticationResult != null)
			FacebookAuthenticationResult(success, triggerlink);
	}

	public static event BoolDelegate PlayfabFacebookLinkedResult;
	public static void OnPlayfabFacebookLinkedResult(bool success) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: PlayfabFacebookLinkedResult</color>\nsuccess: \"" + success + "\"");
		if(PlayfabFacebookLinkedResult != null)
			PlayfabFacebookLinkedResult(success);
	}

	public static event StringDelegate FacebookNameResult;
	public static void OnFacebookNameResult(string name) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: FacebookNameResult</color>\nname: \"" + name + "\"");
		if(FacebookNameResult != null)
			FacebookNameResult(name);
	}
	// END - GAME SERVICES

	public static event VoidDelegate FacebookInitialized;
	public static void OnFacebookInitialized() {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: FacebookInitialized</color>");
		if(FacebookInitialized != null)
			FacebookInitialized();
	}
	// END - GAME SAVE/LOAD

	// - TUTORIAL CONTROLLER
	public static event StringDelegate TutorialShowing;
	public static void OnTutorialShowing(string id) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: TutorialShowing</color>\nid: \"" + id + "\"");
		if(TutorialShowing != null)
			TutorialShowing(id);
	}

	public static event StringDelegate TutorialDismissed;
	public static void OnTutorialDismissed(string id) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: TutorialDismissed</color>\nid: \"" + id + "\"");
		if(TutorialDismissed != null)
			TutorialDismissed(id);
	}
	// END - TUTORIAL CONTROLLER

	// - COLORS
	public static event VoidDelegate PlayerColorsUpdated;
	public static void OnPlayerColorsUpdated() {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: PlayerColorsUpdated</color>");
		if(PlayerColorsUpdated != null)
			PlayerColorsUpdated();
	}

	public delegate void ColorBoolDelegate(Color col, bool cancel);
	/// <summary>
	/// The color is always passed, even when cancel is true, so handlers should check cancel before
	/// applying it.
	/// </summary>
	public static event ColorBoolDelegate ColorPickerReturn;
	public static void OnColorPickerReturn(Color col, bool cancel) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: ColorPickerReturn</color>\ncolor: " + col + ", cancel: " + cancel + "");
		if(ColorPickerReturn != null)
			ColorPickerReturn(col, cancel);
	}
	// END - COLORS

	// - CLOUD SCRIPT RESPONSE
	public delegate void StringObjectDelegate(string v1, object v2);
	public static event StringObjectDelegate CloudScriptRequest;
	/// <summary>
	/// args is an untyped object that may be null; the log prints "null" instead of calling
	/// ToString, and subscribers must cast it themselves.
	/// </summary>
	public static void OnCloudScriptRequest(string function, object args) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: CloudScriptRequest</color>\nfunction: " + function + ", args: " + (args == null ? "null" : args.ToString()) + "");
		if(CloudScriptRequest != null)
			CloudScriptRequest(function, args);
	}
	public static event StringObjectDelegate CloudScriptResponse;
	public static void OnCloudScriptResponse(string function, object args) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: CloudScriptResponse</color>\nfunction: " + function + ", args: " + (args == null ? "null" : args.ToString()) + "");
		if(CloudScriptResponse != null)
			CloudScriptResponse(function, args);
	}
	// END - CLOUD SCRIPT RESPONSE

	// - CURRENCIES
	public static event VoidDelegate CurrenciesRequest;
	public static void OnCurrenciesRequest() {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: CurrenciesRequest</color>");
		if(CurrenciesRequest != null)
			CurrenciesRequest();
	}

	public delegate void StringIntDictionaryDelegate(Dictionary<string, int> dict);
	public static event StringIntDictionaryDelegate CurrenciesResponse;
	/// <summary>
	/// Maps currency keys to int amounts, and the same dictionary instance goes to every listener.
	/// </summary>
	public static void OnCurrenciesResponse(Dictionary<string, int> values) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: CurrenciesResponse</color>\nvalues:\n" + SimpleJson.SerializeObject(values));
		if(CurrenciesResponse != null)
			CurrenciesResponse(values);
	}

	public static event VoidDelegate CurrenciesUpdated;
	public static void OnCurrenciesUpdated() {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: CurrenciesUpdated</color>");
		if(CurrenciesUpdated != null)
			CurrenciesUpdated();
	}

	public delegate void StringStringDictionary(Dictionary<string, string> dict);
	/// <summary>
	/// Passes a string-to-string dictionary through as is; this class does not look inside it.
	/// </summary>
	public static event StringStringDictionary CustomTitleData;
	public static void OnCustomTitleData(Dictionary<string, string> values) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: CustomTitleData</color>\nvalues:\n" + SimpleJson.SerializeObject(values));
		if(CustomTitleData != null)
			CustomTitleData(values);
	}

	public delegate void StringCurrencyValueDictionaryDelegate(Dictionary<string, CurrencyValue> dict);
	/// <summary>
	/// CurrenciesSaved and CurrenciesSaveFailed below report the outcome of this request as
	/// separate events.
	/// </summary>
	public static event StringCurrencyValueDictionaryDelegate SaveCurrencyRequest;
	public static void OnSaveCurrencyRequest(Dictionary<string, CurrencyValue> data) {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: SaveCurrencyRequest</color>\ndata:\n" + SimpleJson.SerializeObject(data));
		if(SaveCurrencyRequest != null)
			SaveCurrencyRequest(data);
	}

	public static event VoidDelegate CurrenciesSaved;
	public static void OnCurrenciesSaved() {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: CurrenciesSaved</color>");
		if(CurrenciesSaved != null)
			CurrenciesSaved();
	}

	public static event VoidDelegate CurrenciesSaveFailed;
	public static void OnCurrenciesSaveFailed() {
		if(enableEventDebugging)
			DebugTool.Log("<color=#007fffff>E: CurrenciesSaveFailed</color>");
		if(CurrenciesSaveFailed != null)
			CurrenciesSaveFailed();
	}
	// END - CURRENCIES
}
