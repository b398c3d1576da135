/*
 * Start-game message carrying the server IP, port, difficulty level and match ID.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class StartGameData : MessageBase {
    public const short Flag = 60;

    public string IP;
    public short Port;
    public byte DifficultyLevel;

    public System.Guid MatchID = System.Guid.Empty;

    public HRDWeaponType Weapon;
    public HRDColorID ColorID;
    public string Nickname = string.Empty;

    public StartGameData()
    {

    }

	public override void Serialize (NetworkWriter writer)
	{
        // Weapon, ColorID and Nickname are not written, so a received copy keeps whatever values
        // those fields already had.
        writer.Write(IP);
        // Port goes out as a fixed 2-byte short and MatchID as its 16 Guid bytes, which
        // Deserialize reads back with ReadBytes(16).
        writer.Write(Port);
        writer.Write(DifficultyLevel);
        foreach (byte m_byte in this.MatchID.ToByteArray())
        {
            writer.Write(m_byte);
        }
    }

	public override void Deserialize (NetworkReader reader)
	{
        IP = reader.ReadString();
        Port = reader.ReadInt16();
        DifficultyLevel = reader.ReadByte();
        byte[] m_byte = reader.ReadBytes(16);
        this.MatchID = new System.Guid(m_byte);
    }
}
