/*
 * Network message carrying an interactable's state byte plus the usual ID, owner and context; when
 * applied with force, ReadMessage sets the HRDInteractable on the synced object to that state.
 */
using UnityEngine;
using UnityEngine.Networking;

public class InteractableData : HRDMessageBase
{
    public const short Flag = 55;

    public ulong ID;
    public ulong OwnerID;
    public byte Context;

    public byte State;

    public InteractableData()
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
        return InteractableData.Flag;
    }

    public override void ReadMessage(bool updateobj, bool force)
    {
        // Unforced reads are ignored, so the state only changes when the caller passes force.
        if (!force)
        {
            return;
        }
        GameObject go = Singleton<HRDNetManager>.Instance.GetSyncObject(ID);
        if (go != null)
        {
            HRDInteractable interactable = go.GetComponent<HRDInteractable>();
            // The byte is cast straight to InteractState, so sender and receiver must agree on the
            // enum's numbering.
            interactable.ItemState = (InteractState)State;
        }
    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.WritePackedUInt64(ID);
        writer.WritePackedUInt64(OwnerID);
        writer.WritePackedUInt32(Context);

        writer.WritePackedUInt32(State);
    }

    public override void Deserialize(NetworkReader reader)
    {
        ID = reader.ReadPackedUInt64();
        OwnerID = reader.ReadPackedUInt64();
        Context = (byte)reader.ReadPackedUInt32();

        State = (byte)reader.ReadPackedUInt32();
    }
}
