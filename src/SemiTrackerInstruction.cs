/*
 * Attack asset whose length is derived from its firing rate and repetition count.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "semitrackerpattern", menuName = "Attack Instructions/Energy Ball Attacks/Semi-Tracker Instruction", order = 3)]
public class SemiTrackerInstruction : iHRDAttackInstruction
{
    public float trackerGroupSpawnDistance;
    public float rateOfFire;
    public int repetitions;

    public override float ComputeRealDuration()
    {
        // Multiplies the two fields: a rateOfFire of 0.5 with 4 repetitions stores and returns 2.
        duration = rateOfFire * repetitions;
        return duration;
    }
}
