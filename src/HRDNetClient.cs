/*
 * Runs the client side of the game's network: it connects to the manager's IP and port, keeps
 * retrying, and, once connected, registers the player until the server answers with an ID.
 * Incoming buckets are unpacked message by message into ReadMessage, which spawns client prefabs
 * for unknown objects and applies their states, skipping this player's own objects unless forced.
 * Outgoing data goes through the SyncCall coroutine, which snapshots changed states with
 * RefreshDeltaMap, waits one sync period and sends them with the compacted messages in a single
 * BucketSync. PlayerID is static and shared with the base handler's refresh logic. Initialize must
 * run before any other call, and after Uninitialize the handler does nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Unitilities.Tuples;
using UE = UnityEngine;

public class HRDNetClient : iHRDNetHandler {

        /// <summary>
        /// Created in Initialize and set to null in Uninitialize; most members use it without a
        /// null check.
        /// </summary>
        private NetworkClient _client;
        private HRDNetStatus _status;
        private Coroutine mainco;
        /// <summary>
        /// Seconds left before Connect gives up on a pending attempt and starts a new one.
        /// </summary>
        private float _reconnectTime;
        /// <summary>
        /// Wait, in seconds, between reconnect attempts.
        /// </summary>
        public float ReconnectTime= 2f;
        /// <summary>
        /// Screen size saved in Initialize and restored in Uninitialize; it reads 1920×1080 only
        /// until Initialize overwrites it.
        /// </summary>
        private int _originalWidth = 1920;
        private int _originalHeight = 1080;
        /// <summary>
        /// Set by Uninitialize or by a server DisconnectCommand; from then on Connect, Update and
        /// incoming buckets do nothing.
        /// </summary>
        private bool shuttingdown = false;
        // The server still sends a killed enemy's last states after its kill message; they spawn
        // no second ghost.
        private HashSet<ulong> _killedIDs = new HashSet<ulong>();

        public override HRDNetStatus Status { get { return _status; } }
        /// <summary>
        /// Static so that the base handler's RefreshDeltaMap can compare owners against it; 0 means
        /// the server has not assigned an ID yet, and Update keeps registering while it stays 0.
        /// </summary>
        public static ulong PlayerID = 0;
        public override ulong ControlID { get { return PlayerID; } }

        public override void Connect() {
            if(shuttingdown) {
                return;
            }

            if(_client.isConnected) {
                return;
            }

            // A new attempt starts when none is pending or the countdown has run out; otherwise
            // the countdown falls by the frame time. While the socket is down,
            // HRDNetManager.Update reaches this twice per frame, once through Ping and once
            // directly, so the countdown falls by two frame deltas per frame.
            if (_status != HRDNetStatus.Connecting || _reconnectTime < 0f) {
                // Any earlier attempt is dropped before the new Connect.
                _client.Disconnect();
                _client.Connect(Manager.IP, Manager.Port);
                _status = HRDNetStatus.Connecting;
                _reconnectTime = ReconnectTime;
            }
            else {
                _reconnectTime -= Time.deltaTime;
            }
        }

        public override void Initialize(HRDNetManager manager) {
            _originalWidth = Screen.width;
            _originalHeight = Screen.height;
            // Switches to a fullscreen mode at two thirds of the current size and 30 Hz: 1920×1080
            // becomes (int)1280.064 × (int)720.036 = 1280×720.
            Screen.SetResolution((int)(Screen.width * 0.6667f), (int)(Screen.height * 0.6667f), true, 30);
            Manager = manager;

            StartGameData sgd = HRDGameUtils.Data;
            // Start data, when present, overrides the IP and port set on the manager.
            if(sgd != null) {
                Manager.IP = sgd.IP;
                Manager.Port = sgd.Port;
            }

            _client = new NetworkClient();
            var config = new ConnectionConfig();
            // This reliable, sequenced channel is the only one configured, so every message sent
            // from here travels on it, in order.
            config.AddChannel(QosType.ReliableSequenced);
            // 20 is passed as the connection limit.
            _client.Configure(config, 20);

            _client.RegisterHandler(MsgType.Connect, OnConnect);
            _client.RegisterHandler(NewAgentID.Flag, OnReceiveID);
            _client.RegisterHandler(BucketSync.Flag, OnReceiveBucket);
            _client.RegisterHandler(NicknameQuery.Flag, OnReceiveNicknameQuery);
            _client.RegisterHandler(DisconnectCommand.Flag, OnReceiveDisconnect);

            _client.RegisterHandler(EventBroadcastData.Flag, OnReceiveBroadcastEvent);


            // The handler is not a MonoBehaviour, so the sync loop runs as a coroutine on the
            // manager; Uninitialize stops it through mainco.
            mainco = Manager.StartCoroutine(SyncCall(Manager.MainSyncRefreshTime));
        }

        private void OnReceiveNicknameQuery(NetworkMessage netMsg) {
            var data = netMsg.ReadMessage<NicknameQuery>();
            HRDSyncData syncData;
            // An unknown ID, or an object that is not an entity, leaves the query without effect.
            if (_syncObjectMap.TryGetValue(data.ID, out syncData) && syncData is HRDEntityData) {
                HRDEntityData entityData = ((HRDEntityData)syncData);

                entityData.EntityName = data.Nickname;
            }
        }

        private void OnReceiveBroadcastEvent(NetworkMessage netMsg) {
            var data = netMsg.ReadMessage<EventBroadcastData>();
            // Broadcast events are always applied with force, even when they come from this
            // player.
            data.ReadMessage(updateobj: true, force: true);
        }

        public override bool Ping() {

            if(!_client.isConnected) {
                Connect();
            }

            // True only when the socket is connected and its last error is Ok; a false result
            // makes the manager call Connect.
            return _client.isConnected && _client.connection.lastError == NetworkError.Ok;
        }



        public override GameObject SpawnObject(HRDSpawnID spawn_id, Vector3 position, Quaternion rotation) {
            // The item comes from the manager's spawn table; an unregistered spawn ID gives null
            // and nothing is created.
            HRDSpawnItem item = Manager.GetSpawnItem(spawn_id);

            if (item != null) {
                GameObject obj = GameObject.Instantiate(item.ClientPrefab, position, rotation);
                HRDSyncData sd = obj.GetComponent<HRDSyncData>();
                if(sd == null) {
                    // The sync component may sit on the root or on any descendant; the first one
                    // found takes the item's context flags.
                    sd = Core.GetComponentInChildrenRecursive<HRDSyncData>(obj.transform);
                }
                if(sd) {
                    sd.Context = item.Context;
                }

                return obj;
            }

            return null;
        }

        public override void SyncDeltaMap() {
            // Changed states from the last RefreshDeltaMap go first, then the compacted one-off
            // messages; ForceUpdate stays false.
            BucketSync bucketSync = new BucketSync();
            bucketSync.Messages.AddRange(_normalizedBucket);
            bucketSync.Messages.AddRange(_messageBucket.Values);
            if (bucketSync.Messages.Count > 0) {
                _client.Send(BucketSync.Flag, bucketSync);
            }
            // Pending messages are cleared even when nothing was sent; _normalizedBucket is
            // cleared only at the next RefreshDeltaMap.
            _messageBucket.Clear();
        }

        public override GameObject GetSyncObject(ulong id) {
            // Gives null for an unregistered ID or when the lookup throws.
            try {
                if (_syncObjectMap.ContainsKey(id)) {
                    return _syncObjectMap[id].gameObject;
                }
            }
            catch (Exception ) {

            }
            return null;
        }

        IEnumerator SyncCall(float syncgrain) {
            while(true) {
                // Each connected cycle snapshots changed states, waits syncgrain seconds, then
                // sends them with every message queued during the wait. With MainSyncRefreshTime
                // at 0.1 that is about one bucket every 0.1 s.
                if(_status == HRDNetStatus.Connected) {
                    RefreshDeltaMap();
                    yield return new WaitForSeconds(syncgrain);
                    SyncDeltaMap();
                }
                else {
                    // While not connected the loop only waits, so nothing is snapshotted or sent.
                    yield return new WaitForSeconds(syncgrain);
                }
            }
        }

        public override void SendDirectMessage(short flag, MessageBase msg) {
            _client.Send(flag, msg);
        }

        public override string Name {
            get {
                return _client.connection.address;
            }
        }

        private void OnConnect(NetworkMessage netMsg) {
            // The only place that sets Connected; Connect moves the status back to Connecting once
            // the socket drops.
            _status = HRDNetStatus.Connected;
        }

        private void OnReceiveID(NetworkMessage netMsg) {
            NewAgentID nid = netMsg.ReadMessage<NewAgentID>();
            // Once this is nonzero, Update stops sending PlayerRegister.
            PlayerID = nid.ID;
        }

        /// <summary>
        /// Applies one incoming message; for client-simulated or client-synced contexts, an unknown
        /// ID that was not killed, with a valid spawn ID, spawns and registers the object first.
        /// </summary>
        private void ReadMessage(HRDMessageBase msg, bool forceupdate) {
            bool skipread = false;
            ulong id = msg.GetID();
            HRDSyncData sobj = null;
            SyncContext msgcxt = (SyncContext)msg.GetContext();
            // The kill is recorded before the spawn check, so even a kill for an ID never seen
            // here spawns nothing.
            if (msg is KillSyncData) {
                _killedIDs.Add(id);
            }

            // Other contexts are read without spawning.
            if ((msgcxt & SyncContext.ClientSim) != 0 || (msgcxt & SyncContext.ClientSync) != 0) {
                if (!_syncObjectMap.ContainsKey(id) && !_killedIDs.Contains(id)) {
                    byte objectType = msg.GetSpawnID();
                    if (objectType != HRDMessageBase.INVALIDSPAWNID) {
                        // Spawned at the origin; the forced read below lets the message place it,
                        // for example EntitySyncData snaps the transform when forced.
                        GameObject go = SpawnObject((HRDSpawnID)objectType, Vector3.zero, Quaternion.identity);
                        if (go == null) {
                            // A spawn ID missing from the manager's table drops the message
                            // unread.
                            return;
                        }

                        sobj = go.GetComponent<HRDSyncData>();
                        if (sobj == null) {
                            sobj = Core.GetComponentInChildrenRecursive<HRDSyncData>(go.transform);
                        }

                        if (sobj) {
                            sobj.ID = id;
                            sobj.OwnerID = msg.GetOwnerID();
                            sobj.Context = msgcxt;
                            sobj.SpawnID = (HRDSpawnID)objectType;
                            // The object is registered only when a sync component was found;
                            // without one, the forced read finds no object under this ID.
                            _syncObjectMap[id] = sobj;
                        }
                        // A freshly spawned object always takes the full state, even when this
                        // player owns it.
                        forceupdate = true;

                        // An object whose owner and ID both equal this player's ID is the local
                        // player.
                        if (msg.GetOwnerID() == PlayerID && msg.GetID() == PlayerID) {
                            Core.BroadcastEvent("OnSetPlayer", this, go);
                        }
                        else if (objectType == (byte)HRDSpawnID.Generator) {
                            Core.BroadcastEvent("OnSetGenerator", this, go);
                        }

                    }
                }
            }

            // This player's own objects keep their local state; their echoes are applied only when
            // forced by a spawn or by a bucket's ForceUpdate.
            if (!skipread && (msg.GetOwnerID() != PlayerID || forceupdate)) {
                msg.ReadMessage(updateobj:true, force:forceupdate);
            }
        }

        private void OnReceiveBucket(NetworkMessage netMsg) {

            // Buckets can still arrive while shutting down or after the server sent this player
            // away; they are ignored then.
            if (_client == null || shuttingdown) {
                return;
            }

            var bucket = netMsg.ReadMessage<BucketSync>();
            foreach (var message in bucket.Messages) {
                ReadMessage(message, bucket.ForceUpdate);
            }
        }

        private void OnReceiveDisconnect(NetworkMessage netMsg) {
            var cmd = netMsg.ReadMessage<DisconnectCommand>();
            DisconnectReason reason = (DisconnectReason)cmd.Reason;
            lock(_client) {
                _client.Disconnect();
                _client.connection.Dispose();
            }

            // The server sent this player away: no reconnect, and the client stays, disconnected,
            // for Ping and Uninitialize.
            _status = HRDNetStatus.Disconnected;
            shuttingdown = true;
        }

        public override void Uninitialize() {
            // Restores the size saved in Initialize.
            Screen.SetResolution(_originalWidth, _originalHeight, true, 30);
            shuttingdown = true;
            Manager.StopCoroutine(mainco);
            _syncObjectMap.Clear();
            _messageBucket.Clear();
            _normalizedBucket.Clear();
            _deltaMap.Clear();
            _client.UnregisterHandler(MsgType.Connect);
            _client.UnregisterHandler(NewAgentID.Flag);
            _client.UnregisterHandler(BucketSync.Flag);
            _client.UnregisterHandler(DisconnectCommand.Flag);
            _client.UnregisterHandler(EventBroadcastData.Flag);
            _client.UnregisterHandler(NicknameQuery.Flag);

            _client.Disconnect();
            _client.Shutdown();

            _client = null;
            // PlayerID is static, so it is reset here; otherwise a later client would start with
            // the old ID and skip registration.
            PlayerID = 0;
        }

        public override void Update() {
            if(shuttingdown) {
                return;
            }

            base.Update();
            if(Status == HRDNetStatus.Connected) {
                // PlayerRegister goes out on every frame until an ID arrives, carrying the
                // nickname, weapon and colour from the saved settings.
                if (ControlID == 0) {
                    PlayerRegister pr = new PlayerRegister();
                    pr.Nickname = HRDGameUtils.Settings.Nickname;
                    pr.WeaponType = (byte)HRDGameUtils.Settings.LastWeapon;
                    pr.ColorID = (byte)HRDGameUtils.Settings.LastColor;
                    _client.Send(PlayerRegister.Flag, pr);
                }
            }
        }

        public override void OnDisconnected() {
            // The manager calls this on every frame once 3 s pass without Connected, so the
            // OnDisconnect event repeats until the connection returns.
            base.OnDisconnected();
            Core.BroadcastEvent("OnDisconnect", this);
        }
}
