/*
 * Runs a shooting minion through registered Navigate, Engage, attack and Dead states. An attack
 * request only records the target and enters Engage, which chases until the target is within
 * WeaponRange and then picks an attack at random. The attack states turn toward the target and
 * fall back to Engage when it moves out of range. Update ticks the machine, then sends the minion
 * to Dead at zero health, or back to Navigate once the target's brain reports it dead. Dead
 * reports the kill over the network and destroys the object.
 */
using System;
using UnityEngine;
public class HRDMinionShooterBrain : HRDEntityBrain
{
	public int NumberOfAttackTypes = 1;
	public float TurnSpeed = 5;
	public float WeaponRange = 10;
	
	private Transform _target;
	private HRDEntityBrain _targetBrain;
	private HRDEntityData data;
	private Collider _hitCollider;
	private iHRDWeapon secondweapon;

	public override bool RequestChangeState (StateType state, params object[] args)
	{
		switch (state) {
		case StateType.AttackSecondary:
		case StateType.AttackTertiary:
		case StateType.AttackPrimary:
			// Attack requests expect the target Transform in args[0]. Whatever attack was asked
			// for, the minion enters Engage, which chooses the attack itself.
			_target = args [0] as Transform;
			if (_target != null) {
				_targetBrain = _target.GetComponent<HRDEntityBrain> ();
			}
			return ChangeState (StateType.Engaged);
		default:
			return ChangeState (state, args);
		}
	}

	public override bool ChangeState (StateType stateType, params object[] args)
	{
		// The collider is toggled only when the base change succeeds, and the base result is
		// returned.
		if(base.ChangeState(stateType, args))
		{
		if(_hitCollider)
		{
			if(stateType == StateType.Dead)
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
		return false;
	}
	
	void Start ()
	{
		data = GetComponent<HRDEntityData> ();
		InitializeBrain ();
		RegisterState (new Navigate (this));
		RegisterState (new PrimaryAttack (this));
		RegisterState (new SecondaryAttack (this));
		RegisterState (new Engage (this));
		RegisterState (new Dead (this));
		// This first change comes before the collider is found, so it leaves the collider alone.
		// secondweapon is the first iHRDWeapon component on the object.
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
		secondweapon = GetComponent<iHRDWeapon>();
	}
	
	public override bool IsAlive ()
	{
		return data.Health > 0;
	}

	void OnDestroy()
	{
		if(Singleton<HRDNetManager>.Instance)
		{
			Singleton<HRDNetManager>.Instance.UnregisterObject(data.ID);
		}
	}
	
	void Update ()
	{
		UpdateMachine ();
		
		// While alive, dropping to zero health triggers death, and the target's death sends the
		// minion back to navigation.
		if (CurrentState != StateType.Dead) {
			if (data.Health <= 0) {
				RequestChangeState (StateType.Dead);
			} else if (_targetBrain != null && !_targetBrain.IsAlive ()) {
				RequestChangeState (StateType.Navigate);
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
	
	private class Navigate : HRDBaseState<HRDMinionShooterBrain>
	{
		public Navigate (HRDMinionShooterBrain machine)
			: base (machine)
		{
		}
		
		public override StateType State {
			get { return StateType.Navigate; }
		}
		
		public override bool OnStateEnter (iHRDState prevState, params object[] args)
		{
			return true;
		}
		
		public override void OnStateExit ()
		{
		}
		
		public override void OnStateUpdate ()
		{
		}
	}
	
	/// <summary>
	/// Inherits PrimaryAttack's turning and range check, and starts the weapon found in Start on
	/// entry and stops it on exit.
	/// </summary>
	private class SecondaryAttack : PrimaryAttack
	{
		public SecondaryAttack (HRDMinionShooterBrain machine)
			: base (machine)
		{
		}
		
		public override StateType State {
			get { return StateType.AttackSecondary; }
		}
		
		public override bool OnStateEnter (iHRDState prevState, params object[] args)
		{
			bool result = base.OnStateEnter (prevState, args);
			if (Machine.secondweapon != null) {
				Machine.secondweapon.StartAttack ();
			}
			return result;
		}
		
		public override void OnStateExit ()
		{
			base.OnStateExit ();
			if (Machine.secondweapon != null) {
				Machine.secondweapon.StopAttack ();
			}
		}
	}
	
	private class PrimaryAttack : HRDBaseState<HRDMinionShooterBrain>
	{
		public PrimaryAttack (HRDMinionShooterBrain machine)
			: base (machine)
		{
		}
		
		public override StateType State {
			get { return StateType.AttackPrimary; }
		}

		public override bool OnStateEnter (iHRDState prevState, params object[] args)
		{
			return true;
		}
		
		public override void OnStateExit ()
		{
		}
		
		/// <summary>
		/// Needs _target, which an attack request sets. Each frame the minion turns part of the way
		/// toward the target: with TurnSpeed 5 at 60 frames per second, t is about 0.083. Because
		/// delta keeps its vertical part, the minion also pitches toward a higher or lower target.
		/// </summary>
		public override void OnStateUpdate ()
		{
			Vector3 current = Machine.transform.position;
			Vector3 targetPos = Machine._target.position;
			Vector3 delta = targetPos - current;
			float step = Time.deltaTime * Machine.TurnSpeed;
			
			Quaternion prevRot = Machine.transform.rotation;
			Quaternion deltaRot = Quaternion.LookRotation (delta.normalized, Vector3.up);
			Machine.transform.rotation = Quaternion.Slerp (prevRot, deltaRot, step);
			
			Machine.StopTravel (false);
			// Beyond WeaponRange the minion returns to Engage to chase. This bypasses
			// RequestChangeState, so the target is kept.
			if (delta.magnitude > Machine.WeaponRange) {
				Machine.ChangeState (StateType.Engaged);
			}
		}
	}
	
	private class Engage : HRDBaseState<HRDMinionShooterBrain>
	{
		public Engage (HRDMinionShooterBrain machine)
			: base (machine)
		{
		}
		
		public override StateType State {
			get { return StateType.Engaged; }
		}
		
		public override bool OnStateEnter (iHRDState prevState, params object[] args)
		{
			return true;
		}
		
		public override void OnStateExit ()
		{
		}
		
		public override void OnStateUpdate ()
		{
			Vector3 current = Machine.transform.position;
			Vector3 targetPos = Machine._target.position;
			Vector3 delta = targetPos - current;
			Vector3 step = delta.normalized;
			// With WeaponRange 10, a target at 10.5 sets a new destination each frame, while a
			// target at exactly 10 starts an attack.
			if (Machine.WeaponRange < delta.magnitude) {
				Machine.SetDestination (targetPos);
			} else {
				if (Machine.NumberOfAttackTypes == 1) {
					Machine.ChangeState (StateType.AttackPrimary);
				} else {
					// Random.Range with integers excludes the upper bound, so 3 attack types give
					// 0, 1 or 2. With more types, a higher roll matches no case, and the minion
					// stays in Engage to roll again next frame.
					int random = UnityEngine.Random.Range (0, Machine.NumberOfAttackTypes);
					switch (random) {
					case 0:
						Machine.ChangeState (StateType.AttackPrimary);
						break;
					case 1:
						Machine.ChangeState (StateType.AttackSecondary);
						break;
					case 2:
						Machine.ChangeState (StateType.AttackTertiary);
						break;
					}
				}
			}
		}
	}
	
	private class Dead : HRDBaseState<HRDMinionShooterBrain>
	{
		private bool broadcasteddead;

		public Dead (HRDMinionShooterBrain machine)
			: base (machine)
		{
		}
		
		public override StateType State {
			get { return StateType.Dead; }
		}

		public override bool OnStateEnter (iHRDState prevState, params object[] args)
		{
			Machine.StopTravel (false);
			ulong id = Machine.data.ID;
			// broadcasteddead belongs to this state object, so OneNPCKilled is broadcast at most
			// once per minion, and only for wave members.
			if (!broadcasteddead) {
				if (Machine.data.IncludedInWave) {
					Core.BroadcastEvent ("OneNPCKilled", this);
					broadcasteddead = true;
				}
			}
			KillSyncData data = new KillSyncData ();
			data.ID = id;
			// The kill message carries the ID and the combined ServerSync, ServerSim and ClientSim
			// flags packed into a byte. The object is then destroyed after 2 seconds.
			data.Context = (byte)(SyncContext.ServerSync | SyncContext.ServerSim | SyncContext.ClientSim);
			Singleton<HRDNetManager>.Instance.SendCompactMessage (data);
			GameObject.Destroy (Machine.gameObject, 2);
			return true;
		}

		public override void OnStateExit ()
		{
		}
		
		public override void OnStateUpdate ()
		{
			Machine.StopTravel (false);
		}
	}
}
