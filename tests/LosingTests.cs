/*
 * Plays matches as a named player by firing score events directly, makes the player trail until
 * the losing screen appears, and checks what reaches the server and what the losing and
 * leaderboard screens show. StartMatch names the player, waits for an unpaused match and stops
 * power-up spawning; LoseLevel reads the live scores to push the opponent 30 ahead; Row and
 * RowColor read one entry row by its zero-padded index. Server state is checked both through the
 * cloud-script request and response events and by reading the player's stored record back from the
 * test server's file.
 */
using System.Globalization;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Losing a match: the entry sent to the server, the losing screen and its rows, and using a life.
/// </summary>
public class LosingTests
{
    static string StartMatch()
    {
        // Returns the data folder so a test can boot again on it or read the stored player back.
        string data = TestGame.NamePlayer("Tester", false);
        Assert.True(TestGame.RunUntil(() => GameController.GetCurrentScene() == GameScenes.GAME && !GameController.IsPaused(), 30), "match never started");
        // No power-up spawns: a caught one would change the rank the rows are read around.
        foreach (PowerupDefinition def in Definitions.Powerups)
        {
            def.minLevel = 99;
        }
        return data;
    }

    /// <summary>
    /// Fires the score event once per point, for player A when a is true and for player B
    /// otherwise; zero or a negative count fires nothing.
    /// </summary>
    static void Score(bool a, int points)
    {
        for (int i = 0; i < points; i++)
        {
            if (a) EventController.OnPlayerAScore(); else EventController.OnPlayerBScore();
        }
    }

    // Trails the running level by 30, whatever the served balls scored, and waits for the losing
    // screen with its rows loaded.
    static void LoseLevel()
    {
        GameController.GameSerializable match = GameController.GetGameSerializable();
        // Example: at 3 to 1 this fires 3 - 1 + 30 = 32 points for B, leaving B 30 ahead.
        Score(false, match.pa_score - match.pb_score + 30);
        // Waits for both the LOSING scene and the hidden leaderboard spinner, so the row helpers
        // that follow find filled rows.
        Assert.True(TestGame.RunUntil(() => GameController.GetCurrentScene() == GameScenes.LOSING && !TestGame.Shown("LeaderboardLoading"), 40), "no losing screen");
    }


    static string Row(int i, string part)
    {
        // Rows are named Entry_ plus the index padded to four digits, so row 3 is Entry_0003; a
        // missing row makes this line throw on the null result.
        return Engine.Find("Entry_" + i.ToString("D4")).transform.Find(part).GetComponent<Text>().text;
    }

    static Color RowColor(int i, string part)
    {
        return Engine.Find("Entry_" + i.ToString("D4")).transform.Find(part).GetComponent<Image>().color;
    }

    [Fact]
    public void TrailingAtLevelEndSendsEntryShowsLosingScreenAndMenuRestarts()
    {
        string data = StartMatch();
        LeaderboardEntry sent = null;
        // Keeps the entry of the last SetLeaderboard request; a request for any other function
        // leaves sent as it was.
        EventController.CloudScriptRequest += (f, a) => sent = f == "SetLeaderboard" ? ((GameSave.SetLeaderboardRequest)a).l : sent;
        // Thirty points for A win level 1; the 60 for B that follow make the player trail when
        // level 2 ends.
        Score(true, 30);
        Assert.True(TestGame.RunUntil(() => GameController.GetCurrentLevel() == 2, 20), "level 1 not won");
        Score(false, 60);
        // The pop-up appears while the scene is still GAME; the losing screen must follow within
        // 5, with the pop-up gone.
        Assert.True(TestGame.RunUntil(() => TestGame.Text("AdPopMessage") == "Setting up some stuff", 20), "no pop-up at level end");
        Assert.Equal(GameScenes.GAME, GameController.GetCurrentScene());
        Assert.True(TestGame.RunUntil(() => GameController.GetCurrentScene() == GameScenes.LOSING, 5), "no losing screen");
        Assert.False(TestGame.Shown("AdPopMessage"));

        Assert.Equal(2, sent.level);
        // The sent rank must equal the rank formula fed the entry's own power-ups and time, with
        // level 2 and zero for the second and last arguments.
        Assert.Equal(GameController.GetRankForGame(2, 0, sent.powerups, sent.time, 0), sent.rank);
        Assert.Equal("Tester", TestGame.Text("MyResultName"));
        Assert.Equal("Level 2", TestGame.Text("MyResultLevel"));
        // 32s equals the lengths of levels 1 and 2, 15 plus 17, as GetNextLevelForLevel returns
        // them in MatchTests.
        Assert.Equal("32s", TestGame.Text("MyResultTime"));
        Assert.Equal("Use Life (3 Left)", TestGame.Text("LifeText"));
        Assert.True(TestGame.Shown("UseLifeButton"));

        // The menu resets the match, also as the saved match a restart resumes.
        TestGame.Click("LosingMenuButton");
        TestGame.Run(0.5f);
        TestGame.Click("PlayButton");
        Assert.True(TestGame.RunUntil(() => GameController.GetCurrentScene() == GameScenes.GAME && !GameController.IsPaused(), 10), "no new match");
        TestGame.Run(1);
        Assert.Equal(1, GameController.GetCurrentLevel());
        Assert.Equal("Score: 0", TestGame.Text("PlayerAScore"));
        Assert.True(GameController.GetTime() < 2, "clock not restarted");
        TestGame.Run(4);
        TestGame.Boot(data);
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("PlayButton"), 30), "no menu after restart");
        TestGame.Click("PlayButton");
        Assert.True(TestGame.RunUntil(() => GameController.GetCurrentScene() == GameScenes.GAME, 10), "no match after restart");
        Assert.Equal(1, GameController.GetCurrentLevel());
    }

    [Fact]
    public void LosingRowsAreReadBackFromTheServerAroundThePlayer()
    {
        StartMatch();
        // One power-up puts the player's rank between the seeded Emil and Fay.
        EventController.OnPowerupActivated("Wide", 1, GameController.GetPlayerA());
        // Read under a locale whose decimal mark is a comma, the rows' times are the same.
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        // The locale is put back in finally, so a failed wait cannot leave de-DE in place for
        // later tests.
        try { LoseLevel(); } finally { CultureInfo.CurrentCulture = culture; }

        // Exactly three rows: the one above the player at index 0, the player at 1 and the one
        // below at 2.
        Assert.Null(Engine.Find("Entry_0003"));
        Assert.Equal(new[] { "5", "Emil", "Level 2", "32s" }, new[] { Row(0, "RowPosition"), Row(0, "RowName"), Row(0, "RowLevel"), Row(0, "RowTime") });
        // The seeded row's stored colours come back as given: a white shaft and light-blue sides.
        Assert.Equal(new Color(1, 1, 1, 1), RowColor(0, "RowShaft"));
        Assert.Equal(new Color(0.3f, 0.3f, 1, 1), RowColor(0, "RowSides"));
        // The player's own row: saved without colours, read back as the default red and blue.
        Assert.Equal(new[] { "6", "Tester", "Level 1", "15s" }, new[] { Row(1, "RowPosition"), Row(1, "RowName"), Row(1, "RowLevel"), Row(1, "RowTime") });
        // The power-up text of the player's row must match the result panel, whatever format both
        // use.
        Assert.Equal(TestGame.Text("MyResultPowerups"), Row(1, "RowPowerups"));
        Assert.Equal(Color.red, RowColor(1, "RowShaft"));
        Assert.Equal(Color.blue, RowColor(1, "RowSides"));
        Assert.Equal(new[] { "7", "Fay" }, new[] { Row(2, "RowPosition"), Row(2, "RowName") });

        // Closed and opened again while its rows are asked for, the screen still shows them once.
        GameObject panel = ((GameOverPanel)Object.FindObjectOfType(typeof(GameOverPanel))).gameObject;
        int rows = panel.GetComponentsInChildren<LeaderboardContainer>().Length;
        panel.SetActive(false);
        panel.SetActive(true);
        panel.SetActive(false);
        panel.SetActive(true);
        // One unit of run time lets any fetch started by the reopenings finish before the rows are
        // counted again.
        TestGame.Run(1);
        Assert.Equal(rows, panel.GetComponentsInChildren<LeaderboardContainer>().Length);
    }

    /// <summary>
    /// Opens the leaderboard, waits for the last expected row, asserts that no row exists past it
    /// and that positions read 1, 2, 3 in order, and returns the names from the top; called with 6
    /// it waits for Entry_0005 and checks that Entry_0006 is absent.
    /// </summary>
    static string[] LeaderboardNames(int rows)
    {
        TestGame.Click("LeaderboardButton");
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("Entry_" + (rows - 1).ToString("D4")), 5), "no leaderboard rows");
        Assert.Null(Engine.Find("Entry_" + rows.ToString("D4")));
        string[] names = new string[rows];
        for (int i = 0; i < rows; i++)
        {
            Assert.Equal((i + 1).ToString(), Row(i, "RowPosition"));
            names[i] = Row(i, "RowName");
        }
        return names;
    }

    [Fact]
    public void LeaderboardScreenShowsTheTopRowsEachTimeItOpens()
    {
        StartMatch();
        TestGame.Click("PauseButton");
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("PauseMenuButton"), 3));
        TestGame.Click("PauseMenuButton");
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("LeaderboardButton"), 3));
        string[] seeded = { "Ada", "Bruno", "Chen", "Dara", "Emil", "Fay" };
        // Before any loss this player has sent no entry, so only the six seeded rows show, the top
        // one at level 6.
        Assert.Equal(seeded, LeaderboardNames(6));
        Assert.Equal("Level 6", Row(0, "RowLevel"));

        TestGame.Click("LeaderboardBackButton");
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("PlayButton"), 3));
        TestGame.Click("PlayButton");
        Assert.True(TestGame.RunUntil(() => GameController.GetCurrentScene() == GameScenes.GAME, 3));
        LoseLevel();
        TestGame.Click("LosingMenuButton");
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("LeaderboardButton"), 3));
        // The loss sends the player's entry, so reopening shows it as a seventh row below all six
        // seeded ones.
        Assert.Equal(new[] { "Ada", "Bruno", "Chen", "Dara", "Emil", "Fay", "Tester" }, LeaderboardNames(7));
    }

    [Fact]
    public void UseLifeReplaysTheLostLevelFromItsStart()
    {
        string data = StartMatch();
        string opponent = TestGame.Text("PlayerBName");
        LoseLevel();

        // The first match's level 1, saved at its start: replayed from 0:0 against the same opponent.
        TestGame.Click("UseLifeButton");
        Assert.True(TestGame.RunUntil(() => GameController.GetCurrentScene() == GameScenes.GAME, 5), "life not used");
        // A short run lets the labels refresh after the scene switch.
        TestGame.Run(0.1f);
        Assert.Equal(2, GameSave.Lives);
        Assert.Equal("Level: 1", TestGame.Text("LevelText"));
        Assert.Equal("Score: 0", TestGame.Text("PlayerAScore"));
        Assert.Equal("Score: 0", TestGame.Text("PlayerBScore"));
        Assert.Equal("14s", TestGame.Text("NextLevelText"));
        Assert.Equal(opponent, TestGame.Text("PlayerBName"));

        string scoreA = null, scoreB = null;
        // Records both score labels at the moment level 2 begins, for comparison after the second
        // life replays level 2.
        EventController.LevelIncreased += () => { scoreA = TestGame.Text("PlayerAScore"); scoreB = TestGame.Text("PlayerBScore"); };
        Score(true, 30);
        Assert.True(TestGame.RunUntil(() => GameController.GetCurrentLevel() == 2, 20), "level 1 not won");
        // Play continues 5 into level 2 before the loss, so the replay must bring back the scores
        // from the level's start, not those at the loss.
        TestGame.Run(5);
        LoseLevel();
        // The life used counts against the rank.
        JToken stored = TestGame.ServerPlayer(data, PlayFabClientPlugin.PFID);
        Assert.Equal("1", (string)stored["Data"]["lbRetry"]["Value"]);
        // lbTime is stored as text, so it is parsed with the invariant culture and the host locale
        // cannot change the value.
        float time = float.Parse((string)stored["Data"]["lbTime"]["Value"], CultureInfo.InvariantCulture);
        Assert.Equal(GameController.GetRankForGame(2, 0, 0, time, 1), (int)stored["Statistics"][GameSave.RankKey]);

        TestGame.Click("UseLifeButton");
        Assert.True(TestGame.RunUntil(() => GameController.GetCurrentScene() == GameScenes.GAME, 5), "life not used");
        // A used life puts the ball back within 20 units of its local origin.
        Assert.True(GameController.GetBall(0).transform.localPosition.magnitude < 20, "ball not reset");
        TestGame.Run(0.1f);
        Assert.Equal(1, GameSave.Lives);
        Assert.Equal("Level: 2", TestGame.Text("LevelText"));
        Assert.Equal(scoreA, TestGame.Text("PlayerAScore"));
        Assert.Equal(scoreB, TestGame.Text("PlayerBScore"));
        Assert.Equal("16s", TestGame.Text("NextLevelText"));

        LoseLevel();
        Assert.Equal("Use Life (1 Left)", TestGame.Text("LifeText"));
        // Each used life raises the stored retry count by one.
        Assert.Equal("2", (string)TestGame.ServerPlayer(data, PlayFabClientPlugin.PFID)["Data"]["lbRetry"]["Value"]);
    }

    [Fact]
    public void WithoutLivesTheStoreShowsAndTheServerRefusesALife()
    {
        StartMatch();
        LoseLevel();
        // Spends the three lives directly through GameController, waiting each time for the count
        // to read 2, then 1, then 0, with the match running again.
        for (int lives = 2; lives >= 0; lives--)
        {
            GameController.UseLife();
            Assert.True(TestGame.RunUntil(() => GameSave.Lives == lives && GameController.GetCurrentScene() == GameScenes.GAME, 5), "life not used");
        }
        // The loss with no lives left replaces the button with the Store label.
        LoseLevel();
        Assert.Equal("Store", TestGame.Text("LifeText"));
        Assert.False(TestGame.Shown("UseLifeButton"));

        int level = GameController.GetCurrentLevel();
        string refused = null;
        // Records the text of the UseLife reply only; replies to other functions leave refused as
        // it was.
        EventController.CloudScriptResponse += (f, a) => refused = f == "UseLife" ? a.ToString() : refused;
        GameController.UseLife();
        Assert.True(TestGame.RunUntil(() => refused != null, 5), "no answer");
        // The refusal carries -1 in the reply, and after it the client stays on the losing screen
        // with lives, level and label unchanged.
        Assert.Contains("-1", refused);
        TestGame.Run(0.5f);
        Assert.Equal(GameScenes.LOSING, GameController.GetCurrentScene());
        Assert.Equal(0, GameSave.Lives);
        Assert.Equal(level, GameController.GetCurrentLevel());
        Assert.Equal("Store", TestGame.Text("LifeText"));
    }
}
