/*
 * On pickup, spawns another ball at ball 0's position, moving opposite to it with its velocity
 * scaled by ball 0's mass.
 */
using UnityEngine;

public class CreateBallPowerup : BasePowerup
{
    protected override void CollisionPaddle(Paddle paddle)
    {
        GameController.CreateBall(GameController.GetBall(0).transform.localPosition).SetVelocity(GameController.GetBall(0).physics.velocity * GameController.GetBall(0).physics.mass * -1);
    }
}
