/*
 * Attack asset whose length is the duration set on the asset itself.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "bulletrainpattern", menuName = "Attack Instructions/Bullet Attacks/Bullet Rain Instruction", order = 2)]
public class BulletRainInstruction : iHRDAttackInstruction
{
    public float hitRadius;
    public float attackDuration;
    public float delayBeforeDealingDamage;

    public override float ComputeRealDuration()
    {
        // Nothing is derived here, so the inspector value of duration is the real length.
        return duration;
    }
}
