using UnityEngine;

/// <summary>
/// Interface to represent logic on how to think and do stuff for an objective.
/// </summary>
[System.Serializable]
public abstract class iHRDObjectiveLogic : ScriptableObject
{
    /// <summary>
    /// Evaluate the world and return true or false if we need to do this objective
    /// </summary>
    /// <param name="objective"></param>
    /// <param name="brain"></param>
    /// <returns></returns>
    public abstract bool Think(HRDObjective objective, HRDEntityBrain brain);

    /// <summary>
    /// Perform the objective action.
    /// </summary>
    /// <param name="objective"></param>
    /// <param name="brain"></param>
    /// <returns>Whether the objective was successfully performed or not.</returns>
    public abstract bool Do(HRDObjective objective, HRDEntityBrain brain);
}
