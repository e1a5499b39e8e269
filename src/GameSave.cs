/*
 * Holds the player's profile, progress and unlock lists in one persistent instance, filling them
 * from the first-load save data and sending each change to SaveController by string key. Static
 * properties read through s_instance and return a default (null, zero, clear or an empty list)
 * when no instance exists; setters write the field, wrap the value in a SaveValue and pass it to
 * SaveController.UpdateKey, and some of them also call SaveGame. Event handlers subscribed in
 * Awake update lives from currency and cloud-script replies, record successful purchases and take
 * the UUID from the game-server login. Values match the save only after HandleGameFirstLoad has
 * run, which ends by raising OnUserLoaded.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using PlayFab.Json;


public class GameSave : MonoBehaviour {

	/// <summary>
	/// Serializable game
	/// </summary>
	[Serializable]
	public class UseLifeResponse {
		/// <summary>
		/// Filled by deserializing the UseLife cloud-script reply in HandleCloudScript; a lives
		/// value of -1 makes the whole reply be ignored.
		/// </summary>
		public GameController.GameSerializable game;
		public int lives;
	}


	/// <summary>
	/// Payload for the "SetLeaderboard" cloud-script call made by the Leaderboard setter: g is the
	/// current game state and l the submitted entry.
	/// </summary>
	public class SetLeaderboardRequest {
		public GameController.GameSerializable g;
		public LeaderboardEntry l;
	}


	// Current instance
	private static GameSave s_instance = null;

	// Player's name
	private string _player = string.Empty;

	// Player's UUID
	private string _uuid = string.Empty;

	// Tutorials that have been viewed
	private List<string> _tutorialDone = new List<string>();

	/// <summary>
	/// TriggerOnce checks for duplicates before adding, but SetIAP does not, so an id reported
	/// twice as a successful purchase is stored twice.
	/// </summary>
	private List<string> m_triggerOnces = new List<string>();
	private List<string> m_iaps = new List<string>();

	/// <summary>
	/// Lives never go through a save key here; they change only from the "lf" currency, a UseLife
	/// reply or a successful AdWatched.
	/// </summary>
	private int _lives;
	/// <summary>
	/// Leaderboard snapshot fields, returned together by the Leaderboard getter and overwritten
	/// together by its setter.
	/// </summary>
	private int _lbRank;
	private int _lbLevel;
	private int _lbPowerups;
	private float _lbTime;
	private int _lbObstacles;
	private int _lbRetry;
	/// <summary>
	/// Running totals; their setters hand the key to SaveController but do not call SaveGame.
	/// </summary>
	private int _mxLevel;
	private int _tlPowerups;
	private float _tlTime;
	private int _tlObstacles;
	/// <summary>
	/// These defaults stay in effect until the save supplies colorShaft or colorSides.
	/// </summary>
	private Color _colorShaft = Color.red;
	private Color _colorSides = Color.blue;
	/// <summary>
	/// Starts as the moment this instance was created and is replaced only if the save holds
	/// launchDate.
	/// </summary>
	private DateTime _launchDate = DateTime.UtcNow;

	private int _sessions;
	private int _gameLaunch;

	//Stores the CurrentGame
	private GameController.GameSerializable _currentGame;
	/// <summary>
	/// Save key for the rank value; GameOverPanel also uses it to request the leaderboard, so
	/// changing it reads and writes a different stored rank.
	/// </summary>
	public static string RankKey = "rank_3";

	public static bool Exists() {
		return s_instance != null;
	}


	/// <summary>
	/// Startup
	/// </summary>
	private void Awake() {
		// The most recent Awake takes the slot, and every static member works through this
		// reference.
		s_instance = this;

		// Keeps the object alive across scene loads so the static properties go on returning real
		// values.
		DontDestroyOnLoad(gameObject);

		// Game server logged in
		EventController.GameServerLoggedIn += HandleGameServerLoggedIn;
		EventController.GameFirstLoad += HandleGameFirstLoad;
		EventController.CurrenciesResponse += HandleCurrenciesUpdated;
		EventController.CloudScriptResponse += HandleCloudScript;
		EventController.StorePurchaseResult += HandleStoreResult;
	}


	/// <summary>
	/// Destroyed
	/// </summary>
	private void OnDestroy() {
		// After this, every static getter falls back to its default and every setter does nothing.
		s_instance = null;

		EventController.GameServerLoggedIn -= HandleGameServerLoggedIn;
		EventController.GameFirstLoad -= HandleGameFirstLoad;
		EventController.CurrenciesResponse -= HandleCurrenciesUpdated;
		EventController.CloudScriptResponse -= HandleCloudScript;
		EventController.StorePurchaseResult -= HandleStoreResult;
	}


	/// <summary>
	/// Get player name
	/// </summary>
	public static string Player {
		get {
			if(s_instance == null) return null;
			return s_instance._player;
		}

		set {
			if(s_instance == null) return;

			if(value != s_instance._player) {
				s_instance._player = value;
				// The name is sent with isPublic true, then SaveGame is called; an unchanged value
				// sends nothing.
				SendStringToSave("player", value, true, false);
				SaveController.SaveGame();
			}
		}
	}


    /// <summary>
    /// Launch Date
    /// </summary>
    public static DateTime LaunchDate {
        get {
            if(s_instance == null) return DateTime.UtcNow;
            return s_instance._launchDate;
        }

        set {
            if(s_instance == null) return;

            if(s_instance._launchDate != value) {
                s_instance._launchDate = value;
                // Sent private and not ranked, then saved at once.
                SendDateToSave("launchDate", value, false, false);
                SaveController.SaveGame();
            }
        }
    }


    /// <summary>
    /// Sessions
    /// </summary>
    public static int Sessions {
        get {
            if(s_instance == null) return 0;
            return s_instance._sessions;
        }

        set {
            if(s_instance == null) return;
            
            if(value != s_instance._sessions) {
                s_instance._sessions = value;
                SendIntToSave("sessions", value, false, false);
                SaveController.SaveGame();
            }
        }
    }


    /// <summary>
    /// Game launches
    /// </summary>
    public static int GameLaunch {
        get {
            if(s_instance == null) return 0;
            return s_instance._gameLaunch;
        }

        set {
            if(s_instance == null) return;
            
            if(value != s_instance._gameLaunch) {
                s_instance._gameLaunch = value;
                SendIntToSave("gameLaunch", value, false, false);
                SaveController.SaveGame();
            }
        }
    }


	/// <summary>
	/// Has purchases
	/// </summary>
	public static List<string> IAPs {
		get {
			// With no instance a new empty list is returned, so anything added to it is lost;
			// otherwise callers get the live list.
			if(s_instance == null) return new List<string>();
			return s_instance.m_iaps;
		}
	}

	public static void SetIAP(string id) {
		if(s_instance == null) return;

		s_instance.m_iaps.Add(id);
		// The whole list is stored as one JSON string, which HandleGameFirstLoad parses back into
		// m_iaps.
		SendStringToSave("iaps", PlayFab.SimpleJson.SerializeObject(s_instance.m_iaps), false, false);
		SaveController.SaveGame();
	}


	public static List<string> TriggerOnces {
		get {
			if(s_instance == null) return new List<string>();
			return s_instance.m_triggerOnces;
		}
	}

	public static void TriggerOnce(string trigger) {
		if(s_instance == null) return;
		// This check means each trigger is added and saved at most once; a repeat call returns
		// before saving.
		if(s_instance.m_triggerOnces.Contains(trigger)) return;

		s_instance.m_triggerOnces.Add(trigger);
		SendStringToSave("triggerOnces", PlayFab.SimpleJson.SerializeObject(s_instance.m_triggerOnces), false, false);
		SaveController.SaveGame();
	}

	public static bool HasTriggeredOnce(string trigger) {
		if(s_instance == null) return false;
		return s_instance.m_triggerOnces.Contains(trigger);
	}


	/// <summary>
	/// Current Game Serializable
	/// </summary>
	public static GameController.GameSerializable CurrentGame {
		get {
			if(s_instance == null) return null;
			return s_instance._currentGame;
		}

		set {
			if(s_instance == null) return;

			if(value != s_instance._currentGame) {
				s_instance._currentGame = value;
				SendStringToSave("currentGame", PlayFab.SimpleJson.SerializeObject(value), false, false);
				SaveController.SaveGame();
			}
		}
	}


	/// <summary>
	/// Leaderboard
	/// </summary>
	public static LeaderboardEntry Leaderboard {
		get {
			if(s_instance == null) return null;

			// A new entry is built on each call, so editing the returned object changes nothing
			// stored here.
			return new LeaderboardEntry() { 
				player = s_instance._player,
				uuid = s_instance._uuid,
				level = s_instance._lbLevel,
				obstacles = s_instance._lbObstacles,
				powerups = s_instance._lbPowerups,
				rank = s_instance._lbRank,
				time = s_instance._lbTime,
				lifeUsed = s_instance._lbRetry,
			};

		}

		set {
			if(s_instance == null) return;

			// Player and uuid are not taken from value; only the score fields are copied in.
			s_instance._lbLevel = value.level;
			s_instance._lbObstacles = value.obstacles;
			s_instance._lbPowerups = value.powerups;
			s_instance._lbRank = value.rank;
			s_instance._lbTime = value.time;
			s_instance._lbRetry = value.lifeUsed;

            // The leaderboard goes to the "SetLeaderboard" cloud script with the current game
            // state; no save key is written and SaveGame is not called.
            EventController.OnCloudScriptRequest("SetLeaderboard", new SetLeaderboardRequest() { g = GameController.GetGameSerializable(), l = value });
		}
	}


	/// <summary>
	/// Max level
	/// </summary>
	public static int MaxLevel {
		get {
			if(s_instance == null) return 0;
			return s_instance._mxLevel;
		}

		set {
			if(s_instance == null) return;

			if(value != s_instance._mxLevel) {
				s_instance._mxLevel = value;
				// Default flags make this private and not ranked, and unlike Player or Sessions no
				// SaveGame follows.
				SendIntToSave("mxLevel", value);
			}
		}
	}


	/// <summary>
	/// Total powerups
	/// </summary>
	public static int TotalPowerups {
		get {
			if(s_instance == null) return 0;
			return s_instance._tlPowerups;
		}

		set {
			if(s_instance == null) return;

			if(value != s_instance._tlPowerups) {
				s_instance._tlPowerups = value;
				SendIntToSave("tlPowerups", value);
			}
		}
	}


	/// <summary>
	/// Total time
	/// </summary>
	public static float TotalTime {
		get {
			if(s_instance == null) return 0f;
			return s_instance._tlTime;
		}

		set {
			if(s_instance == null) return;

			if(value != s_instance._tlTime) {
				s_instance._tlTime = value;
				SendFloatToSave("tlTime", value);
			}
		}
	}


	/// <summary>
	/// Total obstacles
	/// </summary>
	public static int TotalObstacles {
		get {
			if(s_instance == null) return 0;
			return s_instance._tlObstacles;
		}

		set {
			if(s_instance == null) return;

			if(value != s_instance._tlObstacles) {
				s_instance._tlObstacles = value;
				SendIntToSave("tlObstacles", value);
			}
		}
	}


	/// <summary>
	/// Shaft color
	/// </summary>
	public static Color ShaftColor {
		get {
			if(s_instance == null) return Color.clear;
			return s_instance._colorShaft;
		}

		set {
			if(s_instance == null) return;

			if(value != s_instance._colorShaft) {
				s_instance._colorShaft = value;
				// Colors are sent with isPublic true but without a SaveGame call.
				SendColorToSave("colorShaft", value, true);
			}
		}
	}

	public static Color SideColor {
		get {
			if(s_instance == null) return Color.clear;
			return s_instance._colorSides;
		}

		set {
			if(s_instance == null) return;

			if(value != s_instance._colorSides) {
				s_instance._colorSides = value;
				SendColorToSave("colorSides", value, true);
			}
		}
	}


	/// <summary>
	/// Done tutorials
	/// </summary>
	public static List<string> TutorialDone {
		get {
			if(s_instance == null) return new List<string>();
			return s_instance._tutorialDone;
		}
	}

	public static void TutorialViewed(string id) {
		if(s_instance == null) return;

		// A repeat id returns here, so the list holds each tutorial once.
		if(s_instance._tutorialDone.Contains(id) == true) return;

		s_instance._tutorialDone.Add(id);
		// The full list is sent again as JSON each time one id is added.
		SendStringToSave("tutorialDone", PlayFab.SimpleJson.SerializeObject(s_instance._tutorialDone));
	}


	/// <summary>
	/// Get UUID
	/// </summary>
	public static string UUID {
		get {
			if(s_instance == null) return null;
			return s_instance._uuid;
		}
	}

	/// <summary>
	/// Gets Lives
	/// </summary>
	/// <value>The lives.</value>
	public static int Lives{
		// Read-only from outside; only this class's handlers change lives.
		get {
			if( s_instance == null ){ 
				return 0;
			}
			
			return s_instance._lives;
		}
	}

	/// <summary>
	/// Rank
	/// </summary>
	public static int Rank {
		get {
			if(s_instance == null) return 0;
			return s_instance._lbRank;
		}
		
		set {
			if(s_instance == null) return;

			if(value != s_instance._lbRank) {
				s_instance._lbRank = value;
				// Rank is the one value sent with both isPublic and isRank true, under RankKey,
				// and it is saved at once.
				SendIntToSave(RankKey, value, true, true);
				SaveController.SaveGame();
			}
		}
	}



	/// <summary>
	/// Store result
	/// </summary>
    /// <param name="id"></param>
    /// <param name="status"></param>
    /// <param name="message"></param>
	private void HandleStoreResult(string id, bool status, string message) {
		// Only a successful purchase is recorded, and SetIAP saves it.
		if(status == true) {
			SetIAP(id);
		}
	}



	/// <summary>
	/// Handle currencies, the player's own balance of currencies
	/// </summary>
	/// <param name="currencies">Currencies.</param>
	private void HandleCurrenciesUpdated(Dictionary<string,int> currencies) {
		
		// The keys are copied into a list first; only "lf" is read and any other currency is
		// ignored.
		List<string> keys = new List<string>(currencies.Keys);
		for(int i = 0; i < keys.Count; i++) {
			switch(keys[i]){
				case "lf":
					// For example, a reply of { "lf": 3 } sets lives to 3, and GameOverPanel then
					// shows three remaining.
					_lives = currencies[keys[i]];
					break;

			}
		}

		// Say we've updated
		EventController.OnCurrenciesUpdated();
	}

	/// <summary>
	/// Handle Cloud Script
	/// </summary>
	/// <param name="function">Function.</param>
	/// <param name="arguments">Arguments.</param>
	private void HandleCloudScript(string function, object arguments) {
		// Which function?
		if(function == "UseLife") {
            // For UseLife the arguments must be a JsonObject; the cast throws otherwise. It is
            // turned into a string and parsed into UseLifeResponse.
            JsonObject obj = (JsonObject)arguments;
            string jstr = obj.ToString();
            UseLifeResponse resp = PlayFab.SimpleJson.DeserializeObject<UseLifeResponse>(jstr);

			// A null reply or lives of -1 leaves everything as it was; otherwise lives are updated
			// and the game state is restored before balls are reset, the HUD returns to the game
			// and the score text is refreshed.
			if(resp!=null && resp.lives!=-1){
				_lives = resp.lives;

				GameController.SetGameSerializable(resp.game);
				GameController.ResetBalls();
				GameController.GetHudController().GotoGame();
				GameController.UpdateScoreText();
			}
		}
		else if(function == "AdWatched") {
			// The as-cast gives null for anything that is not a boxed bool, so only an argument of
			// true adds a life; false or null leaves lives unchanged.
			bool? success = arguments as bool?;

			if(success==true){
				_lives+=1;
			}
		}
	}

	/// <summary>
	/// Removes the escaped characters.
	/// </summary>
	/// <param name="input">Input.</param>
	private string RemoveEscaped(string input){

		// Get chars to trim
		int count = input.Length - input.Replace("\\", string.Empty).Length;

		// Remove leading and ending quotes
		char[] chars = new char[input.Length-count-2];

		// Start at 1 to remove leading quote
		int curPos = 1;

		for(int i=0;i<chars.Length;i++){

			if(curPos>=input.Length){
				break;
			}

			if(curPos+1<input.Length && input[curPos]=='\\'){
				// Check for double slashes
				if(input[curPos+1]=='\\'){
					chars[i] = '\\';
					curPos+=2;
				}
				else
				{
					chars[i] = input[curPos+1];
					curPos+=2;
				}
			}
			else{
				chars[i] = input[curPos];
				curPos+=1;
			}

		}

		return new string(chars);
	}


	/// <summary>
	/// Game server logged in
	/// </summary>
	/// <param name="player_id">UUID of player</param>
	private void HandleGameServerLoggedIn(string player_id) {

		// GameOverPanel compares leaderboard entries against this id to find the player's own
		// position.
		_uuid = player_id;
	}


	/// <summary>
	/// Handle data from the first load
	/// </summary>
	/// <param name="data">Data from save</param>
	private void HandleGameFirstLoad(Dictionary<string, SaveValue> data) {

		// Each key is optional; a missing key leaves the field at its default or its current
		// value.
		if(data.ContainsKey("player") == true) _player = data["player"].GetString();
        if(data.ContainsKey("launchDate") == true) _launchDate = data["launchDate"].GetDate();
		if(data.ContainsKey("lbLevel") == true) _lbLevel = data["lbLevel"].GetInt();
		if(data.ContainsKey("lbPowerups") == true) _lbPowerups = data["lbPowerups"].GetInt();
		if(data.ContainsKey("lbObstacles") == true) _lbObstacles = data["lbObstacles"].GetInt();
		if(data.ContainsKey("lbTime") == true) _lbTime = data["lbTime"].GetFloat();
		if(data.ContainsKey("mxLevel") == true) _mxLevel = data["mxLevel"].GetInt();
		if(data.ContainsKey("tlPowerups") == true) _tlPowerups = data["tlPowerups"].GetInt();
		if(data.ContainsKey("tlObstacles") == true) _tlObstacles = data["tlObstacles"].GetInt();
		if(data.ContainsKey("tlTime") == true) _tlTime = data["tlTime"].GetFloat();
		if(data.ContainsKey("colorShaft") == true) _colorShaft = data["colorShaft"].GetColor();
		if(data.ContainsKey("colorSides") == true) _colorSides = data["colorSides"].GetColor();
		if(data.ContainsKey("lbRetry") == true) _lbRetry = data["lbRetry"].GetInt();
        if(data.ContainsKey("sessions") == true) _sessions = data["sessions"].GetInt();
        if(data.ContainsKey("gameLaunch") == true) _gameLaunch = data["gameLaunch"].GetInt();
        

		// More granular data
		if(data.ContainsKey("tutorialDone") == true) {
			// On bad or unreadable data the empty catch keeps the list that was already there.
			try {
				string value = data["tutorialDone"].GetString();
				_tutorialDone = PlayFab.SimpleJson.DeserializeObject<List<string>>(value);
			} catch {
			}
		}

		// More granular data
		if(data.ContainsKey("currentGame") == true) {
			// A failed parse leaves any game state already held unchanged.
			try {
				string value = data["currentGame"].GetString();
				_currentGame = PlayFab.SimpleJson.DeserializeObject<GameController.GameSerializable>(value);
			} catch {
			}
		}


		if(data.ContainsKey("triggerOnces") == true) {
			try {
				string value = data["triggerOnces"].GetString();
				m_triggerOnces = PlayFab.SimpleJson.DeserializeObject<List<string>>(value);
			} catch(Exception) {
				// Unlike the tutorial list, a failed parse here resets the list to empty.
				m_triggerOnces = new List<string>();
			}
		}


		if(data.ContainsKey("iaps") == true) {
			try {
				string value = data["iaps"].GetString();
				m_iaps = PlayFab.SimpleJson.DeserializeObject<List<string>>(value);
			} catch(Exception) {
				// A failed parse resets purchases to an empty list, so earlier purchases are no
				// longer listed.
				m_iaps = new List<string>();
			}
		}

		// Raised only after every field is set, so listeners read the loaded values.
		EventController.OnUserLoaded();
	}


	/// <summary>
	/// Each Send helper wraps the value with its isPublic and isRank flags and passes it to
	/// SaveController.UpdateKey under the given key.
	/// </summary>
	private static void SendStringToSave(string key, string value, bool isPublic = false, bool isRank = false) {
		SaveValue sv = new SaveValue(value, isPublic, isRank);
		SaveController.UpdateKey(key, sv);
	}

	private static void SendIntToSave(string key, int value, bool isPublic = false, bool isRank = false) {
		SaveValue sv = new SaveValue(value, isPublic, isRank);
		SaveController.UpdateKey(key, sv);
	}

	private static void SendFloatToSave(string key, float value, bool isPublic = false, bool isRank = false) {
		SaveValue sv = new SaveValue(value, isPublic, isRank);
		SaveController.UpdateKey(key, sv);
	}

	private static void SendColorToSave(string key, Color value, bool isPublic = false, bool isRank = false) {
		SaveValue sv = new SaveValue(value, isPublic, isRank);
		SaveController.UpdateKey(key, sv);
	}

	private static void SendDateToSave(string key, DateTime value, bool isPublic = false, bool isRank = false) {
		SaveValue sv = new SaveValue(value, isPublic, isRank);
		SaveController.UpdateKey(key, sv);
	}
}
