/*
 * Network message describing a client device: Serialize writes nickname, type, model and OS, and
 * Deserialize reads them back in that same order.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DeviceInfoCommand : MessageBase
{
    public const short Flag = 66;

    public string Nickname;
    public byte Type;
    public string Model;
    public string OS;

    public DeviceInfoCommand()
    {

    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(Nickname);
        writer.WritePackedUInt32(Type);
        writer.Write(Model);
        writer.Write(OS);
    }

    public override void Deserialize(NetworkReader reader)
    {
        Nickname = reader.ReadString();
        // Type is read as a packed integer and narrowed back to a byte, matching the packed write.
        Type = (byte)reader.ReadPackedUInt32();
        Model = reader.ReadString();
        OS = reader.ReadString();
    }
}
