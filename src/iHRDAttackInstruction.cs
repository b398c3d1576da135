/*
 * Base attack asset; ComputeRealDuration returns the stored duration unless a subclass overrides
 * it.
 */
using UnityEngine;

public abstract class iHRDAttackInstruction : ScriptableObject
{
    public float duration;

    public virtual float ComputeRealDuration()
    {
        return duration;
    }
}
