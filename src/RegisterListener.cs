using UnityEngine;
using UnityEngine.Networking;

public class RegisterListener : MessageBase
{
    public const short Flag = 63;

    public byte Reason;

    public RegisterListener()
    {

    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.WritePackedUInt32(Reason);
    }

    public override void Deserialize(NetworkReader reader)
    {
        // Packed 32-bit on the wire, truncated to one byte here.
        Reason = (byte)reader.ReadPackedUInt32();
    }
}
