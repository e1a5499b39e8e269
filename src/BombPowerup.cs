/*
 * On pickup, shows an explosion beside ball 0 and kicks the ball vertically away from the
 * receiving paddle.
 */
using UnityEngine;

public class BombPowerup : BasePowerup
{
    protected override void CollisionPaddle(Paddle paddle)
    {
        Vector2 dir = Vector2.zero;
        // (0, ±16, -100) normalizes to about (0, ±0.158, -0.988). As a Vector2 only the y part
        // remains, so the kick is about 0.79 × ball speed × mod.
        Vector3 shift = new Vector3(0.0f, paddle.IsTop() ? -16.0f : 16.0f, -100.0f);

        dir = shift.normalized * 5.0f * GameController.GetBall(0).GetSpeed() * Definitions.GetPowerup(id).mod;
        GameController.ShowEffect("Explosion", shift + GameController.GetBall(0).transform.position, null, false);
        GameController.GetBall(0).physics.AddForce(dir, ForceMode2D.Impulse);
    }
}
