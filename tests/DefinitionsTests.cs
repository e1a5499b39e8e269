using UnityEngine;
using Xunit;

/// <summary>
/// The definitions' lookups and loading, the settings kept across a restart, and the ball's place in
/// the field.
/// </summary>
public class DefinitionsTests
{
    [Fact]
    public void LookupsAndReloadKeepOneCopy()
    {
        TestGame.Boot();
        Assert.True(TestGame.RunUntil(() => Definitions.GetPowerup("Wide") != null, 30), "power-ups never loaded");

        Assert.Null(Definitions.GetPowerup("NoSuchPowerup"));
        Assert.Null(Definitions.GetAchievement("NoSuchAchievement"));
        Assert.Null(Definitions.GetTutorial("NoSuchTutorial"));
        Assert.NotNull(Definitions.GetAchievement("getfrozen"));
        Assert.NotEmpty(Definitions.GetTutorial("TapToMove").message);

        int tutorials = Definitions.Tutorials.Count;
        int sounds = Definitions.Audio.def.Count;
        Definitions.Load();
        Assert.Equal(tutorials, Definitions.Tutorials.Count);
        Assert.Equal(sounds, Definitions.Audio.def.Count);
        Assert.Empty(Definitions.Powerups);
    }

    [Fact]
    public void SavedSettingsSurviveARestart()
    {
        string data = TestGame.Boot();
        Assert.Equal(PaddleControlType.CURSOR, Definitions.Settings.PlayerA);
        Definitions.Settings.PlayerA = PaddleControlType.KEYBOARD;
        Definitions.Settings.MusicVolume = 0;
        Definitions.SaveSettings();

        TestGame.Boot(data);
        Assert.Equal(PaddleControlType.KEYBOARD, Definitions.Settings.PlayerA);
        Assert.Equal(0, Definitions.Settings.MusicVolume);
    }

    [Fact]
    public void BallPositionRoundTripsThroughFieldBounds()
    {
        TestGame.Boot();
        Assert.True(TestGame.RunUntil(() => GameController.GetWorldBounds().size.x > 0, 60), "game field never set up");

        Ball ball = GameController.GetBall(0);
        Vector2 tl = GameController.GetTopLeftBounds();
        Vector2 br = GameController.GetBottomrRightBounds();
        ball.SetPositionNormalized(new Vector2(0.25f, 0.8f));
        Assert.Equal(tl.x + 0.25f * (br.x - tl.x), ball.transform.position.x, 3);
        Assert.Equal(br.y + 0.8f * (tl.y - br.y), ball.transform.position.y, 3);
        Vector2 n = ball.GetNormalizedPosition();
        Assert.Equal(0.25f, n.x, 4);
        Assert.Equal(0.8f, n.y, 4);

        ball.SetVelocity(new Vector2(3, 4));
        Assert.Equal(ball.GetSpeed(), ball.GetVelocity().magnitude, 2);
        Assert.True(ball.GetVelocity().x > 0 && ball.GetVelocity().y > 0);
    }
}
