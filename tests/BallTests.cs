/*
 * Each test reaches a running field through the TestGame helpers, then places the ball directly
 * with normalized coordinates and a velocity. It steps frames while watching the static
 * PlayerAScore and PlayerBScore events, the field bounds from GameController and the ball's
 * velocity. Power-ups are triggered by calling EventController.OnPowerupActivated directly, and
 * pauses by showing and dismissing an alert.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// The ball in a running match: its place in the field, scoring at the edges, Guard, and pauses.
/// </summary>
public class BallTests
{
    /// <summary>
    /// This names a player through TestGame, then steps until the scene is GAME and unpaused. It
    /// fails with a message if that is not reached within the limit of 30 passed to RunUntil.
    /// </summary>
    static void StartMatch()
    {
        TestGame.NamePlayer("Tester", false);
        Assert.True(TestGame.RunUntil(() => GameController.GetCurrentScene() == GameScenes.GAME && !GameController.IsPaused(), 30), "match never started");
    }

    [Fact]
    public void BallPositionRoundTripsThroughFieldBounds()
    {
        TestGame.Boot();
        // Bounds read before the field exists would have zero width, so the test first waits for a
        // positive width.
        Assert.True(TestGame.RunUntil(() => GameController.GetWorldBounds().size.x > 0, 60), "game field never set up");

        Ball ball = GameController.GetBall(0);
        Vector2 tl = GameController.GetTopLeftBounds();
        Vector2 br = GameController.GetBottomrRightBounds();
        // Normalized x runs from the top-left x (0) to the bottom-right x (1), and normalized y
        // from the bottom (0) to the top (1). With x bounds of -3 and 3, 0.25 lands at -3 + 0.25 *
        // 6 = -1.5.
        ball.SetPositionNormalized(new Vector2(0.25f, 0.8f));
        Assert.Equal(tl.x + 0.25f * (br.x - tl.x), ball.transform.position.x, 3);
        Assert.Equal(br.y + 0.8f * (tl.y - br.y), ball.transform.position.y, 3);
        // Reading the position back must invert the mapping to four decimal places.
        Vector2 n = ball.GetNormalizedPosition();
        Assert.Equal(0.25f, n.x, 4);
        Assert.Equal(0.8f, n.y, 4);

        // The vector (3, 4) has a magnitude of 5. Only GetSpeed agreeing with the velocity's
        // length and the kept direction are checked, not the value 5.
        ball.SetVelocity(new Vector2(3, 4));
        Assert.Equal(ball.GetSpeed(), ball.GetVelocity().magnitude, 1);
        Assert.True(ball.GetVelocity().x > 0 && ball.GetVelocity().y > 0);
    }

    [Fact]
    public void NarrowPutsABallFromTheOuterStripBackInTheField()
    {
        StartMatch();
        foreach (PowerupDefinition def in Definitions.Powerups)
        {
            def.minLevel = 99;
        }
        // A goal for either side ends the wait below.
        int scored = 0;
        EventController.PlayerAScore += () => scored++;
        EventController.PlayerBScore += () => scored++;

        Ball ball = GameController.GetBall(0);
        // The ball starts near the right edge, at 95% of the width and mid-height, moving up and
        // to the right, before Narrow is activated for player B.
        ball.SetPositionNormalized(new Vector2(0.95f, 0.5f));
        ball.SetVelocity(new Vector2(1, 1));
        EventController.OnPowerupActivated("Narrow", 30, GameController.GetPlayerB());
        // This is half the collider's width: the ball's centre should come no closer to a wall
        // than this, and the check below allows 0.01 on each side.
        float radius = ball.GetComponent<Collider2D>().bounds.extents.x;
        // One step runs first, so the checks begin a frame after the activation.
        Engine.Step();
        Assert.True(TestGame.RunUntil(() =>
        {
            // The bounds are re-read on every frame, and an Assert inside the predicate fails the
            // test at once if the centre leaves them. So the ball must stay inside on every frame
            // until a goal is scored.
            Assert.InRange(GameController.GetBall(0).transform.position.x, GameController.GetTopLeftBounds().x + radius - 0.01f, GameController.GetBottomrRightBounds().x - radius + 0.01f);
            return scored > 0;
        }, 20), "no goal after Narrow");
    }

    [Fact]
    public void EdgesScoreUnlessGuardedAndPauseHoldsTheBall()
    {
        StartMatch();
        int scoredA = 0, scoredB = 0;
        EventController.PlayerAScore += () => scoredA++;
        EventController.PlayerBScore += () => scoredB++;

        // Above player B's paddle, heading for the top edge: a point for player A.
        Ball ball = GameController.GetBall(0);
        // The ball starts near the top, 97% up and 10% across, moving straight up.
        ball.SetPositionNormalized(new Vector2(0.1f, 0.97f));
        ball.SetVelocity(Vector2.up);
        Assert.True(TestGame.RunUntil(() => scoredA == 1, 2), "top edge did not score");
        Assert.Equal(0, scoredB);

        // With Guard the top edge moves to player B's paddle and only bounces the ball.
        EventController.OnPowerupActivated("Guard", 30, GameController.GetPlayerB());
        // Guard must move the top bound to player B's paddle height, to one decimal place.
        Assert.Equal(GameController.GetPlayerB().transform.position.y, GameController.GetTopLeftBounds().y, 1);
        ball = GameController.GetBall(0);
        ball.SetPositionNormalized(new Vector2(0.1f, 0.95f));
        ball.SetVelocity(Vector2.up);
        // Within 0.5 the ball must reach the moved edge and turn back, while scoredA stays at 1.
        TestGame.Run(0.5f);
        Assert.Equal(1, scoredA);
        Assert.True(ball.GetVelocity().y < 0, "guarded edge did not bounce the ball");

        // A pause holds the ball and keeps its velocity; unpausing gives it back.
        Vector2 velocity = ball.GetVelocity();
        // The alert acts as the pause. A 0.1 settle comes before the held position is recorded,
        // and then 0.5 more must leave both y and the vertical velocity unchanged.
        EventController.OnAlertPopShowing("test");
        TestGame.Run(0.1f);
        Vector3 held = ball.transform.position;
        TestGame.Run(0.5f);
        Assert.Equal(held.y, ball.transform.position.y, 3);
        Assert.Equal(velocity.y, ball.GetVelocity().y, 3);
        // Dismissing the alert resumes play. After 0.05 the ball must have moved down, since its
        // velocity points down after the bounce, and the physics body must again carry the
        // velocity saved before the pause.
        EventController.OnAlertPopDismissed("test", 0);
        TestGame.Run(0.05f);
        Assert.True(ball.transform.position.y < held.y, "ball did not resume");
        Assert.Equal(velocity.y, ball.physics.velocity.y, 3);
    }
}
