using System.Collections.Generic;
using Unitilities;
using UnityEngine;

/// <summary>
/// This script is meant to store ALL data about the object, in preparation to have it transferrable via network.
/// Any script that either calls for data access to the script, or access the script, can call using HRDSyncData to attain all values present within.
/// </summary>
public abstract class HRDSyncData : MonoBehaviour
{
    public ulong ID;                // Thanks to the nature of networking. The ID *should* be unique too
    public HRDSpawnID SpawnID;      // This is used to determine the type of the object, in case an object mapping is required when the server has to respawn or account for a lack of an object
    public ulong OwnerID;           // This will make the server know who owns what (used for client-side simulation)
    [HideInInspector] public SyncContext Context;

	[HideInInspector] public bool TickTock;

    public abstract HRDMessageBase GetSyncData();
    public abstract void SetSyncData(HRDMessageBase msg, bool forceupdate);
}

/// <summary>
/// Entity state with health, inventory and colour, packed into EntitySyncData for the network.
/// </summary>
public abstract class HRDEntityData : HRDSyncData
{
	public HRDColorID ColorID;
	public bool ChangeColor;

	private bool _healthChanged;

	public InteractableRequrement InventoryContent;

	public float PositionLerpFactor = 5.0f;
	public float AimLerpFactor = 10.0f;
	public short InitialMaxHealth = 100;
	public short CurrentMaxHealth = 100;
	public short CappedMaxHealth = 200;
	/// <summary>
	/// Writing this field directly skips the clamp and the change flag that Health applies.
	/// </summary>
	public short _currentHealth = 100;

	private Dictionary<InteractableRequrement, object> _inventory = new Dictionary<InteractableRequrement, object>();

	/* Only used to determine whether or not this object should be included in the removal process of the Enemy Wave  (WaveManager) */
	[HideInInspector] public bool IncludedInWave = true;
	[HideInInspector] public string EntityName = string.Empty;

	public Vector3 TargetPosition = Vector3.zero;
	public Quaternion TargetRotation = Quaternion.identity;
	public Quaternion TargetAim = Quaternion.identity;

	public short Health
	{
		get
		{
			return _currentHealth;
		}
		set
		{
			// Clamped to 0..CurrentMaxHealth; only a drop sets the change flag, while healing
			// never does.
			short clampedHealth = (short) Mathf.Clamp(value, 0, CurrentMaxHealth);

			if (_currentHealth > clampedHealth)
			{
				_healthChanged = true;
			}

			_currentHealth = clampedHealth;
		}
	}

	public bool HasHealthChanged
	{
		get
		{
			// Reading clears the flag, so only the first reader after damage sees true.
			bool changed = _healthChanged;
			_healthChanged = false;

			return changed;
		}
	}

	public void AddMaxHealth()
	{
		CurrentMaxHealth += 100;
		// Each call adds 100, capped at CappedMaxHealth; with the defaults, 100 becomes 200 and
		// then stays 200.
		CurrentMaxHealth = (short) Mathf.Min(CappedMaxHealth, CurrentMaxHealth);
	}

	public virtual void ResetData()
	{
		// CurrentMaxHealth is assigned before Health, so the clamp uses the initial maximum.
		Health = CurrentMaxHealth = InitialMaxHealth;
		_inventory.Clear();
		InventoryContent = InteractableRequrement.None;
	}

	public override HRDMessageBase GetSyncData()
	{
		EntitySyncData esd = new EntitySyncData();
		Vector3 p_pos = transform.position;
		Vector3 p_rot = transform.rotation.eulerAngles;

		// Packed as ground-plane x, z and yaw; height and the other rotation axes are not sent.
		esd.PositionAndRotation = new Vector3(p_pos.x, p_pos.z, p_rot.y);

		Vector3 aiming = GetAiming();
		// A zero aim vector leaves Aiming at its default.
		if (aiming != Vector3.zero)
		{
			Quaternion aimRot = Quaternion.LookRotation(aiming, Vector3.up);
			esd.Aiming = aimRot.eulerAngles.y;
		}

		esd.State = (byte) State;
		esd.ID = ID;
		esd.OwnerID = OwnerID;
		esd.SpawnID = (byte)SpawnID;

		esd.Health = Health;

		esd.Context = (byte) Context;
		esd.Inventory = (byte) InventoryContent;
		esd.ColorID = (byte) ColorID;

		return esd;
	}

	public override void SetSyncData(HRDMessageBase msg, bool forceupdate)
	{
		// Define these in sub-classes
	}

	public virtual Vector3 GetAiming()
	{
		return transform.forward;
	}

	/// <summary>
	/// The state of the object
	/// </summary>
	public virtual StateType State { get; set; }
	
	/// <summary>
	/// Get item from inventory
	/// </summary>
	/// <param name="type">The type of the item to obtain and remove from the inventory</param>
	/// <param name="item">The item in question. Can be casted into any gameobject required for the purpose</param>
	/// <returns>Whether or not a matching item was found</returns>
	public bool GetItem(InteractableRequrement type, ref object item)
	{
		bool foundItem = false;

		foreach (InteractableRequrement key in _inventory.Keys)
		{
			// Takes the first stored key sharing any bit with type; every bit of type is then
			// cleared from InventoryContent, even when nothing matched.
			if ((type & key) != 0)
			{
				item = _inventory[key];
				_inventory.Remove(key);
				foundItem = true;
				break;
			}
		}

		InventoryContent &= ~type;

		return foundItem;
	}

	public void AddItem(InteractableRequrement type, object item)
	{
		// One item per exact key; adding under an existing key replaces that item.
		_inventory[type] = item;
		InventoryContent |= type;
	}
}
