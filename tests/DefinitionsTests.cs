/*
 * The first test checks that unknown names give null from the Definitions lookups and that a
 * second Definitions.Load keeps the counts of tutorials and sounds. The second test changes
 * settings, saves them and boots again on the same data folder to read them back.
 */
using Xunit;

/// <summary>
/// The definitions' lookups and loading, and the settings kept across a restart.
/// </summary>
public class DefinitionsTests
{
    [Fact]
    public void LookupsAndReloadKeepOneCopy()
    {
        TestGame.Boot();
        // Power-ups are filled in only after frames run, so the test waits until a known one
        // appears.
        Assert.True(TestGame.RunUntil(() => Definitions.GetPowerup("Wide") != null, 30), "power-ups never loaded");

        Assert.Null(Definitions.GetPowerup("NoSuchPowerup"));
        Assert.Null(Definitions.GetAchievement("NoSuchAchievement"));
        Assert.Null(Definitions.GetTutorial("NoSuchTutorial"));
        Assert.NotNull(Definitions.GetAchievement("getfrozen"));
        Assert.NotEmpty(Definitions.GetTutorial("TapToMove").message);
        // A catalog item that carries no price gives a realAmount of 0.
        Assert.Equal(0, new IAPDefinition(new PlayFab.ClientModels.CatalogItem { ItemId = "unpriced" }).realAmount);

        int tutorials = Definitions.Tutorials.Count;
        int sounds = Definitions.Audio.def.Count;
        // Loading again must not add copies to the tutorial and sound lists, and it leaves the
        // power-up list empty.
        Definitions.Load();
        Assert.Equal(tutorials, Definitions.Tutorials.Count);
        Assert.Equal(sounds, Definitions.Audio.def.Count);
        Assert.Empty(Definitions.Powerups);
    }

    [Fact]
    public void SavedSettingsSurviveARestart()
    {
        // Boot returns the data folder it used. Booting again with that folder stands for a
        // restart, so the settings must come back from what SaveSettings wrote.
        string data = TestGame.Boot();
        Assert.Equal(PaddleControlType.CURSOR, Definitions.Settings.PlayerA);
        Definitions.Settings.PlayerA = PaddleControlType.KEYBOARD;
        Definitions.Settings.MusicVolume = 0;
        Definitions.SaveSettings();

        TestGame.Boot(data);
        Assert.Equal(PaddleControlType.KEYBOARD, Definitions.Settings.PlayerA);
        Assert.Equal(0, Definitions.Settings.MusicVolume);
    }
}
