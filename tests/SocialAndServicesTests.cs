/*
 * Tests the social screen, game services, menu links, analytics, connection errors, an example pay
 * menu and the alert queue. It clicks buttons and reads the files the game writes in its data
 * folder. InGame names a new player with tutorials on and waits for the match. AtMenu then lets 4
 * s pass and boots again on the same folder, so the player returns to the menu. Output swaps
 * Console.Out for a StringWriter while an action runs and returns what was printed. That is how
 * opened links and achievement lists are observed. Several tests reboot on the same folder to
 * check what survives a relaunch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The social screen, game services, the menu's about/privacy/support/quit, analytics, the
/// connection-error restart, the example pay menu, and the alert queue.
/// </summary>
public class SocialAndServicesTests
{

    /// <summary>
    /// A new player names themself and starts the first match.
    /// </summary>
    static string InGame()
    {
        string dir = TestGame.NamePlayer("Robin", true);
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("PlayerAName"), 10), "no match");
        return dir;
    }

    /// <summary>
    /// A returning player: the second start opens the menu.
    /// </summary>
    static string AtMenu()
    {
        string dir = InGame();
        TestGame.Run(4);
        TestGame.Boot(dir);
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("MenuTitle"), 10), "no menu");
        return dir;
    }

    static string Output(Action action)
    {
        TextWriter old = Console.Out;
        StringWriter sw = new StringWriter();
        Console.SetOut(sw);
        // The finally block restores the previous writer even if the action throws, so later
        // output reaches the console again.
        try { action(); } finally { Console.SetOut(old); }
        return sw.ToString();
    }

    static string FacebookIdOf(string dir, string playFabId)
    {
        // Returns the FacebookId from the player's server record, which is null while the player
        // is not linked.
        return (string)TestGame.ServerPlayer(dir, playFabId)["FacebookId"];
    }

    [Fact]
    public void FacebookLogInLinksAndReloadsLogOutUnlinks()
    {
        string dir = AtMenu();
        int loads = 0;
        // The handler is kept in a variable so that the same delegate can be removed later.
        EventController.VoidDelegate counter = () => loads++;
        EventController.UserLoaded += counter;
        TestGame.Click("SocialButton");
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("FacebookLoginButton"), 2));
        TestGame.Click("FacebookLoginButton");
        // Logging in links a FacebookId to the player and reloads the player data once.
        Assert.True(TestGame.RunUntil(() => loads == 1, 3), "player data not reloaded");
        Assert.NotNull(FacebookIdOf(dir, PlayFabClientPlugin.PFID));
        Assert.Equal("Tester", FacebookController.UserName);

        string facebookId = FacebookIdOf(dir, PlayFabClientPlugin.PFID);

        TestGame.Click("FacebookLogoutButton");
        Assert.True(TestGame.RunUntil(() => FacebookIdOf(dir, PlayFabClientPlugin.PFID) == null, 3), "not unlinked");
        EventController.UserLoaded -= counter;

        // A second log-in in the same run links again, so a restart logs in as the same player.
        string player = PlayFabClientPlugin.PFID;
        TestGame.Click("FacebookLoginButton");
        Assert.True(TestGame.RunUntil(() => FacebookIdOf(dir, player) == facebookId, 3), "not linked again");
        TestGame.Run(4);
        TestGame.Boot(dir);
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("MenuTitle"), 10), "no menu after restart");
        // The relaunch comes back as the same player id because the link was restored before it.
        Assert.Equal(player, PlayFabClientPlugin.PFID);
    }

    [Fact]
    public void GameServicesSignInListAchievementsSignOut()
    {
        string dir = InGame();
        Assert.True(Social.localUser.authenticated);
        Paddle bottom = Engine.Find("PaddleA").GetComponent<Paddle>();
        // A Wide activation, even one lasting 0 s, unlocks collectwide. The collect3powerups
        // trigger adds nothing to the file, which ends up holding only collectwide's useId.
        EventController.OnPowerupActivated("Wide", 0, bottom);
        GameServices.TriggerAchivement("collect3powerups");
        TestGame.Run(0.5f);
        // The achievements file is a JSON array of objects whose id fields are collected here.
        string[] stored = JArray.Parse(File.ReadAllText(Path.Combine(dir, "playgames-achievements.json"))).Select(a => (string)a["id"]).ToArray();
        Assert.Equal(new[] { Definitions.GetAchievement("collectwide").useId }, stored);

        TestGame.Click("PauseButton");
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("PauseMenuButton"), 3));
        TestGame.Click("PauseMenuButton");
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("SocialButton"), 3));
        TestGame.Click("SocialButton");
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("AchievementsButton"), 2));
        // Signing in while signed in answers at once, so a later sign-in is not blocked.
        TestGame.Click("GameServicesLoginButton");
        Assert.False(GameServices.Authenticating);
        // The achievement list is printed to the console, with each unlocked id followed by "
        // unlocked".
        string list = Output(() => TestGame.Click("AchievementsButton"));
        Assert.Contains(stored[0] + " unlocked", list);

        TestGame.Click("GameServicesSignoutButton");
        Assert.False(Social.localUser.authenticated);
        // After signing out, the printed list no longer contains the achievement.
        Assert.DoesNotContain(stored[0], Output(() => TestGame.Click("AchievementsButton")));

        TestGame.Click("GameServicesLoginButton");
        Assert.True(TestGame.RunUntil(() => Social.localUser.authenticated, 2), "not signed in again");
        Assert.Contains(stored[0] + " unlocked", Output(() => TestGame.Click("AchievementsButton")));

        // Signed in at a restart before the definitions are in, it reads what is unlocked once they
        // are, and doesn't send it again.
        TestGame.Run(4);
        TestGame.Boot(dir);
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("MenuTitle"), 10), "no menu after restart");
        TestGame.Run(0.2f);
        string file = Path.Combine(dir, "playgames-achievements.json");
        // The file is emptied so that any achievement sent by the trigger below would show up in
        // it.
        File.WriteAllText(file, "[]");
        GameServices.TriggerAchivement("collectwide");
        Assert.Equal("[]", File.ReadAllText(file));
    }

    [Fact]
    public void MenuAboutPrivacySupportQuit()
    {
        AtMenu();
        TestGame.Click("AboutButton");
        TestGame.Run(0.2f);
        Assert.Equal("About", TestGame.Text("AlertTitle"));
        // The About message includes the player's UUID and the version string.
        Assert.Contains(GameSave.UUID, TestGame.Text("AlertMessage"));
        Assert.Contains(Definitions.VersionString, TestGame.Text("AlertMessage"));
        TestGame.Click("AlertButton0");

        // Opening a link prints "[OpenURL] " followed by the address.
        Assert.Matches(@"\[OpenURL\] https?://\S*privacy", Output(() => TestGame.Click("PrivacyButton")));
        string mail = Output(() => TestGame.Click("SupportButton"));
        // The support mail carries the UUID in its subject, and its body starts with "User ID: "
        // in percent-encoded form.
        Assert.Matches(@"\[OpenURL\] mailto:\S+\?subject=\S*" + GameSave.UUID + @"\S*&body=User%20ID%3A%20" + GameSave.UUID, mail);
        // Substring(10) skips the ten characters of "[OpenURL] ". No spaces in the rest means the
        // whole address is encoded.
        Assert.DoesNotContain(" ", mail.Trim().Substring(10));

        Assert.False(Engine.QuitRequested);
        TestGame.Click("QuitButton");
        Assert.True(TestGame.RunUntil(() => Engine.QuitRequested, 2));
    }

    [Fact]
    public void AnalyticsRecordLaunchesAndSessions()
    {
        string dir = InGame();
        Engine.SendApplicationPause(true);
        Engine.SendApplicationPause(false);
        TestGame.Run(4);
        TestGame.Boot(dir);
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("MenuTitle"), 10));

        // Each line tagged "Firebase\t" loses those nine characters, and first_game_load events
        // are left out.
        string[] log = File.ReadAllLines(Path.Combine(dir, "analytics.log")).Where(l => l.StartsWith("Firebase\t"))
            .Select(l => l.Substring(9)).Where(l => !l.StartsWith("first_game_load")).ToArray();
        // Ten events are expected. They are first_launch, launch, session_start and day_0 for
        // launch 1. Then come session_end, session_start and session_end around the background
        // pause and the relaunch. The last three are launch, session_start and day_0 for launch 2.
        Assert.Equal(10, log.Length);
        Assert.StartsWith("first_launch\t{\"date\":", log[0]);
        Assert.Equal(new[] { "launch\t{\"launches\":1}", "session_start\t{\"launches\":1}", "day_0\t{\"launches\":1}" }, log.Skip(1).Take(3));
        Assert.StartsWith("session_end\t{\"launches\":1,\"length_seconds\":", log[4]);
        Assert.Equal("session_start\t{\"launches\":1}", log[5]);
        Assert.StartsWith("session_end\t{\"launches\":1,", log[6]);
        Assert.Equal(new[] { "launch\t{\"launches\":2}", "session_start\t{\"launches\":2}", "day_0\t{\"launches\":2}" }, log.Skip(7));
    }

    [Fact]
    public void UnreachableServerOffersRestartUntilItAnswers()
    {
        InGame();
        // From here on, every call to the server fails until the variable is cleared.
        Environment.SetEnvironmentVariable("PLAYFAB_UNREACHABLE", "1");
        Engine.SendApplicationPause(true);
        Engine.SendApplicationPause(false);
        Assert.True(TestGame.RunUntil(() => TestGame.Text("AlertTitle") == "Connection Error", 5), "no alert during play");
        Assert.Equal("Restart", TestGame.Text("AlertButton0"));
        GameObject alert = Engine.Find("AlertTitle"), game = Engine.Find("GameController");
        TestGame.Click("AlertButton0");
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("LoadingProgress"), 2), "no reload");
        // Unity's equality reports a destroyed object as null. Both references being null shows
        // the restart destroyed the alert and the game controller.
        Assert.True(alert == null && game == null, "objects left by the reset");

        // The loading step can't log in either: the same alert, and its restart loads again.
        Assert.True(TestGame.RunUntil(() => TestGame.Text("AlertTitle") == "Connection Error", 5), "no alert while loading");
        Environment.SetEnvironmentVariable("PLAYFAB_UNREACHABLE", null);
        TestGame.Click("AlertButton0");
        TestGame.Run(0.1f);
        // With the server reachable again, the restart clears the alert.
        Assert.False(TestGame.Shown("AlertTitle"));
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("GameController"), 10), "game not loaded");
    }

    [Fact]
    public void ExamplePayMenuAnswersUnpaid()
    {
        TestGame.Boot();
        TestGame.Run(0.5f);
        // The example Pay component type is fetched by its full name from the game's assembly and
        // added to a new object.
        new GameObject("Pay").AddComponent(typeof(GameController).Assembly.GetType("Facebook.Unity.Example.Pay"));
        Engine.Step();
        // Type fills the GUI field labelled Product, and Click presses the GUI button labelled
        // Call Pay.
        Assert.True(Engine.Type("Product", "http://example.org/product.html"));
        Assert.True(Engine.Click("Call Pay"));
        TestGame.Run(0.2f);
        // Show returns the drawn GUI lines. The result label must report Cancelled.
        Assert.Contains(Engine.Show(), l => l.StartsWith("GUI    Label Result: ") && l.Contains("Cancelled"));
    }

    [Fact]
    public void AlertQueueRules()
    {
        TestGame.Boot();
        TestGame.Run(0.2f);
        List<string> closed = new List<string>();
        // Each close is recorded as the alert id followed by the index of the button that was
        // pressed.
        Action<string, int> onClose = (id, i) => closed.Add(id + i);
        AlertPop.Show("a", "First", "one", new[] { "A0", "A1", "A2" }, onClose);
        AlertPop.Show("b", "Second", "two", new[] { "B0", "B1" }, onClose);
        TestGame.Run(0.1f);
        Assert.Equal("First", TestGame.Text("AlertTitle"));

        // The last argument puts the alert in front. It is shown at once with its single button,
        // and First comes back after it is closed.
        AlertPop.Show("p", "Urgent", "now", new[] { "P0" }, onClose, true);
        TestGame.Run(0.1f);
        Assert.Equal("Urgent", TestGame.Text("AlertTitle"));
        Assert.False(TestGame.Shown("AlertButton1"));
        TestGame.Click("AlertButton0");
        Assert.Equal("First", TestGame.Text("AlertTitle"));
        Assert.Equal("A2", TestGame.Text("AlertButton2"));
        TestGame.Click("AlertButton2");
        Assert.Equal("Second", TestGame.Text("AlertTitle"));
        Assert.False(TestGame.Shown("AlertButton2"));
        TestGame.Click("AlertButton1");
        Assert.False(TestGame.Shown("AlertTitle"));
        // The closes arrived in screen order, each with the index of its button: 0, then 2, then
        // 1.
        Assert.Equal(new[] { "p0", "a2", "b1" }, closed);

        // Pausing with nothing on screen queues nothing for Resume.
        AlertPop.Pause();
        AlertPop.Resume();
        Assert.False(TestGame.Shown("AlertTitle"));

        // Asked for while paused, alerts wait behind the paused one; Hide(id) takes every one with that id.
        AlertPop.Show("c", "Third", "three", new[] { "C0" }, onClose);
        AlertPop.Pause();
        AlertPop.Show("d", "Fourth", "four", new[] { "D0" }, onClose);
        AlertPop.Show("d", "Fourth", "four", new[] { "D0" }, onClose);
        Assert.False(TestGame.Shown("AlertTitle"));
        AlertPop.Resume();
        Assert.Equal("Third", TestGame.Text("AlertTitle"));
        // Both queued alerts with id "d" are removed, so closing Third leaves nothing on screen.
        AlertPop.Hide("d");
        TestGame.Click("AlertButton0");
        Assert.False(TestGame.Shown("AlertTitle"));
    }
}
