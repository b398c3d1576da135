/*
 * Attack asset whose length depends on its type: the stationary type keeps the stored duration,
 * and other types derive it from the spin.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "windmillpattern", menuName = "Attack Instructions/Energy Ball Attacks/Windmill Instruction", order = 2)]
public class WindmillInstruction : iHRDAttackInstruction
{
    public WindmillInstructionType instructionType;
    public int numberOfBalls;
    public float ballSpawnDistance;
    public float rateOfFire;
    public float spinSpeed;
    public float spinAngle;
    public SpinDirection direction = SpinDirection.CW;

    public override float ComputeRealDuration()
    {
        // Stationary instances return the inspector duration untouched.
        if(instructionType == WindmillInstructionType.Stationary) {
            return duration;
        }

        // spinAngle 180 with spinSpeed 90 gives 2, which overwrites the stored duration.
        duration = spinAngle/spinSpeed;
        return duration;
    } 
}
