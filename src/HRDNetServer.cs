/*
 * Runs the game server on NetworkServerSimple. Initialize configures one reliable sequenced
 * channel for up to 20 connections, registers message handlers and starts a coroutine that
 * periodically sends pending sync messages to every client. Incoming buckets spawn unknown
 * server-synced objects and queue their messages for rebroadcast. Registration spawns or reuses a
 * player avatar keyed by nickname, maps its connection and sends everyone a full snapshot. Object
 * IDs come from the shared _currentID counter; timed-out players leave both maps and are announced
 * with a kill message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Unitilities;

public class HRDNetServer : iHRDNetServerBase
{
    private Coroutine mainco;
    /// <summary>
    /// Nicknames whose connection timed out; registering again under one of these names skips the
    /// plain ID reclaim and goes through the respawn path. Entries are only added.
    /// </summary>
    private List<string> timedOutPlayers = new List<string>();

    /// <summary>
    /// Avatar ID to the nickname given at registration; answers nickname queries and lets
    /// PlayerTimeout find the name.
    /// </summary>
    private Dictionary<ulong, string> playerNicknames = new Dictionary<ulong, string>();
    /// <summary>
    /// Seconds until the server counts as Used even with no registrations; once Used, the base
    /// class quits the application when no connections remain.
    /// </summary>
    private float serverFreshnessTimeout = 30;

    public HRDNetServer()
    {
        _server = new NetworkServerSimple();
    }

    /// <summary>
    /// Recent kill and broadcast-event messages, replayed inside the snapshot each registration
    /// sends; trimmed to at most 20.
    /// </summary>
    private List<HRDMessageBase> _cachedmessages = new List<HRDMessageBase>(20 + 1);

    public string GetPlayerName(ulong id)
    {
        if (playerNicknames.ContainsKey(id))
        {
            return playerNicknames[id];
        }
        return "Agent";
    }

    public override void Initialize(HRDNetManager manager)
    {
        Manager = manager;

        // Init network server
        ConnectionConfig cconfig = new ConnectionConfig();
        cconfig.AddChannel(QosType.ReliableSequenced);

        // 20 is the maximum number of connections.
        _server.Configure(cconfig, 20);

        // Register handlers
        _server.RegisterHandler((short)ObjectNetMessages.Connect, OnConnect);
        _server.RegisterHandler((short)ObjectNetMessages.Bucket, OnReceiveBucket);
        _server.RegisterHandler((short)ObjectNetMessages.Register, OnPlayerRegistration);
        _server.RegisterHandler((short)ObjectNetMessages.BroadcastEvent, OnReceiveBroadcastEvent);
		_server.RegisterHandler((short)ObjectNetMessages.NicknameQuery, OnReceiveNicknameQuery);
	    _server.RegisterHandler((short) ObjectNetMessages.SpawnObjectCommand, OnReceiveSpawnObjectCommand);

        StartGameData game = HRDGameUtils.Data;

        // Start data, when present, overrides the manager's address and port; Connect later
        // listens on Manager.Port.
        if (game != null)
        {
            Manager.IP = game.IP;
            Manager.Port = game.Port;
        }

        // The coroutine runs on the manager, and its handle is kept so Uninitialize can stop it.
        mainco = Manager.StartCoroutine(SyncCall(Manager.MainSyncRefreshTime));
    }

	private void OnReceiveSpawnObjectCommand(NetworkMessage netMsg)
	{
		SpawnObjectCommand msg = netMsg.ReadMessage<SpawnObjectCommand>();
		// The command carries a ground position in x and y: y moves to world z and world y becomes
		// 0, so (3, 7) spawns at (3, 0, 7). Rotation is a yaw in degrees.
		Vector3 pos = (Vector3) msg.Position;
		pos.z = pos.y;
		pos.y = 0;

		Quaternion rot = Quaternion.Euler(0, msg.Rotation, 0);

		// Going through SpawnObject gives server-synced spawns an ID and a sync map entry; the
		// wave flag is copied only when HRDEntityData is present.
		GameObject gobj = SpawnObject((HRDSpawnID)msg.SpawnID, pos, rot);
		if (gobj != null)
		{
			HRDEntityData data = gobj.GetComponent<HRDEntityData>();
			if (data != null)
			{
				data.IncludedInWave = msg.IncludeInWave;
			}
		}
	}

	private void OnReceiveNicknameQuery(NetworkMessage netMsg)
	{
		NicknameQuery msg = netMsg.ReadMessage<NicknameQuery>();
		// Unknown IDs get no reply.
		if (playerNicknames.ContainsKey(msg.ID))
		{
			msg.Nickname = playerNicknames[msg.ID];
			netMsg.conn.Send((short) ObjectNetMessages.NicknameQuery, msg);
		}
	}

	private void OnReceiveBroadcastEvent(NetworkMessage netMsg)
    {
        EventBroadcastData broadcast_data = netMsg.ReadMessage<EventBroadcastData>();
        // The event is applied on the server first, then relayed to every client only if its
        // context includes ServerSync.
        broadcast_data.ReadMessage(true, true);

		if ((broadcast_data.Context & (byte)SyncContext.ServerSync) != 0)
        {
            SendToAll(broadcast_data.GetFlag(), broadcast_data);
        }
    }

    public override int NumberOfConnections
    {
        get
        {
            return _connectionMap.Count;
        }
    }


    /// <summary>
    /// Remembers the spawned generator and enemy generator for the base class's end-of-game checks:
    /// the first at zero health loses the game, the second wins it. Only objects whose context
    /// includes ServerSync are given an ID and entered into the sync map.
    /// </summary>
    public override GameObject SpawnObject(HRDSpawnID spawn_id, Vector3 position, Quaternion rotation)
    {
		GameObject gobj = NoRegisterSpawn(spawn_id, position, rotation);
	    if (gobj != null)
	    {
			if (spawn_id == HRDSpawnID.Generator)
			{
				_generatorAlpha = gobj.GetComponent<HRDEntityData>();
			}
			else if (spawn_id == HRDSpawnID.Enemy_Generator)
			{
				_generatorBeta = gobj.GetComponent<HRDEntityData>();
			}

			HRDSyncData data = gobj.GetComponentInChildren<HRDSyncData>();
			if ((data.Context & SyncContext.ServerSync) != SyncContext.None)
			{
				// Pre-increment: starting from 0, the first ID handed out is 1, so 0, the server's
				// ControlID, is not used by objects spawned here.
				ulong id = ++_currentID;
				data.ID = id;
				data.SpawnID = spawn_id;

				_syncObjectMap[id] = data;
			}
		}

	    return gobj;
    }

	/// <summary>
	/// Instantiates the item's server prefab and stamps the spawn ID and the item's sync context
	/// onto HRDSyncData, found on the root or else on a child. It assigns no ID and leaves the sync
	/// map alone; callers do that. Returns null when the manager has no item for the ID.
	/// </summary>
	private GameObject NoRegisterSpawn(HRDSpawnID spawn_id, Vector3 position, Quaternion rotation)
	{
		GameObject gobj = null;
		HRDSpawnItem item = Manager.GetSpawnItem(spawn_id);
		if (item != null)
		{
			gobj = GameObject.Instantiate(item.ServerPrefab, position, rotation);

			HRDSyncData data = gobj.GetComponent<HRDSyncData>();
			if (data == null)
			{
				data = gobj.GetComponentInChildren<HRDSyncData>();
			}

			if (data != null)
			{
				data.SpawnID = spawn_id;
				data.Context = item.Context;
			}
		}

		return gobj;
	}

    /// <summary>
    /// Combines the latest message per (object ID, flag) key with the normalized messages into one
    /// bucket, sends it only if non-empty, then empties the per-key bucket.
    /// </summary>
    public override void SyncDeltaMap()
    {
        BucketSync bucket = new BucketSync();

        bucket.Messages.AddRange(_messageBucket.Values);
        bucket.Messages.AddRange(_normalizedBucket);

        if(bucket.Messages.Count > 0)
            SendToAll(((short)ObjectNetMessages.Bucket), bucket);

        _messageBucket.Clear();
    }

    /// <summary>
    /// While the server is listening, each cycle refreshes the delta map, waits syncgrain seconds,
    /// sends the bucket and flips _tickTock. Otherwise it only waits, so the loop polls until
    /// Connect succeeds.
    /// </summary>
    IEnumerator SyncCall(float syncgrain)
    {
        while (true)
        {
            if(IsServerActive)
            {
                RefreshDeltaMap();
                yield return new WaitForSeconds(syncgrain);
                // An exception from sending is discarded so the loop keeps running.
                try
                {
                    SyncDeltaMap();
                }
                catch(Exception)
                {

                }

                _tickTock = !_tickTock;
            }
            else
            {
                yield return new WaitForSeconds(syncgrain);
            }

        }

    }

	protected override void ServerUpdate()
	{
		base.ServerUpdate();

		// For example, 30 seconds after construction the server becomes Used even if nobody has
		// registered.
		serverFreshnessTimeout -= Time.deltaTime;
		if (serverFreshnessTimeout <= 0)
		{
			serverFreshness = ServerFreshness.Used;
		}
	}

	/// <summary>
	/// Any registration marks the server Used. A known nickname that has not timed out reclaims its
	/// old ID without spawning. Otherwise a fresh avatar is spawned, chosen by weapon type with
	/// rifle as the default. It gets a new ID and the requested colour, and is placed near the
	/// recalled alpha portal base if one exists. The ID is then bound to the connection and sent
	/// back, and a forced full snapshot goes to every client.
	/// </summary>
	private void OnPlayerRegistration(NetworkMessage netMsg)
    {
		serverFreshness = ServerFreshness.Used;
        PlayerRegister register_data = netMsg.ReadMessage<PlayerRegister>();
        ulong agent_id = 0;

        lock (_connectionMap)
        {
            string nickname = register_data.Nickname;
            if (_playerconnectedid.ContainsKey(nickname) && !timedOutPlayers.Contains(nickname))
            {
                agent_id = _playerconnectedid[nickname];
            }
            else
            {
                // A timed-out nickname whose object is still in the sync map keeps its old ID and
                // is not respawned.
                bool should_spawn = true;
                if (_playerconnectedid.ContainsKey(nickname))
                {
                    agent_id = _playerconnectedid[nickname];
                    if (_syncObjectMap.ContainsKey(agent_id))
                    {
                        should_spawn = false;
                    }
                }

                if (should_spawn)
                {
                    HRDSpawnID spawn_type = HRDSpawnID.Player_Rifle;

                    switch ((HRDWeaponType) register_data.WeaponType)
                    {
                        case HRDWeaponType.SniperRifle:
                            spawn_type = HRDSpawnID.Player_Sniper;
                            break;
                        case HRDWeaponType.Shotgun:
                            spawn_type = HRDSpawnID.Player_Shotgun;
                            break;
                    }

                    GameObject registered = NoRegisterSpawn(spawn_type, Vector3.zero, Quaternion.identity);
                    HRDSyncData syncdata = registered.GetComponent<HRDSyncData>();
                    // One fresh ID serves as object ID, owner ID and the agent ID returned to the
                    // client.
                    agent_id = syncdata.ID = syncdata.OwnerID = ++_currentID;

                    _syncObjectMap[agent_id] = syncdata;
                    _playerconnectedid[nickname] = agent_id;
                    playerNicknames[agent_id] = register_data.Nickname;

					if (syncdata != null)
					{
						(syncdata as HRDEntityData).ColorID = (HRDColorID) register_data.ColorID;
					}

					Transform t = null;
					if (SimpleSingleton<HRDGameUtils>.Instance.Recall(ObjectiveTag.PortalAlphaBase.ToString(), ref t))
					{
						// Scaling by 2 and zeroing y gives a horizontal offset of at most 2 units
						// around the portal.
						Vector3 spread = UnityEngine.Random.insideUnitSphere * 2;
						spread.y = 0;
						registered.transform.position = t.position + spread;
					}
				}
            }
            // Runs on every path, so a returning player's new connection replaces the old one
            // under the same ID.
            _connectionMap[agent_id] = netMsg.conn;
        }

        NewAgentID id = new NewAgentID();
        id.ID = agent_id;
        netMsg.conn.Send((short)ObjectNetMessages.AgentID, id);


        lock(_syncObjectMap) // Send the entire bucket
        {
            // The snapshot goes to all clients with ForceUpdate set. Objects returning no sync
            // data are skipped, and pending per-key messages are dropped once it is sent.
            if(_syncObjectMap.Count > 0)
            {
                BucketSync bucket = new BucketSync();
                bucket.ForceUpdate = true;

                foreach(HRDSyncData data in _syncObjectMap.Values)
                {
                    HRDMessageBase message = data.GetSyncData();
                    if (message != null)
                        bucket.Messages.Add(message);
                }

                if(_cachedmessages.Count > 0)
                {
                    bucket.Messages.AddRange(_cachedmessages);
                }

                SendToAll(((short)ObjectNetMessages.Bucket), bucket);
                _messageBucket.Clear();
            }
        }
        
    }


    private void OnConnect(NetworkMessage netMsg)
    {

    }

    /// <summary>
    /// For a ServerSim or ServerSync message about an unknown ID, spawns the object from the
    /// message's spawn ID, unless that is byte.MaxValue. The object keeps the sender's ID, context
    /// and owner.
    /// </summary>
    private void ReadMessage(HRDMessageBase msg)
    {
        ulong id = msg.GetID();
        HRDEntityData data = null;
        SyncContext context = (SyncContext) msg.GetContext();

        if( ( (context & SyncContext.ServerSim) != SyncContext.None ) 
            || ( (context & SyncContext.ServerSync) != SyncContext.None ) )
        {
            if (!_syncObjectMap.ContainsKey(id))
            {
                byte spawn = msg.GetSpawnID();
                if (spawn != byte.MaxValue)
                {
                    GameObject spawn_go = NoRegisterSpawn((HRDSpawnID)spawn, Vector3.zero, Quaternion.identity);
                    data = spawn_go.GetComponent<HRDEntityData>();
                    data.ID = id;
                    data.Context = context;
                    data.SpawnID = (HRDSpawnID) spawn;
                    data.OwnerID = msg.GetOwnerID();
                    _syncObjectMap[id] = data;
                }
            }
        }

        // Only ServerSync messages without ServerSim are queued for rebroadcast, the newest per
        // (ID, flag) replacing older ones.
        if ((context & SyncContext.ServerSim) == SyncContext.None)
        {
            if ((context & SyncContext.ServerSync) != SyncContext.None)
            {
                _messageBucket[new Unitilities.Tuples.Tuple<ulong, short>(id, msg.GetFlag())] = msg;            
            }
        }

        // The message is applied here unless it is owned by the server's control ID and lacks
        // ClientSim.
        if(msg.GetOwnerID() != ControlID || (context & SyncContext.ClientSim) != SyncContext.None )
        {         
            msg.ReadMessage(true, true);            
        }
    }

    private void OnReceiveBucket(NetworkMessage netMsg)
    {        
        BucketSync bucket = netMsg.ReadMessage<BucketSync>();

        foreach(HRDMessageBase message in bucket.Messages)
        {
            ReadMessage(message);            
        }
    }

    public override GameObject GetSyncObject(ulong id)
    {
        if(_syncObjectMap.ContainsKey(id))
            return _syncObjectMap[id].gameObject;
        return null;
    }

    /// <summary>
    /// Must follow Initialize, since it stops the coroutine started there.
    /// </summary>
    public override void Uninitialize()
    {
		Manager.StopCoroutine(mainco);

        _server.UnregisterHandler((short)ObjectNetMessages.Connect);
        _server.UnregisterHandler((short)ObjectNetMessages.Bucket);
        _server.UnregisterHandler((short)ObjectNetMessages.Register);
        _server.UnregisterHandler((short)ObjectNetMessages.BroadcastEvent);
		_server.UnregisterHandler((short)ObjectNetMessages.NicknameQuery);
	    _server.UnregisterHandler((short) ObjectNetMessages.SpawnObjectCommand);
        _syncObjectMap.Clear();
        _messageBucket.Clear();
        _normalizedBucket.Clear();
        _deltaMap.Clear();

        _server.DisconnectAllConnections();
        _server.ClearHandlers();
        _server.Stop();
    }

    public override string Name
    {
        get
        {
            return "SERVER";
        }
    }

	/// <summary>
	/// Ignores IDs without both a connection and a nickname. Otherwise it records the nickname as
	/// timed out and removes the connection and the avatar. It then sends a kill message flagged
	/// ServerSync, ServerSim and ClientSim.
	/// </summary>
	protected override void PlayerTimeout(ulong playerID)
	{
		if (!_connectionMap.ContainsKey(playerID) || !playerNicknames.ContainsKey(playerID))
		{
			return;
		}

		NetworkConnection conn = _connectionMap[playerID];
		timedOutPlayers.Add(playerNicknames[playerID]);

		lock (_connectionMap)
		{
			_connectionMap.Remove(playerID);

			KillSyncData removeobjdata = new KillSyncData();
			removeobjdata.ID = playerID;
			removeobjdata.Context = (byte)(SyncContext.ServerSync | SyncContext.ServerSim | SyncContext.ClientSim);

			_syncObjectMap.Remove(playerID);
			Singleton<HRDNetManager>.Instance.SendCompactMessage(removeobjdata);
		}
	}

	/// <summary>
	/// Only kill and broadcast-event messages are kept.
	/// </summary>
	public override void CacheMessage(HRDMessageBase msg)
	{
		short flag = msg.GetFlag();

		// Only cache these messages
		if (flag == KillSyncData.Flag || flag == (short)ObjectNetMessages.BroadcastEvent)
		{
			_cachedmessages.Add(msg);
		}

		// Checked after every call, so the count never passes 20; the 21st cached message evicts
		// the first.
		if (_cachedmessages.Count > 20)
		{
			_cachedmessages.RemoveAt(0);
		}
	}
}
