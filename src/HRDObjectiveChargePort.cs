/*
 * Objective logic for using a charge port remembered under the ChargePort key. Think activates the
 * objective within 2 units of the port; Do requests the Interact state with the port's
 * HRDInteractable, but only while that interactable reports Engaged.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "chargefromport", menuName = "NPC Objectives/Get Charge", order = 1)]
public class HRDObjectiveChargePort : iHRDObjectiveLogic
{
    public override bool Think(HRDObjective objective, HRDEntityBrain brain)
    {

        bool nearby = false;
        Transform t = null;
        if (brain.Recall<Transform>(ObjectiveTag.ChargePort.ToString(), ref t))
        {
            // Distance is full 3D, so a height difference counts toward the 2-unit limit.
            nearby = (brain.transform.position - t.position).magnitude < 2.0f;
        }

        if (nearby)
        {
            objective.Level = objective.LevelOnActivate;
            return true;
        }

        objective.Level = objective.InitialLevel;

        return false;
    }

    public override bool Do(HRDObjective objective, HRDEntityBrain brain)
    {
        HRDInteractable en = null;
        Transform t = null;
        if (brain.Recall<Transform>(ObjectiveTag.ChargePort.ToString(), ref t))
        {
            HRDInteractable i = t.GetComponent<HRDInteractable>();
            if (i != null)
            {
                en = i;
            }
        }

        if (en != null &&
            en.ItemState == InteractState.Engaged)
        {
            // The result of the state request becomes the result of Do.
            return brain.RequestChangeState(StateType.Interact, en);
        }

        return false;
    }
}
