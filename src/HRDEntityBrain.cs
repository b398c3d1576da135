/*
 * Gives NPC entities a base brain that steers a NavMeshAgent, senses nearby entities and keeps a
 * keyed memory shared with objective logic. SenseOpponents stores the living transforms it finds
 * under the InProximity key, which objectives later recall to choose targets. Movement calls
 * restart the agent and let it drive position and rotation, while StopTravel either halts the
 * agent or only detaches it from the transform. Subclasses supply state requests, entity data and
 * liveness.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine.AI;

public abstract class HRDEntityBrain : iHRDBrain
{
    [HideInInspector]
    protected Dictionary<string, System.Object> _memory = new Dictionary<string, object>();
    [HideInInspector]
    public Vector3 Heading = Vector3.forward;

    public NavMeshAgent agent;

    public float SenseRadius = 5;
    public float InteractDistance = 1.0f;

    [EnumFlag]
    public HRDGameLayer SenseLayers = HRDGameLayer.Player;

    /// <summary>
    /// With onlynavigation set, the agent keeps its path but stops moving the transform; the next
    /// SetDestination or SetTravelVelocity turns both flags back on.
    /// </summary>
    public virtual void StopTravel(bool onlynavigation = false)
    {
        if (!onlynavigation)
        {
            agent.isStopped = true;
        }
        else
        {
            agent.updatePosition = false;
        }
    }

    public virtual bool Contemplate(HRDObjective objective)
    {
        return true; // be default, are able to contemplate but do nothing
    }

    public void Remember(string key, System.Object memory)
    {
        _memory[key] = memory;
    }

    /// <summary>
    /// Keys absent here are looked up in the global memory on HRDGameUtils; a present key whose
    /// value fails the cast leaves memory unchanged and returns false.
    /// </summary>
    public bool Recall<T>(string key, ref T memory)
    {
        if (!_memory.ContainsKey(key))
        {
            // object memory not found on current brain,
            // check global memory
            return SimpleSingleton<HRDGameUtils>.Instance.Recall<T>(key, ref memory);
        }


        try
        {
            memory = (T)_memory[key];
        }
        catch (Exception)
        {
            return false;
        }

        return true;
    }

    // attempt to move entity to a position using forward velocity vector
    public virtual void SetTravelVelocity(Vector3 velocity)
    {
        // Only the direction is used, not the speed: a velocity of (0,0,10) targets the point 3
        // units forward.
        agent.SetDestination(transform.position + velocity.normalized * 3.0f);
        agent.isStopped = false;
        agent.updatePosition = true;
        agent.updateRotation = true;
    }

    public virtual bool SetDestination(Vector3 target)
    {
        // prevent vertical up or down
        Vector3 pos = transform.position;
        target.y = pos.y;

        // Height is flattened first, so only horizontal distance counts; true means already
        // arrived, and no new destination is set.
        if (Vector3.Distance(pos, target) < InteractDistance)
        {
            return true;
        }

        agent.SetDestination(target);
        agent.isStopped = false;
        agent.updatePosition = true;
        agent.updateRotation = true;

        return false;
    }

    public virtual void SetAiming(Vector3 aim)
    {
        Heading = aim;
    }

    public virtual bool SenseOpponents()
    {
        int layer = HRDGameUtils.GetCombinedLayer(SenseLayers);
        Transform[] tz = HRDGameUtils.SphereCast<Transform>(transform.position, SenseRadius,
            layer, false);
        
        // Hits carrying an HRDEntityBrain are kept only while alive; hits without one are always
        // kept.
        tz = tz.Where(x =>
        {
            HRDEntityBrain b = x.GetComponent<HRDEntityBrain>();
            if (b != null)
                return b.IsAlive();

            return true;
        }).ToArray();
        

        Remember(ObjectiveTag.InProximity.ToString(), tz);

        return tz.Length > 0;
    }
    

 
    
    public abstract bool RequestChangeState(StateType state, params object[] args);

    public override void InitializeBrain()
    {
        agent = GetComponent<NavMeshAgent>();
        base.InitializeBrain();
    }

    public virtual void ResetBrain()
    {
    }

    public virtual void FireEvent(AnimationEvent e)
    {

    }

    public virtual void SetActiveEntity()
    {

    }

    public abstract HRDEntityData GetEntityData();

    public enum AnimationEvent
    {
        OnStart,
        OnEnd,
        OnSignificant_1,
        OnSignificant_2,
    }


    public abstract bool IsAlive();
}
