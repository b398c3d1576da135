/*
 * Provides a simple state machine for entity brains. States register by their StateType,
 * ChangeState swaps the active state by running the old state's exit and the new state's entry,
 * and UpdateMachine ticks the active state. HRDBaseState gives concrete states a typed reference
 * back to the brain that owns them.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class iHRDState
{
    public abstract StateType State { get; }
    public abstract bool OnStateEnter(iHRDState prevState, object[] args);
    public abstract void OnStateUpdate();
    public abstract void OnStateExit();
}

public abstract class iHRDBrain : MonoBehaviour
{
    // should only ever be one state per class
    private Dictionary<StateType, iHRDState> _states = new Dictionary<StateType, iHRDState>();

    protected iHRDState _currentStateObj;
    /// <summary>
    /// Defaults to Unknown, the first enum value, so ChangeState(Unknown) before any state is entered
    /// returns true without entering anything.
    /// </summary>
    protected StateType _currentState;

    /// <summary>
    /// A second state with the same StateType replaces the first.
    /// </summary>
    public void RegisterState(iHRDState state)
    {
        _states[state.State] = state;
    }
    
    public virtual bool ChangeState(StateType stateType, params object[] args)
    {
        // Re-requesting the current state succeeds without exit or entry, so the args are ignored.
        if (_currentState == stateType)
            return true;

        iHRDState newState;
        if(!_states.TryGetValue(stateType,out newState))
        {
            return false;
        }

        if (_currentStateObj != null)
            _currentStateObj.OnStateExit();

        // The new state becomes current only if its entry accepts; it receives the previous state
        // object, which is null the first time.
        if (!newState.OnStateEnter( _currentStateObj, args))
            return false;

        _currentStateObj = newState;
        _currentState = newState.State;

        return true;
    }



    public virtual void InitializeBrain()
    {

    }

    public void UpdateMachine()
    {
        // process current state
        if (_currentStateObj != null)
            _currentStateObj.OnStateUpdate();
    }

    public virtual StateType CurrentState { get { return _currentState; } }
}

public abstract class HRDBaseState<T> : iHRDState where T : iHRDBrain
{

    public T Machine;

    public HRDBaseState(T machine)
    {
        this.Machine = machine;
    }
}
