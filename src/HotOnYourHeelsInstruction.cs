/*
 * Attack asset holding chase settings; its length is the duration stored on the asset.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "hotonyourheelspattern", menuName = "Attack Instructions/Bullet Attacks/Hot On Your Heels Instruction", order = 3)]
public class HotOnYourHeelsInstruction : iHRDAttackInstruction
{
    public float speed;
    public float attackDuration;
    public float radius;
    public float delayBeforeDealingDamage;


    public override float ComputeRealDuration()
    {
        // Nothing is derived, so the inspector duration is returned unchanged.
        return duration;
    }
}
