using UnityEngine;

/// <summary>
/// Mirrored drone that keeps the animator in step with the received state and infers speed from
/// frame-to-frame movement.
/// </summary>
public class HRDGhostDroneBrain : HRDEntityBrain
{
	HRDEntityData entityData;
	public float SprintSpeed = 2;
	public Animator animCtrl;
	public StateType StoredState;
	private Collider _hitCollider;
	private Vector3 prevPosition;
	
	public override HRDEntityData GetEntityData ()
	{
		return entityData;
	}

	public override bool IsAlive ()
	{
		return StoredState != StateType.Dead;
	}

	public override bool RequestChangeState (StateType state, params object[] args)
	{
		return ChangeState (state, args);
	}

	/// <summary>
	/// Changes the state.
	/// </summary>
	/// <returns><c>true</c>, if state was changed, <c>false</c> otherwise.</returns>
	/// <param name="state">State.</param>
	public override bool ChangeState (StateType state, params object[] args)
	{
		StoredState = state;
		// The animator's "state" parameter uses the StateType enum value directly.
		animCtrl.SetInteger ("state", (int)state);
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

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start ()
	{
		prevPosition = transform.position;
		entityData = GetComponent<HRDEntityData> ();
		
		InitializeBrain ();
		
		// This runs before the collider search, so the first ChangeState sees no hit collider and
		// leaves it as is.
		ChangeState (StateType.Navigate);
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
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update ()
	{
		if (CurrentState == StateType.Navigate || CurrentState == StateType.AttackPrimary || CurrentState == StateType.Engaged) {
			Vector3 currentposition = transform.position;
			// Speed is distance moved since last frame, divided by SprintSpeed: with
			// SprintSpeed 2 and a 0.4 step, nav_speed is 0.2.
			Vector3 delta = prevPosition - currentposition;
			float currentSpeed = (delta).magnitude / SprintSpeed;
			animCtrl.SetFloat ("nav_speed", currentSpeed);
			prevPosition = currentposition;
		}
	}
}
