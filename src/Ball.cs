using UnityEngine;

/// <summary>
/// The ball: moves at GetSpeed() in the direction it was given, bounces off the side walls and the
/// paddles, and scores when it reaches the top edge (player A) or the bottom edge (player B).
/// </summary>
public class Ball : MonoBehaviour
{
    public Rigidbody2D physics;

    /// <summary>
    /// Scale of the ball for SetupBallSize: small, normal, big.
    /// </summary>
    [SerializeField]
    private float[] sizes = new float[] { 0.6f, 1f, 1.6f };

    /// <summary>
    /// World units per second for each point of ball speed.
    /// </summary>
    [SerializeField]
    private float speedUnit = 40f;

    /// <summary>
    /// Largest angle from the vertical a paddle hit can give, at the paddle's ends.
    /// </summary>
    [SerializeField]
    private float maxBounceAngle = 60f;

    /// <summary>
    /// Smallest vertical share of the direction, so the ball never runs along the side walls.
    /// </summary>
    [SerializeField]
    private float minVertical = 0.3f;

    private bool m_paused = false;
    private Vector2 m_pausedVelocity = Vector2.zero;

    public void Setup()
    {
        if (physics == null)
        {
            physics = GetComponent<Rigidbody2D>();
        }
        physics.gravityScale = 0;
        m_paused = false;
        Serve();
    }

    public void ResetPosition()
    {
        Vector3 pos = transform.localPosition;
        transform.localPosition = new Vector3(0, 0, pos.z);
        Serve();
    }

    /// <summary>
    /// A new direction toward either player, up to about 30 degrees off the vertical.
    /// </summary>
    void Serve()
    {
        float x = RandomController.GetFloat(0.6f, -0.6f);
        float y = RandomController.GetFloat() < 0.5f ? -1 : 1;
        SetVelocity(new Vector2(x, y));
    }

    public void SetupBallSize(int size)
    {
        float s = sizes[Mathf.Clamp(size, 0, sizes.Length - 1)];
        transform.localScale = new Vector3(s, s, 1);
    }

    /// <summary>
    /// Speed points grow by ball_speed_scale every ball_speed_trigger levels, then the power-up
    /// modifier applies. Example: init 10, scale 1, trigger 2 at level 5 gives 12 points.
    /// </summary>
    public float GetSpeed()
    {
        MainControlDefinition mc = Definitions.MainControl;
        float trigger = Mathf.Max(1, mc.ball_speed_trigger);
        int level = Mathf.Max(1, GameController.GetCurrentLevel());
        float points = mc.ball_speed_init + mc.ball_speed_scale * Mathf.FloorToInt((level - 1) / trigger);
        return points * speedUnit * GameController.GetBallModifier();
    }

    /// <summary>
    /// While paused this is the velocity kept aside, which the ball gets back on unpause.
    /// </summary>
    public Vector2 GetVelocity()
    {
        return m_paused ? m_pausedVelocity : physics.velocity;
    }

    /// <summary>
    /// Only the direction of v is used; the ball keeps its own speed. A zero v gives a new serve.
    /// </summary>
    public void SetVelocity(Vector2 v)
    {
        if (v.sqrMagnitude < 0.000001f)
        {
            Serve();
            return;
        }
        Vector2 dir = v.normalized;
        if (Mathf.Abs(dir.y) < minVertical)
        {
            dir.y = dir.y < 0 ? -minVertical : minVertical;
            dir.x = Mathf.Sign(dir.x) * Mathf.Sqrt(1 - minVertical * minVertical);
        }
        Vector2 vel = dir * GetSpeed();
        if (m_paused)
        {
            m_pausedVelocity = vel;
        }
        else
        {
            physics.velocity = vel;
        }
    }

    /// <summary>
    /// 0..1 across the field: x from the left edge, y from the bottom edge.
    /// </summary>
    public Vector2 GetNormalizedPosition()
    {
        Vector2 tl = GameController.GetTopLeftBounds();
        Vector2 br = GameController.GetBottomrRightBounds();
        Vector3 pos = transform.position;
        return new Vector2((pos.x - tl.x) / (br.x - tl.x), (pos.y - br.y) / (tl.y - br.y));
    }

    public void SetPositionNormalized(Vector2 v)
    {
        Vector2 tl = GameController.GetTopLeftBounds();
        Vector2 br = GameController.GetBottomrRightBounds();
        Vector3 pos = transform.position;
        pos.x = tl.x + v.x * (br.x - tl.x);
        pos.y = br.y + v.y * (tl.y - br.y);
        transform.position = pos;
    }

    void FixedUpdate()
    {
        if (GameController.IsPaused())
        {
            if (!m_paused)
            {
                m_pausedVelocity = physics.velocity;
                m_paused = true;
            }
            physics.velocity = Vector2.zero;
            return;
        }
        if (m_paused)
        {
            m_paused = false;
            physics.velocity = m_pausedVelocity;
        }
        // Pushes from bombs and bounces change the direction only.
        SetVelocity(physics.velocity);

        // The side walls move in with Narrow, so a ball left outside them is put back inside.
        float radius = GetComponent<Collider2D>().bounds.extents.x;
        Vector3 pos = transform.position;
        float x = Mathf.Clamp(pos.x, GameController.GetTopLeftBounds().x + radius, GameController.GetBottomrRightBounds().x - radius);
        if (x != pos.x)
        {
            transform.position = new Vector3(x, pos.y, pos.z);
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision == null || collision.gameObject == null || m_paused)
            return;

        if (collision.gameObject.GetComponentInParent<Ball>() != null || collision.gameObject.GetComponentInParent<BasePowerup>() != null)
            return;

        // The normal points from what was hit toward the ball: down for the top edge, up for the
        // bottom edge, sideways for the side walls.
        Vector2 normal = collision.contacts[0].normal;
        Paddle paddle = collision.gameObject.GetComponentInParent<Paddle>();
        if (paddle != null)
        {
            // A hit on the paddle's end keeps the plain reflection.
            if (Mathf.Abs(normal.y) < 0.5f)
                return;

            Bounds b = collision.collider.bounds;
            float offset = Mathf.Clamp((transform.position.x - b.center.x) / Mathf.Max(1, b.extents.x), -1, 1);
            float angle = offset * maxBounceAngle * Mathf.Deg2Rad;
            SetVelocity(new Vector2(Mathf.Sin(angle), Mathf.Cos(angle) * Mathf.Sign(normal.y)));
            return;
        }

        if (normal.y < -0.5f)
        {
            // With Guard the top edge sits at player B's paddle and only bounces the ball.
            if (!GameController.GetPlayerB().PowerUp.Contains("Guard"))
            {
                EventController.OnPlayerAScore();
                Scored();
            }
        }
        else if (normal.y > 0.5f)
        {
            if (!GameController.GetPlayerA().PowerUp.Contains("Guard"))
            {
                EventController.OnPlayerBScore();
                Scored();
            }
        }
    }

    /// <summary>
    /// An extra ball leaves the game; the last one is served again from the centre.
    /// </summary>
    void Scored()
    {
        if (!GameController.DestroyExtraBall(this))
        {
            ResetPosition();
        }
    }
}
