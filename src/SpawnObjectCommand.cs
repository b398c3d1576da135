/*
 * Network message describing a spawn: a spawn ID, a 2D position, a rotation and a flag that
 * defaults to including the object in the wave. Deserialize reads the fields back in the order
 * Serialize writes them.
 */
using UnityEngine;
using UnityEngine.Networking;

public class SpawnObjectCommand : MessageBase
{
    public const short Flag = 65;

    public byte SpawnID;
    public Vector2 Position;
    public float Rotation;

    public bool IncludeInWave = true;

    public SpawnObjectCommand()
    {

    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.WritePackedUInt32(SpawnID);
        writer.Write(Position);
        writer.Write(Rotation);
        writer.Write(IncludeInWave);
    }

    public override void Deserialize(NetworkReader reader)
    {
        SpawnID = (byte)reader.ReadPackedUInt32();
        Position = reader.ReadVector2();
        Rotation = reader.ReadSingle();
        IncludeInWave = reader.ReadBoolean();
    }
}
