/*
 * Mirrors a turret's state onto a visual copy. AttackPrimary starts every weapon component and any
 * other state stops them all; the animator is updated only while the turret head is active. A Dead
 * request spawns the explosion and hides the head. Update keeps the head's active flag matching
 * IsAlive, so a later non-Dead state shows the head again.
 */
using UnityEngine;

public class HRDGhostTurretBrain : HRDEntityBrain
{
	[HideInInspector]
	public iHRDWeapon[] Weapons;

	public Animator animCtrl;

	public GameObject Explosions;

	public GameObject turretHead;

	public StateType StoredState;
	
	private HRDEntityData data;

	public override bool RequestChangeState (StateType state, params object[] args)
	{
		if (state == StateType.Dead) {
			
			if (Explosions != null) {
				GameObject.Instantiate (Explosions, transform.position, Quaternion.identity);
			}

			// The head is hidden before ChangeState, so the animator is not given the Dead state.
			turretHead.SetActive (false);
		}
		

		return ChangeState (state, args);
	}
	
	void OnDestroy ()
	{
		if (Singleton<HRDNetManager>.Instance != null) {
			Singleton<HRDNetManager>.Instance.UnregisterObject (data.ID);
		}
	}

	public override bool ChangeState (StateType state, params object[] args)
	{
		StoredState = state;

		if (state == StateType.AttackPrimary) {
			if(turretHead.activeInHierarchy){animCtrl.SetInteger ("state", (int)StateType.AttackPrimary /* Switch weapon to primary */);}
			if (Weapons != null) {
				foreach (iHRDWeapon weapon in Weapons) {
					weapon.StartAttack ();
				}
			}
		} else {
			if(turretHead.activeInHierarchy){animCtrl.SetInteger ("state", (int)state);}
			// This branch has no null check, so Weapons must be gathered before the first
			// non-attack change; Awake does that.
			foreach (iHRDWeapon weapon in Weapons) {
				weapon.StopAttack ();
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
	
	void Awake ()
	{
		// Gathered before Start, since the state read into a freshly spawned ghost comes first.
		Weapons = GetComponents<iHRDWeapon> ();
	}

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start ()
	{
		InitializeBrain ();
		
		ChangeState (StateType.Navigate);
		
		// ChangeState does not read data, so it can be fetched after the first state change.
		data = GetComponent<HRDEntityData> ();
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update ()
	{
		UpdateMachine ();
		if(IsAlive())
		{
			if(!turretHead.activeInHierarchy)
			{turretHead.SetActive(true);}
		}
		else
		{
			if(turretHead.activeInHierarchy)
			{turretHead.SetActive(false);}
		}
	}
	
	void OnDrawGizmos ()
	{
		Gizmos.DrawWireSphere (transform.position, SenseRadius);

		if (Weapons != null && Weapons.Length > 0) {
			// Draws the first weapon's range next to the sense radius.
			Gizmos.DrawWireSphere (transform.position, Weapons [0].AttackRange);
		}
	}

	public override HRDEntityData GetEntityData ()
	{
		return data;
	}
}
