/*
 * Keeps a stored state without a state machine. Liveness comes from health, and Revive refills
 * health and returns to Idle.
 */
using UnityEngine;

public class HRDSimpleBrain : HRDEntityBrain
{
	HRDEntityData data;
	StateType StoredState = StateType.Idle;

	public override HRDEntityData GetEntityData ()
	{
		return data;
	}

	public override bool IsAlive ()
	{
		if(data)
		{
			return data.Health > 0;
		}
		return false;
	}

	public override StateType CurrentState {
		get {
			return StoredState;
		}
	}

	public override bool RequestChangeState (StateType state, params object[] args)
	{
		ChangeState (state, args);
		// Returns whether Start found entity data, not the result of ChangeState.
		return data != null;
	}

	public override bool ChangeState (StateType stateType, params object[] args)
	{
		if (stateType == StateType.Revive) {
			data.Health = data.CurrentMaxHealth;
			StoredState = StateType.Idle;
		} else {
			StoredState = stateType;
		}
		return true;
	}

	// Use this for initialization
	void Start ()
	{
		data = GetComponent<HRDEntityData> ();
		InitializeBrain ();
	}
	
	// Update is called once per frame
	void Update ()
	{

	}
}
