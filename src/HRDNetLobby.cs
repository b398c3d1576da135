/*
 * Runs the lobby on a NetworkServerSimple. It tracks game servers by the status pings they send,
 * tracks players by nickname from their registrations, and relays broadcast events flagged
 * ServerSync. Registration checks the client version, accepts or refuses the nickname, then counts
 * Ready players to start or cancel a countdown broadcast. Update pumps the server, marks dropped
 * game servers NotConnected and drops dead players. When the countdown expires, it sends StartGame
 * with a fresh MatchID to ready players and to one free standby server. A coroutine regularly
 * pushes player registrations to everyone and game-server statuses to registered listeners, and
 * -logstatspath turns on file logging.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System.Collections.Generic;
using System;
using System.Linq;
using System.IO;

/// <summary>
/// One known game server: the address and port it advertises, its last reported status, the lobby
/// connection its pings arrive on, and the MatchID assigned when the lobby last started a match on
/// it.
/// </summary>
[Serializable]
public class HRDNetConnectionNode
{
    public string IP;
    public short Port;
    public HRDGameStatus Status;
    public NetworkConnection Connection;
    public Guid MatchID;
}

public class HRDNetLobby : iHRDNetServerBase
{
    public const int ServerNodeChannelID = 3;

    /// <summary>
    /// True while a start countdown is running. Registration sets it when enough players are Ready,
    /// and it is cleared when a match is launched or the Ready count falls short.
    /// </summary>
    private bool gameStarting = false;
    /// <summary>
    /// A single Ready player is enough to start the countdown.
    /// </summary>
    private const int NbPlayersToStart = 1;
    /// <summary>
    /// The full countdown length in seconds, used whenever a countdown starts or restarts.
    /// </summary>
    private const float DelayGameStart = 10f;
    private string logstatspath;

    /// <summary>
    /// Keyed by "remote address:advertised port", the same key used by _gameServerStatus.
    /// </summary>
    public Dictionary<string, HRDNetConnectionNode> _gameServers = new Dictionary<string, HRDNetConnectionNode>();
    public Dictionary<string, NetworkConnection> _connectedPlayers = new Dictionary<string, NetworkConnection>();
    public Dictionary<string, PlayerRegister> _playerStats = new Dictionary<string, PlayerRegister>();
    /// <summary>
    /// Holds the time a player's connection was first seen with an error; Update removes that
    /// player once more than 10 seconds have passed.
    /// </summary>
    public Dictionary<string, DateTime> _timeoutplayers = new Dictionary<string, DateTime>();
    /// <summary>
    /// The last ping per game server. Its Status byte is overwritten from the matching node before
    /// being sent to listeners.
    /// </summary>
    private Dictionary<string, GameServerPing> _gameServerStatus = new Dictionary<string, GameServerPing>();
    /// <summary>
    /// Keyed by connection id as text, so a connection registering twice keeps one entry.
    /// </summary>
    public Dictionary<string, NetworkConnection> _connectedListeners = new Dictionary<string, NetworkConnection>();

    

    public HRDNetLobby()
        : base()
    {
        _server = new NetworkServerSimple();
    }

    /// <summary>
    /// Seconds left in the countdown; the 5-second default is replaced by DelayGameStart whenever a
    /// countdown begins.
    /// </summary>
    private float countDownTime = 5f;

    public override void Initialize(HRDNetManager manager)
    {
        Manager = manager;

        //arguments are passed directly in the arguments on startup (:
        string[] args = System.Environment.GetCommandLineArgs();
        // The port override needs more than two command-line arguments and a value that parses as
        // a short.
        if (args != null && args.Length > 2)
        {
            string port = Core.GetArgumentValue("-port", args);
            short portNumber;
            if (!string.IsNullOrEmpty(port) && short.TryParse(port, out portNumber))
            {
                Manager.Port = portNumber;
            }
        }

        ConnectionConfig cfg = new ConnectionConfig();
        cfg.AddChannel(QosType.ReliableSequenced);
        // The server accepts at most 50 connections.
        _server.Configure(cfg, 50);
        _server.RegisterHandler(HRDNetManager.NetCommand.Connect, OnConnect);
        _server.RegisterHandler(HRDNetManager.NetCommand.GameServerStatus, OnGameServerPing);
        _server.RegisterHandler(HRDNetManager.NetCommand.PlayerRegister, OnPlayerRegistration);
        _server.RegisterHandler(HRDNetManager.NetCommand.BroadcastEvent, OnReceiveBroadcastEvent);
        _server.RegisterHandler(HRDNetManager.NetCommand.RegisterListener, OnRegisterListener);
        _server.RegisterHandler(HRDNetManager.NetCommand.DeviceInfoCommand, OnDeviceInfoCommand);

        // SyncCall loops for as long as the Manager object runs it, pausing MainSyncRefreshTime
        // seconds per cycle.
        Manager.StartCoroutine(SyncCall(Manager.MainSyncRefreshTime));

        //Stat logging
        logstatspath = Core.GetArgumentValue("-logstatspath", args);
        Core.GeoServiceURL = Core.GetArgumentValue("-geoip", args);
        if (!string.IsNullOrEmpty(logstatspath))
        {
            // A path that isn't an existing directory is taken as relative to persistentDataPath
            // and created if missing. A creation failure is swallowed, so LogMessage's directory
            // check then writes nothing.
            if (!Directory.Exists(logstatspath))
            {
                logstatspath = Application.persistentDataPath + "/" + logstatspath;

                if (!Directory.Exists(logstatspath))
                {
                    try
                    {
                        Directory.CreateDirectory(logstatspath);
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            // Every Unity log message, with its stack trace, goes to the log file; Uninitialize
            // removes this hook.
            Application.logMessageReceived += HandleLog;
        }

        LogMessage("Lobby started", LogType.Log);
    }

    string lastmessage = string.Empty;

    private void LogMessage(string logString, LogType type)
    {
        // A message identical to the previous one is skipped. lastmessage is updated only after
        // the file opens.
        if (!string.IsNullOrEmpty(logstatspath) && lastmessage != logString && Directory.Exists(logstatspath))
        {
            // One file per clock hour, named with the 12-hour hour and the AM/PM designator, so 3
            // PM and 3 AM share a day prefix but differ by designator.
            string filepath = logstatspath + "/" + string.Format("lobby_{0:yyyy-MM-dd_hh-tt}.log", DateTime.Now);

            StreamWriter w = null;
            try
            {
                w = System.IO.File.AppendText(filepath);
                lastmessage = logString;
                // Placeholders are reordered so each line reads "time: (type) message".
                string line = string.Format("{0}: ({2}) {1}", DateTime.Now, logString, type);
                w.WriteLine(line);
            }
            finally
            {
                if (w != null)
                    w.Close();
            }
        }
    }

    private void HandleLog(string logString, string stackTrace, LogType type)
    {
        LogMessage(logString + "\n" + stackTrace, type);
    }

    private void OnRegisterListener(NetworkMessage netMsg)
    {
        string playerName = netMsg.conn.connectionId.ToString();
        _connectedListeners[playerName] = netMsg.conn;
    }

    public override void SendCompactMessage(HRDMessageBase msg)
    {
        SendToAll(msg.GetFlag(), msg);
    }

    private void OnReceiveBroadcastEvent(NetworkMessage netMsg)
    {
        EventBroadcastData msg = netMsg.ReadMessage<EventBroadcastData>();
        msg.ReadMessage(true, true);

        //checking for events coming from master (other player)
        if ((msg.Context & (byte)SyncContext.ServerSync) != 0)
        {
            SendToAll(msg.GetFlag(), msg);
        }
    }

    private void OnReceiveChat(object sender, params object[] args)
    {
        string arguments = string.Empty;
        // Each argument is cast to string and followed by ";", so ("a","b") gives "a;b;".
        foreach (string s in args)
        {
            arguments += s + ";";
        }

        EventBroadcastData msg = new EventBroadcastData() { EventName = "SendChat", Arguments = arguments, Context = (byte)(SyncContext.ServerSync | SyncContext.ClientSync), ID = 0, OwnerID = 0 };
        SendToAll(HRDNetManager.NetCommand.BroadcastEvent, msg);
    }

    private void LogPlayerRegistration(PlayerRegister pr, string ip, LobbyResponse response, string context)
    {
        // The geo lookup runs as a coroutine for new logins only, so its log line is written
        // later, when the callback fires, and can follow the registration line.
        if (pr.NewLogin)
        {
            Manager.StartCoroutine(Core.GetGeoData(ip, delegate(GeoData data) {
                LogMessage(string.Format("IP:{0} Country:{1} Region:{2} Timezone:{3}", ip, data.country_name, data.region_name, data.time_zone), LogType.Log);
            }));
        }

        string format = string.Format("PlayerRegister IP:{0} Nick:{1} Version:{2} New:{3} Rejoin:{4} Response:{5} Context:{6}", ip, pr.Nickname, pr.Version, pr.NewLogin, pr.RejoinMatch, response, context);
        LogMessage(format, LogType.Log);
    }

    private void OnDeviceInfoCommand(NetworkMessage netMsg)
    {
        DeviceInfoCommand device = netMsg.ReadMessage<DeviceInfoCommand>();
        string format = string.Format("Nick:{0} Device:{1} Model:{2} OS:{3}", device.Nickname, (DeviceType)device.Type, device.Model, device.OS);
        LogMessage(format, LogType.Log);
    }

    private void OnPlayerRegistration(NetworkMessage netMsg)
    {
        LobbyResponse response = LobbyResponse.None;
        PlayerRegister pr = null;

        try
        {
            pr = netMsg.ReadMessage<PlayerRegister>();
            // Version rules: exactly 328 leaves the response None. Any other value of 325 or more,
            // including values above 328, gives CompatibleVersion. Below 325, or a message that
            // can't be read, gives WrongVersion.
            if (pr.Version != 328)
            {
                if (pr.Version >= 325)
                    response = LobbyResponse.CompatibleVersion;
                else
                    response = LobbyResponse.WrongVersion;
            }
        }
        catch (Exception)
        {
            response = LobbyResponse.WrongVersion;
        }
        
        // A rejected client gets a LobbyState reply and nothing about it is stored.
        if (response == LobbyResponse.WrongVersion)
        {
            LobbyState state = new LobbyState();
            state.Response = (byte)response;
            netMsg.conn.Send(HRDNetManager.NetCommand.LobbyState, state);

            if (pr != null)
                LogPlayerRegistration(pr, netMsg.conn.address, response, "rejected");
        }
        else
        {
            //registering player that just joined the lobby
            if (pr.NewLogin)
            {
                NetworkConnection existingConn;
                // A rejoin that finds an InGame server with the client's LastMatchID sends the
                // client straight there. It returns without storing the player or touching the
                // countdown. If no such server exists, it falls through to a normal login.
                if (pr.RejoinMatch)
                {
                    HRDNetConnectionNode node = FindCurrentMatch(pr.LastMatchID);
                    if (node != null)
                    {
                        StartGameData sgd = new StartGameData();
                        sgd.IP = node.IP;
                        sgd.Port = node.Port;
                        sgd.DifficultyLevel = 0;
                        sgd.MatchID = pr.LastMatchID;
                        netMsg.conn.Send(HRDNetManager.NetCommand.StartGame, sgd);

                        LogPlayerRegistration(pr, netMsg.conn.address, response, string.Format("rejoin server:{0}:{1} - Difficulty:{2}", node.IP, node.Port, sgd.DifficultyLevel));
                        return;
                    }
                }

                // A free nickname is accepted. A taken one is accepted only when the request comes
                // from the same address as the stored connection, or when that connection is gone
                // or in error; the new connection then replaces it.
                if (_connectedPlayers.TryGetValue(pr.Nickname, out existingConn))
                {
                    //its not a new connection, probably a reconnection trying. We need first to check if its valid
                    if (existingConn.address == netMsg.conn.address || !existingConn.isConnected || existingConn.lastError != NetworkError.Ok)
                    {
                        response = LobbyResponse.ValidLogin;
                    }
                }
                else
                {
                    response = LobbyResponse.ValidLogin;
                }

                if (response == LobbyResponse.ValidLogin)
                {
                    _connectedPlayers[pr.Nickname] = netMsg.conn;
                    _playerStats[pr.Nickname] = pr;
                    // Restores CompatibleVersion, which the ValidLogin assignment above overwrote.
                    if (pr.Version != 328)
                        response = LobbyResponse.CompatibleVersion;
                }
                else
                {
                    // A refused login leaves the existing entry for that nickname untouched.
                    if (_connectedPlayers.ContainsKey(pr.Nickname))
                        response = LobbyResponse.InvalidLoginNameUsed;
                    else
                        response = LobbyResponse.InvalidLogin;
                }

                // The reply is sent only to clients reporting Standby. The method still goes on to
                // the rename check and the countdown for every login.
                if(pr.Status == (byte)HRDGameStatus.Standby)
                {
                    LobbyState state = new LobbyState();
                    state.Response = (byte)response;
                    netMsg.conn.Send(HRDNetManager.NetCommand.LobbyState, state);
                }
            }
            else
            {
                // Registrations that aren't new logins are status updates, such as a player
                // turning Ready. They are stored with no nickname check.
                _connectedPlayers[pr.Nickname] = netMsg.conn;
                _playerStats[pr.Nickname] = pr;
            }

            string previousNickname = string.Empty;
            // If this connection is stored under a different nickname, that old entry is treated
            // as a rename and removed from all three tables; with several matches only the last
            // one is removed.
            foreach (string name in _connectedPlayers.Keys)
            {
                if (name != pr.Nickname && netMsg.conn == _connectedPlayers[name])
                {
                    previousNickname = name;
                    LogMessage(string.Format("Reconnecting player:{0} with new nickname:{1}", previousNickname, pr.Nickname), LogType.Log);
                }
            }
            _connectedPlayers.Remove(previousNickname);
            _playerStats.Remove(previousNickname);
            _timeoutplayers.Remove(previousNickname);

            // Counts players whose connection is up, error-free and whose last registration says
            // Ready.
            int validConnections = 0;
            foreach (string nick in _connectedPlayers.Keys)
            {
                NetworkConnection conn = _connectedPlayers[nick];
                if (conn.isConnected && conn.lastError == NetworkError.Ok && _playerStats[nick].Status == (byte)HRDGameStatus.Ready)
                {
                    validConnections++;
                }
            }

            // A new countdown starts at DelayGameStart. Registrations during a running countdown
            // rebroadcast the time left, such as "true;6.5", without resetting it. Falling below
            // the threshold broadcasts "false".
            if (validConnections >= NbPlayersToStart)
            {
                if (!gameStarting)
                {
                    countDownTime = DelayGameStart;
                }
                string args = "true;" + countDownTime;
                Manager.BroadcastEvent("GameStartCountdown", args);

                gameStarting = true;
            }
            else
            {
                Manager.BroadcastEvent("GameStartCountdown", "false");
                gameStarting = false;
            }

            LogPlayerRegistration(pr, netMsg.conn.address, response, "normal login");
        }
    }

    public override string Name
    {
        get { return "LOBBYSERVER"; }
    }

    private void LogActionServer(GameServerPing gsp, string context)
    {
        string format = string.Format("ActionServer:{0}:{1} Status:{2} Context:{3}", gsp.IP, gsp.Port, (HRDGameStatus)gsp.Status, context);
        LogMessage(format, LogType.Log);
    }

    private void OnGameServerPing(NetworkMessage netMsg)
    {
        GameServerPing gameStatus = netMsg.ReadMessage<GameServerPing>();
        // The advertised port is part of the key, so several servers on one host stay separate
        // entries.
        string key = netMsg.conn.address.ToString() + ":" + gameStatus.Port.ToString();
        
        HRDNetConnectionNode conn = null;
        if(!_gameServers.TryGetValue(key, out conn))
        {
            _gameServers[key] = conn = new HRDNetConnectionNode();
            LogActionServer(gameStatus, "new server");
        }
        else
        {
            // Only a new server, a new connection or a status change is logged; steady pings log
            // nothing.
            if (conn.Connection != netMsg.conn)
            {
                LogActionServer(gameStatus, "reconnected server");
            }
            else if (conn.Status != (HRDGameStatus)gameStatus.Status)
            {
                LogActionServer(gameStatus, "change status MatchID:" + conn.MatchID);
            }
        }
        // The node always takes the latest connection and ping values, including a NotConnected
        // mark that Update had set.
        conn.Connection = netMsg.conn;
        conn.Status = (HRDGameStatus)gameStatus.Status;
        conn.IP = gameStatus.IP;
        conn.Port = gameStatus.Port;

        _gameServerStatus[key] = gameStatus;
    }

    private void OnConnect(NetworkMessage netMsg)
    {
    }

    public override void SyncDeltaMap()
    {
        // Every stored registration is sent to all connections on each cycle.
        var deltaPlayers = _playerStats.Values.ToArray();

        if (deltaPlayers.Length > 0)
        {
            BucketSync msg = new BucketSync();
            msg.Messages.AddRange(deltaPlayers);

            SendToAll(HRDNetManager.NetCommand.BucketSync, msg);
        }

        if (_connectedListeners.Count > 0 && _gameServerStatus.Count > 0)
        {
            // Copying node status into the stored pings lets NotConnected marks made in Update
            // reach listeners.
            foreach (var key in _gameServerStatus.Keys)
            {
                _gameServerStatus[key].Status = (byte)_gameServers[key].Status;
            }
            BucketSync msg = new BucketSync();
            msg.Messages.AddRange(_gameServerStatus.Values.ToArray());

            List<string> _hasissues = new List<string>();
            // Listeners that are down or in error are collected and removed after the loop, since
            // the dictionary can't change while it is enumerated.
            foreach (var key in _connectedListeners.Keys)
            {
                var conn = _connectedListeners[key];
                if (conn.isConnected && conn.lastError == NetworkError.Ok)
                {
                    conn.Send(HRDNetManager.NetCommand.BucketSync, msg);
                }
                else
                {
                    _hasissues.Add(key);
                }
            }

            if(_hasissues.Count > 0)
            {
                lock(_connectedListeners)
                {
                    foreach (var key in _hasissues)
                    {
                        _connectedListeners.Remove(key);
                    }
                }
            }
        }
    }

    private IEnumerator SyncCall(float syncgrain)
    {
        while (true)
        {
            // While active, it refreshes, waits one grain and then syncs. Exceptions from the sync
            // are swallowed so the loop keeps running.
            if (IsServerActive)
            {
                RefreshDeltaMap();
                yield return new WaitForSeconds(syncgrain);
                try
                {
                    SyncDeltaMap();
                }
                catch (Exception)
                {
                }
            }
            else
            {
                yield return new WaitForSeconds(syncgrain);
            }
        }
    }

    /// <summary>
    /// Returns the first Standby server with a healthy connection, in dictionary order, or null
    /// when none qualifies.
    /// </summary>
    private HRDNetConnectionNode GetFreeServer()
    {
        foreach (var gs in _gameServers.Values)
        {
            if (gs.Status == HRDGameStatus.Standby && gs.Connection.lastError == NetworkError.Ok && gs.Connection.isConnected)
            {
                return gs;
            }
        }
        return null;
    }

    /// <summary>
    /// Matches only servers still InGame whose last assigned MatchID equals id.
    /// </summary>
    private HRDNetConnectionNode FindCurrentMatch(Guid id)
    {
        foreach (var gs in _gameServers.Values)
        {
            if (gs.Status == HRDGameStatus.InGame && gs.MatchID == id)
            {
                return gs;
            }
        }
        return null;
    }

    public override void Update()
    {
        _server.Update();

        // A dropped server is marked NotConnected until its next ping overwrites the status.
        foreach (var gs in _gameServers.Values)
        {
            if (!gs.Connection.isConnected || gs.Connection.lastError != NetworkError.Ok)
            {
                gs.Status = HRDGameStatus.NotConnected;
            }
        }

        List<string> _hasissues = new List<string>();
        // A disconnected player is removed this frame. A connected player with an error is marked
        // NotConnected, timestamped on first sight, and removed once more than 10 seconds have
        // passed.
        foreach (var nick in _connectedPlayers.Keys)
        {
            NetworkConnection conn = _connectedPlayers[nick];
            if (conn.isConnected)
            {
                if (conn.lastError != NetworkError.Ok)
                {
                    _playerStats[nick].Status = (byte)HRDGameStatus.NotConnected;

                    if (_timeoutplayers.ContainsKey(nick))
                    {
                        if ((DateTime.Now - _timeoutplayers[nick]).TotalSeconds > 10)
                        {
                            _hasissues.Add(nick);
                        }
                    }
                    else
                        _timeoutplayers[nick] = DateTime.Now;
                }
            }
            else
            {
                _hasissues.Add(nick);
            }
        }

        if (gameStarting)
        {
            // The countdown runs down by frame time, so it advances only as often as Update is
            // called.
            countDownTime -= Time.deltaTime;
            //Token to start the game
            if (countDownTime < 0)
            {
                // With no free server, the countdown restarts at the full delay and is
                // rebroadcast, so the start is retried each period.
                HRDNetConnectionNode node = GetFreeServer();
                if (node != null)
                {
                    StartGameData sgd = new StartGameData();
                    sgd.IP = node.IP;
                    sgd.Port = node.Port;
                    sgd.DifficultyLevel = 0;
                    // The MatchID is kept on the node so FindCurrentMatch can route rejoining
                    // players back to this server.
                    node.MatchID = sgd.MatchID = Guid.NewGuid();

                    foreach (var nick in _connectedPlayers.Keys)
                    {
                        NetworkConnection conn = _connectedPlayers[nick];
                        PlayerRegister pr = _playerStats[nick];
                        if (conn.isConnected && conn.lastError == NetworkError.Ok)
                        {
                            if (pr.Status == (byte)HRDGameStatus.Ready)
                            {
                                // Players whose StartGame send succeeds are queued for removal,
                                // which takes them out of the lobby tables once they are sent to
                                // the match.
                                if (conn.Send(HRDNetManager.NetCommand.StartGame, sgd))
                                {
                                    _hasissues.Add(nick);
                                    // {3} is the MatchID and {2} the difficulty, even though the
                                    // text lists them in the other order.
                                    LogPlayerRegistration(pr, conn.address, LobbyResponse.None, string.Format("startmatch server:{0}:{1} - MatchID:{3} Difficulty:{2}", node.IP, node.Port, sgd.DifficultyLevel, sgd.MatchID));
                                }
                            }
                        }
                    }

                    // The server gets the same StartGame data, which HRDNetActionServer handles by
                    // switching to InGame and loading the level.
                    node.Connection.Send(HRDNetManager.NetCommand.StartGame, sgd);
                    gameStarting = false;
                    Manager.BroadcastEvent("GameStartCountdown", "false");
                }
                else
                {
                    countDownTime = DelayGameStart;

                    string args = "true;" + countDownTime;
                    Manager.BroadcastEvent("GameStartCountdown", args);
                }
            }
        }

        //Clean bad stuff
        foreach (var id in _hasissues)
        {
            // Removal waits until after the loops because changing the dictionaries while
            // enumerating their keys would throw.
            _connectedPlayers.Remove(id);
            _playerStats.Remove(id);
            _timeoutplayers.Remove(id);
        }
    }

    protected override void PlayerTimeout(ulong playerID)
    {
    }

    public override void Uninitialize()
    {
        _server.DisconnectAllConnections();
        _server.ClearHandlers();
        _server.Stop();
        // Undoes the log hook added in Initialize; removing a handler that was never added has no
        // effect.
        Application.logMessageReceived -= HandleLog;
    }
}
