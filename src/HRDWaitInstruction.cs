/*
 * Attack asset with no settings of its own; only the inherited duration applies.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Wait Instruction", menuName = "Attack Instructions/Wait Instruction", order = 1)]
public class HRDWaitInstruction : iHRDAttackInstruction
{
}
