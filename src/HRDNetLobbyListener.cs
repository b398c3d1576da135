/*
 * Lobby connection that registers this process as a listener and forwards server list updates.
 * Initialize builds the client with one reliable sequenced channel and a BucketSync handler. Ping
 * and Connect retry the connection with at least a second between attempts. Update sends a single
 * RegisterListener message, and each BucketSync is rebroadcast as the UpdateServers event.
 */
using UnityEngine;
using UnityEngine.Networking;

public class HRDNetLobbyListener : iHRDNetHandler
{
    NetworkClient _lobbyClient;
    float _reconnectTime;
    protected HRDNetStatus _status;
    bool registered = false;

    public HRDNetLobbyListener()
    {
    }

    public override ulong ControlID
    {
        get { return 0; }
    }

    public override string Name
    {
        get { return "LobbyListener"; }
    }

    public override HRDNetStatus Status
    {
        get { return _status; }
    }

    public override void Connect()
    {
        if (!_lobbyClient.isConnected)
        {
            if (_status != HRDNetStatus.Connecting ||
                _reconnectTime < 0)
            {
                _lobbyClient.Connect(Manager.IP, Manager.Port);
                _status = HRDNetStatus.Connecting;
                // The timer is reset after each attempt and then counted down by frame time while
                // the status stays Connecting.
                _reconnectTime = 1f;
            }
            else
                _reconnectTime -= Time.deltaTime;
        }
    }

    public override void Initialize(HRDNetManager manager)
    {
        Manager = manager;
        _lobbyClient = new NetworkClient();
        ConnectionConfig config = new ConnectionConfig();
        config.AddChannel(QosType.ReliableSequenced);
        _lobbyClient.Configure(config, 20);
        _lobbyClient.RegisterHandler(HRDNetManager.NetCommand.BucketSync, OnReceiveBucket);
    }

    void OnReceiveBucket(NetworkMessage netMsg)
    {
        BucketSync sync = netMsg.ReadMessage<BucketSync>();
        Core.BroadcastEvent("UpdateServers", this, sync.Messages.ToArray());
    }

    public override bool Ping()
    {
        if (!_lobbyClient.isConnected)
            Connect();

        // Status moves to Connected only when the client reports a live connection. Otherwise it
        // stays as Connect left it.
        bool connected = _lobbyClient.isConnected;
        if (connected)
        {
            _status = HRDNetStatus.Connected;
        }

        return connected;
    }

    public override void SyncDeltaMap()
    {
    }

    public override void Uninitialize()
    {
        _lobbyClient.Disconnect();
        // With the client cleared, Initialize must run again before any later Connect, Ping or
        // Update.
        _lobbyClient = null;
    }

    public override void Update()
    {
        // registered is set before sending and never reset, so each instance sends
        // RegisterListener only once, on its first Update.
        if (!registered)
        {
            RegisterListener cmd = new RegisterListener();
            registered = true;
            _lobbyClient.Send(HRDNetManager.NetCommand.RegisterListener, cmd);
        }
    }
}
