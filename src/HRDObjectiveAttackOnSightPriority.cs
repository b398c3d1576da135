/*
 * Objective logic like the closest-target attack, except that sensed transforms on
 * PriorityTargetLayer win over nearer ones. Think sets the objective level from sensing; Do picks
 * the nearest priority target, or the nearest of any layer when none qualifies.
 */
using UnityEngine;
using System.Linq;

[CreateAssetMenuAttribute(fileName = "npcattackonsightpriority", menuName = "NPC Objectives/Engage On Sight(priority)", order = 1)]
public class HRDObjectiveAttackOnSightPriority : iHRDObjectiveLogic
{
    /// <summary>
    /// Checked through HRDGameUtils.IsInGameLayer against each sensed transform's layer.
    /// </summary>
    public HRDGameLayer PriorityTargetLayer;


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

            var order = tz.Where(x => x != brain.transform).OrderBy(x =>
            (x.position - pos).magnitude);


            // Filtering keeps the distance order, so First is the nearest priority target, not
            // merely any one of them.
            var filtered = order.Where(x => HRDGameUtils.IsInGameLayer(x.gameObject.layer, PriorityTargetLayer));

            if (filtered.Count() > 0)
                brain.RequestChangeState(StateType.AttackPrimary, filtered.First());
            else
                brain.RequestChangeState(StateType.AttackPrimary, order.First());

            return true;
        }


        return false;
    }
}
