/*
 * Network message pairing an ID with a nickname; the ID is written as a packed 64-bit value before
 * the string, and Deserialize reads them in that same order.
 */
using UnityEngine;
using UnityEngine.Networking;

public class NicknameQuery : MessageBase
{
    public const short Flag = 64;

    public ulong ID;
    public string Nickname;

    public NicknameQuery()
    {

    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.WritePackedUInt64(ID);
        writer.Write(Nickname);
    }

    public override void Deserialize(NetworkReader reader)
    {
        ID = reader.ReadPackedUInt64();
        Nickname = reader.ReadString();
    }
}
