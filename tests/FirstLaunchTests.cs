/*
 * Boots the game through the test harness to the first-time screen, then checks what each way out
 * of it leaves behind: the saved player name, the name label in a match, the player's entry in the
 * server's JSON file, and the menu on a later boot of the same data folder. The helpers boot and
 * wait for the name field, read a player entry back from that file, and tell whether a match is
 * showing. Each test boots first and reuses the data folder that boot returned.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// First launch: name entry, Facebook sign-in, the return to the menu on a second start, and the name rules.
/// </summary>
public class FirstLaunchTests
{
    /// <summary>
    /// Passes the data folder and the optional sign-in name to Boot, waits for the name field, and
    /// returns the folder Boot used so that a later boot can start from the same saved state.
    /// </summary>
    static string BootToFirstTime(string dataPath = null, string facebookName = null)
    {
        dataPath = TestGame.Boot(dataPath, false, facebookName);
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("NameField"), 10), "no first-time screen");
        return dataPath;
    }


    // The server's "player" value (with its public flag) that holds this name, or null.
    static JToken ServerPlayer(string dataPath, string name)
    {
        string file = Path.Combine(dataPath, "playfab-server.json");
        if (!File.Exists(file))
        {
            return null;
        }
        // Reads and parses the whole file on every call, so it can be polled inside RunUntil while
        // the save is still on its way; players with no Data or no player key give null and are
        // skipped.
        return JObject.Parse(File.ReadAllText(file))["Players"].Select(p => p["Data"]?["player"])
            .FirstOrDefault(v => v != null && (string)v["Value"] == name);
    }

    static bool InGame()
    {
        // A match counts as shown only when the scene is GAME and the name label is visible, so
        // the name checks after it read a filled label.
        return GameController.GetCurrentScene() == GameScenes.GAME && TestGame.Shown("PlayerAName");
    }

    [Fact]
    public void NewPlayerTypesNameAndMatchStarts()
    {
        string data = BootToFirstTime();
        // The typed text holds a tab and a line break, and the checks below expect both removed:
        // the saved and shown name is Sammy.
        Assert.True(Engine.Type("NameField", "Sam\tmy\r\n"));
        TestGame.Click("AcceptButton");

        Assert.True(TestGame.RunUntil(InGame, 10), "no match");
        Assert.Equal("Sammy", GameSave.Player);
        Assert.Equal("Sammy", TestGame.Text("PlayerAName"));
        // The server entry appears after the match starts, so it is polled; it must also carry a
        // true Public flag.
        Assert.True(TestGame.RunUntil(() => ServerPlayer(data, "Sammy") != null, 10), "name not saved on the server");
        Assert.True((bool)ServerPlayer(data, "Sammy")["Public"]);
    }

    [Fact]
    public void FacebookNameStartsMatchOrAsksForName()
    {
        BootToFirstTime(null, "Robin");
        TestGame.Click("FacebookButton");
        Assert.Equal("Logging in", TestGame.Text("AdPopMessage"));
        Assert.True(TestGame.RunUntil(InGame, 10), "no match after Facebook sign-in");
        Assert.Equal("Robin", GameSave.Player);
        Assert.Equal("Robin", TestGame.Text("PlayerAName"));

        // A rejected name (an empty one takes the same branch): back to typing a name.
        BootToFirstTime(null, "Turd");
        TestGame.Click("FacebookButton");
        // Waits for the sign-in button to go, then runs one more unit so the rejected-name branch
        // has settled before the welcome text, pop-up, scene and saved name are read.
        Assert.True(TestGame.RunUntil(() => !TestGame.Shown("FacebookButton"), 5), "Facebook button still shown");
        TestGame.Run(1);
        Assert.Equal("Please enter a user name to play!", TestGame.Text("WelcomeText"));
        Assert.False(TestGame.Shown("AdPopMessage"));
        Assert.Equal(GameScenes.FIRSTTIME, GameController.GetCurrentScene());
        Assert.True(string.IsNullOrEmpty(GameSave.Player));
    }

    [Fact]
    public void SecondStartGoesToMenu()
    {
        string data = BootToFirstTime();
        Engine.Type("NameField", "Kim");
        TestGame.Click("AcceptButton");
        Assert.True(TestGame.RunUntil(() => ServerPlayer(data, "Kim") != null, 10), "name not saved");

        // The second boot reuses the folder that now holds the saved name, and it must open the
        // menu rather than the name field.
        TestGame.Boot(data);
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("MenuTitle"), 10), "no menu on the second start");
        Assert.False(TestGame.Shown("NameField"));
        Assert.Equal("Kim", GameSave.Player);
    }

    [Fact]
    public void NameRules()
    {
        BootToFirstTime();
        // Typing alone decides acceptance: the accept button is visible only while the typed name
        // passes the rules, so no click is needed.
        System.Func<string, bool> accepted = name =>
        {
            Engine.Type("NameField", name);
            return TestGame.Shown("AcceptButton");
        };

        Assert.True(accepted("Bob"));
        Assert.False(accepted(""));
        // Listed words: anywhere, any case, spaced out, letters repeated.
        Assert.False(accepted("xxFuCkxx"));
        Assert.False(accepted("f u  c\tk"));
        Assert.False(accepted("ffuuucckk"));
        // A spelling that differs in its letters, not in spacing, case or repeats, is allowed.
        Assert.True(accepted("fuk"));
        // Whole-string words: any case, but neither spaced nor repeated.
        Assert.False(accepted("ANAL"));
        Assert.False(accepted("bigfag"));
        Assert.True(accepted("a n a l"));
        Assert.True(accepted("faag"));

        // Accept with a bad name (or none): the alert, and the field is cleared.
        FirstTimeController first = Engine.Find("FirstTimeHUD").GetComponent<FirstTimeController>();
        Engine.Type("NameField", "Boob");
        // The handler is called directly because a rejected name hides the accept button, so it
        // cannot be clicked.
        first.AcceptButton();
        TestGame.Run(0.1f);
        Assert.Equal("Bad Name!", TestGame.Text("AlertTitle"));
        Assert.Equal("", Engine.Find("NameField").GetComponent<InputField>().text);
        Assert.Equal(GameScenes.FIRSTTIME, GameController.GetCurrentScene());
        Assert.True(string.IsNullOrEmpty(GameSave.Player));
    }
}
