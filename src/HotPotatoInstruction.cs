/*
 * Attack asset holding missile settings; its length is the duration stored on the asset.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "hotpotatopattern", menuName = "Attack Instructions/Missile Attacks/Hot Potato Instruction", order = 3)]
public class HotPotatoInstruction : iHRDAttackInstruction
{
    public float missileSpawnDistance;
    public float missileSpeed;
    public float missileTurnRate;
    public short missileDamage;

    public override float ComputeRealDuration()
    {
        // Nothing is derived, so the inspector duration is returned unchanged.
        return duration;
    }
}
