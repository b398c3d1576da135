/*
 * Network message carrying a one-byte disconnect reason, written as a packed integer and narrowed
 * back to a byte when read.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DisconnectCommand : MessageBase
{
    public const short Flag = 62;

    public byte Reason;

    public DisconnectCommand()
    {

    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.WritePackedUInt32(Reason);
    }

    public override void Deserialize(NetworkReader reader)
    {
        Reason = (byte)reader.ReadPackedUInt32();
    }
}
