/*
 * Tests pausing, backgrounding and reloading a match, and the save queue. It reads the player's
 * record straight from playfab-server.json in the data folder. StartMatch names a new player with
 * tutorials on and guards both paddles for 60 s. Play advances frames at 60 per second and clicks
 * away any tutorial. Match captures the level, both scores and the opponent's name as strings, so
 * the test can compare a match before and after an interruption. The queue tests first move to the
 * menu and let 20 s pass until nothing is saving. They then queue keys with UpdateKey and send
 * them with SaveGame or ForceSave.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Pausing, backgrounding and resuming a match after a restart, and the save queue's batching, lock and retry.
/// </summary>
public class SaveAndResumeTests
{
    static string StartMatch()
    {
        string dataPath = TestGame.NamePlayer("Alice", true);
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("PauseButton"), 5), "no match");
        // Both edges guarded: the match runs on through a screen's fade, and a point there would change it.
        EventController.OnPowerupActivated("Guard", 60, GameController.GetPlayerA());
        EventController.OnPowerupActivated("Guard", 60, GameController.GetPlayerB());
        return dataPath;
    }

    // Game time with every tutorial dismissed, as a player would.
    static void Play(float seconds)
    {
        // Steps of 1/60 s mean Play(4) runs 240 frames.
        for (float t = 0; t < seconds; t += 1f / 60f)
        {
            if (TestGame.Shown("TutorialNextButton"))
                Engine.Click("TutorialNextButton");
            Engine.Step();
        }
    }


    /// <summary>
    /// The countdown text ends in 's', so a text such as "11s" parses to 11.
    /// </summary>
    static int Countdown() { return int.Parse(TestGame.Text("NextLevelText").TrimEnd('s')); }

    static string[] Match()
    {
        return new[] { TestGame.Text("LevelText"), TestGame.Text("PlayerAScore"), TestGame.Text("PlayerBScore"), TestGame.Text("PlayerBName") };
    }

    // The player's record on the stand-in server (its data file).
    static JObject Server(string dataPath, JObject state = null)
    {
        state = state ?? JObject.Parse(File.ReadAllText(Path.Combine(dataPath, "playfab-server.json")));
        // The method selects the Players entry whose PlayFabId is GameSave.UUID. A test that
        // passes in its own parsed state can edit that entry and write the same object back to the
        // file.
        return (JObject)state["Players"].First(p => (string)p["PlayFabId"] == GameSave.UUID);
    }

    /// <summary>
    /// The key lookup on a JObject gives null for a missing key, and the null-conditional turns
    /// that into a null result instead of an exception.
    /// </summary>
    static string Saved(string dataPath, string key) { return (string)Server(dataPath)["Data"][key]?["Value"]; }

    static void GoTo(string button, string shown)
    {
        TestGame.Click(button);
        Assert.True(TestGame.RunUntil(() => TestGame.Shown(shown), 2), "no " + shown);
    }

    [Fact]
    public void PauseButtonStopsClockSavesAtOnceAndResumes()
    {
        string data = StartMatch();
        Play(4);
        string[] match = Match();

        GoTo("PauseButton", "PauseTitle");
        float time = GameController.GetTime();
        Vector3 ball = GameController.GetBall(0).transform.position;
        // The window of 0.1 s shows that pausing sends the match at once, without the queue's
        // usual wait.
        Assert.True(TestGame.RunUntil(() => Saved(data, "currentGame") != null, 0.1f), "match not sent at once");
        // The value is JSON, read back with SimpleJson into GameSerializable. Its gameTime must
        // match the paused clock, and it must hold a single ball.
        GameController.GameSerializable saved = PlayFab.SimpleJson.DeserializeObject<GameController.GameSerializable>(Saved(data, "currentGame"));
        Assert.Equal(time, saved.gameTime, 0.005);
        Assert.Single(saved.ball_x);
        // Five seconds pass while paused, and the clock must not have moved.
        TestGame.Run(5);
        Assert.Equal(time, GameController.GetTime(), 0.005);

        GoTo("ResumeButton", "PauseButton");
        Assert.Equal(match, Match());
        Assert.Equal(ball, GameController.GetBall(0).transform.position);
        // The wider tolerance allows for the frames that resuming takes.
        Assert.Equal(time, GameController.GetTime(), 0.05);
        Play(1);
        Assert.True(GameController.GetTime() > time + 0.5f, "clock not running again");
    }

    [Fact]
    public void BackgroundGoesToMenuAndPlayContinuesTheMatch()
    {
        StartMatch();
        Play(4);
        string[] match = Match();

        // Sending an application pause mimics backgrounding: the game shows the menu and the match
        // clock stops.
        Engine.SendApplicationPause(true);
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("MenuTitle"), 2), "no menu");
        float time = GameController.GetTime();
        TestGame.Run(5);
        Assert.Equal(time, GameController.GetTime(), 0.005);

        GoTo("PlayButton", "PauseButton");
        Assert.Equal(match, Match());
        Assert.Equal(time, GameController.GetTime(), 0.05);
    }

    [Fact]
    public void RestartResumesSavedMatchWithItsCountdown()
    {
        string data = StartMatch();
        Play(6);
        GoTo("PauseButton", "PauseTitle");
        Assert.True(TestGame.RunUntil(() => Saved(data, "currentGame") != null, 1));
        GoTo("ResumeButton", "PauseButton");
        // One frame is stepped so that the countdown text is updated before it is read.
        Engine.Step();
        int countdown = Countdown();
        string[] match = Match();

        // Booting on the same data folder starts the game again against the saved server record.
        TestGame.Boot(data);
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("PlayButton"), 10), "no menu after restart");
        GoTo("PlayButton", "PauseButton");
        Engine.Step();
        Assert.Equal(match, Match());
        // The countdown may differ by one second after the reload.
        Assert.InRange(Countdown(), countdown - 1, countdown + 1);
        Assert.True(TestGame.Shown("Ball"));

        // Saved at 40 s in level 3, after levels of 15 and 17 s: 11 s are left; Wide, caught at
        // 36 s, has 6 of its 10 s left.
        string file = Path.Combine(data, "playfab-server.json");
        JObject state = JObject.Parse(File.ReadAllText(file));
        JObject game = JObject.Parse(Saved(data, "currentGame"));
        game["gameLevel"] = 3;
        game["gameTime"] = 40;
        game["pa_powerups"] = new JArray("Wide");
        game["pa_powerupsStarted"] = new JArray(36);
        // The edited match goes back, as a JSON string, into Data.currentGame.Value of the same
        // parsed state. The file is rewritten before the next boot reads it.
        Server(data, state)["Data"]["currentGame"]["Value"] = game.ToString();
        File.WriteAllText(file, state.ToString());
        TestGame.Boot(data);
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("PlayButton"), 10), "no menu after restart");
        GoTo("PlayButton", "PauseButton");
        Engine.Step();
        Assert.Equal("Level: 3", TestGame.Text("LevelText"));
        Assert.InRange(Countdown(), 10, 11);
        Assert.Equal(new[] { "Wide" }, GameController.GetPlayerA().PowerUp);
        Assert.Equal(6, GameController.GetPlayerA().PowerUp_Duration[0], 0.1);
    }

    // Queue tests run on the menu, with the match put aside and the start's own saves sent.
    static string QuietMenu()
    {
        string data = StartMatch();
        // Backgrounding moves the match aside. The 20 s that follow let the saves from the start
        // finish.
        Engine.SendApplicationPause(true);
        TestGame.Run(20);
        Assert.False(SaveController.IsSaving);
        return data;
    }

    static void Queue(string key, string value, bool isPublic = false, bool trigger = true)
    {
        // UpdateKey only queues the change; nothing is sent unless SaveGame is also called.
        SaveController.UpdateKey(key, new SaveValue(value, isPublic));
        if (trigger)
            SaveController.SaveGame();
    }

    [Fact]
    public void QueueWaitsForQuietSecondsAndSendsOneSplitBatch()
    {
        string data = QuietMenu();
        Queue("qPrivate", "a");
        TestGame.Run(2);
        Queue("qPublic", "b", true);
        SaveController.UpdateKey(GameSave.RankKey, new SaveValue(42, true, true));
        // The second trigger at 2 s restarts the wait. Nothing is sent 2.5 s after it, but
        // everything is sent by 3.5 s after it, in one batch.
        TestGame.Run(2.5f);
        Assert.Null(Saved(data, "qPrivate"));

        TestGame.Run(1);
        JObject p = Server(data);
        Assert.Equal("a", (string)p["Data"]["qPrivate"]["Value"]);
        // Each key keeps its own public flag in the same batch. The rank value, built with a third
        // true argument, goes under Statistics instead of Data.
        Assert.False((bool)p["Data"]["qPrivate"]["Public"]);
        Assert.True((bool)p["Data"]["qPublic"]["Public"]);
        Assert.Equal(42, (int)p["Statistics"][GameSave.RankKey]);

        // A change queued without a trigger waits until 15 s after the last save.
        Queue("qLater", "c", trigger: false);
        TestGame.Run(10);
        Assert.Null(Saved(data, "qLater"));
        TestGame.Run(6);
        Assert.Equal("c", Saved(data, "qLater"));
    }

    [Fact]
    public void ChangesDuringSaveWaitForTheNext()
    {
        string data = QuietMenu();
        Queue("qKey", "old");
        // IsSaving being true means a batch is in flight. Changes queued now are not part of it.
        Assert.True(TestGame.RunUntil(() => SaveController.IsSaving, 5));
        Queue("qKey", "new");
        Queue("qOther", "x");
        Assert.True(TestGame.RunUntil(() => !SaveController.IsSaving, 1));
        // The batch in flight held only the old value, and qOther stayed for the next batch.
        Assert.Equal("old", Saved(data, "qKey"));
        Assert.Null(Saved(data, "qOther"));

        // The two changes held back are sent in a later batch within 4 s.
        TestGame.Run(4);
        Assert.Equal("new", Saved(data, "qKey"));
        Assert.Equal("x", Saved(data, "qOther"));

        // Asked for while a change of lives is being sent, a save waits for it; the change goes once.
        int lives = GameSave.Lives;
        // The lives change is sent by the first ForceSave, and the second ForceSave waits for it.
        // Within one second both the key and the currency are stored, and the currency is lives +
        // 1.
        SaveController.UpdateCurrency("lf", lives + 1);
        SaveController.ForceSave();
        Queue("qKey", "newer", trigger: false);
        SaveController.ForceSave();
        TestGame.Run(1);
        Assert.Equal("newer", Saved(data, "qKey"));
        Assert.Equal(lives + 1, (int)Server(data)["Currency"]["lf"]);
    }

    [Fact]
    public void FailedSaveMergesBackAndIsSentAgain()
    {
        string data = QuietMenu();
        // While this variable is set, calls to the server fail.
        Environment.SetEnvironmentVariable("PLAYFAB_UNREACHABLE", "1");
        Queue("qKey", "old");
        Queue("qSent", "s");
        Assert.True(TestGame.RunUntil(() => SaveController.IsSaving, 5));
        Queue("qKey", "new");
        Assert.True(TestGame.RunUntil(() => !SaveController.IsSaving, 1));
        TestGame.Run(2);
        Environment.SetEnvironmentVariable("PLAYFAB_UNREACHABLE", null);
        // The failed batch stored nothing, not even the old value of qKey.
        Assert.Null(Saved(data, "qKey"));

        TestGame.Run(5);
        // The failed batch was merged with the newer value of qKey, so the retry stores "new"
        // together with the qSent that had failed alongside it.
        Assert.Equal("new", Saved(data, "qKey"));
        Assert.Equal("s", Saved(data, "qSent"));
    }
}
