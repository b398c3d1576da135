/*
 * Runs IAction objects either in one go or spread over time. RunAction always calls OnActionStart
 * first. An instant action then ticks once right away. Any other action is handed to a coroutine
 * on this singleton that ticks up to Repeatition times and waits Interval seconds after each tick.
 * OnActionEnd is called last unless the caller passes false to end the action itself.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class IAction
{
    public abstract void OnActionStart();
    public abstract void OnActionTick();
    public abstract void OnActionEnd();

    public abstract float Interval { get; }
    public abstract bool StopAction { get; }

    public virtual bool IsInstant { get { return true; } }
    public virtual int Repeatition { get { return 1; } }
}

public class HRDActionManager : Singleton<HRDActionManager>
{
    protected HRDActionManager()
    { }

    void Start()
    {

    }

    public void RunAction(IAction action, bool autoActionEnd = true)
    {
        if (action.IsInstant)
        {
            action.OnActionStart();
            action.OnActionTick();
            if (autoActionEnd)
                action.OnActionEnd();
        }
        else
        {
            action.OnActionStart();
            StartCoroutine(ExecuteTick(action, autoActionEnd));
        }
    }

    IEnumerator ExecuteTick(IAction action, bool autoActionEnd)
    {
        // Repeatition and StopAction are read again on every pass, so an action can cut its run
        // short by setting StopAction between ticks.
        for (int t = 0; t < action.Repeatition; ++t)
        {
            if (action.StopAction)
                break;

            action.OnActionTick();

            // The wait also follows the last tick, so Repeatition 3 with Interval 1 reaches
            // OnActionEnd about 3 seconds after the start.
            yield return new WaitForSeconds(action.Interval);
        }

        if (autoActionEnd)
            action.OnActionEnd();
    }
}
