/*
 * Attack asset whose length grows with its missile count, landing delay and firing gap.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "rainofmissilespattern", menuName = "Attack Instructions/Missile Attacks/Rain of Missiles Instruction", order = 1)]
public class RainOfMissilesInstruction : iHRDAttackInstruction
{
    public int numberOfMissiles;
    public float missileLandingDelay;
    public float timeBetweenMissilesFired;
    public float radius;
    public float minDistance;
    public float maxDistance;

    public override float ComputeRealDuration()
    {
        // Each missile adds its landing delay plus its firing gap: 5 missiles with 1 and 0.2 give
        // 5 × 1.2 = 6.
        duration = numberOfMissiles * (missileLandingDelay + timeBetweenMissilesFired);
        return duration;
    }
}
