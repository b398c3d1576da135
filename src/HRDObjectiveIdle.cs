/*
 * Objective logic that is always ready and, when run, requests the brain's Idle state, returning
 * whether that request succeeded.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "goidle", menuName = "NPC Objectives/Idle", order = 1)]
public class HRDObjectiveIdle : iHRDObjectiveLogic
{
    
    public override bool Do(HRDObjective objective, HRDEntityBrain brain)
    {
        return brain.RequestChangeState(StateType.Idle);
    }

    public override bool Think(HRDObjective objective, HRDEntityBrain brain)
    {
        return true; 
    }


   
}
