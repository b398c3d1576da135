/*
 * Pairs an objective's priority Level and tag with a logic asset. Initialize sets Level from
 * InitialLevel, and Do runs the logic's action only after its Think check passes, returning false
 * otherwise.
 */
using System;
using UnityEngine;


[Serializable]
public class HRDObjective
{
    [HideInInspector] public ObjectiveLevel Level;
    public ObjectiveLevel LevelOnActivate;
    public ObjectiveLevel InitialLevel;
    public ObjectiveTag Tag;
    public bool AlwaysThink;

    [SerializeField] public iHRDObjectiveLogic Logic;

    public void Initialize()
    {
        Level = InitialLevel;
    }

    public bool Think(HRDEntityBrain brain)
    {
        // A None objective is restored to InitialLevel whenever it is explicitly thought
        // about.
        if (Level == ObjectiveLevel.None)
            Level = InitialLevel;
        return Logic.Think(this, brain);
    }

    public bool Do(HRDEntityBrain brain)
    {
        // Think is evaluated again here, even if the caller has just run it.
        if (Logic.Think(this, brain))
        {
            return Logic.Do(this, brain);
        }
        else
        {
            return false;
        }
    }
}
