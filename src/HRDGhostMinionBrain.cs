/*
 * Mirrors a minion's state onto a visual copy without registered states. ChangeState stores the
 * state, drives the animator and the weapon components, and toggles the hit collider. Update turns
 * frame-to-frame movement into animator speed and direction values. A Dead request also spawns the
 * explosion prefab and schedules destruction, after which OnDestroy unregisters the ID from the
 * network manager.
 */
using UnityEngine;

public class HRDGhostMinionBrain : HRDEntityBrain
{
	[HideInInspector]
	public iHRDWeapon[] Weapons;

	public float DelayDestroy = 2;
	public float SprintSpeed = 2;
	public float TurnSpeed = 5;
	public GameObject Explosions;

	private HRDEntityData data;
	private Vector3 prevPosition;
	private Collider _hitCollider;

	public StateType StoredState;

	public Animator animCtrl;

	public override bool RequestChangeState (StateType state, params object[] args)
	{
		if (state == StateType.Dead) {

			if (Explosions != null) {
				GameObject.Instantiate (Explosions, transform.position, Quaternion.identity);
			}

			// With the default DelayDestroy of 2, the object is removed two seconds later; the
			// state change below still runs first.
			GameObject.Destroy (gameObject, DelayDestroy);
		}


		return ChangeState (state, args);
	}

	void OnDestroy ()
	{
		if (Singleton<HRDNetManager>.Instance != null) {
			Singleton<HRDNetManager>.Instance.UnregisterObject (data.ID);
		}
	}

	/// <summary>
	/// Changes the state.
	/// </summary>
	/// <returns><c>true</c>, if state was changed, <c>false</c> otherwise.</returns>
	/// <param name="state">State.</param>
	public override bool ChangeState (StateType state, params object[] args)
	{
			StoredState = state;
			// With one weapon, any attack state starts it and the animator shows AttackPrimary.
			// With several weapons, all are stopped first, and then the weapon at the attack's
			// index starts: primary 0, secondary 1, tertiary 2.
			if (state == StateType.AttackPrimary || state == StateType.AttackSecondary || state == StateType.AttackTertiary) {
				if (Weapons != null) {
					if (Weapons.Length == 1) {
						Weapons [0].StartAttack ();
						
						animCtrl.SetInteger ("state", (int)StateType.AttackPrimary /* Switch weapon to primary */);
					} else {
						foreach (iHRDWeapon weapon in Weapons) {
							weapon.StopAttack ();
						}
				
						animCtrl.SetInteger ("state", (int)state);
						switch (state) {
						case StateType.AttackPrimary:
							Weapons [0].StartAttack ();
							break;
						case StateType.AttackSecondary:
							Weapons [1].StartAttack ();
							break;
						case StateType.AttackTertiary:
							Weapons [2].StartAttack ();
							break;
						}
					}
				}
			} else {
				animCtrl.SetInteger ("state", (int)state);
				// Weapons stays null until Start gathers it, which is why both branches check it.
				if (Weapons != null) {
					foreach (iHRDWeapon weapon in Weapons) {
						weapon.StopAttack ();
					}
				}
			}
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

	public override bool IsAlive ()
	{
		return StoredState != StateType.Dead;
	}
	
	public override StateType CurrentState {
		get {
			return StoredState;
		}
	}

	public override void SetTravelVelocity (Vector3 velocity)
	{
	}
	
	public override void StopTravel (bool onlynavigation)
	{
		
	}

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start ()
	{
		InitializeBrain ();
		prevPosition = transform.position;

		// Weapons are gathered before the first ChangeState so that Navigate can stop them. The
		// collider is found afterwards, so that first call does not toggle it.
		Weapons = GetComponents<iHRDWeapon> ();
		
		ChangeState (StateType.Navigate);
		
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
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update ()
	{
		UpdateMachine ();
		
		if (CurrentState == StateType.Navigate || CurrentState == StateType.AttackPrimary || CurrentState == StateType.Engaged) {
			Vector3 eulerAngle = transform.eulerAngles;
			Quaternion rotationbase = transform.rotation;
			Vector3 currentposition = transform.position;
			Vector3 delta = prevPosition - currentposition;
			// Moving 0.4 units in a frame with SprintSpeed 2 gives a speed of 0.2.
			float currentSpeed = (delta).magnitude / SprintSpeed;

			prevPosition = currentposition;

			// delta points from the current position to the previous one and is turned into the
			// minion's local frame. A still frame normalizes to zero, so both direction values
			// become 0. The local z part feeds direction_x, and the negated local x part feeds
			// direction_z.
			Vector3 componentRel = Quaternion.Inverse (rotationbase) * delta.normalized;
			if (Core.HasParameter (animCtrl, "direction_x")) {
				animCtrl.SetFloat ("direction_x", componentRel.z * currentSpeed);
			}
			if (Core.HasParameter (animCtrl, "direction_z")) {
				animCtrl.SetFloat ("direction_z", -componentRel.x * currentSpeed);
			}
			if (Core.HasParameter (animCtrl, "nav_speed")) {
				animCtrl.SetFloat ("nav_speed", currentSpeed);
			}
		}
	}

	void OnDrawGizmos ()
	{
		Gizmos.DrawWireSphere (transform.position, SenseRadius);
	}
	
	public override HRDEntityData GetEntityData ()
	{
		return data;
	}
}
