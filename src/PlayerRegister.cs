/*
 * Player registration message carrying nickname, status, colour, weapon, last match ID, version
 * and login flags. Its Serialize and Deserialize use fixed-width writes rather than the packed
 * form, and ReadMessage is empty.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class PlayerRegister : HRDMessageBase {
    public const short Flag = 58;

	public ulong ID;
    public ulong OwnerID;
    public byte Context;
	
    public string Nickname = "HerpyDerpy";
    public byte Status;

    public System.Guid LastMatchID = System.Guid.Empty;
    public short Version = 328;

    public byte ColorID;
    public byte WeaponType;

    public bool NewLogin = false;
    public bool RejoinMatch = true;

    public PlayerRegister() {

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
        return PlayerRegister.Flag;
    }

    public override void Serialize (NetworkWriter writer)
    {
        // ID, OwnerID and Context are not written, so a deserialized copy keeps whatever values
        // those fields already had.
        writer.Write(Status);
        writer.Write(Nickname);
        writer.Write(ColorID);
        writer.Write(WeaponType);
        // Guid.ToByteArray yields 16 bytes, which Deserialize reads back with ReadBytes(16) to
        // rebuild the same Guid.
        foreach (byte m_byte in this.LastMatchID.ToByteArray())
        {
            writer.Write(m_byte);
        }

        writer.Write(Version);
        writer.Write(NewLogin);
        writer.Write(RejoinMatch);
    }

    public override void Deserialize (NetworkReader reader)
    {
        this.Status = reader.ReadByte();
        this.Nickname = reader.ReadString();
        this.ColorID = reader.ReadByte();
        this.WeaponType = reader.ReadByte();
        byte[] b = reader.ReadBytes(16);
        this.LastMatchID = new System.Guid(b);
        // Version and the two flags follow the Guid as a 2-byte short and single-byte booleans,
        // matching the write order.
        this.Version = reader.ReadInt16();
        this.NewLogin = reader.ReadBoolean();
        this.RejoinMatch = reader.ReadBoolean();
    }

    public override void ReadMessage(bool updateobj, bool force)
    {
    }
}
