/*
 * Attack asset whose length is the warning time plus the time taken to sweep its maximum angle.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "lasersweeppattern", menuName = "Attack Instructions/Laser Attacks/Laser Sweep Instruction", order = 2)]
public class LaserSweepInstruction : iHRDAttackInstruction
{
    public float laserSpawnDistance;
    public float warningDuration;
    public float radius;
    public float maxAngle;
    public float sweepSpeed;


    public override float ComputeRealDuration()
    {
        // Stores and returns the sum: warning 1, maxAngle 90 and sweepSpeed 45 give 1 + 2 = 3.
        duration = warningDuration + maxAngle / sweepSpeed;
        return duration;
    }
}
