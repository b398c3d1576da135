/*
 * Drives a charge-carrying drone through a small state machine of Navigate, Charge and Dead
 * states. Awake fetches the entity data before registering them, because the states read it.
 * Objectives are accepted or refused by whether the inventory holds Charge. Interactables hand
 * items in and out through the IInteractableUser methods, and each of these returns the drone to
 * Navigate. Update ticks the machine, then moves a drone whose health has reached zero into Dead.
 */
using UnityEngine;
public class HRDDroneBrain : HRDEntityBrain, IInteractableUser
{
	private HRDEntityData entityData;

	ulong IInteractableUser.UserID {
		get { return entityData.ID; }
	}

	GameObject IInteractableUser.UserObject {
		get { return gameObject; }
	}

	public override HRDEntityData GetEntityData ()
	{
		return entityData;
	}

	/// <summary>
	/// ChargePort objectives are taken only while the inventory lacks the Charge bit, and AlphaBase
	/// objectives only while it holds it, so the drone alternates between fetching and delivering;
	/// any other tag is accepted.
	/// </summary>
	public override bool Contemplate (HRDObjective objective)
	{
		switch (objective.Tag) {
		case ObjectiveTag.ChargePort:
			return (entityData.InventoryContent & InteractableRequrement.Charge) == 0;
		case ObjectiveTag.AlphaBase:
			return (entityData.InventoryContent & InteractableRequrement.Charge) != 0;
		default:
			return true;
		}
	}

	public override bool RequestChangeState (StateType state, params object[] args)
	{
		// Revive has no registered state here: it refills health to CurrentMaxHealth and is
		// carried out as Navigate.
		if (state == StateType.Revive) {
			entityData.Health = entityData.CurrentMaxHealth;
			state = StateType.Navigate;
		}
		return ChangeState (state, args);
	}

	public override bool SetDestination (Vector3 target)
	{
		// Movement starts only when the switch to Navigate succeeds; otherwise nothing moves and
		// false is returned.
		if (RequestChangeState (StateType.Navigate)) {
			return base.SetDestination (target);
		}
		return false;
	}

	void Awake ()
	{
		entityData = GetComponent<HRDEntityData> ();

		InitializeBrain ();

		RegisterState (new Navigate (this));
		RegisterState (new Charge (this));
		RegisterState (new Dead (this));

		ChangeState (StateType.Navigate);
	}
	
	void Update ()
	{
		UpdateMachine ();
		
		// The Dead check stops the request from repeating every frame once the drone is dead.
		if (CurrentState != StateType.Dead && entityData.Health <= 0) {
			RequestChangeState (StateType.Dead);
		}
	}

	void IInteractableUser.UserReceive (InteractableRequrement req, object data)
	{
		entityData.AddItem (req, data);
		ChangeState (StateType.Navigate);
	}
	
	void IInteractableUser.UserSend (InteractableRequrement req, InteractableCallBack callback)
	{
		object data = null;
		// The callback runs only when an item for req was found; the switch to Navigate happens
		// either way.
		if (entityData.GetItem (req, ref data)) {
			callback (req, data);
		}
		ChangeState (StateType.Navigate);
	}

	public override bool IsAlive ()
	{
		return entityData.Health > 0;
	}
	
	#region States
	
	private class Navigate : HRDBaseState<HRDDroneBrain>
	{
		public Navigate (HRDDroneBrain machine)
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
	
	private class Charge : HRDBaseState<HRDDroneBrain>
	{
		private HRDInteractable inter;

		public Charge (HRDDroneBrain machine)
			: base (machine)
		{
		}
		
		/// <summary>
		/// This state is registered under Interact, so a request for Interact lands here.
		/// </summary>
		public override StateType State {
			get { return StateType.Interact; }
		}

		public override bool OnStateEnter (iHRDState prevState, params object[] args)
		{
			// args[0] must be the interactable, and any other value makes entry fail. A charge
			// port is used only with an empty Charge slot and a generator only with a full one;
			// any other pairing also returns false.
			inter = args[0] as HRDInteractable;
			if (inter == null) {
				return false;
			}
			bool result = false;
			if (inter.ItemType == InteractType.ChargePort) {
				if ((Machine.entityData.InventoryContent & InteractableRequrement.Charge) == 0) {
					result = inter.StartInteracting (InteractableRequrement.Charge, Machine);
				}
			} else if (inter.ItemType == InteractType.Generator) {
				if ((Machine.entityData.InventoryContent & InteractableRequrement.Charge) != 0) {
					result = inter.StartInteracting (InteractableRequrement.Charge, Machine);
				}
			}
			return result;
		}

		public override void OnStateExit ()
		{
		}

		public override void OnStateUpdate ()
		{
		}
	}
	
	private class Dead : HRDBaseState<HRDDroneBrain>
	{
		private Vector3 prevPos;

		public Dead (HRDDroneBrain machine)
			: base (machine)
		{
		}
		
		public override StateType State {
			get { return StateType.Dead; }
		}

		public override bool OnStateEnter (iHRDState prevState, params object[] args)
		{
			Machine.StopTravel (false);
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
