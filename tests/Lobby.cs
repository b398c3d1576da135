/*
 * Tests the lobby scene, started on a free port with a temporary stats directory, through
 * LobbyPeer clients that record every LobbyState, StartGameData, BucketSync and event message the
 * lobby sends them. A test calls StartLobby, opens peers (each constructor waits until connected),
 * sends logins, pings or status changes, then steps the world until the lobby handler's
 * dictionaries or a peer's lists reach the expected state. Handler reaches the lobby's internal
 * state through the manager, and Log joins every lobby_*.log file so assertions can search the
 * stats log text. Dispose resets the engine loop and deletes the directory with its logs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

/// <summary>The lobby server through its host scene; players and action servers are stand-in clients.</summary>
public class Lobby : IDisposable
{
    /// <summary>
    /// One directory per test instance, since xUnit creates a new instance for each test.
    /// </summary>
    readonly string statsDir = Directory.CreateTempSubdirectory("lobbystats").FullName;

    public Lobby() { HRDGameUtils.Data = null; }

    public void Dispose()
    {
        EngineLoop.Reset();
        // Recursive, so the log files written during the test go with it.
        Directory.Delete(statsDir, true);
    }

    int StartLobby(params string[] more)
    {
        int port = World.FreePort();
        // Extra arguments follow the fixed ones: StartLobby("-geoip", url) passes "-port N
        // -logstatspath dir -geoip url".
        World.Start("lobby", new[] { "-port", port.ToString(), "-logstatspath", statsDir }.Concat(more).ToArray());
        World.Step(); // listens from its first frame
        return port;
    }

    /// <summary>
    /// The cast throws if the manager's handler is not an HRDNetLobby, so this is only usable after
    /// StartLobby.
    /// </summary>
    static HRDNetLobby Handler { get { return (HRDNetLobby)HRDNetManager.Instance.Handler; } }

    string Log()
    {
        // Returns an empty string while no log file exists yet, so Contains checks inside
        // StepUntil just keep waiting.
        return string.Concat(Directory.GetFiles(statsDir, "lobby_*.log").Select(File.ReadAllText));
    }

    [Fact]
    public void J01_LobbyStartsAndListsPlayersAndServers()
    {
        int port = StartLobby();
        var server = new LobbyPeer(port);
        server.Ping(HRDGameStatus.Standby, 8081);
        new LobbyPeer(port).Login("Ann");
        // Waits on the handler's own counts, which only change once the ping and the login have
        // been processed.
        World.StepUntil(() => Handler._playerStats.Count == 1 && Handler._gameServers.Count == 1);
        // One more frame runs before the status text is read.
        World.Step();

        Assert.Contains("(Log) Lobby started", Log());
        string status = UnityEngine.Object.FindObjectOfType<HRDLobbyStatus>().GetComponent<Text>().text;
        Assert.Contains("Players At Lobby: 1", status);
        Assert.Contains("Server: Standby\nIP: 127.0.0.1   Port: 8081", status);

        // the server browser's row of a server that went away reads NotConnected
        var listener = new LobbyPeer(port);
        // Registering as a listener makes the lobby send BucketSync lists of server pings; Servers
        // keeps every ping from every list, so index 0 is the first one.
        listener.Client.Send(RegisterListener.Flag, new RegisterListener());
        World.StepUntil(() => listener.Servers.Count > 0);
        Assert.Equal((byte)HRDGameStatus.Standby, listener.Servers[0].Status);
        server.Client.Disconnect();
        // Servers only grows and its earlier entries still read Standby, so only the newest entry
        // is checked.
        World.StepUntil(() => listener.Servers[listener.Servers.Count - 1].Status == (byte)HRDGameStatus.NotConnected);
    }

    [Fact]
    public void J02_LobbyAnswersEachVersion()
    {
        int port = StartLobby();
        var current = new LobbyPeer(port);
        var older = new LobbyPeer(port);
        var outdated = new LobbyPeer(port);
        current.Login("Ann");
        // Against the default version 328, 326 is answered CompatibleVersion and 324 WrongVersion.
        older.Login("Bob", 326);
        outdated.Login("Cid", 324);
        // The three answers can arrive in any order, so the wait is on their total.
        World.StepUntil(() => current.States.Count + older.States.Count + outdated.States.Count == 3);
        // A repeated login from Bob is answered again with CompatibleVersion, and Bob stays in
        // _playerStats while Cid, refused, does not.
        older.Login("Bob", 326);
        World.StepUntil(() => older.States.Count == 2);

        Assert.Equal(LobbyResponse.ValidLogin, current.States[0]);
        Assert.Equal(new[] { LobbyResponse.CompatibleVersion, LobbyResponse.CompatibleVersion }, older.States);
        Assert.Equal(LobbyResponse.WrongVersion, outdated.States[0]);
        Assert.Equal(new[] { "Ann", "Bob" }, Handler._playerStats.Keys.OrderBy(n => n));

        current.Client.Send(DeviceInfoCommand.Flag, new DeviceInfoCommand { Nickname = "Ann", Type = (byte)DeviceType.Handheld, Model = "Pixel", OS = "Android 14" });
        // Device details are written to the stats log, so the wait is on the log text.
        World.StepUntil(() => Log().Contains("Nick:Ann Device:Handheld Model:Pixel OS:Android 14"));
    }

    [Fact]
    public void J02_NicknameHeldByALivePlayerElsewhereIsRefused()
    {
        int port = StartLobby();
        var first = new LobbyPeer(port);
        first.Login("Ann");
        World.StepUntil(() => first.States.Count == 1);
        // every peer here is on loopback: the first player is made to look like another machine
        typeof(NetworkConnection).GetProperty("address").SetValue(Handler._connectedPlayers["Ann"], "elsewhere");

        // This peer's loopback address now differs from the one stored for Ann, so its login for
        // the same name is refused.
        var second = new LobbyPeer(port);
        second.Login("Ann");
        World.StepUntil(() => second.States.Count == 1);
        Assert.Equal(LobbyResponse.InvalidLoginNameUsed, second.States[0]);

        first.Client.Disconnect();
        // Disconnecting drops Ann from _connectedPlayers, after which the same name logs in again
        // as ValidLogin.
        World.StepUntil(() => !Handler._connectedPlayers.ContainsKey("Ann"));
        second.Login("Ann");
        World.StepUntil(() => second.States.Count == 2);
        Assert.Equal(LobbyResponse.ValidLogin, second.States[1]);
    }

    [Fact]
    public void J03_PlayerChoicesComeBackToEveryClient()
    {
        int port = StartLobby();
        var ann = new LobbyPeer(port);
        var bob = new LobbyPeer(port);
        ann.Login("Ann");
        bob.Login("Bob");
        World.StepUntil(() => ann.States.Count == 1 && bob.States.Count == 1);

        // A PlayerRegister with NewLogin left false carries the player's choices; the lobby sends
        // it back in BucketSync lists to every client, the sender included.
        ann.Client.Send(PlayerRegister.Flag, new PlayerRegister { Nickname = "Ann", Status = (byte)HRDGameStatus.Standby, WeaponType = (byte)HRDWeaponType.SniperRifle, ColorID = (byte)HRDColorID.Blue });
        // Rows is keyed by nickname and overwritten by each list, so this checks the latest row
        // seen for Ann.
        Func<LobbyPeer, bool> seesAnnsChoice = p => p.Rows.TryGetValue("Ann", out var row) && row.WeaponType == (byte)HRDWeaponType.SniperRifle;
        World.StepUntil(() => seesAnnsChoice(ann) && seesAnnsChoice(bob));
        Assert.Equal(((byte)HRDColorID.Blue, (byte)HRDGameStatus.Standby), (bob.Rows["Ann"].ColorID, bob.Rows["Ann"].Status));
        // Bob's own row is also in the list Bob receives.
        Assert.True(bob.Rows.ContainsKey("Bob"));
    }

    [Fact]
    public void J04_MatchStartsWhenAPlayerIsReady()
    {
        int port = StartLobby();
        var server = new LobbyPeer(port);
        // An InGame server cannot take a match, so the first countdown cannot end in a start.
        server.Ping(HRDGameStatus.InGame, 8081);
        var ready = new LobbyPeer(port);
        var waiting = new LobbyPeer(port);
        ready.Login("Ann");
        waiting.Login("Bob");
        World.StepUntil(() => ready.States.Count == 1 && waiting.States.Count == 1);
        ready.SetStatus("Ann", HRDGameStatus.Ready);
        // Events are stored as name and arguments joined by a colon, so
        // "GameStartCountdown:true;10;" is the countdown being shown with 10.
        World.StepUntil(() => waiting.Events.Contains("GameStartCountdown:true;10;"));

        // no Standby server when the countdown ends: it starts again
        World.StepUntil(() => waiting.Events.Count(e => e == "GameStartCountdown:true;10;") == 2, 10f, 0.5f);
        // A second countdown event means the first one ended without a start, and no player has
        // received StartGameData.
        Assert.Empty(ready.Starts);

        // With a Standby server the next countdown ends in a start: the ready player and the
        // server both get StartGameData with the same MatchID.
        server.Ping(HRDGameStatus.Standby, 8081);
        World.StepUntil(() => ready.Starts.Count == 1 && server.Starts.Count == 1, 10f, 0.5f);
        Assert.Equal(("127.0.0.1", (short)8081, server.Starts[0].MatchID), (ready.Starts[0].IP, ready.Starts[0].Port, ready.Starts[0].MatchID));
        // Only the player whose status is Ready is sent to the match.
        Assert.Empty(waiting.Starts);
        World.StepUntil(() => waiting.Events.Last() == "GameStartCountdown:false;"); // its war room hides the countdown
        // EngineLoop collects exceptions thrown during the frames; none may have occurred.
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void J05_RejoinGetsTheRunningMatch()
    {
        int port = StartLobby();
        var server = new LobbyPeer(port);
        server.Ping(HRDGameStatus.Standby, 8081);
        var player = new LobbyPeer(port);
        player.Login("Ann");
        World.StepUntil(() => player.States.Count == 1);
        player.SetStatus("Ann", HRDGameStatus.Ready);
        World.StepUntil(() => server.Starts.Count == 1, 15f, 0.5f);
        // The match ID is taken from the server's StartGameData, the one value a rejoin can name.
        Guid match = server.Starts[0].MatchID;
        // The server is moved to InGame and the wait confirms the lobby saw it before anyone
        // rejoins.
        server.Ping(HRDGameStatus.InGame, 8081);
        World.StepUntil(() => Handler._gameServers.Values.Single().Status == HRDGameStatus.InGame);

        var back = new LobbyPeer(port);
        // A rejoin naming the running match is answered with StartGameData only, while a rejoin
        // with an unknown match ID is treated as a normal login and gets ValidLogin.
        back.Login("Ann", rejoin: true, match: match);
        var stale = new LobbyPeer(port);
        stale.Login("Bob", rejoin: true, match: Guid.NewGuid());
        World.StepUntil(() => back.Starts.Count == 1 && stale.States.Count == 1);
        Assert.Equal(("127.0.0.1", (short)8081, match), (back.Starts[0].IP, back.Starts[0].Port, back.Starts[0].MatchID));
        Assert.Empty(back.States);
        Assert.Equal(LobbyResponse.ValidLogin, stale.States[0]);
    }

    [Fact]
    public void J06_StatsLogRecordsTheLobbysLife()
    {
        int geoPort = World.FreePort();
        using (GeoIPService.Start(geoPort))
        {
            // The lobby is pointed at a local GeoIPService on its own free port for the country
            // lookup.
            int port = StartLobby("-geoip", "http://127.0.0.1:" + geoPort);
            var server = new LobbyPeer(port);
            server.Ping(HRDGameStatus.Standby, 8081);
            var player = new LobbyPeer(port);
            player.Login("Ann");
            World.StepUntil(() => player.States.Count == 1);
            player.SetStatus("Ann", HRDGameStatus.Ready);
            World.StepUntil(() => server.Starts.Count == 1, 15f, 0.5f);
            server.Ping(HRDGameStatus.InGame, 8081);
            // A Debug.Log line from any script also goes to the stats log, with a "(Log)" prefix.
            Debug.Log("a line from a script");
            // The geo lookup and the status change land in the log at different times, so the wait
            // needs both.
            World.StepUntil(() => Log().Contains("Country:") && Log().Contains("Status:InGame"));
        }

        string log = Log();
        Assert.Contains("ActionServer:127.0.0.1:8081 Status:Standby Context:new server", log);
        // Version 328 is LobbyPeer's default login version.
        Assert.Contains("PlayerRegister IP:127.0.0.1 Nick:Ann Version:328 New:True Rejoin:False Response:ValidLogin Context:normal login", log);
        Assert.Contains("IP:127.0.0.1 Country:Loopback Region:Local Host Timezone:Etc/UTC", log);
        Assert.Contains("Context:startmatch server:127.0.0.1:8081", log);
        Assert.Contains("ActionServer:127.0.0.1:8081 Status:InGame Context:change status MatchID:", log);
        Assert.Contains("(Log) a line from a script", log);
        Assert.Empty(EngineLoop.Exceptions);
    }
}

/// <summary>A player or action server played by the test: a NetworkClient that keeps what the lobby sends it.</summary>
class LobbyPeer
{
    /// <summary>
    /// All of these lists only grow; a test reads them by index or by the newest entry.
    /// </summary>
    public readonly NetworkClient Client = new NetworkClient();
    public readonly List<LobbyResponse> States = new List<LobbyResponse>();
    public readonly List<StartGameData> Starts = new List<StartGameData>();
    public readonly List<string> Events = new List<string>();
    public readonly Dictionary<string, PlayerRegister> Rows = new Dictionary<string, PlayerRegister>();
    public readonly List<GameServerPing> Servers = new List<GameServerPing>();

    public LobbyPeer(int port)
    {
        // The LobbyState response byte is stored as a LobbyResponse.
        Client.RegisterHandler(LobbyState.Flag, m => States.Add((LobbyResponse)m.ReadMessage<LobbyState>().Response));
        Client.RegisterHandler(StartGameData.Flag, m => Starts.Add(m.ReadMessage<StartGameData>()));
        Client.RegisterHandler(BucketSync.Flag, m =>
        {
            var messages = m.ReadMessage<BucketSync>().Messages;
            // Player rows are replaced by nickname, so the last list wins, while server pings are
            // appended.
            foreach (var r in messages.OfType<PlayerRegister>()) Rows[r.Nickname] = r;
            Servers.AddRange(messages.OfType<GameServerPing>());
        });
        Client.RegisterHandler(EventBroadcastData.Flag, m => { var e = m.ReadMessage<EventBroadcastData>(); Events.Add(e.EventName + ":" + e.Arguments); });
        // Connects to loopback and then steps the world until connected, so a new peer is ready to
        // send.
        Client.Connect("127.0.0.1", port);
        World.StepUntil(() => Client.isConnected);
    }

    /// <summary>What HRDNetLobbyClient sends on login.</summary>
    public void Login(string nickname, short version = 328, bool rejoin = false, Guid match = default)
    {
        // NewLogin true marks this as a login; the version defaults to 328 unless a test passes
        // another.
        Client.Send(PlayerRegister.Flag, new PlayerRegister { Nickname = nickname, Status = (byte)HRDGameStatus.Standby, Version = version, NewLogin = true, RejoinMatch = rejoin, LastMatchID = match });
    }

    public void SetStatus(string nickname, HRDGameStatus status)
    {
        // Only nickname and status are set, so NewLogin stays false and the lobby treats this as a
        // status change.
        Client.Send(PlayerRegister.Flag, new PlayerRegister { Nickname = nickname, Status = (byte)status });
    }

    /// <summary>What HRDNetActionServer sends every PingTime.</summary>
    public void Ping(HRDGameStatus status, short port)
    {
        // The IP is always loopback; only the status and port vary.
        Client.Send(GameServerPing.Flag, new GameServerPing { Status = (byte)status, IP = "127.0.0.1", Port = port });
    }
}
