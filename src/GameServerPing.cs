/*
 * Network message reporting a game server's status, player counts, address and start time, plus
 * the usual ID, owner and context; ReadMessage is empty, so receiving it changes no scene state by
 * itself.
 */
using UnityEngine;
using UnityEngine.Networking;

public class GameServerPing : HRDMessageBase
{
    public const short Flag = 57;

    public byte Status;
    public byte ConnectedPlayers;
    public byte DisconnectedPlayers;
    public string IP;
    public short Port;

    public long DateTimeGameStarted;

    public ulong ID;
    public ulong OwnerID;
    public byte Context;

    public GameServerPing()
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
        return GameServerPing.Flag;
    }

    public override void ReadMessage(bool updateobj, bool force)
    {

    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.WritePackedUInt32(Status);
        writer.WritePackedUInt32(ConnectedPlayers);
        writer.WritePackedUInt32(DisconnectedPlayers);
        writer.Write(IP);
        // Port is a signed short: a negative value is sign-extended to a large uint here, and the
        // short cast on read restores it, so every short value round-trips.
        writer.WritePackedUInt32((uint)Port);
        // The long is reinterpreted as a ulong for packing and cast back on read, which keeps its
        // bits intact.
        writer.WritePackedUInt64((ulong)DateTimeGameStarted);

        writer.WritePackedUInt64(ID);
        writer.WritePackedUInt64(OwnerID);
        writer.WritePackedUInt32((uint)Context);
    }

    public override void Deserialize(NetworkReader reader)
    {
        Status = (byte)reader.ReadPackedUInt32();
        ConnectedPlayers = (byte)reader.ReadPackedUInt32();
        DisconnectedPlayers = (byte)reader.ReadPackedUInt32();
        IP = reader.ReadString();
        Port = (short)reader.ReadPackedUInt32();
        DateTimeGameStarted = (long)reader.ReadPackedUInt64();

        ID = reader.ReadPackedUInt64();
        OwnerID = reader.ReadPackedUInt64();
        Context = (byte)reader.ReadPackedUInt32();
    }
}
