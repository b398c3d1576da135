/*
 * Base for pickups: subclasses define Activate, and the sync data carries context, IDs, spawn ID
 * and current world position.
 */
using UnityEngine;
using UnityEngine.Networking;

public abstract class HRDPickup : HRDSyncData 
{
    public abstract void Activate(object data);

    public override HRDMessageBase GetSyncData()
    {
        return new SimpleSyncEntityData() { Context = (byte)Context, ID = ID, SpawnID = (byte)SpawnID, OwnerID = OwnerID, Position = transform.position };
    }
}
