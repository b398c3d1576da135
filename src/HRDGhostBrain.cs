/*
 * Holds a state value that is set from outside, with no state machine or movement: travel calls do
 * nothing, and liveness means only that the stored state is not Dead. Each state change toggles
 * the first non-trigger collider, so a dead ghost cannot be hit.
 */
using UnityEngine;

public class HRDGhostBrain : HRDEntityBrain
{
	public StateType StoredState;
	private HRDEntityData data;
	private Collider _hitCollider;

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start ()
	{
		data = GetComponent<HRDEntityData> ();
		Collider[] myColliders = GetComponents<Collider>();
		foreach(Collider theCol in myColliders)
		{
			if(!theCol.isTrigger)
			{
				_hitCollider = theCol;
				break;
			}
		}
	}

	public override bool IsAlive ()
	{
		return StoredState != StateType.Dead;
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update ()
	{

	}

	public override void SetTravelVelocity (Vector3 velocity)
	{
	}

	public override void StopTravel (bool onlynavigation)
	{
		
	}
	
	public override StateType CurrentState {
		get {
			return StoredState;
		}
	}
	
	public override bool ChangeState (StateType state, params object[] args)
	{
		StoredState = state;
		// Changes made before Start has found the collider skip the toggle.
		if(_hitCollider)
		{
			if(state == StateType.Dead)
			{
				_hitCollider.enabled = false;
			}
			else
			{
				_hitCollider.enabled = true;
			}
		}
		return true;
	}

	public override bool RequestChangeState (StateType state, params object[] args)
	{
		return ChangeState (state, args);
	}

	public override HRDEntityData GetEntityData ()
	{
		return data;
	}
}
