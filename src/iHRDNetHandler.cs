/*
 * Holds the state and logic that every network role shares: the map from IDs to sync components,
 * the last sent state per object and message kind, and the queue of compacted one-off messages.
 * RefreshDeltaMap and SendCompactMessage fill the two outgoing lists, which a role's SyncDeltaMap
 * sends. The rest defines the wire messages. HRDMessageBase gives each one an ID, owner, flag,
 * context and spawn ID, plus hooks for delta checks, merging and applying the message to local
 * objects. BucketSync carries many messages in one network send, each written behind its two-byte
 * flag so the reader can pick the type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Unitilities.Tuples;

public abstract class iHRDNetHandler {

	protected Dictionary<String, ulong> _playerconnectedid = new Dictionary<string, ulong>();
	protected Dictionary<ulong, NetworkConnection> _connectionMap = new Dictionary<ulong, NetworkConnection>();
	/// <summary>
	/// Registered sync components by object ID; the client's ReadMessage fills it, and
	/// UnregisterObject and Uninitialize empty it.
	/// </summary>
	protected Dictionary<UInt64, HRDSyncData> _syncObjectMap = new Dictionary<ulong, HRDSyncData>();
	
	/// <summary>
	/// Pending one-off messages, one per (object ID, flag) pair; SendCompactMessage merges into it
	/// and SyncDeltaMap empties it.
	/// </summary>
	protected Dictionary<Unitilities.Tuples.Tuple<ulong, short>, HRDMessageBase> _messageBucket = new Dictionary<Unitilities.Tuples.Tuple<ulong, short>, HRDMessageBase>(500);
    /// <summary>
    /// Last state recorded per (object ID, flag) by RefreshDeltaMap, used as the base for the next
    /// ComputeDelta.
    /// </summary>
    protected Dictionary<Unitilities.Tuples.Tuple<ulong, short>, HRDMessageBase> _deltaMap = new Dictionary<Unitilities.Tuples.Tuple<ulong, short>, HRDMessageBase>(500);
    /// <summary>
    /// States that changed in the current refresh; each RefreshDeltaMap rebuilds it from empty.
    /// </summary>
    protected List<HRDMessageBase> _normalizedBucket = new List<HRDMessageBase>(500);
    protected HRDNetManager Manager;
    /// <summary>
    /// Static value copied onto every registered sync component at each refresh; DamageSyncData
    /// compares against it.
    /// </summary>
    public static bool _tickTock = false;



    protected iHRDNetHandler() {
    }

    public abstract void Initialize(HRDNetManager manager);
    public abstract void Uninitialize();
    public virtual GameObject SpawnObject(HRDSpawnID spawn_id, Vector3 position, Quaternion rotation) { return null; }
    public virtual GameObject GetSyncObject(ulong id) { return null; }

    public abstract ulong ControlID { get; }
    public abstract string Name { get; }

    public abstract void SyncDeltaMap();
    public abstract void Connect();
    public abstract bool Ping();

    public abstract HRDNetStatus Status { get; }

    public virtual void Update() { }

    /// <summary>
    /// A second message for the same object and flag is merged into the pending one, e.g. two
    /// damage messages of 10 and 15 become one of 25 when Compact accepts them; when it does not,
    /// the newer message replaces the pending one.
    /// </summary>
    public virtual void SendCompactMessage(HRDMessageBase msg) {
        HRDMessageBase compactmsg;
        var searchtuple = new Unitilities.Tuples.Tuple<ulong, short>(msg.GetID(), msg.GetFlag());
        if(_messageBucket.TryGetValue(searchtuple, out compactmsg)) {

            // The identity check stops a message that is resent while still pending from merging
            // with itself, which for DamageSyncData would double its damage.
            if(compactmsg != msg && !compactmsg.Compact(msg)) {
                _messageBucket[searchtuple] = compactmsg = msg;
            }
            msg = compactmsg;
        }
        else {
            _messageBucket[searchtuple] = msg;
        }
        // CacheMessage gets the message now pending for the pair, whether merged or new; the base
        // does nothing with it.
        CacheMessage(msg);
    }

    public virtual void CacheMessage(HRDMessageBase msg) {
    }

    public virtual void SendDirectMessage(short flag, MessageBase msg) {
    }

    public virtual int NumberOfConnections { get { return 0; } }

    /// <summary>
    /// Removes the object and every state recorded for it; an object with no recorded state is
    /// removed too.
    /// </summary>
    public void UnregisterObject(UInt64 id) {
		
        // Keys are gathered first because removing from a dictionary while enumerating its keys
        // throws.
        List<Unitilities.Tuples.Tuple<ulong, short>> removelist = new List<Unitilities.Tuples.Tuple<ulong, short>>();
        foreach (var delta in _deltaMap.Keys) {
            if(delta.first == id) {
                removelist.Add(delta);
            }
        }
			
        foreach(var delta in removelist) {
            _deltaMap.Remove(delta);
        }
        _syncObjectMap.Remove(id);
    }

    public virtual void RefreshDeltaMap() {
        _normalizedBucket.Clear();
        foreach(ulong sid in _syncObjectMap.Keys) {
            HRDSyncData hdat = _syncObjectMap[sid];
            hdat.TickTock = _tickTock;
            bool shouldrefresh = false;
            // The server reports every ServerSync object; any other role reports only ClientSync
            // objects owned by this player.
            if (Manager.NetType == HRDNetType.Server) {
                shouldrefresh = (hdat.Context & SyncContext.ServerSync) != 0;
            }
            else if(hdat.OwnerID == HRDNetClient.PlayerID) {
                shouldrefresh = (hdat.Context & SyncContext.ClientSync) != 0;
            }

            if(!shouldrefresh) {
                continue;
            }

            HRDMessageBase delta = null;
            // A component with no current state is skipped, and its recorded state stays as it
            // was.
            HRDMessageBase current = hdat.GetSyncData();

            if (current == null) {
                continue;
            }

            var deltaKey = new Unitilities.Tuples.Tuple<ulong, short>(sid, current.GetFlag());
            // The first state for a pair is always sent; later ones only when ComputeDelta finds a
            // change against the recorded one.
            if (_deltaMap.TryGetValue(deltaKey, out delta)) {
                if(current.ComputeDelta(delta)) {
                    _normalizedBucket.Add(current);
                }
            }
            else {
                _normalizedBucket.Add(current);
            }
            // The record is replaced even when nothing changed, so each delta is measured against
            // the previous refresh.
            _deltaMap[deltaKey] = current;
        }
    }

    public virtual void OnDisconnected() { }
}

class NewAgentID : MessageBase {
    /// <summary>
    /// Carries the ID the server assigns to this client; OnReceiveID stores it as PlayerID.
    /// </summary>
    public const short Flag = 48;

    public UInt64 ID;
    public NewAgentID() {

    }

    public override void Serialize(NetworkWriter writer) {
        writer.WritePackedUInt64(ID);
    }

    public override void Deserialize(NetworkReader reader) {
        ID = reader.ReadPackedUInt64();
    }
}
public abstract class HRDMessageBase : MessageBase {

    /// <summary>
    /// Spawn ID meaning "do not spawn"; it is the default of GetSpawnID, and the client's
    /// ReadMessage never spawns for it.
    /// </summary>
    public const byte INVALIDSPAWNID = 255;

    public abstract UInt64 GetID();
    public abstract UInt64 GetOwnerID();
    public abstract short GetFlag();
    public abstract byte GetContext();
    public abstract void ReadMessage(bool updateobj, bool force);

    public virtual byte GetSpawnID() { return INVALIDSPAWNID; }
    /// <summary>
    /// Default: every refresh counts as a change.
    /// </summary>
    public virtual bool ComputeDelta(HRDMessageBase oldMsg) {
        return true;
    }

    /// <summary>
    /// Default: nothing merges, so SendCompactMessage keeps only the newer message.
    /// </summary>
    public virtual bool Compact(HRDMessageBase newMsg) {
        return false;
    }

    /// <summary>
    /// Shallow copy: reference fields such as arrays stay shared with the source.
    /// </summary>
    public T Clone<T>() where T : HRDMessageBase {
        return (T)this.MemberwiseClone();
    }

    /// <summary>
    /// Empty, so each subclass writes and reads all of its own fields; BucketSync writes the flag
    /// before them.
    /// </summary>
    public override void Serialize(NetworkWriter writer) {
    }

    public override void Deserialize(NetworkReader reader) {
    }


}

/// <summary>
/// Periodic state of an entity; PositionAndRotation packs the ground x, the ground z and the yaw
/// into one Vector3.
/// </summary>
class EntitySyncData : HRDMessageBase  {
    public UInt64 ID;
    public UInt64 OwnerID;
    public byte Context;
    public const short Flag = 49;

    public Vector3 PositionAndRotation;
    public float Aiming;
    public byte State;
    public short Health;
    public byte SpawnID;

    public byte Inventory;

    public byte ColorID;

    public EntitySyncData() {

    }

    public override short GetFlag() {
        return Flag;
    }

    public override bool ComputeDelta(HRDMessageBase oldMsg) {
        var old = (EntitySyncData)oldMsg;
        // ColorID and SpawnID are not compared, so a colour change alone counts as no change.
        return old.PositionAndRotation != PositionAndRotation || old.Aiming != Aiming || old.State != State || old.Health != Health || old.Inventory != Inventory;
        
    }

    public override UInt64 GetID() {
        return ID;
    }

    public override void ReadMessage(bool updateobj, bool force) {

        iHRDNetHandler nh = HRDNetManager.Instance.Handler;
        // An entity this side controls ignores the echo unless forced.
        if (force || OwnerID != nh.ControlID) {

            GameObject gobj = nh.GetSyncObject(ID);
            if (gobj != null) {

                var hedat = gobj.GetComponent<HRDEntityData>();

                var pos = hedat.transform.position;
                // The vector's x and y are the ground x and z and its z is the yaw in degrees; the
                // height keeps the current transform's. For example (3, 7, 90) targets (3, current
                // y, 7) facing 90°.
                var posandrot = PositionAndRotation;
                
                pos.x = posandrot.x;
                pos.z = posandrot.y;

                // The colour ID is stored even without updateobj.
                hedat.ColorID = (HRDColorID)ColorID;

                // Only the targets are set here; the transform itself moves only when forced.
                if (updateobj) {
                    hedat.TargetPosition = pos;
                    hedat.TargetRotation = Quaternion.Euler(0f, posandrot.z, 0f);
                    hedat.TargetAim = Quaternion.Euler(0f, Aiming, 0f);
                    hedat.Health = Health;
                    hedat.State = (StateType)State;
                    hedat.InventoryContent = (InteractableRequrement)Inventory;

                    // Forced reads, such as the one on first spawn, snap the transform and repaint
                    // every skinned mesh under the entity when ChangeColor is set.
                    if (force) {
                        Quaternion rot = Quaternion.Euler(0f, posandrot.z, 0f);
                        hedat.transform.SetPositionAndRotation(pos, rot);


                        if (hedat.ChangeColor) {
                            hedat.ColorID = (HRDColorID)ColorID;

                            var color = HRDGameUtils.GetColor(hedat.ColorID);

                            List<SkinnedMeshRenderer> smrs = new List<SkinnedMeshRenderer>();
                            Core.GetComponentsInChildrenRecursive(hedat, smrs);
                            foreach (var smr in smrs) {
                                // Accessing .material gives each renderer its own material
                                // instance, so only this entity changes colour.
                                smr.material.color = color;
                            }
                        }
                    }

                }
            }
        }
    }

    public override byte GetSpawnID() {
        return SpawnID;
    }

    public override byte GetContext() {
        return Context;
    }

    public override UInt64 GetOwnerID() {
        return OwnerID;
    }

    public override void Serialize(NetworkWriter writer) {
        writer.WritePackedUInt64(ID);
        writer.WritePackedUInt64(OwnerID);
        // The field order must match Deserialize exactly; small fields go out packed as UInt32 and
        // are narrowed back on read.
        writer.WritePackedUInt32(Context);
        writer.Write(PositionAndRotation);
        writer.Write(Aiming);
        writer.WritePackedUInt32(State);
        // Negative health survives the round trip: -5 is written as 4294967291 and cast back to
        // the short -5.
        writer.WritePackedUInt32((uint)Health);
        writer.WritePackedUInt32(SpawnID);
        writer.WritePackedUInt32(Inventory);
        writer.WritePackedUInt32(ColorID);
    }

    public override void Deserialize(NetworkReader reader) {
        ID = reader.ReadPackedUInt64();
        OwnerID = reader.ReadPackedUInt64();
        Context = (byte)reader.ReadPackedUInt32();
        PositionAndRotation = reader.ReadVector3();
        Aiming = reader.ReadSingle();
        State = (byte)reader.ReadPackedUInt32();
        Health = (short)reader.ReadPackedUInt32();
        SpawnID = (byte)reader.ReadPackedUInt32();
        Inventory = (byte)reader.ReadPackedUInt32();
        ColorID = (byte)reader.ReadPackedUInt32();
    }
}

/// <summary>
/// Many messages in one network send; ForceUpdate makes the receiving client apply them even to its
/// own objects.
/// </summary>
class BucketSync : MessageBase {
    public const short Flag = 50;
    public bool ForceUpdate;
    public List<HRDMessageBase> Messages = new List<HRDMessageBase>();

    public BucketSync() {
    }

    public override void Serialize(NetworkWriter writer) {
        writer.Write(ForceUpdate);
        var length = Messages.Count;
        // The count goes out as a full Int32, followed by each message's Int16 flag and body.
        writer.Write(length);
        foreach(var message in Messages) {
            var flag = message.GetFlag();
            writer.Write(flag);
            message.Serialize(writer);
        }
    }

    public override void Deserialize(NetworkReader reader) {
        ForceUpdate = reader.ReadBoolean();
        int length = reader.ReadInt32();
        // every entry starts with a two-byte flag, so the count cannot exceed the remaining bytes / 2
        int available = (int)((reader.Length - reader.Position) / 2);
        length = Mathf.Clamp(length, 0, available);
        Messages = new List<HRDMessageBase>(length);
        for(int i = 0; i < length; i++) {
            HRDMessageBase message = null;
            // The flag picks the message type to build; an unknown flag adds no message and reads
            // no body.
            switch(reader.ReadInt16()) {
                case EntitySyncData.Flag:
                    message = new EntitySyncData();
                    break;
                case DamageSyncData.Flag:
                    message = new DamageSyncData();
                    break;
                case KillSyncData.Flag:
                    message = new KillSyncData();
                    break;
                case RememberTargetSyncData.Flag:
                    message = new RememberTargetSyncData();
                    break;
                case EventBroadcastData.Flag:
                    message = new EventBroadcastData();
                    break;
                case InteractableData.Flag:
                    message = new InteractableData();
                    break;
                case EntityRevive.Flag:
                    message = new EntityRevive();
                    break;
                case PlayerRegister.Flag:
                    message = new PlayerRegister();
                    break;
                case SimpleSyncEntityData.Flag:
                    message = new SimpleSyncEntityData();
                    break;
                case GameServerPing.Flag:
                    message = new GameServerPing();
                    break;
                default:
                    continue;
            }
            message.Deserialize(reader);
            Messages.Add(message);
        }
    }
}

public class DamageSyncData : HRDMessageBase {
    public const short Flag = 51;
    public UInt64 ID;
    public UInt64 OwnerID;
    public byte Context;

    public UInt64 Attacker;
    public Int16 Damage;
    public byte DamageContext;

    public DamageSyncData() {
    }

    public override short GetFlag() {
        return Flag;
    }

    /// <summary>
    /// Merges only damage to the same object, from the same owner and with the same DamageContext;
    /// Attacker keeps the first message's value.
    /// </summary>
    public override bool Compact(HRDMessageBase newMsg) {
        if(newMsg is DamageSyncData) {
            var dsd = (DamageSyncData)newMsg;
            if(ID == dsd.ID && OwnerID == dsd.OwnerID && DamageContext == dsd.DamageContext) {
                Damage += dsd.Damage;
                return true;
            }
        }

        return false;
    }

    public override UInt64 GetID() {
        return ID;
    }

    public override void ReadMessage(bool updateobj, bool force) {
        SyncContext syncCont = (SyncContext)Context;
        // Damage applies only to server-simulated objects that are registered and carry
        // HRDEntityData.
        if ((syncCont & SyncContext.ServerSim) != 0) {

            var sobj = HRDNetManager.Instance.Handler.GetSyncObject(ID);
            if (sobj != null) {
                var hedat = sobj.GetComponent<HRDEntityData>();
                if (hedat != null) {
                    // Damage to entities this side does not control always applies. When the
                    // entity is the registered component, RefreshDeltaMap resets its TickTock to
                    // _tickTock, so for an entity this side controls only the first damage between
                    // two refreshes is subtracted and later ones in that period are dropped.
                    if (hedat.OwnerID != HRDNetManager.Instance.Handler.ControlID || hedat.TickTock == iHRDNetHandler._tickTock) {
                        hedat.TickTock = !iHRDNetHandler._tickTock;
                        hedat.Health -= Damage;
                    }
                }
            }
        }
    }

    public override byte GetContext() {
        return Context;
    }

    public override ulong GetOwnerID() {
        return OwnerID;
    }

    public override void Serialize(NetworkWriter writer) {
        writer.WritePackedUInt64(ID);
        writer.WritePackedUInt64(OwnerID);
        writer.WritePackedUInt32(Context);
        writer.WritePackedUInt64(Attacker);
        // The same packed round trip as Health, so a negative damage, which raises Health, comes
        // back intact.
        writer.WritePackedUInt32((UInt32)Damage);
        writer.WritePackedUInt32(DamageContext);
    }

    public override void Deserialize(NetworkReader reader) {
        ID = reader.ReadPackedUInt64();
        OwnerID = reader.ReadPackedUInt64();
        Context = (byte)reader.ReadPackedUInt32();
        Attacker = reader.ReadPackedUInt64();
        Damage = (Int16)reader.ReadPackedUInt32();
        DamageContext = (byte)reader.ReadPackedUInt32();
    }

}

public class KillSyncData : HRDMessageBase {
    public const short Flag = 52;
    public UInt64 ID;
    public UInt64 OwnerID;
    public byte Context;

    public KillSyncData() {
    }

    public override UInt64 GetID() {
        return ID;
    }

    public override byte GetContext() {
        return Context;
    }

    public override UInt64 GetOwnerID() {
        return OwnerID;
    }

    public override short GetFlag() {
        return Flag;
    }

    public override void ReadMessage(bool updateobj, bool force) {

        // The object is unregistered at once, so no further state is applied to it or sent for it,
        // while the game object stays for 2 s before Destroy.
        var sobj = HRDNetManager.Instance.GetSyncObject(ID);
        if (sobj != null) {
            HRDNetManager.Instance.UnregisterObject(ID);
            GameObject.Destroy(sobj, 2f);
        }
    }

    public override void Serialize(NetworkWriter writer) {
        writer.WritePackedUInt64(ID);
        writer.WritePackedUInt64(OwnerID);
        writer.WritePackedUInt32(Context);
    }

    public override void Deserialize(NetworkReader reader) {
        ID = reader.ReadPackedUInt64();
        OwnerID = reader.ReadPackedUInt64();
        Context = (byte)reader.ReadPackedUInt32();
    }

}

/// <summary>
/// Tells an entity's brain to remember a set of target IDs under a tag.
/// </summary>
public class RememberTargetSyncData : HRDMessageBase {
    public const short Flag = 53;
    public UInt64 ID;
    public UInt64 OwnerID;
    public byte Context;
    public byte AttackType;
    public byte AttackContext;

    public string RememberTag;
    public UInt64[] TargetIDs;

    public RememberTargetSyncData() {
    }

    public override UInt64 GetID() {
        return ID;
    }

    public override byte GetContext() {
        return Context;
    }

    public override UInt64 GetOwnerID() {
        return OwnerID;
    }

    public override short GetFlag() {
        return Flag;
    }

    public override void ReadMessage(bool updateobj, bool force) {
        var handler = HRDNetManager.Instance.Handler;
        var sobj = handler.GetSyncObject(ID);
        if (sobj != null) {
            var brain = sobj.GetComponent<HRDEntityBrain>();
            if (brain != null) {
                // Objects without a brain ignore the message.
                brain.Remember(RememberTag, TargetIDs);
            }
        }
    }

    public override void Serialize(NetworkWriter writer) {
        writer.WritePackedUInt64(ID);
        writer.WritePackedUInt64(OwnerID);
        writer.WritePackedUInt32(Context);
        writer.WritePackedUInt32(AttackType);
        writer.WritePackedUInt32(AttackContext);
        writer.Write(RememberTag);
        Unity.GeneratedNetworkCode._WriteArrayUInt64_None(writer, TargetIDs);
    }

    public override void Deserialize(NetworkReader reader) {
        ID = reader.ReadPackedUInt64();
        OwnerID = reader.ReadPackedUInt64();
        Context = (byte)reader.ReadPackedUInt32();
        AttackType = (byte)reader.ReadPackedUInt32();
        AttackContext = (byte)reader.ReadPackedUInt32();
        RememberTag = reader.ReadString();
        TargetIDs = Unity.GeneratedNetworkCode._ReadArrayUInt64_None(reader);
    }
}
