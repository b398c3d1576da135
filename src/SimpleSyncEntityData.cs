/*
 * Network message syncing an entity's spawn ID and position; ReadMessage looks up the synced
 * object through the net manager's handler and moves it to Position, unless the local controller
 * owns it and the update is not forced.
 */
using UnityEngine;
using UnityEngine.Networking;

public class SimpleSyncEntityData : HRDMessageBase
{
    public const short Flag = 61;

    public byte SpawnID;
    public Vector3 Position;

    public ulong ID;
    public ulong OwnerID;
    public byte Context;

    public SimpleSyncEntityData()
    {

    }

    public override ulong GetID()
    {
        return ID;
    }

    public override byte GetContext()
    {
        return Context;
    }

    public override ulong GetOwnerID()
    {
        return OwnerID;
    }

    public override short GetFlag()
    {
        return SimpleSyncEntityData.Flag;
    }

    public override byte GetSpawnID()
    {
        return SpawnID;
    }

    public override void ReadMessage(bool updateobj, bool force)
    {
        iHRDNetHandler handler = Singleton<HRDNetManager>.Instance.Handler;
        // Objects owned by the local controller keep their own position unless force is set.
        bool isLocalClient = OwnerID == handler.ControlID;

        if (force || !isLocalClient)
        {
            GameObject go = handler.GetSyncObject(ID);
            if (go != null)
            {
                HRDSyncData data = go.GetComponent<HRDSyncData>();
                if (data != null)
                {
                    // Only the position is applied; an object without HRDSyncData is left where it
                    // is.
                    data.transform.position = Position;
                }
            }
        }
    }

    public override bool ComputeDelta(HRDMessageBase oldMsg)
    {
        // Returns true without comparing against oldMsg.
        return true;
    }

    public override void Serialize(NetworkWriter writer)
    {
        // Unlike the other entity messages, SpawnID and Position come before ID, OwnerID and
        // Context, and Deserialize mirrors that order.
        writer.WritePackedUInt32(SpawnID);
        writer.Write(Position);
        writer.WritePackedUInt64(ID);
        writer.WritePackedUInt64(OwnerID);
        writer.WritePackedUInt32(Context);
    }

    public override void Deserialize(NetworkReader reader)
    {
        SpawnID = (byte)reader.ReadPackedUInt32();
        Position = reader.ReadVector3();
        ID = reader.ReadPackedUInt64();
        OwnerID = reader.ReadPackedUInt64();
        Context = (byte)reader.ReadPackedUInt32();
    }
}
