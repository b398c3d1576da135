/*
 * Attack asset whose length is its spacing between attacks times its repetitions.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "missileflourishpattern", menuName = "Attack Instructions/Missile Attacks/Missile Flourish Instruction", order = 2)]
public class MissileFlourishInstruction : iHRDAttackInstruction
{
    public int numberOfMissiles;
    public float missileSpawnDistance;
    public float timeBetweenAttacks;
    public int repetitions;

    public override float ComputeRealDuration()
    {
        // Stores and returns the product: 0.5 between attacks over 4 repetitions gives 2,
        // overwriting any inspector duration.
        duration = timeBetweenAttacks * repetitions;
        return duration;
    }
}
