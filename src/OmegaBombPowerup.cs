/*
 * Gives the same paddle kick as the bomb pickup but with a larger explosion effect. Its sprite
 * also pulses between red and white once per second.
 */
using UnityEngine;

public class OmegaBombPowerup : BasePowerup
{
    float t;

    protected override void CollisionPaddle(Paddle paddle)
    {
        Vector2 dir = Vector2.zero;
        Vector3 shift = new Vector3(0.0f, paddle.IsTop() ? -16.0f : 16.0f, -100.0f);

        dir = shift.normalized * 5.0f * GameController.GetBall(0).GetSpeed() * Definitions.GetPowerup(id).mod;
        GameController.ShowEffect("BigExplosion", shift + GameController.GetBall(0).transform.position, null, false);
        GameController.GetBall(0).physics.AddForce(dir, ForceMode2D.Impulse);
    }

    protected override void Update()
    {
        base.Update();

        t += Time.deltaTime;
        // Winds t back by one second so the pulse repeats. At t 0 the cosine term gives 1 (red),
        // and at t 0.5 it gives 0 (white).
        if (t >= 1.0f)
            t--;

        mySprite.color = Color.Lerp(Color.white,
                                    Color.red,
                                    (Mathf.Cos(t * Mathf.PI * 2) + 1.0f) * 0.5f);
    }
}
