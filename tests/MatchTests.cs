/*
 * Starts matches through the same harness and reaches into GameController's private state by
 * reflection to check level progression, the next opponent fetched ahead, the level, rank and
 * power-up formulas, nested pausing and scoring at the bottom edge. Field, Get and Call look up
 * non-public instance members by name on the first GameController found in the scene, so they need
 * a booted game. The formula checks that come before the boot use static methods only.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A match: a level won against a scripted score, and the rules the match rests on.
/// </summary>
public class MatchTests
{
    /// <summary>
    /// With watchLoading it also asserts that the loading pop-up shows while the game is paused,
    /// before waiting for the unpaused match.
    /// </summary>
    static string StartMatch(bool watchLoading = false)
    {
        string dir = TestGame.NamePlayer("Tester", false);
        if (watchLoading)
        {
            // The opponent loads behind a pop-up with the clock held.
            Assert.True(TestGame.RunUntil(() => TestGame.Shown("AdPopMessage") && TestGame.Text("AdPopMessage") == "Setting up some stuff...", 10), "no loading pop-up");
            Assert.True(GameController.IsPaused());
        }
        Assert.True(TestGame.RunUntil(() => GameController.GetCurrentScene() == GameScenes.GAME && !GameController.IsPaused(), 30), "match never started");
        return dir;
    }


    static FieldInfo Field(string name)
    {
        // A name that is not a non-public instance field makes GetField return null, and Get then
        // throws a NullReferenceException.
        return typeof(GameController).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
    }

    static object Get(string name)
    {
        return Field(name).GetValue(Object.FindObjectOfType<GameController>());
    }

    static object Call(string name, params object[] args)
    {
        // An exception thrown inside the invoked method reaches the test wrapped in a
        // TargetInvocationException.
        return typeof(GameController).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Object.FindObjectOfType<GameController>(), args);
    }

    [Fact]
    public void TiedLevelEndGoesToTheNextLevelAgainstThePrefetchedOpponent()
    {
        string dir = StartMatch(true);
        Assert.False(TestGame.Shown("AdPopMessage"));
        // No power-up spawns, so only the scripted ones are caught.
        foreach (PowerupDefinition def in Definitions.Powerups)
        {
            def.minLevel = 99;
        }
        TestGame.Run(0.5f);
        Assert.Equal("Level: 1", TestGame.Text("LevelText"));
        Assert.Equal("Tester", TestGame.Text("PlayerAName"));
        Assert.NotEqual("", TestGame.Text("PlayerBName"));
        Assert.NotEqual("Tester", TestGame.Text("PlayerBName"));

        // Both edges guarded, so only the scripted points count.
        EventController.OnPowerupActivated("Guard", 60, GameController.GetPlayerB());
        for (int i = 0; i < 4; i++)
        {
            EventController.OnPowerupActivated(i == 0 ? "Guard" : "Wide", 60, GameController.GetPlayerA());
        }
        // Player A catches five power-ups in all: one Guard and three Wide at 60, then this Wide
        // at 1, which is the 5 that TotalPowerups must show below.
        EventController.OnPowerupActivated("Wide", 1, GameController.GetPlayerA());
        // One point each way leaves the level tied; A's label then reads 1 and the points warning
        // stays hidden.
        EventController.OnPlayerBScore();
        EventController.OnPlayerAScore();
        TestGame.Run(0.1f);
        Assert.Equal("Score: 1", TestGame.Text("PlayerAScore"));
        Assert.False(TestGame.Shown("WarningPoints"));

        // The next opponent is read from nextEntry before the level ends, so the name shown in
        // level 2 can be compared with it.
        Assert.True(TestGame.RunUntil(() => Get("nextEntry") != null, 5), "next opponent not fetched ahead");
        LeaderboardEntry next = (LeaderboardEntry)Get("nextEntry");
        Assert.True(TestGame.RunUntil(() => GameController.GetCurrentLevel() == 2, 20), "tied level 1 not passed");
        Assert.Equal("Level: 2", TestGame.Text("LevelText"));
        // Level 2 lasts 17, and the total so far is level 1's 15.
        Assert.Equal("17s", TestGame.Text("NextLevelText"));
        Assert.Equal("Total: 15s", TestGame.Text("TotalTimeText"));
        Assert.Equal(next.player, TestGame.Text("PlayerBName"));
        Assert.Equal(2, GameSave.MaxLevel);
        Assert.Equal(5, GameSave.TotalPowerups);
        // The third argument is the number of decimal places the two doubles must agree to.
        Assert.Equal(15, GameSave.TotalTime, 3);
        Assert.Equal(2, GameSave.CurrentGame.gameLevel);
        // The save reaches the file after the level change, so the file is polled until it holds
        // currentGame.
        Assert.True(TestGame.RunUntil(() => File.ReadAllText(Path.Combine(dir, "playfab-server.json")).Contains("currentGame"), 6), "match not saved");
        string achievements = File.ReadAllText(Path.Combine(dir, "playgames-achievements.json"));
        Assert.Contains("achievement_play_2_levels", achievements);
        Assert.Contains("achievement_collect_5_powerups", achievements);
    }

    [Fact]
    public void LevelLengthRankAndPowerupChance()
    {
        // Level lengths are 15 at level 1, 17 at 2 and 150 at 100; the total before level 3 is 15
        // + 17 = 32, and before level 1 it is 0.
        Assert.Equal(15, GameController.GetNextLevelForLevel(1));
        Assert.Equal(17, GameController.GetNextLevelForLevel(2));
        Assert.Equal(150, GameController.GetNextLevelForLevel(100));
        Assert.Equal(0, GameController.GetTotalTimeForLevel(1));
        Assert.Equal(15 + 17, GameController.GetTotalTimeForLevel(3));

        Assert.Equal(3000 + 200 + 30 - 60, GameController.GetRankForGame(3, 0, 4, 60, 1));
        Assert.Equal(1000 + 200, GameController.GetRankForGame(1, 2, 0, 0, 0));

        TestGame.Boot();
        Assert.True(TestGame.RunUntil(() => Object.FindObjectOfType<GameController>() != null, 30), "no game controller");
        // Power-up chance needs a live controller because it reads the private CurrentLevel, which
        // is set by reflection for each row: level 1 gives 0.06, level 5 gives 0.14 and level 30
        // gives 0.5, to 4 decimal places.
        float[] chances = { 0.06f, 0.14f, 0.5f };
        int[] levels = { 1, 5, 30 };
        for (int i = 0; i < levels.Length; i++)
        {
            Field("CurrentLevel").SetValue(Object.FindObjectOfType<GameController>(), levels[i]);
            Assert.Equal(chances[i], (float)Call("GetPowerupChance"), 4);
        }
    }

    [Fact]
    public void OpponentIsNeverThePlayerAndAnEmptyBoardStillAnswers()
    {
        StartMatch();
        Assert.True(TestGame.RunUntil(() => Get("nextEntry") != null, 5), "next opponent not fetched ahead");
        LeaderboardEntry me = new LeaderboardEntry { uuid = GameSave.UUID, player = "Tester" };
        LeaderboardEntry other = new LeaderboardEntry { uuid = "x", player = "Other" };
        for (int i = 0; i < 10; i++)
        {
            // Repeated ten times with the player's entry first and then second, the other entry
            // must be chosen every time.
            Call("HandleLeaderboardResponse", new List<LeaderboardEntry> { me, other });
            Assert.Same(other, Get("nextEntry"));
            Call("HandleLeaderboardResponse", new List<LeaderboardEntry> { other, me });
            Assert.Same(other, Get("nextEntry"));
        }
        // With only the player's own entry on the board, that entry is taken rather than none.
        Call("HandleLeaderboardResponse", new List<LeaderboardEntry> { me });
        Assert.Same(me, Get("nextEntry"));

        // After a loss the rank (a score) is past the end of the board: the fetch still ends.
        GameSave.Rank = 3170;
        Call("GetPlayerBData");
        // gettingPlayerB is set as soon as the fetch starts and must clear once the server
        // answers, even with no rows.
        Assert.True((bool)Get("gettingPlayerB"));
        Assert.True(TestGame.RunUntil(() => !(bool)Get("gettingPlayerB"), 5), "empty board never answered");
    }

    [Fact]
    public void NestedPausesNeedAMatchingDismissalEach()
    {
        StartMatch();
        EventController.OnAlertPopShowing("a");
        EventController.OnTutorialShowing("t");
        // The clock is read while paused; after the alert is dismissed the tutorial still holds
        // the pause, so time must not move.
        float held = GameController.GetTime();
        EventController.OnAlertPopDismissed("a", 0);
        TestGame.Run(0.5f);
        Assert.True(GameController.IsPaused());
        Assert.Equal(held, GameController.GetTime(), 3);
        EventController.OnTutorialDismissed("t");
        TestGame.Run(0.5f);
        Assert.False(GameController.IsPaused());
        // Only once the tutorial is dismissed does the next 0.5 add to the clock, within 0.05.
        Assert.Equal(held + 0.5f, GameController.GetTime(), 0.05);

        // A dismissal without a showing is ignored, so the next showing still pauses.
        EventController.OnAlertPopDismissed("b", 0);
        EventController.OnAlertPopShowing("c");
        Assert.True(GameController.IsPaused());
        EventController.OnAlertPopDismissed("c", 0);
        Assert.False(GameController.IsPaused());
    }

    [Fact]
    public void BottomEdgeScoresForTheOpponentUnlessGuarded()
    {
        StartMatch();
        int scoredB = 0;
        EventController.PlayerBScore += () => scoredB++;
        Ball ball = GameController.GetBall(0);
        // Placed low at normalized (0.1, 0.03) and sent straight down, so the ball reaches the
        // bottom edge within the 2-unit wait.
        ball.SetPositionNormalized(new Vector2(0.1f, 0.03f));
        ball.SetVelocity(Vector2.down);
        Assert.True(TestGame.RunUntil(() => scoredB == 1, 2), "bottom edge did not score");
        Assert.Equal("Score: 1", TestGame.Text("PlayerBScore"));
        Assert.True(TestGame.Shown("WarningPoints"));

        EventController.OnPowerupActivated("Guard", 30, GameController.GetPlayerA());
        // With a guard, player A's paddle sits at the bottom bound's y, within 1 unit.
        Assert.Equal(GameController.GetPlayerA().transform.position.y, GameController.GetBottomrRightBounds().y, 1);
        ball = GameController.GetBall(0);
        ball.SetPositionNormalized(new Vector2(0.1f, 0.05f));
        ball.SetVelocity(Vector2.down);
        TestGame.Run(0.5f);
        Assert.Equal(1, scoredB);
        // The guarded drop leaves B's count at 1 and turns the ball upward.
        Assert.True(ball.GetVelocity().y > 0, "guarded edge did not bounce the ball");
    }
}
