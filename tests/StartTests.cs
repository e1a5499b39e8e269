/*
 * Boots the game on a fresh data folder and checks that a new player moves from the loading screen
 * to the first-time screen, which shows welcome text and a Facebook button but no accept button or
 * menu title.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The game's own start: the loading screen, then the first-time screen for a new player.
/// </summary>
public class StartTests
{
    [Fact]
    public void NewPlayerReachesFirstTimeScreen()
    {
        TestGame.Boot();
        Assert.True(TestGame.Shown("LoadingProgress"));
        Assert.False(TestGame.Shown("NameField"));

        // Waits up to ten simulated seconds, about 600 steps of 1/60 second each.
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("NameField"), 10), "no first-time screen");
        Assert.False(TestGame.Shown("LoadingProgress"));
        Assert.True(Definitions.Loaded);
        Assert.Equal(GameScenes.FIRSTTIME, GameController.GetCurrentScene());
        Assert.False(string.IsNullOrEmpty(Engine.Find("WelcomeText").GetComponent<Text>().text));
        Assert.True(TestGame.Shown("FacebookButton"));
        Assert.False(TestGame.Shown("AcceptButton"));
        Assert.False(TestGame.Shown("MenuTitle"));
    }
}
