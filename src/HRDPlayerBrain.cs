/*
 * Controls a player through registered Navigate, Attack, Interact, Dead and Revive states and
 * mirrors each state into the animator's state parameter. The locally controlled player is the one
 * whose ID matches the network handler's ControlID. For that player, outside requests are refused
 * except Revive from Dead, and LateUpdate moves it to Dead itself when health runs out. While the
 * player navigates or attacks, LateUpdate turns the Soldier child to the aim yaw from SetAiming
 * and feeds movement speed into the animator.
 */
using UnityEngine;
using UnityEngine.UI;

public class HRDPlayerBrain : HRDEntityBrain
{
	private Transform turner;
	private Transform main;
	public iHRDWeapon Weapon;
	public float SprintSpeed = 2;
	public RectTransform FloatingBar;
	
	private HRDEntityData data;
	private float offset;
	private Animator animCtrl;
	private HRDInteractable ForRevive;
	private Collider _hitCollider;
	private Vector3 prevPosition;

	void Start ()
	{
		InitializeBrain ();
		
		RegisterState (new Navigate (this));
		RegisterState (new Attack (this));
		RegisterState (new Interact (this));
		RegisterState (new Dead (this));
		RegisterState (new Revive (this));
		
		// Start expects a child named Soldier, plus an Animator, a weapon and an interactable on
		// the object; the weapon type goes to the animator at once.
		turner = Core.FindChildByName ("Soldier", transform);
		animCtrl = GetComponent<Animator> ();
		data = GetComponent<HRDEntityData> ();
		
		prevPosition = transform.position;
		
		Weapon = GetComponent<iHRDWeapon> ();
		animCtrl.SetInteger ("weapon_type", (int)Weapon.WeaponType);
		
		ForRevive = GetComponent<HRDInteractable> ();
		
		Collider[] myColliders = GetComponents<Collider> ();
		foreach (Collider theCol in myColliders) {
			if (!theCol.isTrigger) {
				_hitCollider = theCol;
				break;
			}
		}
		
		ChangeState (StateType.Navigate);
	}
	
	public override void SetActiveEntity ()
	{
		base.SetActiveEntity ();
		FloatingBar.gameObject.SetActive (false);
	}
	
	public override void ResetBrain ()
	{
		base.ResetBrain ();
		Weapon.LevelReset ();
		ChangeState (StateType.Navigate);
	}

	public override bool IsAlive ()
	{
		return data.Health > 0;
	}

	public override void SetAiming (Vector3 aim)
	{
		// A zero aim keeps the previous yaw. Otherwise offset is the aim's yaw in degrees: aim (1,
		// 0, 0) gives 90.
		if (aim != Vector3.zero) {
			base.SetAiming (aim);
			
			Quaternion newRotation = Quaternion.LookRotation (aim, Vector3.up);
			offset = newRotation.eulerAngles.y;
		}
	}
	
	void OnDrawGizmos ()
	{
		Vector3 start = transform.position + new Vector3 (0, 1.3f);
		Gizmos.DrawLine (start, start + Heading * 10);
	}

	void Update ()
	{
		UpdateMachine ();
	}
	
	void LateUpdate ()
	{
		// Only the locally controlled player is moved to Dead here. It goes through ChangeState,
		// because RequestChangeState refuses this change for that player.
		if (CurrentState != StateType.Dead && data.Health <= 0 && data.ID == Singleton<HRDNetManager>.Instance.Handler.ControlID) {
			ChangeState (StateType.Dead);
		} else if (CurrentState == StateType.Navigate || CurrentState == StateType.AttackPrimary) {
			Vector3 eulerAngle = transform.eulerAngles;
			Quaternion targetRotation = Quaternion.AngleAxis (offset, Vector3.up);
			Quaternion rotationbase = transform.rotation;
			// componentRel is forward turned back by the aim yaw, then by the body's rotation.
			// With body yaw 0 and offset 90 it is (-1, 0, 0), so direction_x is 0 and direction_z
			// equals the speed. Only the size of the speed scales these values, not the direction
			// of movement.
			Quaternion target = targetRotation * Quaternion.Inverse (rotationbase);
			Vector3 componentRel = Quaternion.Inverse (target) * Vector3.forward;
			Vector3 currentposition = transform.position;
			Vector3 delta = prevPosition - currentposition;
			float currentSpeed = (delta).magnitude / SprintSpeed;

			prevPosition = currentposition;

			animCtrl.SetFloat ("direction_x", componentRel.z * currentSpeed);
			animCtrl.SetFloat ("direction_z", -componentRel.x * currentSpeed);
			// This runs in LateUpdate, after Unity has applied the frame's animation, so the
			// animator does not overwrite the Soldier's yaw; its other angles are kept.
			eulerAngle = turner.rotation.eulerAngles;
			eulerAngle.y = offset;
			turner.rotation = Quaternion.Euler (eulerAngle);
		}
	}

	public override bool ChangeState (StateType stateType, params object[] args)
	{
		// The animator receives the state before the base change, even if that change fails.
		animCtrl.SetInteger ("state", (int)stateType);
		return base.ChangeState (stateType, args);
	}
	
	public override bool RequestChangeState (StateType state, params object[] args)
	{
		// For the locally controlled player only Revive from Dead gets through; for any other
		// player every request is applied.
		if (state == StateType.Revive && CurrentState == StateType.Dead
			&& data.ID == Singleton<HRDNetManager>.Instance.Handler.ControlID) {
			return ChangeState (state, args);
		}
		if (data.ID != Singleton<HRDNetManager>.Instance.Handler.ControlID) {
			return ChangeState (state, args);
		}
		return false;
	}
	
	public override HRDEntityData GetEntityData ()
	{
		return data;
	}
	
	#region States
	
	private class Navigate : HRDBaseState<HRDPlayerBrain>
	{
		public Navigate (HRDPlayerBrain machine)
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
	
	private class Attack : HRDBaseState<HRDPlayerBrain>
	{
		public Attack (HRDPlayerBrain machine)
			: base (machine)
		{
		}
		
		public override StateType State {
			get { return StateType.AttackPrimary; }
		}

		public override bool OnStateEnter (iHRDState prevState, params object[] args)
		{
			Machine.animCtrl.SetInteger ("state", (int)StateType.AttackPrimary);
			// The weapon starts on entry and stops on exit, so it fires only during this state.
			Machine.Weapon.StartAttack ();
			return true;
		}

		public override void OnStateExit ()
		{
			Machine.Weapon.StopAttack ();
		}
		
		public override void OnStateUpdate ()
		{
		}
	}
	
	private class Interact : HRDBaseState<HRDPlayerBrain>
	{
		public Interact (HRDPlayerBrain machine)
			: base (machine)
		{
		}
		
		public override StateType State {
			get { return StateType.Interact; }
		}

		public override bool OnStateEnter (iHRDState prevState, params object[] args)
		{
			Machine.animCtrl.SetInteger ("state", (int)StateType.Interact);
			return true;
		}

		public override void OnStateExit ()
		{
		}
		
		public override void OnStateUpdate ()
		{
		}
	}
	
	private class Dead : HRDBaseState<HRDPlayerBrain>
	{
		public Dead (HRDPlayerBrain machine)
			: base (machine)
		{
		}
		
		public override StateType State {
			get { return StateType.Dead; }
		}

		public override bool OnStateEnter (iHRDState prevState, params object[] args)
		{
			Machine.animCtrl.SetInteger ("state", (int)StateType.Dead);
			// Dying enables the revive interactable and disables the hit collider; leaving Dead
			// undoes both.
			Machine.ForRevive.ItemState = InteractState.Enabled;
			Machine._hitCollider.enabled = false;
			return true;
		}

		public override void OnStateExit ()
		{
			Machine.ForRevive.ItemState = InteractState.Disabled;
			Machine._hitCollider.enabled = true;
		}
		
		public override void OnStateUpdate ()
		{
		}
	}
	
	private class Revive : HRDBaseState<HRDPlayerBrain>
	{
		public Revive (HRDPlayerBrain machine)
			: base (machine)
		{
		}
		
		public override StateType State {
			get { return StateType.Revive; }
		}

		public override bool OnStateEnter (iHRDState prevState, params object[] args)
		{
			// Health is refilled before ResetData, and the respawn countdown is broadcast with 0.
			// The animator shows Navigate although the machine stays in Revive, which LateUpdate's
			// movement branch does not cover.
			Machine.data.Health = Machine.data.CurrentMaxHealth;
			Core.BroadcastEvent ("OnRespawnCountDown", this, 0f);
			Machine.data.ResetData ();
			Machine.animCtrl.SetInteger ("state", (int)StateType.Navigate);
			Machine._hitCollider.enabled = true;
			return true;
		}

		public override void OnStateExit ()
		{
		}
		
		public override void OnStateUpdate ()
		{
		}
	}
	
	#endregion
}
