/*
 * Client side of the lobby connection. It reads the lobby address and the saved settings, connects
 * over one reliable sequenced channel, and bridges local Core events with lobby network messages.
 * Login, ChangeGameStatus, ChangeWeapon and ChangeColor events send PlayerRegister messages. Lobby
 * replies arrive as LobbyState, player buckets, broadcast events and a start-game message. A
 * successful login leads to a device info report. Start-game stores match data and settings, drops
 * the lobby connection and opens the loading screen. Connect counts down its reconnect timer by
 * Time.deltaTime, so it relies on being called every frame.
 */
using UnityEngine;
using UnityEngine.Networking;

public class HRDNetLobbyClient : iHRDNetHandler
{
    /// <summary>
    /// Settings component on the manager's GameObject holding the lobby address, port, reconnect
    /// delay and current status.
    /// </summary>
    HRDLobbyClientData clientData;
    NetworkClient _lobbyClient;
    protected HRDNetStatus _status;
    ulong id;
    float _reconnectTime;
    string _nickname = string.Empty;
    HRDGameStatus _userstatus = HRDGameStatus.Standby;
    /// <summary>
    /// Set by the first CompatibleVersion reply, so the warning shows only once and the next such
    /// reply logs the player in.
    /// </summary>
    bool responsedone = false;

    HRDWeaponType _weapon;
    HRDColorID _color;

    public override ulong ControlID
    {
        get { return id; }
    }

    public override HRDNetStatus Status
    {
        get { return _status; }
    }

    void ConnectToLobby()
    {
        _lobbyClient.Connect(clientData.LobbyIP, (int)clientData.LobbyPort);

        if(clientData.CurrentStatus == HRDGameStatus.NotConnected)
        {
            clientData.CurrentStatus = HRDGameStatus.Standby;
        }
    }

    public override void Initialize(HRDNetManager manager)
    {
        //low fps, reduce battery, overheat
        Application.targetFrameRate = 30;
        Manager = manager;
        clientData = Manager.GetComponent<HRDLobbyClientData>();

        //parse command line 
        string[] args = System.Environment.GetCommandLineArgs();
        // More than two arguments means at least one flag and value follow the executable path.
        // Both -lobbyip and -lobbyport must be present and the port must parse as Int16, so a port
        // above 32767 keeps the stored address and port.
        if (args != null && args.Length > 2)
        {
            string ip = Core.GetArgumentValue("-lobbyip", args);
            string port = Core.GetArgumentValue("-lobbyport", args);

            short portnumber;
            if (!string.IsNullOrEmpty(ip) && !string.IsNullOrEmpty(port) &&
                System.Int16.TryParse(port, out portnumber))
            {
                clientData.LobbyIP = ip;
                clientData.LobbyPort = portnumber;
            }
        }

        _lobbyClient = new NetworkClient();
        ConnectionConfig config = new ConnectionConfig();
        config.AddChannel(QosType.ReliableSequenced);
        // 20 is passed as the maximum connection count for this client's host.
        _lobbyClient.Configure(config, 20);
        _lobbyClient.RegisterHandler(HRDNetManager.NetCommand.LobbyState, OnLobbyState);
        _lobbyClient.RegisterHandler(HRDNetManager.NetCommand.BroadcastEvent, OnReceiveBroadcastEvent);
        _lobbyClient.RegisterHandler(HRDNetManager.NetCommand.BucketSync, OnReceiveBucket);
        _lobbyClient.RegisterHandler(HRDNetManager.NetCommand.StartGame, OnReceiveStartGame);

        Core.SubscribeEvent("Login", OnLogin);
        Core.SubscribeEvent("ChangeGameStatus", OnChangeGameStatus);

        Core.SubscribeEvent("ChangeWeapon", OnChangeWeapon);
        Core.SubscribeEvent("ChangeColor", OnChangeColor);

        HRDGameUtils.LoadSettings();
        // Weapon and color start from the saved settings, so the last choice carries over between
        // runs.
        _weapon = HRDGameUtils.Settings.LastWeapon;
        _color = HRDGameUtils.Settings.LastColor;

    }

    void OnReceiveStartGame(NetworkMessage netMsg)
    {
        StartGameData msg = netMsg.ReadMessage<StartGameData>();
        // The received match data becomes the shared game data, overlaid with the locally chosen
        // weapon, color and nickname, which are also written back to the saved settings.
        HRDGameUtils.Data = msg;
        HRDGameUtils.Data.Weapon = _weapon;
        HRDGameUtils.Data.ColorID = _color;

        HRDGameUtils.DataNetType = HRDNetType.Client;

        HRDGameUtils.Data.Nickname = _nickname;
        HRDGameUtils.Settings.LastMatchID = msg.MatchID;
        HRDGameUtils.Settings.LastWeapon = _weapon;
        HRDGameUtils.Settings.LastColor = _color;
        HRDGameUtils.Settings.Nickname = _nickname;
        HRDGameUtils.SaveSettings();

        _lobbyClient.Disconnect();

        HRDUILevelLoading.LevelToLoad = "Assets/scenes/level01.unity";
        SimpleSingleton<HRDUIManagers>.Instance.OpenReplace(HRDGameUI.LoadScreen, 1f);     
    }

    void OnReceiveBucket(NetworkMessage netMsg)
    {
        BucketSync sync = netMsg.ReadMessage<BucketSync>();
        Core.BroadcastEvent("UpdatePlayers", this, sync.Messages.ToArray());     
    }

    void OnReceiveBroadcastEvent(NetworkMessage netMsg)
    {
        EventBroadcastData msg = netMsg.ReadMessage<EventBroadcastData>();
        msg.ReadMessage(true, true);
    }

    public override void Uninitialize()
    {
        _lobbyClient.Disconnect();
        Core.UnsubscribeEvent("Login", OnLogin);
        Core.UnsubscribeEvent("ChangeGameStatus", OnChangeGameStatus);
        Core.UnsubscribeEvent("ChangeWeapon", OnChangeWeapon);
        Core.UnsubscribeEvent("ChangeColor", OnChangeColor);
    }

    void OnLobbyState(NetworkMessage netMsg)
    {
        LobbyState msg = netMsg.ReadMessage<LobbyState>();
        bool proceed = false;

        // Response arrives as a raw value cast to LobbyResponse. Values not listed fall through
        // without any event and without proceed.
        switch ((LobbyResponse)msg.Response)
        {
            case LobbyResponse.ValidLogin:
                HRDGameUtils.Settings.Nickname = _nickname;
                SimpleSingleton<HRDUIManagers>.Instance.OpenReplace(HRDGameUI.PickCharacter, 0.4f);
                Core.BroadcastEvent("ChangeGameStatus", this, HRDGameStatus.Standby);
                proceed = true;
                break;

            case LobbyResponse.CompatibleVersion:
                // The first CompatibleVersion reply only shows a warning. A second one, after the
                // player logs in again, is handled like ValidLogin.
                if (!responsedone)
                {
                    responsedone = true;
                    Core.BroadcastEvent("InvalidLogin", this, "Outdated but compatible version. You may Log-in to continue or get the lastest version first.");
                }
                else
                {
                    HRDGameUtils.Settings.Nickname = _nickname;
                    SimpleSingleton<HRDUIManagers>.Instance.OpenReplace(HRDGameUI.PickCharacter, 0.4f);
                    Core.BroadcastEvent("ChangeGameStatus", this, HRDGameStatus.Standby);
                    proceed = true;
                }
                break;

            case LobbyResponse.InvalidLoginNameUsed:
                Core.BroadcastEvent("InvalidLogin", this, "Name already used. Choose another.");
                break;

            case LobbyResponse.InvalidLogin:
                Core.BroadcastEvent("InvalidLogin", this, "Cannot Login.");
                break;

            case LobbyResponse.WrongVersion:
                Core.BroadcastEvent("InvalidLogin", this, "Outdated version. Please get the latest game build.");
                break;
        }



        // Device info is sent only after an accepted login, reporting the nickname with the device
        // model, OS and device type.
        if (proceed)
        {
            DeviceInfoCommand cmd = new DeviceInfoCommand();
            cmd.Nickname = _nickname;
            cmd.Model = SystemInfo.deviceModel;
            cmd.OS = SystemInfo.operatingSystem;
            cmd.Type = (byte)SystemInfo.deviceType;
            _lobbyClient.Send(HRDNetManager.NetCommand.DeviceInfoCommand, cmd);
        }
    }

    public override void SyncDeltaMap()
    {

    }

    public override void Connect()
    {
        if (!_lobbyClient.isConnected)
        {
            // A new attempt starts when the client is not already connecting or the reconnect
            // timer has run out; otherwise the timer counts down. With ReconnectTime 2, a
            // still-pending attempt is retried about 2 seconds later.
            if (_status != HRDNetStatus.Connecting ||
                _reconnectTime < 0)
            {
                _lobbyClient.Connect(clientData.LobbyIP, (int)clientData.LobbyPort);
                _status = HRDNetStatus.Connecting;
                _reconnectTime = clientData.ReconnectTime;

                if (_lobbyClient.isConnected && clientData.CurrentStatus == HRDGameStatus.NotConnected)
                {
                    clientData.CurrentStatus = HRDGameStatus.Standby;
                }

            }
            else
                _reconnectTime -= Time.deltaTime;
        }
    }

    public override void SendCompactMessage(HRDMessageBase msg)
    {
        _lobbyClient.Send(msg.GetFlag(), msg);
    }

    public override bool Ping()
    {
        // While disconnected, Ping drives reconnect attempts. It marks the status Connected only
        // once the client reports a live connection.
        if (!_lobbyClient.isConnected)
            Connect();
        else
            _status = HRDNetStatus.Connected;

        return _lobbyClient.isConnected;
    }

    void OnChangeWeapon(object sender, object[] args)
    {
        // args[0] must be a boxed HRDWeaponType, or the unboxing cast throws.
        _weapon = (HRDWeaponType)args[0];
        SendInfo();
    }

    void OnChangeColor(object sender, object[] args)
    {
        _color = (HRDColorID)args[0];
        SendInfo();
    }

    /// <summary>
    /// Each status, weapon or color change resends the whole player record with the current
    /// nickname.
    /// </summary>
    void SendInfo()
    {
        PlayerRegister cmd = new PlayerRegister();
        cmd.Nickname = _nickname;
        cmd.Status = (byte)_userstatus;
        cmd.WeaponType = (byte)_weapon;
        cmd.ColorID = (byte)_color;
        _lobbyClient.Send(HRDNetManager.NetCommand.PlayerRegister, cmd);
    }

    void OnChangeGameStatus(object sender, object[] args)
    {
        _userstatus = (HRDGameStatus)args[0];
        SendInfo();
    }

    void OnLogin(object sender, object[] args)
    {
        // args[0] is the nickname and args[1] a bool for rejoining the last match. The nickname is
        // kept for later SendInfo calls and for the start-game data.
        string nickname = args[0] as string;
        PlayerRegister cmd = new PlayerRegister();

        _nickname = cmd.Nickname = nickname;
        cmd.Status = (byte)HRDGameStatus.Standby;
        cmd.LastMatchID = HRDGameUtils.Settings.LastMatchID;
        cmd.WeaponType = (byte)HRDGameUtils.Settings.LastWeapon;
        cmd.Version = 328;
        cmd.NewLogin = true;
        cmd.RejoinMatch = (bool)args[1];

        _lobbyClient.Send(HRDNetManager.NetCommand.PlayerRegister, cmd);
    }

    public override string Name
    {
        get { return _nickname; }
    }
}
