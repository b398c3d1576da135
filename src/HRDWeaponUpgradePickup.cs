/*
 * A pickup that reacts only on clients, to a collider in TargetLayer. It broadcasts "OnPickup",
 * sends a kill message for its ID, unregisters itself and destroys its GameObject. Activate takes
 * the picking GameObject, levels up its weapon and grants the next weapon item.
 */
using UnityEngine;

public class HRDWeaponUpgradePickup : HRDPickup 
{
    
	// Use this for initialization
	void Start () 
    {
	
    }

    public override void Activate(object data)
    {
        if (data is GameObject)
        {
            GameObject go = data as GameObject;
            iHRDWeapon weapon = go.GetComponent<iHRDWeapon>();
            // The GameObject must carry an iHRDWeapon, because the call is made without a null
            // check.
            weapon.LevelUp();

            HRDEntityData entityData = go.GetComponent<HRDEntityData>();
            // Items are granted in order: with none, WeaponOne; with WeaponOne only, WeaponTwo;
            // with WeaponTwo, WeaponThree; with WeaponThree, nothing.
            if (entityData != null && (entityData.InventoryContent & InteractableRequrement.WeaponThree) == 0)
            {
                if ((entityData.InventoryContent & InteractableRequrement.WeaponTwo) == 0)
                {
                    if ((entityData.InventoryContent & InteractableRequrement.WeaponOne) == 0)
                        entityData.AddItem(InteractableRequrement.WeaponOne, 0);
                    else
                        entityData.AddItem(InteractableRequrement.WeaponTwo, 0);
                }
                else
                    entityData.AddItem(InteractableRequrement.WeaponThree, 0);
            }
        }
    }

	// Update is called once per frame
	void Update () 
    {
	
	}

    [EnumFlag]
    public HRDGameLayer TargetLayer = HRDGameLayer.Player;

    void OnTriggerEnter(Collider other)
    {
        if (HRDGameUtils.IsInGameLayer(other.gameObject.layer, TargetLayer))
        {
            // The server and other net types ignore the trigger, so only the client that touched
            // it starts the pickup.
            if (Singleton<HRDNetManager>.Instance.NetType == HRDNetType.Client)
            {
                Core.BroadcastEvent("OnPickup", this, other.gameObject);

                KillSyncData msg = new KillSyncData();
                msg.ID = ID;
                // The kill message is flagged for server sync and for both server and client
                // simulation, and it is sent before the local object is unregistered and
                // destroyed.
                msg.Context = (byte)(SyncContext.ServerSync | SyncContext.ServerSim | SyncContext.ClientSim);
                Singleton<HRDNetManager>.Instance.SendCompactMessage(msg);

                Singleton<HRDNetManager>.Instance.UnregisterObject(ID);

                Destroy(gameObject);
            }
        }
    }
    
    public override void SetSyncData(HRDMessageBase msg, bool forceupdate)
    {
        
    }
}
