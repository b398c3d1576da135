using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The game client's front end (J24, J02, J25, J04) through its host scene, the lobby played by a
/// stand-in server on loopback that speaks the lobby protocol with the project's message classes.
/// </summary>
public class Client
{
    /// <summary>
    /// The stand-in lobby: answers a login with Answer and, as the lobby does, keeps each player's
    /// last register and sends them all as a bucket.
    /// </summary>
    class Lobby
    {
        public readonly NetworkServerSimple Server = new NetworkServerSimple();
        public readonly List<PlayerRegister> Registers = new List<PlayerRegister>();
        public readonly List<DeviceInfoCommand> Devices = new List<DeviceInfoCommand>();
        /// <summary>
        /// Keyed by nickname, so a repeated register replaces the earlier one. The bucket is built
        /// from these values, so it holds one entry per player, while Registers keeps every
        /// register in arrival order.
        /// </summary>
        public readonly Dictionary<string, PlayerRegister> Players = new Dictionary<string, PlayerRegister>();
        /// <summary>
        /// The reply to the next login register. Tests change it between logins to drive each
        /// refusal and warning path.
        /// </summary>
        public LobbyResponse Answer = LobbyResponse.ValidLogin;
        /// <summary>
        /// Set by the Connect handler. Start waits for it because OnRegister, SendBucket and
        /// SendEvent all send on it and would throw on null.
        /// </summary>
        public NetworkConnection Conn;
        /// <summary>
        /// Set once the client's connection to the lobby closes; the match-start test waits for it.
        /// </summary>
        public bool Dropped;

        public Lobby(int port)
        {
            Server.RegisterHandler(MsgType.Connect, m => Conn = m.conn);
            Server.RegisterHandler(MsgType.Disconnect, m => Dropped = true);
            Server.RegisterHandler(PlayerRegister.Flag, OnRegister);
            Server.RegisterHandler(DeviceInfoCommand.Flag, m => Devices.Add(m.ReadMessage<DeviceInfoCommand>()));
            Server.Listen(port);
        }

        void OnRegister(NetworkMessage m)
        {
            var pr = m.ReadMessage<PlayerRegister>();
            Registers.Add(pr);
            // A login register only gets the LobbyState reply and never enters Players. Later
            // registers, which carry the choices and the join state, update the player's entry and
            // rebroadcast the whole bucket.
            if (pr.NewLogin)
            {
                Conn.Send(LobbyState.Flag, new LobbyState { Response = (byte)Answer });
                return;
            }
            Players[pr.Nickname] = pr;
            SendBucket();
        }

        public void SendBucket()
        {
            var bucket = new BucketSync();
            bucket.Messages.AddRange(Players.Values);
            Conn.Send(BucketSync.Flag, bucket);
        }

        public void SendEvent(string name, string args)
        {
            Conn.Send(EventBroadcastData.Flag, new EventBroadcastData { EventName = name, Arguments = args, Context = 6 });
        }

        public void Until(Func<bool> condition)
        {
            // Server.Update is what hands queued messages to the handlers above, so the condition
            // is checked only after each poll.
            World.StepUntil(() => { Server.Update(); return condition(); });
        }
    }

    /// <summary>Saves the settings the client will read, starts the client and its stand-in lobby, and waits for the login screen.</summary>
    static Lobby Start(HRDGameSettings saved)
    {
        // The settings are saved before the client starts; J24 checks that the nickname comes back
        // from this save.
        HRDGameUtils.Data = null;
        HRDGameUtils.Settings = saved;
        HRDGameUtils.SaveSettings();
        int port = World.FreePort();
        World.Start("client", "-lobbyip", "127.0.0.1", "-lobbyport", port.ToString());
        // The lobby is created after World.Start, because the world's reset would otherwise stop
        // its server.
        var lobby = new Lobby(port);
        lobby.Until(() => lobby.Conn != null && Find<HRDLoginPanel>() != null);
        // One more frame runs after the panel appears, before the tests read or click it.
        World.Step();
        return lobby;
    }

    static T Find<T>() where T : Object
    {
        return Object.FindObjectOfType<T>();
    }

    static void Click(Component screen, string button)
    {
        // First throws when no button has that name. A click is only onClick.Invoke, so
        // interactable is never checked.
        screen.GetComponentsInChildren<Button>().First(b => b.gameObject.name == button).onClick.Invoke();
    }

    static HRDLoginPanel LogIn(string nickname)
    {
        var login = Find<HRDLoginPanel>();
        login.tbNickname.text = nickname;
        Click(login, "Login");
        return login;
    }

    static HRDLobbyPlayerStats Row(string nickname)
    {
        // FirstOrDefault gives null until a row for that nickname exists, which lets waits poll
        // for it.
        return Find<HRDWarRoom>().PlayerStats.GetComponentsInChildren<HRDLobbyPlayerStats>().FirstOrDefault(r => r.Nickname.text == nickname);
    }

    [Fact]
    public void J24_LoginScreenRestoresTheNicknameAndLogsIn()
    {
        // A lobby port without a lobby IP keeps the saved lobby address.
        World.Start("client", "-lobbyport", "1234");
        var saved = Find<HRDLobbyClientData>();
        Assert.Equal(("127.0.0.1", (short)8080), (saved.LobbyIP, saved.LobbyPort));

        var lobby = Start(new HRDGameSettings { Nickname = "Rook" });
        var login = Find<HRDLoginPanel>();
        Assert.Equal("Rook", login.tbNickname.text);
        Assert.False(login.Rejoin.interactable);

        // "ab" is tried first, yet the first register the lobby records is Bishop's, so the
        // two-letter name never reaches the lobby.
        LogIn("ab");
        LogIn("Bishop");
        lobby.Until(() => lobby.Registers.Count > 0);

        var pr = lobby.Registers[0];
        Assert.Equal(("Bishop", true, false, (short)328), (pr.Nickname, pr.NewLogin, pr.RejoinMatch, pr.Version));

        Click(login, "Credits");
        Assert.NotNull(Find<PLCredit>());
    }

    [Fact]
    public void SavedMatchEnablesRejoinAndReturnLogsInWithRejoin()
    {
        var match = Guid.NewGuid();
        var lobby = Start(new HRDGameSettings { Nickname = "Rook", LastMatchID = match });
        Assert.True(Find<HRDLoginPanel>().Rejoin.interactable);

        // Return is held in Input.keysDown for a single step. With a match saved, that key logs in
        // with RejoinMatch set and the saved LastMatchID.
        Input.keysDown.Add(KeyCode.Return);
        World.Step();
        Input.keysDown.Remove(KeyCode.Return);
        lobby.Until(() => lobby.Registers.Count > 0);

        Assert.Equal(("Rook", true, match), (lobby.Registers[0].Nickname, lobby.Registers[0].RejoinMatch, lobby.Registers[0].LastMatchID));
    }

    [Fact]
    public void EachLoginRefusalShowsItsTextForThreeSeconds()
    {
        var lobby = Start(new HRDGameSettings());
        var refusals = new Dictionary<LobbyResponse, string>
        {
            { LobbyResponse.InvalidLoginNameUsed, "Name already used. Choose another." },
            { LobbyResponse.InvalidLogin, "Cannot Login." },
            { LobbyResponse.WrongVersion, "Outdated version. Please get the latest game build." },
        };
        foreach (var refusal in refusals)
        {
            lobby.Answer = refusal.Key;
            // The same nickname serves for every refusal, since the lobby answers from Answer and
            // not from the name.
            var feedback = LogIn("Rook").feedback;
            lobby.Until(() => feedback.gameObject.activeSelf);
            Assert.Equal(refusal.Value, feedback.text);

            // The text still shows after 88 more steps and is gone after 91. That brackets three
            // seconds at about thirty steps a second, the rate the countdown test also relies on.
            World.Step(88);
            Assert.True(feedback.gameObject.activeSelf);
            World.Step(3);
            Assert.False(feedback.gameObject.activeSelf);
        }
        // No refusal opens the war room.
        Assert.Null(Find<HRDWarRoom>());
    }

    [Fact]
    public void J02_ValidLoginOpensTheWarRoomAndSendsDeviceInfo()
    {
        var lobby = Start(new HRDGameSettings());
        LogIn("Rook");
        // The device info arrives after a valid login and carries the nickname and
        // SystemInfo.operatingSystem.
        lobby.Until(() => Find<HRDWarRoom>() != null && lobby.Devices.Count > 0);

        Assert.Equal(("Rook", SystemInfo.operatingSystem), (lobby.Devices[0].Nickname, lobby.Devices[0].OS));
        Assert.Equal(HRDNetStatus.Connected, HRDNetManager.Instance.Handler.Status);
        // The login panel is only required to be gone eventually, so it gets its own wait after
        // the war room appears.
        lobby.Until(() => Find<HRDLoginPanel>() == null);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void CompatibleVersionWarnsFirstThenAcceptsTheNextLogin()
    {
        var lobby = Start(new HRDGameSettings());
        // This answer only warns: a second login with the same answer still opens the war room.
        lobby.Answer = LobbyResponse.CompatibleVersion;
        var login = LogIn("Rook");
        lobby.Until(() => login.feedback.gameObject.activeSelf);
        Assert.StartsWith("Outdated but compatible version.", login.feedback.text);
        Assert.Null(Find<HRDWarRoom>());

        LogIn("Rook");
        lobby.Until(() => Find<HRDWarRoom>() != null);
    }

    [Fact]
    public void J25_WarRoomShowsThePlayersAndSendsTheChoices()
    {
        var lobby = Start(new HRDGameSettings { LastWeapon = HRDWeaponType.SniperRifle, LastColor = HRDColorID.Green });
        LogIn("Rook");
        PlayerRegister rook = null;
        // The saved weapon and colour can only reach Players through a register sent after the
        // login, since the login register is never stored there.
        lobby.Until(() => lobby.Players.TryGetValue("Rook", out rook) && rook.WeaponType == (byte)HRDWeaponType.SniperRifle && rook.ColorID == (byte)HRDColorID.Green);
        var room = Find<HRDWarRoom>();
        Assert.Equal("SniperRifle", room.GetComponentInChildren<HRDWeaponSelectorIcon>().Label.text);

        // Ace exists only on the lobby side; the client learns of it from the rebroadcast bucket.
        lobby.Players["Ace"] = new PlayerRegister { Nickname = "Ace", Status = (byte)HRDGameStatus.Ready, WeaponType = (byte)HRDWeaponType.Shotgun, ColorID = (byte)HRDColorID.Red };
        lobby.SendBucket();
        lobby.Until(() => Row("Ace") != null && Row("Rook") != null);
        var ace = Row("Ace");
        Assert.Equal(("Ready", "Shotgun", HRDGameUtils.GetColor(HRDColorID.Red)), (ace.Status.text, ace.Icon.sprite.name, ace.Color.color));

        // Join toggles the state: the first click gives Ready, the second Standby. Rows change
        // only when the bucket comes back, so each wait covers the round trip through OnRegister.
        Click(room, "Join");
        lobby.Until(() => Row("Rook")?.Status.text == "Ready");
        Assert.Equal(("UN-JOIN", "(Ready)"), (room.JoinButtonText.text, room.StatusButtonText.text));
        Click(room, "Join");
        lobby.Until(() => Row("Rook")?.Status.text == "Standby");
        Assert.Equal(("JOIN", "(Standby)"), (room.JoinButtonText.text, room.StatusButtonText.text));

        Click(room, "Weapon");
        var weapons = Find<HRDWeaponSelection>();
        Click(weapons, "Assault");
        // weapons == null relies on Unity's destroyed-object equality: the selector counts as
        // closed once it compares equal to null.
        lobby.Until(() => weapons == null && Row("Rook")?.Icon.sprite?.name == "Assault");
        Assert.Equal("AssaultRifle", room.GetComponentInChildren<HRDWeaponSelectorIcon>().Label.text);

        Click(room, "Color");
        var colors = Find<HRDChangeColor>();
        Click(colors, "Pink");
        var pink = HRDGameUtils.GetColor(HRDColorID.Pink);
        lobby.Until(() => colors == null && Row("Rook") != null && Row("Rook").Color.color.Equals(pink));
        Assert.Equal(pink, room.GetComponentInChildren<HRDColorDisplay>().GetComponent<Image>().color);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void WarRoomCountdownRunsWhileTheLobbyCountsDown()
    {
        var lobby = Start(new HRDGameSettings());
        LogIn("Rook");
        lobby.Until(() => Find<HRDWarRoom>() != null);
        // The countdown stays hidden until the lobby sends GameStartCountdown. "true;10;" starts
        // it from ten and "false;" hides it.
        var countdown = Find<HRDWarRoom>().Countdown;
        World.Step();
        Assert.False(countdown.gameObject.activeSelf);

        lobby.SendEvent("GameStartCountdown", "true;10;");
        lobby.Until(() => countdown.gameObject.activeSelf);
        World.Step(30);
        // The text is "Starting in " followed by a number; thirty steps after it appears, ten has
        // dropped to about nine.
        float left = float.Parse(countdown.text.Substring("Starting in ".Length));
        Assert.InRange(left, 8.5f, 9.5f);

        lobby.SendEvent("GameStartCountdown", "false;");
        lobby.Until(() => !countdown.gameObject.activeSelf);
    }

    [Fact]
    public void J04_StartGameSavesTheMatchAndLoadsLevel01AsAClient()
    {
        var lobby = Start(new HRDGameSettings { LastWeapon = HRDWeaponType.Shotgun, LastColor = HRDColorID.Pink });
        LogIn("Rook");
        lobby.Until(() => Find<HRDWarRoom>() != null);

        var match = Guid.NewGuid();
        // Only the lobby drop, the loading screen and the Level01 load are checked; nothing checks
        // a connection to this address.
        lobby.Conn.Send(StartGameData.Flag, new StartGameData { IP = "127.0.0.1", Port = (short)World.FreePort(), MatchID = match });
        lobby.Until(() => lobby.Dropped && Find<HRDUILevelLoading>() != null);
        lobby.Until(() => SceneManager.GetActiveScene().name == HostScenes.Level01);

        Assert.Equal(HRDNetType.Client, HRDNetManager.Instance.NetType);
        Assert.Empty(EngineLoop.Exceptions);
        // The settings are cleared and reloaded so the values checked come from the save, not from
        // the copy in memory.
        HRDGameUtils.Settings = null;
        HRDGameUtils.LoadSettings();
        var saved = HRDGameUtils.Settings;
        Assert.Equal((match, HRDWeaponType.Shotgun, HRDColorID.Pink, "Rook"), (saved.LastMatchID, saved.LastWeapon, saved.LastColor, saved.Nickname));
    }
}
