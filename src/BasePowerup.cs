/*
 * A pickup that launches from ball 0's position, travels vertically, and is either collected by a
 * paddle or dropped once it leaves play. Spawn places and pushes it. lastVelocity holds its
 * motion, and the pause handlers, Update and FixedUpdate all read or write that field so the
 * motion survives pauses and stray zero velocities. On a paddle hit it plays the effect and sound,
 * calls the overridable CollisionPaddle hook for subtype behaviour, then raises the activation
 * event and deactivates. A trail effect is borrowed from GameController on Spawn and handed back
 * when the pickup is disabled, collected, dropped or destroyed.
 */
using UnityEngine;

public class BasePowerup : MonoBehaviour
{
    public string id = string.Empty;

    public SpriteRenderer mySprite;
    public Rigidbody2D physics;
    public TextMesh highlightText;
    public TextMesh shadowText;
    public string TrailEffect;
    /// <summary>
    /// Trail instance currently borrowed from GameController, kept so it can be handed back.
    /// </summary>
    private ParticleSystem trailSystem;
    public string CastEffect;

    /// <summary>
    /// Last nonzero velocity, restored after a pause and whenever the body ends up at rest while
    /// unpaused.
    /// </summary>
    private Vector2 lastVelocity = Vector2.zero;
    /// <summary>
    /// Multiplier on the launch impulse; 1 gives an impulse of 100 units.
    /// </summary>
    private float fallSpeed = 1.0f;
    /// <summary>
    /// Seconds accumulated toward the next out-of-bounds check, which runs once per 10 seconds.
    /// </summary>
    private float out_of_bound_reset = 0.0f;

    private void OnEnable()
    {
        // Restores the saved motion on reactivation; before the first Spawn this is zero.
        physics.velocity = lastVelocity;

        EventController.GamePaused += HandleGamePaused;
        EventController.GameUnpaused += HandleGameUnpaused;
    }

    private void OnDisable()
    {
        EventController.GamePaused -= HandleGamePaused;
        EventController.GameUnpaused -= HandleGameUnpaused;
    }

    private void HandleGamePaused()
    {
        physics.velocity = Vector2.zero;
    }

    private void HandleGameUnpaused()
    {
        physics.velocity = lastVelocity;
    }

    /// <summary>
    /// Activates the pickup at ball 0's position and zeroes its velocity, so the impulse alone sets
    /// its speed. It is sent downward if the ball's local y is above 0, upward otherwise.
    /// </summary>
    public void Spawn()
    {
        gameObject.SetActive(true);

        transform.position = GameController.GetBall(0).transform.position;

        physics.velocity = Vector2.zero;

        if (GameController.GetBall(0).transform.localPosition.y > 0.0f)
        {
            physics.AddForce(new Vector2(0.0f, -100f * fallSpeed), ForceMode2D.Impulse);
        }
        else
        {
            physics.AddForce(new Vector2(0.0f, 100f * fallSpeed), ForceMode2D.Impulse);
        }
        lastVelocity = physics.velocity;

        // A trail left from an earlier spawn is given back before the field is overwritten.
        if (trailSystem != null)
            GameController.ReturnEffect(trailSystem);

        // This transform is passed along with the trail, and OnDestroy later checks it as the
        // trail's parent.
        trailSystem = GameController.ShowEffect(TrailEffect, new Vector3(0, 0, +10f), transform, false);
    }

    public bool IsActive() { return gameObject.activeSelf; }

    public void Disable()
    {
        gameObject.SetActive(false);

        if (trailSystem != null)
            GameController.ReturnEffect(trailSystem);
    }

    private void OnDestroy()
    {
        // Only a trail still parented here is returned; a detached one is left alone.
        if (trailSystem != null && trailSystem.transform.parent == transform)
            GameController.ReturnEffect(trailSystem);
    }

    /// <summary>
    /// Hook for subclasses, called on pickup after the receiving paddle has been resolved; the base
    /// does nothing.
    /// </summary>
    protected virtual void CollisionPaddle(Paddle paddle) { }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision == null || collision.transform == null)
            return;

        // Balls pass with no effect, so a ball touching the pickup neither collects nor drops it.
        Ball t_ball = collision.transform.GetComponent<Ball>();
        if (t_ball != null)
            return;

        Paddle t_paddle = collision.transform.GetComponent<Paddle>();
        if (t_paddle != null)
        {
            GameController.ShowEffect(CastEffect, transform.position, null, false);

            // Powerups flagged otherPlayer go to the opposite paddle, so A becomes B and B becomes
            // A; any other paddle is kept.
            if (Definitions.GetPowerup(id).otherPlayer)
            {
                if (t_paddle == GameController.GetPlayerA())
                    t_paddle = GameController.GetPlayerB();
                else if (t_paddle == GameController.GetPlayerB())
                    t_paddle = GameController.GetPlayerA();
            }

            // A sound named after the powerup id is tried first, and a null result falls back to
            // the generic collect sound.
            if (SoundController.PlayEffect(id, 1.0f, GameController.GetPanning(transform.position)) == null)
            {
                SoundController.PlayEffect("PowerupCollect", 1.0f, GameController.GetPanning(transform.position));
            }

            CollisionPaddle(t_paddle);
            // The event receives the possibly swapped paddle and the duration from the definition.
            EventController.OnPowerupActivated(id, Definitions.GetPowerup(id).time, t_paddle);

            if (trailSystem != null)
                GameController.SoftReturnEffect(trailSystem);
            gameObject.SetActive(false);
        }
        else
        {
            // Other collisions drop the pickup only once it is above player B's paddle or below
            // player A's.
            if (transform.position.y > GameController.GetPlayerB().transform.position.y ||
                transform.position.y < GameController.GetPlayerA().transform.position.y)
            {
                if (trailSystem != null)
                    GameController.SoftReturnEffect(trailSystem);
                gameObject.SetActive(false);
            }
        }
    }

    // Functionality functions

    protected virtual void Update()
    {
        // While paused, velocity is held at zero and the out-of-bounds timer stops.
        if (GameController.IsPaused())
        {
            physics.velocity = Vector2.zero;
            return;
        }
        out_of_bound_reset += Time.deltaTime;

        // Subtracting 10 keeps the leftover time, so the checks stay on a 10 second rhythm.
        if (out_of_bound_reset >= 10)
        {
            out_of_bound_reset -= 10;
            Vector3 t_pos = transform.position;

            // Each side allows a 64 unit margin past the bounds. Example: with a right bound at x
            // 1024, a pickup at x 1100 gives 1036 > 1024 and is disabled; at x 1080 it gives 1016
            // and stays.
            if (t_pos.x - 64.0f > GameController.GetBottomrRightBounds().x)
            {
                Disable();
                return;
            }

            if (t_pos.x + 64.0f < GameController.GetTopLeftBounds().x)
            {
                Disable();
                return;
            }

            if (t_pos.y - 64.0f > GameController.GetTopLeftBounds().y)
            {
                Disable();
                return;
            }

            if (t_pos.y + 64.0f < GameController.GetBottomrRightBounds().y)
            {
                Disable();
                return;
            }
        }
    }

    private void FixedUpdate()
    {
        if (GameController.IsPaused())
            return;

        Vector2 attract_addition = Vector2.zero;

        // Attract on player A pulls only pickups moving down (negative y), and Attract on player B
        // pulls only those moving up.
        if (GameController.GetPlayerA().PowerUp.Contains("Attract"))
        {
            if (physics.velocity.y < 0)
            {
                Vector3 toPaddle = GameController.GetPlayerA().transform.position - transform.position;
                // Pull fades with squared distance: at 500 units, 250000 × 0.0000008 = 0.2 gives
                // intensity 0.8, and from about 1118 units on the intensity is 0.
                float intensity = 1.0f - Mathf.Clamp01(toPaddle.sqrMagnitude * 0.0000008f);
                attract_addition = toPaddle.normalized * GameController.GetBall(0).GetSpeed() * intensity;

                // The impulse scales with ball 0's speed, so a faster ball means a stronger pull.
                physics.AddForce(attract_addition * 0.02f, ForceMode2D.Impulse);
            }
        }

        if (GameController.GetPlayerB().PowerUp.Contains("Attract"))
        {
            if (physics.velocity.y > 0)
            {
                Vector3 toPaddle = GameController.GetPlayerB().transform.position - transform.position;
                float intensity = 1.0f - Mathf.Clamp01(toPaddle.sqrMagnitude * 0.0000008f);
                attract_addition = toPaddle.normalized * GameController.GetBall(0).GetSpeed() * intensity;

                physics.AddForce(attract_addition * 0.02f, ForceMode2D.Impulse);
            }
        }

        // A body that has come to rest is relaunched with the last nonzero velocity, so the pickup
        // does not stay still while unpaused.
        if (physics.velocity != Vector2.zero)
            lastVelocity = physics.velocity;
        else
            physics.velocity = lastVelocity;
    }
}
