/*
 * Network message carrying a one-byte lobby response, packed on write and narrowed back to a byte
 * on read.
 */
using UnityEngine;
using UnityEngine.Networking;

public class LobbyState : MessageBase
{
    public const short Flag = 59;

    public byte Response;

    public LobbyState()
    {

    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.WritePackedUInt32(Response);
    }

    public override void Deserialize(NetworkReader reader)
    {
        Response = (byte)reader.ReadPackedUInt32();
    }
}
