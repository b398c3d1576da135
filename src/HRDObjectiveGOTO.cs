/*
 * Objective logic that moves the brain toward the transform remembered under the objective's tag;
 * Contemplate decides whether it runs.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "npcobjective", menuName = "NPC Objectives/Go To", order = 1)]
public class HRDObjectiveGOTO : iHRDObjectiveLogic
{
    
    public override bool Think(HRDObjective objective, HRDEntityBrain brain)
    {
        return brain.Contemplate(objective);
    }

    public override bool Do(HRDObjective objective, HRDEntityBrain brain)
    {
        Transform t = null;
        if (brain.Recall<Transform>(objective.Tag.ToString(), ref t))
        {
            // True while still travelling, false once within InteractDistance.
            return !brain.SetDestination(t.position);
        }

        return false;
    }



}
