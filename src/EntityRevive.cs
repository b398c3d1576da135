/*
 * Network message that revives a synced entity: it carries the entity ID, owner and context, and
 * ReadMessage finds the object by ID and asks its HRDEntityBrain to enter the Revive state.
 */
using UnityEngine;
using UnityEngine.Networking;

public class EntityRevive : HRDMessageBase
{
    public const short Flag = 56;

    public ulong ID;
    public ulong OwnerID;
    public byte Context;

    public EntityRevive()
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
        return EntityRevive.Flag;
    }

    /// <summary>
    /// The updateobj and force flags are ignored; if no synced object has this ID, or the object
    /// has no HRDEntityBrain, the message does nothing.
    /// </summary>
    public override void ReadMessage(bool updateobj, bool force)
    {
        GameObject go = Singleton<HRDNetManager>.Instance.GetSyncObject(ID);
        if (go != null)
        {
            HRDEntityBrain entity = go.GetComponent<HRDEntityBrain>();
            if (entity != null)
            {
                entity.RequestChangeState(StateType.Revive);
            }
        }
    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.WritePackedUInt64(ID);
        writer.WritePackedUInt64(OwnerID);
        writer.WritePackedUInt32(Context);
    }

    public override void Deserialize(NetworkReader reader)
    {
        ID = reader.ReadPackedUInt64();
        OwnerID = reader.ReadPackedUInt64();
        Context = (byte)reader.ReadPackedUInt32();
    }
}
