/*
 * Attack asset whose length is the time to fire all shots plus one warning and one laser span.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "laserflurrypattern", menuName = "Attack Instructions/Laser Attacks/Laser Flurry Instruction", order = 3)]
public class LaserFlurryInstruction : iHRDAttackInstruction
{
    public int numberOfShots;
    public float rateOfFire; // shots per second
    public float laserSpawnDistance;
    public float warningDuration;
	public float laserDuration;
    public float radius;


    public override float ComputeRealDuration()
    {
        // Stores and returns the total: 6 shots at a rate of 3 with warning 1 and laser 0.5 give 2
        // + 1.5 = 3.5.
        duration = (numberOfShots / rateOfFire) + (warningDuration + laserDuration);
        return duration;
    }
}
