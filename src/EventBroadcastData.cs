/*
 * Network message that relays a named event with a semicolon-joined argument string; ReadMessage
 * splits the string and rebroadcasts the event through Core, passing OwnerID alongside the event
 * name.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class EventBroadcastData : HRDMessageBase
{
    public const short Flag = 54;

    public ulong ID;
    public ulong OwnerID;
    public byte Context;
    public string EventName;
    public string Arguments;

    public EventBroadcastData()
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
        return EventBroadcastData.Flag;
    }

    public override void ReadMessage(bool updateobj, bool force)
    {
        // Split on ';' turns "red;3" into ["red", "3"] and an empty string into one empty element,
        // so an argument that itself contains ';' arrives as two arguments.
        Core.BroadcastEvent(EventName, this.OwnerID, Arguments.Split(new char[] {';'}));
    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.WritePackedUInt64(ID);
        writer.WritePackedUInt64(OwnerID);
        writer.WritePackedUInt32((uint) Context);
        writer.Write(EventName);
        writer.Write(Arguments);
    }

    public override void Deserialize(NetworkReader reader)
    {
        ID = reader.ReadPackedUInt64();
        OwnerID = reader.ReadPackedUInt64();
        Context = (byte)reader.ReadPackedUInt32();
        EventName = reader.ReadString();
        Arguments = reader.ReadString();
    }
}
