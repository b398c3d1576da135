/*
 * Attack asset whose length is the warning time plus the time taken to spin its lasers through the
 * angle.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "spincyclepattern", menuName = "Attack Instructions/Laser Attacks/Spin Cycle Instruction", order = 1)]
public class SpinCycleInstruction : iHRDAttackInstruction
{
    public int numberOfLasers;
    public float laserSpawnDistance;
    public float warningDuration;
    public float radius;
    public float spinAngle;
    public float spinSpeed;
    public SpinDirection direction = SpinDirection.CW;

    public override float ComputeRealDuration()
    {
        // Stores and returns the sum: warning 1, spinAngle 270 and spinSpeed 90 give 1 + 3 = 4.
        duration = warningDuration + (spinAngle / spinSpeed);
        return duration;
    }
}
