/*
 * Objective logic that activates when the brain senses live entities nearby and then engages a
 * random set of them. Think records the sensing result in the objective's level, and Do recalls
 * the sensed transforms, filters them by layer and passes the chosen targets to an Engaged state
 * request.
 */
using UnityEngine;
using System.Linq;

[CreateAssetMenu(fileName = "npcattackonsight", menuName = "NPC Objectives/Engage On Sight", order = 1)]
public class HRDObjectiveAttackOnSight : iHRDObjectiveLogic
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

        int all = 10;
        if (brain.Recall<Transform[]>(ObjectiveTag.InProximity.ToString(), ref tz))
        {
            Vector3 myPos = brain.transform.position;
            HRDEntityData ed = brain.GetEntityData();

            HRDGameLayer targetLayers = (HRDGameLayer)0;

            // Below half health, Player joins the target layers: with a maximum of 100, health 40
            // adds Player, while health 60 targets GoodNPC only.
            if (ed.Health < (ed.CurrentMaxHealth / 2.0f))
            {
                targetLayers |= HRDGameLayer.Player;
                targetLayers |= HRDGameLayer.GoodNPC;
            }
            else
                targetLayers |= HRDGameLayer.GoodNPC;
           

          

            var targets = tz.Where( x => x != brain.transform && 
                HRDGameUtils.IsInGameLayer( x.gameObject.layer , targetLayers ) );

            

            var targetAray = targets.ToArray();
            if (targetAray.Length == 0)
                return false;


            Transform[] targetsSelected = new Transform[all];
            int len = targetAray.Length;
            // Ten random draws with repeats, followed by Distinct, yield between one and ten
            // different targets.
            for (int i = 0; i < all; i++)
            {
                int id = UnityEngine.Random.Range(0, len);
                targetsSelected[i] = targetAray[id];
            }

            var distinct = targetsSelected.Distinct();

            brain.RequestChangeState(StateType.Engaged, distinct.ToArray());

            return true;
        }

        return false;
    }
}
