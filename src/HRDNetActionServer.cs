/*
 * Keeps a game-server process registered with the lobby and reports its state. Awake reads
 * optional command-line overrides and builds a NetworkClient with one reliable sequenced channel.
 * It then starts a coroutine that reconnects when needed and sends a GameServerPing every PingTime
 * real-time seconds. A StartGame message from the lobby stores the match data, sets Status to
 * InGame and loads the level scene. A "ChangeGameState" event to any state other than Ingame sets
 * Status to GameOver, and the next ping reports that change to the lobby.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System;

public class HRDNetActionServer : Singleton<HRDNetActionServer>
{
    public HRDGameStatus Status;

    private NetworkClient _actClient;
    
    [Header("Lobby Server")]
    public string LobbyIP = "127.0.0.1";
    public short LobbyPort = 8080;

    [Header("Action Server")]
    public string IP = "127.0.0.1";
    public short Port = 8081;

    public float PingTime = 1f;

    private Coroutine mainco;

    DateTime started = DateTime.MinValue;

    void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(gameObject);

        //arguments are passed directly on startup with editor (:
        string[] args = System.Environment.GetCommandLineArgs();
        // Overrides are read only when there are more than two command-line arguments.
        if (args != null && args.Length > 2)
        {
            string ip = Core.GetArgumentValue("-ip", args);
            short portNumber;
            string port = Core.GetArgumentValue("-port", args);
            // An -ip value takes effect only together with a -port value that parses as a short;
            // "-ip" given alone leaves both IP and Port at their Inspector values.
            if(!string.IsNullOrEmpty(port) && short.TryParse(port, out portNumber))
            {
                IP = string.IsNullOrEmpty(ip) ? IP : ip;
                Port = portNumber;
            }

            ip = Core.GetArgumentValue("-lobbyip", args);
            port = Core.GetArgumentValue("-lobbyport", args);
            if (!string.IsNullOrEmpty(port) && short.TryParse(port, out portNumber))
            {
                LobbyIP = string.IsNullOrEmpty(ip) ? LobbyIP : ip;
                LobbyPort = portNumber;
            }
        }
        _actClient = new NetworkClient();
        ConnectionConfig cfg = new ConnectionConfig();
        cfg.AddChannel(QosType.ReliableSequenced);
        // The client is limited to 20 connections in its config.
        _actClient.Configure(cfg, 20);
        _actClient.RegisterHandler(HRDNetManager.NetCommand.StartGame, OnReceiveStartGame);
        // BucketSync and BroadcastEvent messages get an empty handler, so they are read and
        // dropped here.
        _actClient.RegisterHandler(HRDNetManager.NetCommand.BucketSync, GoesNoWhere);
        _actClient.RegisterHandler(HRDNetManager.NetCommand.BroadcastEvent, GoesNoWhere);

        mainco = StartCoroutine(PingLobby());

        Core.SubscribeEvent("ChangeGameState", ChangeGameState);
    }

    private void ChangeGameState(object sender, params object[] args)
    {
        // The first event argument must be an HRDGameState, because the cast throws otherwise.
        if ((HRDGameState)args[0] != HRDGameState.Ingame)
        {
            Status = HRDGameStatus.GameOver;
        }
    }

    private void OnReceiveStartGame(NetworkMessage netMsg)
    {
        StartGameData netData = netMsg.ReadMessage<StartGameData>();

        Status = HRDGameStatus.InGame;

        HRDGameUtils.Data = netData;
        HRDGameUtils.DataNetType = HRDNetType.Server;
        // The start time goes into every later ping as ticks. Before any match it stays
        // DateTime.MinValue, which is 0 ticks.
        started = DateTime.Now;
        UnityEngine.SceneManagement.SceneManager.LoadScene("Assets/scenes/level01.unity");
    }

    private void OnDestroy()
    {
        Core.UnsubscribeEvent("ChangeGameState", ChangeGameState);
    }

    private void GoesNoWhere(NetworkMessage netMsg)
    {
    }

    private void TryConnect()
    {
        if (!_actClient.isConnected)
        {
            try
            {
                _actClient.Connect(LobbyIP, LobbyPort);
                // The status moves from NotConnected to Standby as soon as Connect returns without
                // throwing, not when the connection is confirmed; later statuses are left alone.
                if (Status == HRDGameStatus.NotConnected)
                    Status = HRDGameStatus.Standby;
            }
            catch (Exception)
            {
            }
        }
    }

    private System.Collections.IEnumerator PingLobby()
    {
        while (true)
        {
            // Each loop first tries a connect, which does nothing while the client is already
            // connected.
            TryConnect();

            GameServerPing data = new GameServerPing();
            data.Status = (byte)Status;
            data.IP = IP;
            data.Port = Port;
            data.DateTimeGameStarted = started.Ticks;
            HRDNetManager manager = Singleton<HRDNetManager>.Instance;
            // Player counts are filled in only when the manager's current handler is an
            // iHRDNetServerBase; otherwise both stay at their defaults.
            iHRDNetServerBase match = manager != null ? manager.Handler as iHRDNetServerBase : null;
            if (match != null)
            {
                // Timed-out connections are subtracted from the total, so 5 connections with 2
                // timeouts report 3 connected and 2 disconnected, each cast to a byte.
                data.ConnectedPlayers = (byte)(match.NumberOfConnections - match.NumberOfTimeouts);
                data.DisconnectedPlayers = (byte)match.NumberOfTimeouts;
            }
            // The ping is sent on every loop, whether or not the connect attempt above succeeded.
            _actClient.Send(HRDNetManager.NetCommand.GameServerStatus, data);

            // WaitForSecondsRealtime ignores Time.timeScale, so pings keep their pace while the
            // game is paused or slowed.
            yield return new WaitForSecondsRealtime(PingTime);
        }
    }

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
