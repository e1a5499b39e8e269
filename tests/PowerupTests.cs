/*
 * Tests power-ups inside a live match that is started by naming a player. StartMatch waits for the
 * game scene and non-zero world bounds. Without tutorials, it also waits for the clock to run and
 * then raises every definition's minLevel to 99 so nothing spawns on its own. A test that needs a
 * spawn lowers one definition and calls GameController's non-public SpawnPowerup through
 * reflection. Most tests skip pickups and activate effects directly through
 * EventController.OnPowerupActivated. They then check the paddle's PowerUp list, the HUD text and
 * bar, ball speed and scale, and the field bounds.
 */
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Power-ups in a running match: catching one, their list order, stacking and removes, the ball
/// modifier, the spawn choice and the field bounds.
/// </summary>
public class PowerupTests
{
    static void StartMatch(bool tutorials = false)
    {
        // The second argument turns tutorials on or off for the match being started.
        TestGame.NamePlayer("Tester", tutorials);
        // A bounds width of zero means the world bounds have not been computed yet, so the scene
        // check alone is not enough.
        Assert.True(TestGame.RunUntil(() => GameController.GetCurrentScene() == GameScenes.GAME && GameController.GetWorldBounds().size.x > 0, 30), "match never started");
        if (!tutorials)
        {
            // The clock runs once the opponent is loaded; no power-up spawns unless a test lets it.
            Assert.True(TestGame.RunUntil(() => !GameController.IsPaused(), 30), "match never unpaused");
            foreach (PowerupDefinition def in Definitions.Powerups)
            {
                def.minLevel = 99;
            }
        }
    }

    static void DismissTutorials()
    {
        // The cap of ten clicks ends the loop even if the button keeps reappearing. The 0.2 s
        // between clicks gives the next message time to appear.
        for (int i = 0; i < 10 && TestGame.Shown("TutorialNextButton"); i++)
        {
            TestGame.Click("TutorialNextButton");
            TestGame.Run(0.2f);
        }
    }

    /// <summary>
    /// Applies a power-up to a paddle by raising the event directly, with no pickup in the field.
    /// </summary>
    static void Activate(string name, float seconds, Paddle paddle)
    {
        EventController.OnPowerupActivated(name, seconds, paddle);
    }

    static void Spawn()
    {
        // SpawnPowerup is a non-public instance method, so it is found by name and invoked on the
        // GameController found in the scene. Each call forces one spawn attempt.
        typeof(GameController).GetMethod("SpawnPowerup", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(Object.FindObjectOfType<GameController>(), null);
    }

    static string Hud(string name)
    {
        // Returns the text of the UI Text component on the object with the given name.
        return Engine.Find(name).GetComponent<Text>().text;
    }

    [Fact]
    public void CaughtPowerupWidensPaddleThenExpires()
    {
        StartMatch(true);
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("TutorialNextButton"), 5), "no first tutorial");
        DismissTutorials();

        // Only Wide may spawn; it leaves the ball above the centre and flies down to player A.
        foreach (PowerupDefinition def in Definitions.Powerups)
        {
            // Only Wide keeps a reachable level, so the spawn below can create nothing else.
            def.minLevel = def.name == "Wide" ? 0 : 99;
        }
        Definitions.GetPowerup("Wide").time = 3;
        Paddle a = GameController.GetPlayerA();
        GameController.GetBall(0).transform.position = new Vector3(a.transform.position.x, 100, 0);
        Spawn();
        // Wide is made unreachable again right after its spawn, so no second Wide appears during
        // the rest of the test.
        Definitions.GetPowerup("Wide").minLevel = 99;
        BasePowerup pickup = Engine.Find("Wide_00").GetComponent<BasePowerup>();
        Assert.NotNull(pickup.GetComponentInChildren<ParticleSystem>());
        // The first sight of a power-up brings its own tutorial, and the match stays paused until
        // that tutorial is dismissed.
        Assert.True(TestGame.Shown("TutorialMessage") && GameController.IsPaused(), "no power-up tutorial");
        DismissTutorials();
        // Tutorials are switched off here so that none interrupts the catch that follows.
        Definitions.Settings.Tutorial = false;
        Assert.True(pickup.physics.velocity.y < 0);

        Assert.True(TestGame.RunUntil(() => a.PowerUp.Contains("Wide"), 8), "power-up not caught");
        Assert.False(pickup.IsActive());
        // While Wide is active, the shaft's x scale is 1.5; once Wide expires, it returns to 1.
        Assert.Equal(1.5f, a.shaft.localScale.x, 3);
        Assert.Equal("Wide", Hud("PlayerAPowerups"));
        TestGame.Run(1.5f);
        // With a time of 3 s and 1.5 s run, about half remains, which fits a bar fill between 0.4
        // and 0.6.
        Assert.InRange(Engine.Find("PlayerAPowerupBar").GetComponent<Image>().fillAmount, 0.4f, 0.6f);
        // Catching Wide unlocks an achievement, which is written to playgames-achievements.json
        // under the data path.
        Assert.Contains("achievement_collect_wide", File.ReadAllText(Path.Combine(Engine.DataPath, "playgames-achievements.json")));

        Assert.True(TestGame.RunUntil(() => a.PowerUp.Count == 0, 3), "power-up never expired");
        Assert.Equal(1f, a.shaft.localScale.x, 3);
        // The HUD text is checked only after a further 0.1 s; the PowerUp list has already emptied
        // at this point.
        TestGame.Run(0.1f);
        Assert.Equal("", Hud("PlayerAPowerups"));
        Assert.Equal(0f, Engine.Find("PlayerAPowerupBar").GetComponent<Image>().fillAmount);
    }

    [Fact]
    public void ListKeepsPriorityAndRemainingTimeOrderAndStacksByDefinition()
    {
        StartMatch();
        Paddle a = GameController.GetPlayerA();

        // A pause stops the clock the remaining times are measured on.
        Activate("Guard", 6.5f, a);
        EventController.OnAlertPopShowing("test");
        TestGame.Run(5);
        EventController.OnAlertPopDismissed("test", 0);
        Activate("Mirror", 6, a);
        Activate("FastBall", 8, a);
        Activate("Freeze", 2, a);
        // The order matches remaining time: Freeze 2 s, Mirror 6 s, Guard 6.5 s and FastBall 8 s.
        // Guard still has its full 6.5 s because the five paused seconds did not count.
        Assert.Equal(new[] { "Freeze", "Mirror", "Guard", "FastBall" }, a.PowerUp);
        TestGame.Run(1);
        // With four entries, the HUD shows the first three names followed by an ellipsis.
        Assert.Equal("Freeze,Mirror,Guard...", Hud("PlayerAPowerups"));
        // Freeze is first in the list and has 1 of its 2 s left, which fits a fill between 0.4 and
        // 0.6.
        Assert.InRange(Engine.Find("PlayerAPowerupBar").GetComponent<Image>().fillAmount, 0.4f, 0.6f);

        // Frozen, the paddle stays put; once thawed, the mirror makes it follow player B.
        Assert.True(a.frozen && a.mirror);
        float x = a.transform.position.x;
        TestGame.Run(0.9f);
        Assert.Equal(x, a.transform.position.x, 3);
        // Freeze lasts 2 s and about 1.9 s have passed, so the thaw comes within the next second.
        Assert.True(TestGame.RunUntil(() => !a.frozen, 1));
        Paddle b = GameController.GetPlayerB();
        // Player B is moved to 0.9 on its own scale. A mirrored A must then move more than 10
        // units away from where it was frozen.
        b.SetCurrentPosition(0.9f);
        TestGame.Run(0.3f);
        Assert.True(a.transform.position.x > x + 10, "mirror did not follow player B");
        // About 7.3 s have now passed since these activations: Mirror (6 s) and Guard (6.5 s) are
        // gone, while FastBall (8 s) remains.
        TestGame.Run(5);
        Assert.Equal(new[] { "FastBall" }, a.PowerUp);
        Assert.False(a.mirror);

        // Not stacking: a second one replaces the first with a fresh start; stacking adds a count.
        Activate("FastBall", 8, a);
        Assert.Single(a.PowerUp);
        // The start time of the replacing entry equals the current game time, which shows that its
        // clock restarted.
        Assert.Equal(GameController.GetTime(), a.PowerUp_StartedAt[0], 2);
        Definitions.GetPowerup("FastBall").stack = true;
        Activate("FastBall", 8, a);
        TestGame.Run(0.1f);
        // Once the definition stacks, a second activation shows up as a count in parentheses.
        Assert.Equal("FastBall(2)", Hud("PlayerAPowerups"));
    }

    [Fact]
    public void RemovesActOnBothPaddlesAndSetTheBallModifier()
    {
        StartMatch();
        Paddle a = GameController.GetPlayerA();
        Paddle b = GameController.GetPlayerB();
        Ball ball = GameController.GetBall(0);
        float speed = ball.GetSpeed();

        Activate("SlowBall", 8, a);
        // SlowBall sets the modifier to 0.7, and GetSpeed reflects it at once. The velocity
        // magnitude follows after one short run.
        Assert.Equal(0.7f, GameController.GetBallModifier(), 3);
        Assert.Equal(speed * 0.7f, ball.GetSpeed(), 2);
        TestGame.Run(0.1f);
        Assert.Equal(speed * 0.7f, ball.GetVelocity().magnitude, 0);
        // FastBall on the other paddle removes SlowBall from A and sets the modifier to 1.4.
        // Removals therefore cross paddles.
        Activate("FastBall", 8, b);
        Assert.DoesNotContain("SlowBall", a.PowerUp);
        Assert.Equal(1.4f, GameController.GetBallModifier(), 3);

        // Size follows every ball, an extra one too; big goes when small removes it.
        Ball extra = GameController.CreateBall(Vector3.zero);
        // BigBall scales every ball in play to 1.6, the extra ball included. SmallBall on B then
        // removes BigBall and sets the scale to 0.6.
        Activate("BigBall", 10, a);
        Assert.Equal(1.6f, ball.transform.localScale.x, 3);
        Assert.Equal(1.6f, extra.transform.localScale.x, 3);
        Activate("SmallBall", 8, b);
        Assert.DoesNotContain("BigBall", a.PowerUp);
        Assert.Equal(0.6f, extra.transform.localScale.x, 3);

        // Clearing both paddles restores a modifier of 1 and a ball scale of 1.
        a.RemovePowerups();
        b.RemovePowerups();
        Assert.Equal(1f, GameController.GetBallModifier());
        Assert.Equal(1f, ball.transform.localScale.x, 3);
    }

    [Fact]
    public void SpawnChoosesByWeightFromReachedLevelsAndPoolOfFive()
    {
        StartMatch();
        Definitions.GetPowerup("Wide").minLevel = 1;
        Definitions.GetPowerup("Wide").spawnWeight = 3;
        Definitions.GetPowerup("Short").minLevel = 0;
        Definitions.GetPowerup("Short").spawnWeight = 1;
        Definitions.GetPowerup("Mirror").minLevel = 2;
        Definitions.GetPowerup("Mirror").spawnWeight = 100;

        // Mirror's level 2 is never reached, so only Wide (weight 3) and Short (weight 1) can
        // appear. Wide is expected in about 3 of 4 spawns, that is about 300 of 400, and 250 to
        // 350 is accepted.
        int wide = 0, other = 0;
        for (int i = 0; i < 400; i++)
        {
            Spawn();
            foreach (BasePowerup p in GameController.GetPowerupsInGame())
            {
                if (p.id == "Wide") wide++; else if (p.id != "Short") other++;
                // Each pickup is disabled after it is counted, so the pool never fills during the
                // sampling.
                p.Disable();
            }
        }
        Assert.Equal(0, other);
        Assert.InRange(wide, 250, 350);

        // With Short unreachable too, every spawn is a Wide. Seven spawns still leave only five
        // pickups in play.
        Definitions.GetPowerup("Short").minLevel = 99;
        for (int i = 0; i < 7; i++)
        {
            Spawn();
        }
        Assert.Equal(5, GameController.GetPowerupsInGame().Count);
    }

    [Fact]
    public void NarrowAndGuardMoveTheFieldBounds()
    {
        StartMatch();
        Paddle a = GameController.GetPlayerA();
        // GetBottomrRightBounds is called by its name as it stands. Width is the x distance
        // between the two corners.
        float width = GameController.GetBottomrRightBounds().x - GameController.GetTopLeftBounds().x;
        float top = GameController.GetTopLeftBounds().y;
        float bottom = GameController.GetBottomrRightBounds().y;

        Activate("Narrow", 8, GameController.GetPlayerB());
        Activate("Guard", 6, a);
        // Narrow on B shrinks the field width to 65% of its full value.
        Assert.Equal(width * 0.65f, GameController.GetBottomrRightBounds().x - GameController.GetTopLeftBounds().x, 2);
        // The left wall's collider offset stays 50 units beyond the moved left bound.
        Assert.Equal(GameController.GetTopLeftBounds().x - 50, Engine.Find("LeftBound").GetComponent<BoxCollider2D>().offset.x, 2);
        // Guard on A raises the bottom bound to A's paddle y and leaves the top bound unchanged.
        Assert.Equal(a.transform.position.y, GameController.GetBottomrRightBounds().y, 2);
        Assert.Equal(top, GameController.GetTopLeftBounds().y, 2);

        // Guard (6 s) ends before Narrow (8 s), so the bottom bound is restored first and the
        // width a few seconds later.
        Assert.True(TestGame.RunUntil(() => a.PowerUp.Count == 0, 7), "Guard never expired");
        Assert.Equal(bottom, GameController.GetBottomrRightBounds().y, 2);
        Assert.True(TestGame.RunUntil(() => !GameController.Narrow, 3), "Narrow never expired");
        Assert.Equal(width, GameController.GetBottomrRightBounds().x - GameController.GetTopLeftBounds().x, 2);
    }
}
