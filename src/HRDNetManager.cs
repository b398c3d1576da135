/*
 * Registers itself as the singleton instance in Awake, picks one network handler by NetType,
 * initializes it, and then forwards spawning, messaging and object lookups to it. On every frame
 * Update pings the handler and asks it to reconnect when the ping fails. It runs the handler's
 * Update only while connected, and after 3 s without a connection it calls OnDisconnected. The
 * spawn table maps spawn IDs to prefab pairs and sync flags for the handlers to instantiate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public partial class HRDNetManager : Singleton<HRDNetManager> {

    private iHRDNetHandler _handler;

    [Header("Network Configuration")]
    public HRDNetType NetType;
    public string IP = "127.0.0.1";
    public int Port = 4444;

    [Header("Spawn Stuff")]
    [SerializeField]
    public HRDSpawnItem[] SpawnItems;
    /// <summary>
    /// Lookup built from SpawnItems in Awake; when two items share a spawn ID, the later one wins.
    /// </summary>
    private Dictionary<HRDSpawnID, HRDSpawnItem> _realSpawnRepo = new Dictionary<HRDSpawnID, HRDSpawnItem>();

    [Header("Sync Stuff")]
    public float MainSyncRefreshTime = 0.1f;


    public iHRDNetHandler Handler {
        get { return _handler; }
    }

    public void UnregisterObject(UInt64 id) {
        _handler.UnregisterObject(id);
    }

    public void SendDirectMessage(short flag, MessageBase msg) {
        _handler.SendDirectMessage(flag, msg);
    }


    public void SendCompactMessage(HRDMessageBase msg) {
        _handler.SendCompactMessage(msg);
    }


    public GameObject Spawn(HRDSpawnID spawn_id, Vector3 position, Quaternion rotation) {
        return _handler.SpawnObject(spawn_id, position, rotation);
    }

    public GameObject GetSyncObject(ulong id) {
        return _handler.GetSyncObject(id);
    }

    public void BroadcastEvent(string eventName, params string[] args) {
        // Each argument is followed by a semicolon: ("a", "b") gives "a;b;", and no arguments give
        // an empty string.
        string accuargs = string.Empty;
        foreach(string s in args) {
            accuargs += s + ";";
        }

        EventBroadcastData data = new EventBroadcastData();
        data.EventName = eventName;
        data.Arguments = accuargs;
        // Marked for both server and client sync, with this side's control ID as both object and
        // owner.
        data.Context = (byte)(SyncContext.ServerSync | SyncContext.ClientSync);
        data.OwnerID = data.ID = _handler.ControlID;

        // Goes through the compact bucket keyed by (ControlID, flag), so two broadcasts made
        // before a send share one slot.
        _handler.SendCompactMessage(data);
    }

    void Awake() {
        _instance = this;

        if( HRDGameUtils.Data != null) {
            // Start data, when present, overrides the NetType set in the inspector.
            NetType = HRDGameUtils.DataNetType;
        }

        switch (NetType) {
            case HRDNetType.Server:
                _handler = new HRDNetServer();
            break;
            case HRDNetType.Client:
                _handler = new HRDNetClient();
            break;
            case HRDNetType.Lobby:
                _handler = new HRDNetLobby();
            break;
            case HRDNetType.LobbyClient:
                _handler = new HRDNetLobbyClient();
            break;
            case HRDNetType.LobbyListener:
                _handler = new HRDNetLobbyListener();
            break;

        }

        // Initialize runs before the spawn table is filled, so GetSpawnItem returns null during
        // it.
        _handler.Initialize(this);

        foreach(var spawn in SpawnItems) {
            _realSpawnRepo[spawn.SpawnID] = spawn;
        }
    }

    void OnDestroy() {
        if (_handler != null) {
            _handler.Uninitialize();
        }

        _handler = null;
        _instance = null;
    }

    public HRDSpawnItem GetSpawnItem(HRDSpawnID id) {
        HRDSpawnItem itm = null;
        if (_realSpawnRepo.ContainsKey(id)) {
            itm = _realSpawnRepo[id];
        }
        return itm;
    }

    void Start() {
    }

    /// <summary>
    /// Seconds without Connected before OnDisconnected is called; set back to 3 whenever connected.
    /// </summary>
    private float disconnectTimeout = 3f;
    void Update() {
        if (_handler == null) {
            return;
        }

        // A failed ping always asks the handler to reconnect; the handler decides whether a new
        // attempt starts.
        if(!_handler.Ping()) {
            _handler.Connect();
        }

        if(_handler.Status == HRDNetStatus.Connected) {
            disconnectTimeout = 3f;
            _handler.Update();
        }
        else {
            disconnectTimeout -= Time.deltaTime;
            // The timer is not reset here, so once it runs out OnDisconnected is called on every
            // frame until the status becomes Connected.
            if(disconnectTimeout <= 0f) {
                _handler.OnDisconnected();
            }
        }
    }

    public string NetName {
        get {
            if(_handler == null) {
                return "transitioning";
            }
            return _handler.Name;
        }
    }

}


[Serializable]
public class HRDSpawnItem {

    public string Name;
    public HRDSpawnID SpawnID;
    public bool ServerSynchronize;
    public bool ServerSimulated;
    public bool ClientSynchronize;
    public bool ClientSimulated;

    public GameObject ServerPrefab;
    public GameObject ClientPrefab;
		
	public HRDSpawnItem() {
	}

    public SyncContext Context {
        get {
            // Each true flag adds its context bit: ServerSynchronize with ClientSimulated gives
            // ServerSync | ClientSim, and all false gives 0.
            SyncContext context = (ServerSynchronize ? SyncContext.ServerSync : 0);
            context |= (ServerSimulated ? SyncContext.ServerSim : 0);
            context |= (ClientSynchronize ? SyncContext.ClientSync : 0);
            context |= (ClientSimulated ? SyncContext.ClientSim : 0);
            return context;
        }
    }
}
