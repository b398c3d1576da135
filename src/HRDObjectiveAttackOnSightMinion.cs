/*
 * Objective logic that activates while live entities are sensed nearby and then orders an
 * AttackPrimary state against the closest sensed transform other than the brain's own. Think sets
 * the objective level from the sensing result.
 */
using UnityEngine;
using System.Linq;

[CreateAssetMenu(fileName = "npcattackonsightminion", menuName = "NPC Objectives/Engage On Sight(minion)", order = 1)]
public class HRDObjectiveAttackOnSightMinion : iHRDObjectiveLogic
{
    public override bool Think(HRDObjective objective, HRDEntityBrain brain)
    {

        if (brain.SenseOpponents())
        {
            objective.Level = objective.LevelOnActivate;
            return true;
        }

        objective.Level = objective.InitialLevel;

        return false;
    }

    public override bool Do(HRDObjective objective, HRDEntityBrain brain)
    {
        Transform[] tz = null;
        if (brain.Recall<Transform[]>(ObjectiveTag.InProximity.ToString(), ref tz))
        {

            Vector3 pos = brain.transform.position;

            // Ordered by straight-line distance from the brain, nearest first.
            var order = tz.Where(x => x != brain.transform).OrderBy(x =>
            (x.position - pos).magnitude);

            brain.RequestChangeState(StateType.AttackPrimary, order.First());

            return true;
        }


        return false;
    }
}
