/*
 * Runs one paddle match as a scene-wide singleton. Awake stores the component in s_instance, and
 * the static getters read from it, returning null, zero, false, 1, -1 or NONE when no instance
 * exists. Start builds two paddles, one ball and five pooled copies of each powerup prefab, then
 * fits the walls to the screen. HandleSceneChanged starts or restores the match on the first entry
 * to the GAME scene, and Update advances the level clock and rolls for powerups while the game is
 * shown and unpaused. At each level end the player either moves up, which applies a prefetched
 * leaderboard opponent and saves the match, or, when behind on score, writes a leaderboard entry
 * and is sent to the losing screen. The match clock is Time.time less the start time and all
 * paused spans, and GetGameSerializable and SetGameSerializable turn that clock, the scores,
 * powerups, opponent and balls into a saved record and back.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GameController : MonoBehaviour
{
    /// <summary>
    /// Human paddle near the bottom edge. SetupGame replaces whatever the inspector assigned with a
    /// fresh instance of PaddlePrefab driven by the player's control settings.
    /// </summary>
    public Paddle playerA;
    /// <summary>
    /// Bot paddle near the top edge, set up as EASYBOT. Its colours, name and uuid come from a
    /// leaderboard entry through SetPlayerB or from a saved match.
    /// </summary>
    public Paddle playerB;

    /// <summary>
    /// Name from the opponent's leaderboard entry, shown in playerBT and saved as pb_name.
    /// </summary>
    private string playerBName;

    /// <summary>
    /// Assigned in Awake and cleared in OnDestroy. Every static member reaches the scene's
    /// controller through it, so only the most recently awoken GameController is visible to other
    /// scripts.
    /// </summary>
    static GameController s_instance = null;

    /// <summary>
    /// Live balls. Index 0 is the ball that InitGame and ResetBalls keep, while extra balls are
    /// destroyed on reset. CreateBall appends new balls to the end.
    /// </summary>
    public List<Ball> ball;

    public GameObject GameHolder;

    public HUDController hudController;
    public GameObject PaddlePrefab;
    public GameObject BallPrefab;


    // PowerupList
    [Serializable]
    public class DictionaryStringGameObject : SerializableStringDictionary<GameObject> { }
    /// <summary>
    /// Prefabs keyed by powerup name. SpawnPowerup looks up the Powerups pool with a
    /// PowerupDefinition name, so each definition that can spawn needs an entry under the same key
    /// here.
    /// </summary>
    public DictionaryStringGameObject PowerupPrefabs = new DictionaryStringGameObject();

    /// <summary>
    /// Parent transform per powerup name, created in SetupGame under GameHolder to group that
    /// name's pooled instances.
    /// </summary>
    private Dictionary<string, Transform> PowerupHolder = new Dictionary<string, Transform>();
    /// <summary>
    /// Pool of five instances per powerup name. An inactive instance is free to spawn, and an
    /// active one counts as in play for GetPowerupsInGame.
    /// </summary>
    private Dictionary<string, List<BasePowerup>> Powerups = new Dictionary<string, List<BasePowerup>>();

    /// <summary>
    /// Level of the running match, starting at 1 and raised by CheckNextLevel or restored from a
    /// save.
    /// </summary>
    private int CurrentLevel = 1;
    /// <summary>
    /// Length in seconds of the current level. InitGame replaces the initial 75 with
    /// GetNextLevelForLevel(1), which is 15.
    /// </summary>
    private float NextLevelTime = 75;
    /// <summary>
    /// Game-clock time (GetTime, not Time.time) at which the current level began. Remaining level
    /// time is NextLevelTime - (GetTime() - LevelStartedTime).
    /// </summary>
    private float LevelStartedTime = -1;
    /// <summary>
    /// Time.time at which the match clock reads zero. -1 means no match has started yet, and both
    /// pause paths skip recording a pause in that state.
    /// </summary>
    private float GameStartedTime = -1;
    /// <summary>
    /// Time.time at which the current pause began, or -1 while the clock runs. IsPaused and GetTime
    /// both read it.
    /// </summary>
    private float PausedAt = -1;
    /// <summary>
    /// Sum of all finished pause spans, subtracted from the clock in GetTime.
    /// </summary>
    private float PausedTime = 0;
    /// <summary>
    /// Nesting count of popup and tutorial pauses. The clock resumes only when every GamePause has
    /// been matched by a GameUnpause.
    /// </summary>
    private int internalPause = 0;
    /// <summary>
    /// Ball speed multiplier that other scripts read through GetBallModifier. It is rebuilt by
    /// SetupBallMod from the FastBall and SlowBall powerups.
    /// </summary>
    private float ballMod = 1f;

    private int playerAScore;
    private int playerBScore;

    /// <summary>
    /// Powerups activated by the bottom paddle during the match, used for the rank, the collect
    /// achievement and the leaderboard entry.
    /// </summary>
    private int playerATotalPowerups;
    /// <summary>
    /// Bottom-paddle powerups since the last level-up. It is added to GameSave.TotalPowerups and
    /// cleared at each level-up, and saved as powerupsTotal.
    /// </summary>
    private int playerAPowerupsCount;

    private int totalObstacles;
    /// <summary>
    /// Lives counted against the rank in GetRankForGame. It is saved as retries and restored from
    /// them.
    /// </summary>
    private int lifeUsed;

    /// <summary>
    /// Seconds accumulated toward the next powerup roll. Update adds frame time and subtracts
    /// powerupTimeLength per roll.
    /// </summary>
    private float powerupTimer;
    private float powerupTimeLength = 2f;

    /// <summary>
    /// Latches true the first time the remaining level time drops to 10 seconds, so Update requests
    /// the TenSecondsLeft tutorial only on that first crossing.
    /// </summary>
    private bool tenSecondsTrigger;
    /// <summary>
    /// Last whole second for which a timer tick was considered, so each second in the final 25
    /// triggers at most one tick.
    /// </summary>
    private int secondsTrigger;

    /// <summary>
    /// Looping hum kept while any paddle holds Attract. It is null when not playing.
    /// </summary>
    private SoundSource attractSound;

    // UI
    [SerializeField]
    private Text levelT;
    [SerializeField]
    private Text totalTimeT;
    [SerializeField]
    private Text nextLevelT;
    [SerializeField]
    private Text playerAT;
    [SerializeField]
    private Text playerBT;
    [SerializeField]
    private Text playerAScoreT;
    [SerializeField]
    private Text playerBScoreT;
    [SerializeField]
    private Text playerAPowerupT;
    [SerializeField]
    private Text playerBPowerupT;
    [SerializeField]
    private Image playerAPowerupRT;
    [SerializeField]
    private Image playerBPowerupRT;
    /// <summary>
    /// Shown while playerA's score is below playerB's, alongside warningColor on the score text.
    /// </summary>
    [SerializeField]
    private GameObject holderWarningPoints;
    [SerializeField]
    private Color warningColor;
    [SerializeField]
    private Color normalColor;

    // Bounds
    [SerializeField]
    private BoxCollider2D leftBound;
    [SerializeField]
    private BoxCollider2D rightBound;
    [SerializeField]
    private BoxCollider2D topBound;
    [SerializeField]
    private BoxCollider2D bottomBound;
    /// <summary>
    /// Visible wall lines. SetupBounds scales and places them on the same edges as the colliders
    /// above.
    /// </summary>
    [SerializeField]
    private SpriteRenderer leftSprite;
    [SerializeField]
    private SpriteRenderer rightSprite;
    [SerializeField]
    private SpriteRenderer topSprite;
    [SerializeField]
    private SpriteRenderer bottomSprite;
    /// <summary>
    /// Play-area width divided by height, recomputed on every scene change from the current
    /// corners.
    /// </summary>
    public static float GameScale { get; private set; }

    // Bounds
    private Vector2 topLeft;
    /// <summary>
    /// Play-area corners in world units, recomputed by SetupBounds. topLeft.y is above
    /// bottomRight.y, so the area's height is topLeft.y - bottomRight.y.
    /// </summary>
    private Vector2 bottomRight;

    /// <summary>
    /// Created from AssetsController in Start when not assigned. The static effect helpers forward
    /// to it.
    /// </summary>
    private EffectsController effectsController;

    /// <summary>
    /// Returns null when no controller is registered, so callers must handle a missing HUD.
    /// </summary>
    public static HUDController GetHudController()
    {
        if (s_instance == null)
        {
            return null;
        }
        return s_instance.hudController;
    }

    /// <summary>
    /// Reflects the last SetupBounds call: true while either paddle held Narrow at that time.
    /// </summary>
    public static bool Narrow { get { return s_instance == null ? false : s_instance.narrow; } }

    /// <summary>
    /// NONE when no controller exists. Otherwise the HUD's current scene.
    /// </summary>
    public static GameScenes GetCurrentScene()
    {
        if (s_instance == null)
        {
            return GameScenes.NONE;
        }
        return s_instance.hudController.GetCurrentScene();
    }

    /// <summary>
    /// Forwards to the EffectsController and returns the particle system it hands out, or null
    /// without an instance.
    /// </summary>
    public static ParticleSystem ShowEffect(string effect, Vector3 position, Transform parent = null, bool force_world = false)
    {
        if (s_instance == null)
        {
            return null;
        }
        return s_instance.effectsController.ShowEffect(effect, position, parent, force_world);
    }

    /// <summary>
    /// Hands a particle system back to the EffectsController. It does nothing when no controller is
    /// registered, and SoftReturnEffect below follows the same rule.
    /// </summary>
    public static void ReturnEffect(ParticleSystem effect)
    {
        if (s_instance == null)
        {
            return;
        }
        s_instance.effectsController.ReturnEffect(effect);
    }
    public static void SoftReturnEffect(ParticleSystem effect)
    {
        if (s_instance == null)
        {
            return;
        }
        s_instance.effectsController.SoftReturnEffect(effect);
    }


    /// <summary>
    /// Entry built by CheckNextLevel when a level is lost. It is null until then.
    /// </summary>
    public static LeaderboardEntry CurrentLeaderboardEntry { get { return s_instance == null ? null : s_instance.currentLeaderboardEntry; } }

    /// <summary>
    /// Depends only on PausedAt, so it is true for popup pauses, after leaving the GAME scene with
    /// a match started, and while a new match waits on the menu after a loss.
    /// </summary>
    public static bool IsPaused()
    {
        if (s_instance == null)
        {
            return false;
        }
        return s_instance.PausedAt != -1;
    }

    /// <summary>
    /// When slot i holds a destroyed ball, that slot is removed first. The index is then clamped to
    /// the last slot, so asking for ball 5 with three balls returns ball[2].
    /// </summary>
    public static Ball GetBall(int i = 0)
    {
        if (s_instance != null)
        {
            if (s_instance.ball[i] == null)
            {
                s_instance.ball.RemoveAt(i);
            }
            return s_instance.ball[Mathf.Min(s_instance.ball.Count - 1, i)];
        }
        return null;
    }

    /// <summary>
    /// Compares squared distances, which keeps the same order as real distances without square
    /// roots. On equal distances the earlier ball in the list wins.
    /// </summary>
    public static Ball GetClosestBall(GameObject obj)
    {
        if (s_instance != null)
        {
            int closestIndex = 0;
            float closestDist = Mathf.Infinity;
            float dist;
            for (int i = 0; i < s_instance.ball.Count; i++)
            {
                dist = (obj.transform.position - s_instance.ball[i].transform.position).sqrMagnitude;
                if (closestDist > dist)
                {
                    closestIndex = i;
                    closestDist = dist;
                }
            }
            return s_instance.ball[closestIndex];
        }
        return null;
    }

    /// <summary>
    /// Falls back to 1, a neutral speed multiplier, when no controller exists.
    /// </summary>
    public static float GetBallModifier()
    {
        if (s_instance != null)
        {
            return s_instance.ballMod;
        }
        return 1f;
    }

    /// <summary>
    /// Registering in Awake lets other components use the static getters from their own Start.
    /// </summary>
    void Awake()
    {
        s_instance = this;
    }

    /// <summary>
    /// Clearing the reference makes every static accessor fall back to its default once the
    /// controller is gone.
    /// </summary>
    void OnDestroy()
    {
        s_instance = null;
    }

    /// <summary>
    /// Centre is the midpoint of the corners, so topLeft (-300, 500) and bottomRight (300, -500)
    /// give a centre of (0, 0). Without an instance it returns an empty box at the origin.
    /// </summary>
    public static Bounds GetWorldBounds()
    {
        if (s_instance != null)
        {
            return new Bounds((s_instance.topLeft + s_instance.bottomRight) * 0.5f, s_instance.bottomRight - s_instance.topLeft);
        }
        return new Bounds(Vector3.zero, Vector3.zero);
    }

    public static Vector2 GetTopLeftBounds()
    {
        if (s_instance != null)
        {
            return s_instance.topLeft;
        }
        return Vector2.zero;
    }

    /// <summary>
    /// Zero vector without an instance, like GetTopLeftBounds.
    /// </summary>
    public static Vector2 GetBottomrRightBounds()
    {
        if (s_instance != null)
        {
            return s_instance.bottomRight;
        }
        return Vector2.zero;
    }


    public static Paddle GetPlayerA()
    {
        if (s_instance != null)
        {
            return s_instance.playerA;
        }
        return null;
    }

    public static Paddle GetPlayerB()
    {
        if (s_instance != null)
        {
            return s_instance.playerB;
        }
        return null;
    }

    /// <summary>
    /// Maps x from the left wall to -1 and the right wall to +1. With walls at -300 and 300, x =
    /// 150 gives (450 / 600) * 2 - 1 = 0.5.
    /// </summary>
    public static float GetPanning(Vector3 pos)
    {
        return (pos.x - GetTopLeftBounds().x) / (GetBottomrRightBounds().x - GetTopLeftBounds().x) * 2 - 1;
    }


    /// <summary>
    /// Collects every active pooled powerup of every name into a new list. Copying the keys lets
    /// the dictionary be indexed by position.
    /// </summary>
    public static List<BasePowerup> GetPowerupsInGame()
    {
        if (s_instance == null)
        {
            return null;
        }

        List<BasePowerup> powerupsList = new List<BasePowerup>();
        List<string> keyList = new List<string>(s_instance.Powerups.Keys);
        for (int i = 0; i < keyList.Count; i++)
        {
            for (int j = 0; j < s_instance.Powerups[keyList[i]].Count; j++)
            {
                if (s_instance.Powerups[keyList[i]][j].IsActive())
                {
                    powerupsList.Add(s_instance.Powerups[keyList[i]][j]);
                }
            }
        }
        return powerupsList;
    }

    /// <summary>
    /// Keeps active powerups whose vertical velocity matches the flag. Upward motion (y &gt; 0,
    /// toward the top paddle) counts as top, and zero or downward motion as not top.
    /// </summary>
    public static List<BasePowerup> GetPowerupsInGame(bool top)
    {
        if (s_instance == null)
        {
            return null;
        }

        List<BasePowerup> powerupsList = new List<BasePowerup>();
        List<string> keyList = new List<string>(s_instance.Powerups.Keys);
        for (int i = 0; i < keyList.Count; i++)
        {
            for (int j = 0; j < s_instance.Powerups[keyList[i]].Count; j++)
            {
                if (s_instance.Powerups[keyList[i]][j].IsActive())
                {
                    if ((s_instance.Powerups[keyList[i]][j].physics.velocity.y > 0) == top)
                    {
                        powerupsList.Add(s_instance.Powerups[keyList[i]][j]);
                    }
                }
            }
        }
        return powerupsList;
    }

    /// <summary>
    /// -1 without an instance. GetPowerupChance then yields 0.04 - 0.02 = 0.02.
    /// </summary>
    public static int GetCurrentLevel()
    {
        if (s_instance != null)
        {
            return s_instance.CurrentLevel;
        }
        return -1;
    }

    /// <summary>
    /// Only sends the UseLife cloud request. No local counter such as lifeUsed changes here.
    /// </summary>
    public static void UseLife()
    {
        if (s_instance != null)
        {
            EventController.OnCloudScriptRequest("UseLife", null);
        }
    }

    /// <summary>
    /// Destroys every ball but the first, walking from the end so removals do not shift indices
    /// still to be visited, then re-centres ball 0.
    /// </summary>
    public static void ResetBalls()
    {
        if (s_instance != null)
        {
            for (int i = s_instance.ball.Count - 1; i >= 1; i--)
            {
                Destroy(s_instance.ball[i].gameObject);
                s_instance.ball.RemoveAt(i);
            }
            s_instance.ball[0].ResetPosition();
        }
    }

    /// <summary>
    /// Builds an about text with the player's UUID and the version strings and shows it in an alert
    /// with id info.
    /// </summary>
    public void ShowInfo()
    {
        string info = "User ID: " + GameSave.UUID +
            "\nVersion: " + Definitions.VersionString + " Bundle Version: " + Definitions.VersionBundle +
            "\nSample Studio Ltd";
        AlertPop.ShowAlert("info", "About", info);
    }

    /// <summary>
    /// Opens the privacy policy page in the system browser.
    /// </summary>
    public void ShowPrivacyStatement()
    {
        Application.OpenURL("http://www.studio.example/content/privacy-policy/");
    }

    /// <summary>
    /// Opens a mail draft whose subject and body carry the player's UUID and version strings. Both
    /// are percent-encoded because spaces, newlines and the equals signs in the body would
    /// otherwise break the mailto query.
    /// </summary>
    public void Support()
    {
        string subject = "OmegaBall Support Ticket " + GameSave.UUID;

        string body = "User ID: " + GameSave.UUID +
            " version: " + Definitions.VersionString + " bundle: " + Definitions.VersionBundle +
            "\n========================\n\nPlease describe your issue below and we'll do our best to make it right!\n\n";

        subject = Uri.EscapeDataString(subject);
        body = Uri.EscapeDataString(body);
        Application.OpenURL("mailto:support@studio.example?subject=" + subject + "&body=" + body);
    }

    /// <summary>
    /// Match clock: wall time since start minus finished pauses minus the pause in progress.
    /// Example: started at 100, a finished 5-second pause, paused again at 130, now 140 gives 140 -
    /// 100 - 5 - 10 = 25.
    /// </summary>
    public static float GetTime()
    {
        if (s_instance == null)
        {
            return 0;
        }
        return Time.time
            - s_instance.GameStartedTime
            - s_instance.PausedTime
            - (s_instance.PausedAt != -1 ? Time.time - s_instance.PausedAt : 0);
    }

    /// <summary>
    /// Level duration in seconds grows by 2 per level and is capped at 150. Example: level 1 gives
    /// 15, level 69 and above give 150.
    /// </summary>
    public static float GetNextLevelForLevel(int level)
    {
        return Mathf.Min(150, 13 + level * 2);
    }

    /// <summary>
    /// Sums the durations of every level before the given one, so level 1 gives 0 and level 3 gives
    /// GetNextLevelForLevel(1) + GetNextLevelForLevel(2) = 15 + 17 = 32.
    /// </summary>
    public static float GetTotalTimeForLevel(int level)
    {
        // Negative levels return 0. Levels 0 and 1 also give 0 because the loop body never runs.
        if (level < 0)
        {
            return 0;
        }
        float time = 0;
        for (int i = 1; i < level; i++)
        {
            time += GetNextLevelForLevel(i);
        }
        return time;
    }

    /// <summary>
    /// Chance per two-second roll: 0.04 + 0.02 per level, capped at 0.5. Level 1 gives 0.06 and
    /// level 23 reaches the cap.
    /// </summary>
    float GetPowerupChance()
    {
        return Mathf.Min(0.5f, 0.04f + GetCurrentLevel() * 0.02f);
    }

    /// <summary>
    /// SetupGame must run before SetupBounds, which reads the paddles it creates. GameHolder starts
    /// hidden until HandleSceneChanged shows it for the GAME scene.
    /// </summary>
    void Start()
    {
        if (effectsController == null)
        {
            GameObject effectsControllerObj = AssetsController.CreateObject("EffectsController", "Engine/");
            effectsController = effectsControllerObj.GetComponent<EffectsController>();
        }
        SetupGame();
        SetupBounds();
        GameHolder.SetActive(false);
        DebugTool.Log("GameController Start", gameObject);
    }

    /// <summary>
    /// These handlers stay attached while the component is enabled. Score and powerup events are
    /// attached separately and only while the GAME scene is shown.
    /// </summary>
    void OnEnable()
    {
        EventController.SceneChanged += HandleSceneChanged;
        EventController.PlayerControlsUpdated += HandlePlayerControlsUpdated;
        EventController.ScreenResized += HandleScreenResized;
        EventController.GameServerError += HandleGameServerError;
        EventController.AlertPopShowing += HandleAlertPopShowing;
        EventController.AlertPopDismissed += HandleAlertPopDismissed;
        EventController.TutorialDismissed += HandleTutorialDismissed;
        EventController.TutorialShowing += HandleTutorialShowing;
        EventController.PlayerColorsUpdated += HandlePlayerColorUpdate;
    }

    void OnDisable()
    {
        EventController.SceneChanged -= HandleSceneChanged;
        EventController.PlayerControlsUpdated -= HandlePlayerControlsUpdated;
        EventController.ScreenResized -= HandleScreenResized;
        EventController.GameServerError -= HandleGameServerError;
        EventController.AlertPopShowing -= HandleAlertPopShowing;
        EventController.AlertPopDismissed -= HandleAlertPopDismissed;
        EventController.TutorialDismissed -= HandleTutorialDismissed;
        EventController.TutorialShowing -= HandleTutorialShowing;
        EventController.PlayerColorsUpdated -= HandlePlayerColorUpdate;
        // HandleGameSavedForLost is added only by CheckNextLevel on a lost level. Removing it here
        // covers a disable before the SetLeaderboard response arrives.
        EventController.CloudScriptResponse -= HandleGameSavedForLost;

        // Detaches the score and powerup handlers too, in case the component is disabled while the
        // GAME scene is shown.
        DisconnectGameEvents();
    }

    /// <summary>
    /// Hides the loading popup and shows an error alert whose only button, Restart, resets the game
    /// through ScenesController.
    /// </summary>
    void HandleGameServerError(string error, string message, string object_string)
    {
        AdPop.Hide();
        AlertPop.Show("se", "Connection Error", "Error: \"" + error + "\" message: \"" + message + "\" object: \"" + object_string + "\"", new string[] { "Restart" }, (id, i) =>
        {
            ScenesController.ResetGame();
        }, true, AlertType.FreeScroll);
    }

    /// <summary>
    /// Alerts and tutorials each take one counted pause, so overlapping overlays resume play only
    /// after the last one is dismissed.
    /// </summary>
    void HandleAlertPopShowing(string id)
    {
        GamePause();
    }

    void HandleAlertPopDismissed(string id, int button)
    {
        GameUnpause();
    }

    void HandleTutorialShowing(string id)
    {
        GamePause();
    }

    void HandleTutorialDismissed(string id)
    {
        GameUnpause();
    }

    /// <summary>
    /// Runs gameplay only while the game view is shown and the clock is not paused. CheckNextLevel
    /// goes first so the timers drawn this frame already belong to a new level.
    /// </summary>
    void Update()
    {
        if (GameHolder.activeInHierarchy && !IsPaused())
        {
            CheckNextLevel();
            UpdateTimers();

            // Seconds left in the level on the match clock. It is negative once the level has run
            // over.
            float secondsLeft = NextLevelTime - (GetTime() - LevelStartedTime);
            if (!tenSecondsTrigger && secondsLeft <= 10)
            {
                tenSecondsTrigger = true;
                TutorialPop.Show("TenSecondsLeft", nextLevelT.gameObject);
            }
            // Ticks at most once per whole second in the last 25. Volume rises as time runs out:
            // (min(25, NextLevelTime / 2) - second) * 0.033, clamped to 0..1. On a 150-second
            // level, second 20 gives 0.165 and second 0 gives 0.825. On a 15-second level the ramp
            // starts at 7.5, so ticks begin only in the second half.
            if (secondsLeft <= 25)
            {
                int secTrigger = Mathf.FloorToInt(secondsLeft);
                if (secTrigger != secondsTrigger)
                {
                    secondsTrigger = secTrigger;
                    float volume = Mathf.Clamp01((Mathf.Min(25, NextLevelTime * 0.5f) - secTrigger) * 0.033f);
                    if (volume > 0)
                    {
                        SoundController.PlayEffect("TimerTick", volume);
                    }
                }
            }

            // PowerUp stuff
            powerupTimer += Time.deltaTime;
            // Subtracting rather than zeroing keeps the overshoot, so after a long frame the extra
            // time yields further rolls on following frames.
            if (powerupTimer >= powerupTimeLength)
            {
                powerupTimer -= powerupTimeLength;
                float rand = RandomController.GetFloat(1, 0);
                // A powerup spawns when the roll falls at or below the level's chance, for example
                // 6% per roll on level 1.
                if (rand <= GetPowerupChance())
                {
                    SpawnPowerup();
                }
            }
        }
    }


    /// <summary>
    /// Weighted random pick among definitions unlocked at the current level, then activation of a
    /// free pooled instance of that name.
    /// </summary>
    void SpawnPowerup()
    {
        // Works on a copy so that removing locked definitions leaves Definitions.Powerups
        // untouched.
        List<PowerupDefinition> validPowerups = new List<PowerupDefinition>(Definitions.Powerups);
        for (int i = validPowerups.Count - 1; i >= 0; i--)
        {
            if (validPowerups[i].minLevel > GetCurrentLevel())
            {
                validPowerups.RemoveAt(i);
            }
        }
        if (validPowerups.Count == 0)
        {
            DebugTool.Log("No powerups!");
            return;
        }
        // Running totals of spawnWeight. Weights 3, 1, 2 give totals 3, 4, 6.
        List<float> totalWeights = new List<float>();
        for (int i = 0; i < validPowerups.Count; i++)
        {
            if (i > 0)
            {
                totalWeights.Add(totalWeights[i - 1] + validPowerups[i].spawnWeight);
            }
            else
            {
                totalWeights.Add(validPowerups[i].spawnWeight);
            }
        }
        // Draws a value scaled by the total weight and finds the first range that holds it. With
        // totals 3, 4, 6, a draw of 3.5 selects index 1. A draw exactly on a boundary such as 3
        // selects the earlier index because the loop stops at the first match.
        float power_up_weight = RandomController.GetFloat(totalWeights[totalWeights.Count - 1]);

        int idx = -1;
        for (int i = 0; i < totalWeights.Count; i++)
        {
            if (i > 0)
            {
                if (totalWeights[i - 1] <= power_up_weight && power_up_weight <= totalWeights[i])
                {
                    idx = i;
                    break;
                }
            }
            else
            {
                if (0 <= power_up_weight && power_up_weight <= totalWeights[i])
                {
                    idx = i;
                    break;
                }
            }
        }

        // -1 means the draw fell outside every range, so nothing spawns.
        if (idx == -1 || idx >= validPowerups.Count)
        {
            DebugTool.Log("No powerups?");
            return;
        }

        // Uses the first inactive instance of the chosen name. When all five are active, this roll
        // spawns nothing.
        string selectedPowerupName = validPowerups[idx].name;
        for (int i = 0; i < Powerups[selectedPowerupName].Count; i++)
        {
            if (!Powerups[selectedPowerupName][i].gameObject.activeInHierarchy)
            {
                Powerups[selectedPowerupName][i].Spawn();
                TutorialPop.Show("Powerup" + selectedPowerupName, Powerups[selectedPowerupName][i].gameObject);
                DebugTool.Log("Spawned " + selectedPowerupName + " powerup!");
                break;
            }
        }
    }

    /// <summary>
    /// Parents the new ball to GameHolder without keeping world position, so the given position is
    /// local to the game. SetupBallMod runs after Setup so the new ball takes the size set by
    /// active powerups.
    /// </summary>
    public static Ball CreateBall(Vector3 position)
    {
        GameObject ballObj = Instantiate(s_instance.BallPrefab);
        ballObj.transform.name = "Ball";
        ballObj.transform.SetParent(s_instance.GameHolder.transform, false);
        ballObj.transform.localPosition = position;
        Ball ball = ballObj.GetComponent<Ball>();
        s_instance.ball.Add(ball);
        ball.Setup();
        s_instance.SetupBallMod();
        return ball;
    }

    /// <summary>
    /// Never removes the last remaining ball. It returns false in that case so the caller can
    /// handle it instead.
    /// </summary>
    public static bool DestroyExtraBall(Ball ball)
    {
        if (s_instance.ball.Count > 1)
        {
            s_instance.ball.Remove(ball);
            Destroy(ball.gameObject);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds both paddles from the same prefab, a fresh ball list with one centred ball, and the
    /// powerup pools. The opponent's name is still empty here; a leaderboard entry or saved match
    /// fills it later.
    /// </summary>
    void SetupGame()
    {
        GameObject paddleObj = GameObject.Instantiate(PaddlePrefab);
        playerA = paddleObj.GetComponent<Paddle>();
        playerA.transform.name = "PaddleA";
        playerA.transform.parent = GameHolder.transform;
        paddleObj = GameObject.Instantiate(PaddlePrefab);
        playerB = paddleObj.GetComponent<Paddle>();
        playerB.transform.name = "PaddleB";
        playerB.transform.parent = GameHolder.transform;
        playerA.Setup(Definitions.Settings.PlayerA, false);
        playerB.Setup(PaddleControlType.EASYBOT, true);

        ball = new List<Ball>();
        CreateBall(Vector3.zero);

        // Instantiate Powerups
        GameObject go = null;
        Transform t = null;
        List<string> keyList = new List<string>(PowerupPrefabs.Keys);
        for (int i = 0; i < keyList.Count; i++)
        {
            // One holder object per powerup name, registered in both dictionaries under the same
            // key so SpawnPowerup can index either by definition name.
            go = new GameObject(keyList[i] + "_Holder");
            t = go.transform;
            t.parent = GameHolder.transform;
            PowerupHolder.Add(keyList[i], t);
            Powerups.Add(keyList[i], new List<BasePowerup>());

            // Five pooled instances per name, named with a two-digit suffix such as _00 to _04.
            // They are deactivated so SpawnPowerup treats them as free.
            for (int j = 0; j < 5; j++)
            {
                go = Instantiate(PowerupPrefabs[keyList[i]], Vector3.zero, Quaternion.identity);
                go.name = keyList[i] + "_" + j.ToString("D2");
                go.transform.parent = t;
                Powerups[keyList[i]].Add(go.GetComponent<BasePowerup>());
                go.gameObject.SetActive(false);
            }

        }

        UpdatePlayersName();
        HandlePlayerColorUpdate();
    }

    /// <summary>
    /// Only the bottom paddle follows the player's control settings. The top paddle keeps its bot
    /// control.
    /// </summary>
    void HandlePlayerControlsUpdated()
    {
        playerA.controlDefs = Definitions.Settings.PlayerA;
    }

    /// <summary>
    /// Applies the saved shaft and side colours to the player's paddle, and SetChildrens pushes
    /// them to its parts.
    /// </summary>
    void HandlePlayerColorUpdate()
    {
        playerA.col_shaft = GameSave.ShaftColor;
        playerA.col_sides = GameSave.SideColor;
        playerA.SetChildrens();
    }

    /// <summary>
    /// Blocks a second leaderboard request while one is in flight.
    /// </summary>
    bool gettingPlayerB = false;
    /// <summary>
    /// False until the first opponent is placed. Until then, requests show a loading popup and hold
    /// a pause.
    /// </summary>
    bool initialPlayerBDownload = false;
    /// <summary>
    /// Opponent fetched ahead of time. GetPlayerBData applies it at the next level-up while
    /// fetching a fresh one.
    /// </summary>
    LeaderboardEntry nextEntry;
    /// <summary>
    /// Applies any prefetched opponent at once, then subscribes for a single response before asking
    /// the leaderboard for 30 entries around the player's rank. On the first download the game
    /// stays paused behind a popup until the response arrives.
    /// </summary>
    void GetPlayerBData()
    {
        if (gettingPlayerB)
        {
            return;
        }
        gettingPlayerB = true;
        if (!initialPlayerBDownload)
        {
            AdPop.Show("Setting up some stuff...");
            GamePause();
        }
        if (nextEntry != null)
        {
            SetPlayerB(nextEntry);
        }

        EventController.LeaderboardResponse += HandleLeaderboardResponse;
        EventController.OnLeaderboardRequest(GameSave.RankKey, GameSave.Rank, 30);
    }

    /// <summary>
    /// Unsubscribes first so each request is handled once. An empty page releases the lock and, on
    /// the first download, lifts the pause without setting an opponent.
    /// </summary>
    void HandleLeaderboardResponse(List<LeaderboardEntry> entries)
    {
        EventController.LeaderboardResponse -= HandleLeaderboardResponse;
        if (entries.Count == 0)
        {
            gettingPlayerB = false;
            if (!initialPlayerBDownload)
            {
                GameUnpause();
                AdPop.Hide();
                initialPlayerBDownload = true;
            }
            return;
        }
        // Steps off the player's own entry. With 5 entries, a self pick at index 4 moves to 3 and
        // one at index 1 moves to 2. A page holding only the player's entry leaves the pick
        // unchanged.
        int index = RandomController.GetInt(entries.Count, 0);
        if (entries[index].uuid == GameSave.UUID)
        {
            if (index < entries.Count - 1)
            {
                index++;
            }
            else if (index > 0)
            {
                index--;
            }
        }
        LeaderboardEntry entry = entries[index];

        // The first response is applied at once and followed by another request, so nextEntry is
        // ready before the next level-up. Later responses are only stored for that level-up.
        if (!initialPlayerBDownload)
        {
            SetPlayerB(entry);
            AdPop.Hide();
            GameUnpause();
            initialPlayerBDownload = true;
            gettingPlayerB = false;
            // A new match is saved once it has its opponent, so a life used in its first level
            // replays that level.
            GameSave.CurrentGame = GetGameSerializable();
            GetPlayerBData();
        }
        else
        {
            gettingPlayerB = false;
            nextEntry = entry;
        }
    }
    /// <summary>
    /// Colours are decoded from the entry's stored strings. The uuid and name are kept so
    /// GetGameSerializable can save the opponent.
    /// </summary>
    void SetPlayerB(LeaderboardEntry entry)
    {
        playerB.col_shaft = SaveValue.GetColorS(entry.shaft);
        playerB.col_sides = SaveValue.GetColorS(entry.sides);
        playerBuuid = entry.uuid;
        playerBName = entry.player;
        UpdatePlayersName();
        playerB.SetChildrens();
    }

    /// <summary>
    /// True until the first entry to the GAME scene, which either restores a saved match or starts
    /// a new one and fetches an opponent.
    /// </summary>
    private bool waitingForGame = true;

    private LeaderboardEntry currentLeaderboardEntry;

    /// <summary>
    /// Resets the clock, scores, paddles, balls and pooled powerups for a fresh match. The opponent
    /// is kept.
    /// </summary>
    void InitGame()
    {
        CurrentLevel = 1;
        lifeUsed = 0;

        GameStartedTime = Time.time;
        PausedAt = -1;
        PausedTime = 0;

        // Called after the clock fields are reset, so GetTime returns 0 and the level starts at
        // the clock's zero.
        LevelStartedTime = GetTime();
        NextLevelTime = GetNextLevelForLevel(CurrentLevel);

        playerAScore = 0;
        playerBScore = 0;
        UpdatePlayersScore();

        playerATotalPowerups = 0;

        totalObstacles = 0;

        playerA.RemovePowerups();
        playerA.ResetPosition();
        playerB.RemovePowerups();
        playerB.ResetPosition();

        for (int i = ball.Count - 1; i >= 1; i--)
        {
            Destroy(ball[i].gameObject);
            ball.RemoveAt(i);
        }

        // Ball 0 goes back to normal size. SetupBallMod then runs against the cleared powerup
        // lists, giving multiplier 1 and size 1 for every ball.
        ball[0].SetupBallSize(1);
        ball[0].ResetPosition();
        ballMod = 1;
        SetupBallMod();

        List<BasePowerup> powerupsList = GetPowerupsInGame();
        for (int i = 0; i < powerupsList.Count; i++)
        {
            powerupsList[i].Disable();
        }
    }

    /// <summary>
    /// Opponent uuid. When a saved match holds an empty uuid, SetGameSerializable fetches a new
    /// opponent.
    /// </summary>
    string playerBuuid = string.Empty;

    // Score
    void ConnectGameEvents()
    {
        EventController.PlayerAScore += HandlePlayerAScore;
        EventController.PlayerBScore += HandlePlayerBScore;
        EventController.PowerupActivated += HandlePowerupActivated;
        EventController.PowerupDone += HandlePowerupDone;
    }
    void DisconnectGameEvents()
    {
        EventController.PlayerAScore -= HandlePlayerAScore;
        EventController.PlayerBScore -= HandlePlayerBScore;
        EventController.PowerupActivated -= HandlePowerupActivated;
        EventController.PowerupDone -= HandlePowerupDone;
    }

    /// <summary>
    /// Counts a point for the bottom player, refreshes the score text and shows the PlayerScored
    /// tutorial at the first ball.
    /// </summary>
    void HandlePlayerAScore()
    {
        playerAScore++;
        UpdatePlayersScore();
        TutorialPop.Show("PlayerScored", GetBall(0).gameObject);
        SoundController.PlayEffect("PlayerAScore");
    }

    void HandlePlayerBScore()
    {
        playerBScore++;
        UpdatePlayersScore();
        TutorialPop.Show("EnemyScored", GetBall(0).gameObject);
        SoundController.PlayEffect("PlayerBScore");
    }

    /// <summary>
    /// The player's own name comes from the save, and the opponent's from the last applied
    /// leaderboard entry or saved match.
    /// </summary>
    void UpdatePlayersName()
    {
        playerAT.text = GameSave.Player;
        playerBT.text = playerBName;
    }

    /// <summary>
    /// Static entry point for refreshing the score text; it does nothing without an instance.
    /// </summary>
    public static void UpdateScoreText()
    {
        if (s_instance == null)
        {
            return;
        }
        s_instance.UpdatePlayersScore();
    }

    /// <summary>
    /// A tie shows the normal colour, matching CheckNextLevel, which lets a tied level advance.
    /// </summary>
    void UpdatePlayersScore()
    {
        playerAScoreT.text = "Score: " + playerAScore;
        if (playerAScore >= playerBScore)
        {
            playerAScoreT.color = normalColor;
            holderWarningPoints.SetActive(false);
        }
        else
        {
            playerAScoreT.color = warningColor;
            holderWarningPoints.SetActive(true);
        }
        playerBScoreT.text = "Score: " + playerBScore;
    }

    // Main PLAYING UI
    void UpdateTimers()
    {
        float totalTime = GetTime();
        int totalTimeInt = (int)(totalTime);
        // Cast truncates toward zero, so 4.9 seconds left shows as 04s.
        int nextLevelTimeInt = (int)(NextLevelTime - (totalTime - LevelStartedTime));

        int sec = totalTimeInt % 60;
        int min = (totalTimeInt % 3600) / 60;
        int hrs = totalTimeInt / 3600;

        int nl_sec = nextLevelTimeInt % 60;
        int nl_min = (nextLevelTimeInt % 3600) / 60;
        int nl_hrs = nextLevelTimeInt / 3600;

        totalTimeT.text = "Total: " + (hrs > 0 ? hrs.ToString("D2") + "h" : "") + (hrs > 0 || min > 0 ? min.ToString("D2") + "m" : "") + sec.ToString("D2") + "s";
        nextLevelT.text = (nl_hrs > 0 ? nl_hrs.ToString("D2") + "h" : "") + (nl_hrs > 0 || nl_min > 0 ? nl_min.ToString("D2") + "m" : "") + nl_sec.ToString("D2") + "s";

        levelT.text = "Level: " + CurrentLevel;

        string playerAPowerups = string.Empty;
        string playerBPowerups = string.Empty;
        int count = 0;
        // The fill shows the remaining fraction of the first powerup only. A 10-second powerup
        // started 4 seconds ago gives 0.6.
        if (playerA.PowerUp.Count > 0)
        {
            count = playerA.GetPowerupCount(playerA.PowerUp[0]);
            playerAPowerups = playerA.PowerUp[0] + (count > 1 ? "(" + count + ")" : "");
            playerAPowerupRT.fillAmount = 1 - (totalTime - playerA.PowerUp_StartedAt[0]) / playerA.PowerUp_Duration[0];
            for (int i = 1; i < playerA.PowerUp.Count; i++)
            {
                // IndexOf equals i only at a name's first position, so each name is listed once,
                // followed by GetPowerupCount in parentheses when that is above 1.
                if (playerA.PowerUp.IndexOf(playerA.PowerUp[i]) == i)
                {
                    count = playerA.GetPowerupCount(playerA.PowerUp[i]);
                    playerAPowerups += "," + playerA.PowerUp[i] + (count > 1 ? "(" + count + ")" : "");
                    // Past 20 characters the text is cut to 19 and ... is appended, giving 22
                    // characters, and the remaining names are dropped.
                    if (playerAPowerups.Length > 20)
                    {
                        playerAPowerups = playerAPowerups.Remove(19, playerAPowerups.Length - 19) + "...";
                        break;
                    }
                }
            }
        }
        else
        {
            playerAPowerupRT.fillAmount = 0;
        }
        playerAPowerupT.text = playerAPowerups;

        // Same listing and fill rules for the top paddle.
        if (playerB.PowerUp.Count > 0)
        {
            count = playerB.GetPowerupCount(playerB.PowerUp[0]);
            playerBPowerups = playerB.PowerUp[0] + (count > 1 ? "(" + count + ")" : "");
            playerBPowerupRT.fillAmount = 1 - (totalTime - playerB.PowerUp_StartedAt[0]) / playerB.PowerUp_Duration[0];
            for (int i = 1; i < playerB.PowerUp.Count; i++)
            {
                if (playerB.PowerUp.IndexOf(playerB.PowerUp[i]) == i)
                {
                    count = playerB.GetPowerupCount(playerB.PowerUp[i]);
                    playerBPowerups += "," + playerB.PowerUp[i] + (count > 1 ? "(" + count + ")" : "");
                    if (playerBPowerups.Length > 20)
                    {
                        playerBPowerups = playerBPowerups.Remove(19, playerBPowerups.Length - 19) + "...";
                        break;
                    }
                }
            }
        }
        else
        {
            playerBPowerupRT.fillAmount = 0;
        }
        playerBPowerupT.text = playerBPowerups;
    }

    /// <summary>
    /// Acts once the level's time has run out. The level restarts on the clock in both outcomes. A
    /// player behind on score loses and a leaderboard entry is stored; otherwise the level rises,
    /// the opponent changes and the match is saved.
    /// </summary>
    void CheckNextLevel()
    {
        float totalTime = GetTime();
        if ((NextLevelTime - (totalTime - LevelStartedTime)) < 0)
        {
            LevelStartedTime = totalTime;
            // Loss path: the entry takes the level reached, the clock and the powerup total. Its
            // rank comes from GetRankForGame with zero obstacles. The losing screen opens only
            // when the SetLeaderboard response reaches HandleGameSavedForLost.
            if (playerAScore < playerBScore)
            {
                AdPop.Show("Setting up some stuff");
                EventController.CloudScriptResponse += HandleGameSavedForLost;

                currentLeaderboardEntry = GameSave.Leaderboard;
                currentLeaderboardEntry.level = CurrentLevel;
                currentLeaderboardEntry.obstacles = 0;
                currentLeaderboardEntry.lifeUsed = lifeUsed;
                currentLeaderboardEntry.player = GameSave.Player;
                currentLeaderboardEntry.powerups = playerATotalPowerups;
                currentLeaderboardEntry.time = totalTime;
                currentLeaderboardEntry.uuid = GameSave.UUID;
                currentLeaderboardEntry.rank = GetRankForGame(CurrentLevel, 0, playerATotalPowerups, totalTime, lifeUsed);

                GameSave.Leaderboard = currentLeaderboardEntry;
            }
            else
            {
                CurrentLevel++;

                // Applies the opponent prefetched during the last level and starts fetching the
                // next one.
                GetPlayerBData(); // get the next player

                if (CurrentLevel == 2)
                {
                    TutorialPop.Show("SecondLevel", levelT.gameObject);
                }

                // Achievement ids are built from the numbers, such as play2levels or
                // collect3powerups.
                GameServices.TriggerAchivement("play" + CurrentLevel + "levels");
                GameServices.TriggerAchivement("collect" + playerATotalPowerups + "powerups");

                if (GameSave.MaxLevel < CurrentLevel)
                {
                    GameSave.MaxLevel = CurrentLevel;
                }

                GameSave.TotalPowerups += playerAPowerupsCount;
                playerAPowerupsCount = 0;

                // Adds the length of the level just finished, so it must run before NextLevelTime
                // is replaced below.
                GameSave.TotalTime += NextLevelTime;
                // The save records the new level. On restore, GetTotalTimeForLevel rebuilds where
                // that level began on the clock.
                GameSave.CurrentGame = GetGameSerializable();
                NextLevelTime = GetNextLevelForLevel(CurrentLevel);
                EventController.OnLevelIncreased();
            }
        }
    }

    /// <summary>
    /// Reacts only to the SetLeaderboard response. It then drops the listener, clears the match's
    /// powerup total and switches the HUD to the losing screen.
    /// </summary>
    void HandleGameSavedForLost(string function, object arguments)
    {
        if (function == "SetLeaderboard")
        {
            AdPop.Hide();
            EventController.CloudScriptResponse -= HandleGameSavedForLost;
            playerATotalPowerups = 0;
            hudController.GotoLosing();
        }
    }

    /// <summary>
    /// Rank = 1000 per level + 100 per obstacle + 50 per powerup + 0.5 per second - 20 * level per
    /// life, truncated toward zero. Level 3, 0 obstacles, 4 powerups, 60 seconds and 1 life give
    /// 3000 + 200 + 30 - 60 = 3170.
    /// </summary>
    public static int GetRankForGame(int level, int obstacles, int powerups, float time, int lifeUsed)
    {
        float rank = 0;
        rank += level * 1000;
        rank += obstacles * 100;
        rank += powerups * 50;
        rank += time * 0.5f;
        rank -= lifeUsed * level * 20;
        return (int)rank;
    }

    // Bounds Setup
    private bool narrow = false;

    /// <summary>
    /// Narrow shrinks the width to 65% of the screen. Guard moves a paddle's own wall to that
    /// paddle's current y, read before the paddles are re-placed at the end. With height 1000 and
    /// the top paddle at y 370, the top wall moves from 500 to 370.
    /// </summary>
    void SetupBounds()
    {
        narrow = playerA.PowerUp.Contains("Narrow") || playerB.PowerUp.Contains("Narrow");
        bool guarda = playerA.PowerUp.Contains("Guard");
        bool guardb = playerB.PowerUp.Contains("Guard");

        float position = PixelPerfect.ScreenHeight * 0.5f - playerB.transform.position.y;
        topLeft = new Vector3(
            PixelPerfect.ScreenWidth * -0.5f * (narrow ? 0.65f : 1),
            PixelPerfect.ScreenHeight * 0.5f - (guardb ? position : 0));

        position = PixelPerfect.ScreenHeight * 0.5f + playerA.transform.position.y;
        bottomRight = new Vector3(
            PixelPerfect.ScreenWidth * 0.5f * (narrow ? 0.65f : 1),
            PixelPerfect.ScreenHeight * -0.5f + (guarda ? position : 0));


        // Each collider is 100 units thick and sits just outside its edge (offset 50), and is 200
        // longer than the screen so the corners stay closed. The sprites are scaled to the screen
        // size and 10 units thick.
        topBound.offset = new Vector3(0, topLeft.y + 50);
        topBound.size = new Vector3(PixelPerfect.ScreenWidth + 200, 100);
        topSprite.transform.localScale = new Vector3(PixelPerfect.ScreenWidth / topSprite.sprite.bounds.size.x, 10, 1);
        topSprite.transform.localPosition = new Vector3(0, topLeft.y);

        bottomBound.offset = new Vector3(0, bottomRight.y - 50);
        bottomBound.size = new Vector3(PixelPerfect.ScreenWidth + 200, 100);
        bottomSprite.transform.localScale = topSprite.transform.localScale;
        bottomSprite.transform.localPosition = new Vector3(0, bottomRight.y);

        leftBound.offset = new Vector3(topLeft.x - 50, 0);
        leftBound.size = new Vector3(100, PixelPerfect.ScreenHeight + 200);
        leftSprite.transform.localScale = new Vector3(10, PixelPerfect.ScreenHeight / leftSprite.sprite.bounds.size.y, 1);
        leftSprite.transform.localPosition = new Vector3(topLeft.x, 0);

        rightBound.offset = new Vector3(bottomRight.x + 50, 0);
        rightBound.size = new Vector3(100, PixelPerfect.ScreenHeight + 200);
        rightSprite.transform.localScale = leftSprite.transform.localScale;
        rightSprite.transform.localPosition = new Vector3(bottomRight.x, 0);

        // Paddles sit 110 above the bottom and 130 below the top of the screen, at depth -250.
        float halfScreen = PixelPerfect.ScreenHeight * 0.5f;

        Vector3 pos = playerA.transform.position;
        pos.y = -halfScreen + 110;
        pos.z = -250;
        playerA.transform.position = pos;

        pos = playerB.transform.position;
        pos.y = halfScreen - 130;
        pos.z = -250;
        playerB.transform.position = pos;
    }

    /// <summary>
    /// Multipliers combine, so FastBall and SlowBall together give the product of their mods. For
    /// size, BigBall (2) wins over SmallBall (0), and with neither every ball uses 1.
    /// </summary>
    void SetupBallMod()
    {
        bool powerupFast = playerA.PowerUp.Contains("FastBall") || playerB.PowerUp.Contains("FastBall");
        bool powerupSlow = playerA.PowerUp.Contains("SlowBall") || playerB.PowerUp.Contains("SlowBall");
        ballMod = 1 * (powerupFast ? Definitions.GetPowerup("FastBall").mod : 1) * (powerupSlow ? Definitions.GetPowerup("SlowBall").mod : 1);

        bool powerupBig = playerA.PowerUp.Contains("BigBall") || playerB.PowerUp.Contains("BigBall");
        bool powerupSmall = playerA.PowerUp.Contains("SmallBall") || playerB.PowerUp.Contains("SmallBall");
        if (powerupBig)
        {
            for (int i = ball.Count - 1; i >= 0; i--)
            {
                ball[i].SetupBallSize(2);
            }
        }
        else if (powerupSmall)
        {
            for (int i = ball.Count - 1; i >= 0; i--)
            {
                ball[i].SetupBallSize(0);
            }
        }
        else
        {
            for (int i = ball.Count - 1; i >= 0; i--)
            {
                ball[i].SetupBallSize(1);
            }
        }
    }

    // pausing for popups
    void GamePause()
    {
        // Only the first nested pause stops the clock. It also needs a started match and no pause
        // in progress, for example one set when leaving the GAME scene.
        internalPause++;
        if (internalPause == 1)
        {
            if (GameStartedTime != -1 && PausedAt == -1)
            {
                PausedAt = Time.time;
                EventController.OnGamePause();
            }
        }
    }

    /// <summary>
    /// Extra unpauses are ignored. The clock resumes only when the count reaches zero in the GAME
    /// scene; otherwise PausedAt stays and entering GAME later closes that span.
    /// </summary>
    void GameUnpause()
    {
        if (internalPause <= 0)
        {
            return;
        }
        internalPause--;
        if (internalPause <= 0)
        {
            if (hudController.GetCurrentScene() == GameScenes.GAME)
            {
                if (PausedAt != -1)
                {
                    PausedTime += Time.time - PausedAt;
                    PausedAt = -1;
                    EventController.OnGameUnpause();
                }
            }
        }
    }

    /// <summary>
    /// Waits for the end of the frame and one more second, then requests the TapToMove tutorial. It
    /// starts on every entry to the GAME scene.
    /// </summary>
    IEnumerator waitForFirstTutorial()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(1);
        TutorialPop.Show("TapToMove", playerA.gameObject);
    }

    void HandleSceneChanged(GameScenes new_scene, GameScenes old_scene)
    {
        // Width over height of the play area. Corners (-300, 500) and (300, -500) give 600 / 1000
        // = 0.6.
        GameScale = (bottomRight.x - topLeft.x) / (topLeft.y - bottomRight.y);
        GameHolder.SetActive(new_scene == GameScenes.GAME);

        if (new_scene == GameScenes.PAUSE)
        {
            // Entering PAUSE stores the match and forces the save to disk at once.
            GameSave.CurrentGame = GetGameSerializable();
            SaveController.ForceSave();
        }

        if (new_scene == GameScenes.GAME)
        {
            // Closes the pause span that began when GAME was left, without raising the unpause
            // event.
            if (PausedAt != -1)
            {
                PausedTime += Time.time - PausedAt;
                PausedAt = -1;
            }
            ConnectGameEvents();
            // The first entry starts a match. A stored match is restored over the fresh state, and
            // otherwise an opponent is fetched.
            if (waitingForGame)
            {
                waitingForGame = false;
                InitGame();
                if (GameSave.CurrentGame != null)
                {
                    SetGameSerializable(GameSave.CurrentGame);
                }
                else
                {
                    GetPlayerBData();
                }

            }
            UpdatePlayersName();
            UpdatePlayersScore();
            SetupBounds();
            StartCoroutine(waitForFirstTutorial());
            if (playerA.PowerUp.Contains("Attract") || playerB.PowerUp.Contains("Attract"))
            {
                if (attractSound == null)
                {
                    attractSound = SoundController.PlayEffect("AttractHum", 0.2f, 0, 1);
                }
            }
        }
        else if (old_scene == GameScenes.GAME)
        {
            // Leaving GAME opens a pause span so the clock stops, but only once a match has
            // started and no pause is running.
            if (GameStartedTime != -1 && PausedAt == -1)
            {
                PausedAt = Time.time;
            }
            DisconnectGameEvents();
            if (attractSound != null)
            {
                attractSound.Stop();
                attractSound = null;
            }
        }

        // After a loss the menu gets a fresh match, which is saved. PausedAt holds the clock at
        // zero until GAME is entered.
        if (new_scene == GameScenes.MENU && old_scene == GameScenes.LOSING)
        {
            InitGame();
            // The new match replaces the lost one as the saved match.
            GameSave.CurrentGame = GetGameSerializable();
            PausedAt = Time.time;
        }
    }

    /// <summary>
    /// When the app goes to the background during play, it hides any tutorial and moves the HUD to
    /// the menu.
    /// </summary>
    void OnApplicationPause(bool paused)
    {
        if (paused && hudController.GetCurrentScene() == GameScenes.GAME)
        {
            TutorialPop.ForceHide();
            hudController.GotoMenu();
        }
    }

    /// <summary>
    /// Only the bottom paddle's activations count toward the totals. Bounds or ball modifiers are
    /// rebuilt only for powerups that affect them, and the hum is started again if it is missing or
    /// has stopped.
    /// </summary>
    void HandlePowerupActivated(string powerup, float for_seconds, Paddle player)
    {
        if (!player.IsTop())
        {
            playerATotalPowerups++;
            playerAPowerupsCount++;
        }

        if (powerup == "Narrow" || powerup == "Guard")
        {
            SetupBounds();
        }

        if (powerup == "FastBall" || powerup == "SlowBall" || powerup == "BigBall" || powerup == "SmallBall")
        {
            SetupBallMod();
        }

        if (playerA.PowerUp.Contains("Attract") || playerB.PowerUp.Contains("Attract"))
        {
            if (attractSound == null || !attractSound.Playing)
            {
                attractSound = SoundController.PlayEffect("AttractHum", 0.2f, 0, 1);
            }
        }
    }

    /// <summary>
    /// The hum stops only when neither paddle still holds Attract.
    /// </summary>
    void HandlePowerupDone(string powerup, Paddle player)
    {
        if (powerup == "Narrow" || powerup == "Guard")
        {
            SetupBounds();
        }

        if (powerup == "FastBall" || powerup == "SlowBall" || powerup == "BigBall" || powerup == "SmallBall")
        {
            SetupBallMod();
        }

        if (attractSound != null && !playerA.PowerUp.Contains("Attract") && !playerB.PowerUp.Contains("Attract"))
        {
            attractSound.Stop();
            attractSound = null;
        }
    }

    /// <summary>
    /// Recomputes walls and paddle placement for the new screen size.
    /// </summary>
    void HandleScreenResized()
    {
        SetupBounds();
    }

    /// <summary>
    /// Saved match record. pa_ fields are filled from playerA and pb_ fields from playerB. Colours
    /// are stored as four floats (r, g, b, a), and the ball lists run in parallel, one index per
    /// ball.
    /// </summary>
    [Serializable]
    public class GameSerializable
    {
        public string pb_name = string.Empty;
        public string pb_uuid = string.Empty;

        public int pa_score;
        public int pb_score;

        public List<string> pa_powerups = new List<string>();
        public List<string> pb_powerups = new List<string>();

        public List<float> pa_powerupsStarted = new List<float>();
        public List<float> pb_powerupsStarted = new List<float>();

        public List<float> pb_shaft = new List<float>() { 1, 0, 0, 1 };
        public List<float> pb_sides = new List<float>() { 0, 0, 1, 1 };

        public float pa_pos = 0.5f;
        public float pb_pos = 0.5f;

        public List<float> ball_x = new List<float>();
        public List<float> ball_y = new List<float>();
        public List<float> ball_velx = new List<float>();
        public List<float> ball_vely = new List<float>();

        public float gameTime;
        public int gameLevel;

        public int retries;
        public int powerupsTotal;
    }

    /// <summary>
    /// Lists are copied, so later changes to the paddles do not alter the record. gameTime is the
    /// paused-adjusted match clock.
    /// </summary>
    public static GameSerializable GetGameSerializable()
    {
        if (s_instance == null)
        {
            return null;
        }
        GameSerializable saveData = new GameSerializable();
        saveData.pb_name = s_instance.playerBName;
        saveData.pb_uuid = s_instance.playerBuuid;
        saveData.pa_score = s_instance.playerAScore;
        saveData.pb_score = s_instance.playerBScore;
        saveData.pa_powerups = new List<string>(s_instance.playerA.PowerUp);
        saveData.pb_powerups = new List<string>(s_instance.playerB.PowerUp);
        saveData.pa_powerupsStarted = new List<float>(s_instance.playerA.PowerUp_StartedAt);
        saveData.pb_powerupsStarted = new List<float>(s_instance.playerB.PowerUp_StartedAt);
        Color c = s_instance.playerB.col_shaft;
        saveData.pb_shaft = new List<float>() { c.r, c.g, c.b, c.a };
        c = s_instance.playerB.col_sides;
        saveData.pb_sides = new List<float>() { c.r, c.g, c.b, c.a };
        saveData.gameTime = GetTime();
        saveData.gameLevel = GetCurrentLevel();
        saveData.pa_pos = s_instance.playerA.GetCurrentPosition();
        saveData.pb_pos = s_instance.playerB.GetCurrentPosition();

        saveData.retries = s_instance.lifeUsed;
        saveData.powerupsTotal = s_instance.playerAPowerupsCount;

        // Stores each ball's normalised position and velocity as parallel x and y lists.
        for (int i = 0; i < s_instance.ball.Count; i++)
        {
            Vector2 ballVector = s_instance.ball[i].GetNormalizedPosition();
            saveData.ball_x.Add(ballVector.x);
            saveData.ball_y.Add(ballVector.y);
            ballVector = s_instance.ball[i].GetVelocity();
            saveData.ball_velx.Add(ballVector.x);
            saveData.ball_vely.Add(ballVector.y);
        }
        return saveData;
    }

    /// <summary>
    /// Restores the clock so that GetTime returns the saved gameTime: at Time.time 500 with
    /// gameTime 40, GameStartedTime becomes 460 and any pause is cleared.
    /// </summary>
    public static void SetGameSerializable(GameSerializable gs)
    {
        if (s_instance == null || gs == null)
        {
            return;
        }
        s_instance.GameStartedTime = Time.time - gs.gameTime;
        s_instance.PausedTime = 0;
        s_instance.PausedAt = -1;
        s_instance.CurrentLevel = gs.gameLevel;
        // The level started on the game clock after the summed durations of earlier levels, so the
        // remaining level time is rebuilt from gameTime alone. Example: level 3, gameTime 40 gives
        // 40 - (15 + 17) = 8 seconds into level 3.
        s_instance.LevelStartedTime = GetTotalTimeForLevel(gs.gameLevel);
        s_instance.NextLevelTime = GetNextLevelForLevel(gs.gameLevel);
        s_instance.playerBuuid = gs.pb_uuid;
        // An empty saved uuid means the match had no opponent, so one is fetched. Otherwise the
        // first download is treated as done, and no loading popup or pause follows.
        if (String.IsNullOrEmpty(gs.pb_uuid))
        {
            s_instance.GetPlayerBData();
        }
        else
        {
            s_instance.initialPlayerBDownload = true;
        }
        s_instance.playerBName = gs.pb_name;
        s_instance.playerAScore = gs.pa_score;
        s_instance.playerBScore = gs.pb_score;
        s_instance.playerA.SetCurrentPosition(gs.pa_pos);
        s_instance.playerB.SetCurrentPosition(gs.pb_pos);
        s_instance.playerB.col_shaft = new Color(gs.pb_shaft[0], gs.pb_shaft[1], gs.pb_shaft[2]);
        s_instance.playerB.col_sides = new Color(gs.pb_sides[0], gs.pb_sides[1], gs.pb_sides[2]);
        s_instance.playerB.Setup(PaddleControlType.EASYBOT, true);
        s_instance.playerA.Setup(Definitions.Settings.PlayerA, false);
        s_instance.lifeUsed = gs.retries;

        // A 10-second powerup started at 35 in a save at gameTime 40 is activated again for 10 -
        // (40 - 35) = 5 seconds.
        for (int i = 0; i < gs.pa_powerups.Count; i++)
        {
            // Powerups are activated again for the time they had left at the save; the count is
            // restored after them, so these activations are not counted twice.
            EventController.OnPowerupActivated(gs.pa_powerups[i], Definitions.GetPowerup(gs.pa_powerups[i]).time - (gs.gameTime - gs.pa_powerupsStarted[i]), s_instance.playerA);
        }
        for (int i = 0; i < gs.pb_powerups.Count; i++)
        {
            EventController.OnPowerupActivated(gs.pb_powerups[i], Definitions.GetPowerup(gs.pb_powerups[i]).time - (gs.gameTime - gs.pb_powerupsStarted[i]), s_instance.playerB);
        }
        s_instance.playerAPowerupsCount = gs.powerupsTotal;
        s_instance.SetupBallMod();
        s_instance.SetupBounds();

        // Every ball, ball 0 included, is destroyed and rebuilt from the save through CreateBall.
        // Missing lists give one centred ball with velocity (1, 1), and lists of unequal length
        // are read up to the shortest.
        for (int i = s_instance.ball.Count - 1; i >= 0; i--)
        {
            Destroy(s_instance.ball[i].gameObject);
            s_instance.ball.RemoveAt(i);
        }

        if (gs.ball_x == null || gs.ball_y == null || gs.ball_velx == null || gs.ball_vely == null)
        {
            Ball bNew = CreateBall(Vector3.zero);
            bNew.SetPositionNormalized(new Vector2(0.5f, 0.5f));
            bNew.SetVelocity(new Vector2(1, 1));
        }
        else
        {
            for (int i = 0; i < Mathf.Min(gs.ball_x.Count, gs.ball_y.Count, gs.ball_velx.Count, gs.ball_vely.Count); i++)
            {
                Ball b = CreateBall(Vector3.zero);
                b.SetPositionNormalized(new Vector2(gs.ball_x[i], gs.ball_y[i]));
                b.SetVelocity(new Vector2(gs.ball_velx[i], gs.ball_vely[i]));
            }
        }
    }

}
