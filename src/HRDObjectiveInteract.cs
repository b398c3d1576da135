/*
 * Objective logic for interacting with the object remembered under the objective's tag. Think
 * activates it within 2 units of that object; Do then asks for the Interact state with the
 * object's HRDInteractable, only while that interactable is Engaged.
 */
using UnityEngine;

// Interact with object

[CreateAssetMenu(fileName = "interact", menuName = "NPC Objectives/Interact", order = 1)]
public class HRDObjectiveInteract : iHRDObjectiveLogic
{

    public override bool Think(HRDObjective objective, HRDEntityBrain brain)
    {
        bool nearby = false;
        Transform t = null;
        if (brain.Recall<Transform>(objective.Tag.ToString(), ref t))
        {
            // Full 3D distance: an object 1.5 units away horizontally and 1.5 above is about 2.12
            // away and does not count.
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
        if (brain.Recall<Transform>(objective.Tag.ToString(), ref t))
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
            return brain.RequestChangeState(StateType.Interact, en);
        }

        return false;
    }


   
}
