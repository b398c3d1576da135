/*
 * Attack asset whose length is the damage delay plus the time taken to spin through its angle.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "bulletspinpattern", menuName = "Attack Instructions/Bullet Attacks/Bullet Spin Instruction", order = 1)]
public class BulletSpinInstruction : iHRDAttackInstruction
{
    public float hitRadius;
    public float spinAngle;
    public float spinSpeed;
    public float distance;
    public float delayBeforeDealingDamage;
    public SpinDirection direction = SpinDirection.CW;

    public override float ComputeRealDuration()
    {
        // Stores and returns the sum: a delay of 1 with spinAngle 180 and spinSpeed 90 gives 1 + 2
        // = 3, overwriting any inspector duration.
        duration = delayBeforeDealingDamage + (spinAngle / spinSpeed);
        return duration;
    }
}
