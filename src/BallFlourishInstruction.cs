/*
 * Attack asset whose length is derived from its repetition count and firing rate rather than typed
 * in.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ballflourishpattern", menuName = "Attack Instructions/Energy Ball Attacks/Ball Flourish Instruction", order = 1)]
public class BallFlourishInstruction : iHRDAttackInstruction
{
    public int numberOfBalls;
    public float ballSpawnDistance;
    public float rateOfFire;
    public int repetitions;

    public override float ComputeRealDuration()
    {
        // Stores and returns repetitions divided by rateOfFire: 6 repetitions at a rate of 2 give
        // 3, and a rate of 0 gives infinity.
        duration = repetitions / rateOfFire;
        return duration;
    }
}
