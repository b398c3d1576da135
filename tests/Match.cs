/*
 * Tests level01 from both sides. Server-side tests load level01 as the server on a free port and
 * connect Peer clients, each registering a nickname, weapon and colour and waiting for its agent
 * ID and a ForceUpdate bucket; they then send states, events and commands and check what other
 * peers receive and what the manager holds. Client-side tests open a StandInServer, whose
 * NetworkServerSimple is pumped inside Until, load level01 as a client, and answer its
 * PlayerRegister with agent ID 5 and a full bucket of three objects. Some tests reach private
 * state by reflection: Application's quitting flag and the server handler's _timeouts dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>level01 and the match (J09-J12, J22, J23): the server side with stand-in clients, the
/// client side against a stand-in server.</summary>
public class Match
{
    // ---- the server side ----

    /// <summary>Loads level01 as the action server does on StartGame.</summary>
    static void StartServer(int port)
    {
        // The class has no Dispose, so each test resets the world itself before loading.
        World.Reset();
        World.LoadLevel01(HRDNetType.Server, port, Guid.NewGuid());
        // Two frames let the loaded level start listening before peers connect.
        World.Step(2);
    }

    /// <summary>A match client played by the test.</summary>
    class Peer
    {
        public readonly NetworkClient Net = new NetworkClient();
        /// <summary>
        /// Stays 0 until NewAgentID arrives, which is why the constructor waits for a nonzero ID.
        /// </summary>
        public ulong ID;
        public readonly List<BucketSync> Buckets = new List<BucketSync>();
        public readonly List<EventBroadcastData> Events = new List<EventBroadcastData>();
        public readonly List<NicknameQuery> Nicknames = new List<NicknameQuery>();

        public Peer(int port, string nickname, HRDWeaponType weapon, HRDColorID color)
        {
            Net.RegisterHandler(NewAgentID.Flag, m => ID = m.ReadMessage<NewAgentID>().ID);
            Net.RegisterHandler(BucketSync.Flag, m => Buckets.Add(m.ReadMessage<BucketSync>()));
            Net.RegisterHandler(EventBroadcastData.Flag, m => Events.Add(m.ReadMessage<EventBroadcastData>()));
            Net.RegisterHandler(NicknameQuery.Flag, m => Nicknames.Add(m.ReadMessage<NicknameQuery>()));
            Net.Connect("127.0.0.1", port);
            World.StepUntil(() => Net.isConnected);
            Net.Send(PlayerRegister.Flag, new PlayerRegister { Nickname = nickname, WeaponType = (byte)weapon, ColorID = (byte)color });
            // Also waits for the ForceUpdate bucket, so a new peer has the full world state before
            // the test goes on.
            World.StepUntil(() => ID != 0 && Buckets.Any(b => b.ForceUpdate));
        }

        /// <summary>
        /// All messages of all buckets, in the order they arrived.
        /// </summary>
        public IEnumerable<HRDMessageBase> Received { get { return Buckets.SelectMany(b => b.Messages); } }

        /// <summary>Sends this player's own state, as its client's sync tick does.</summary>
        public void SendState(float x, float z, short health)
        {
            // x and z go into the vector's first two components, and the position checks read x
            // back on the world X axis; health 0 sends the Dead state, anything else Navigate.
            var state = new EntitySyncData { ID = ID, OwnerID = ID, Context = 22, PositionAndRotation = new Vector3(x, z, 0f), Health = health, State = (byte)(health > 0 ? StateType.Navigate : StateType.Dead) };
            var bucket = new BucketSync();
            bucket.Messages.Add(state);
            Net.Send(BucketSync.Flag, bucket);
        }
    }

    static HRDNetManager Manager { get { return Singleton<HRDNetManager>.Instance; } }

    /// <summary>
    /// Reads Application's non-public static quitting field; the server-side tests use it to see
    /// that the server has begun to quit.
    /// </summary>
    static bool Quitting { get { return (bool)typeof(Application).GetField("quitting", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null); } }

    [Fact]
    public void J09_MatchServerRegistersSyncsRelaysAndSpawns()
    {
        int port = World.FreePort();
        StartServer(port);
        var alpha = new Peer(port, "alpha", HRDWeaponType.AssaultRifle, HRDColorID.Red);
        // Broadcast before bravo joins, so bravo can only get it from the cached events in its
        // full bucket.
        Manager.BroadcastEvent("NextWave", "5", "Wave 1");
        World.Step(4);
        var bravo = new Peer(port, "bravo", HRDWeaponType.Shotgun, HRDColorID.Blue);

        // Registration: the prefab by weapon, the colour, placed at the portal; the agent id.
        Assert.NotEqual(alpha.ID, bravo.ID);
        var player = Manager.GetSyncObject(bravo.ID).GetComponent<HRDNetPlayer>();
        Assert.NotNull(player.GetComponent<HRDShotgun>());
        Assert.Equal(HRDColorID.Blue, player.ColorID);
        // The new player must stand within 2 units of the object tagged as the portal.
        Assert.True(Vector3.Distance(player.transform.position, GameObject.FindGameObjectWithTag(HostScenes.PortalTag).transform.position) <= 2f);

        // The full bucket: every object, with the cached event.
        var full = bravo.Buckets.First(b => b.ForceUpdate).Messages;
        // Alpha chose AssaultRifle, so its object is spawned as Player_Rifle.
        Assert.Contains(full, m => m.GetID() == alpha.ID && m.GetSpawnID() == (byte)HRDSpawnID.Player_Rifle);
        Assert.Contains(full, m => m.GetSpawnID() == (byte)HRDSpawnID.Generator);
        Assert.Contains(full, m => m is EventBroadcastData e && e.EventName == "NextWave");

        // Sync ticks carry changed state only: alpha moves, the generator does not.
        World.Step(15);
        bravo.Buckets.Clear();
        alpha.SendState(4f, -3f, 100);
        World.StepUntil(() => bravo.Received.Any(m => m.GetID() == alpha.ID && ((EntitySyncData)m).PositionAndRotation.x == 4f));
        Assert.Equal(4f, Manager.GetSyncObject(alpha.ID).transform.position.x);
        // The generator has not changed, so no tick after the clear carries it.
        Assert.DoesNotContain(bravo.Received, m => m.GetSpawnID() == (byte)HRDSpawnID.Generator);

        // Broadcast relay, nickname query, spawn command.
        alpha.Net.Send(EventBroadcastData.Flag, new EventBroadcastData { EventName = "Hello", Arguments = "x;", Context = 2, OwnerID = alpha.ID, ID = alpha.ID });
        bravo.Net.Send(NicknameQuery.Flag, new NicknameQuery { ID = alpha.ID });
        // The command's Vector2 (2, 3) becomes the pickup's position (2, 0, 3), checked once the
        // event test below is done.
        alpha.Net.Send(SpawnObjectCommand.Flag, new SpawnObjectCommand { SpawnID = (byte)HRDSpawnID.WeaponLevelUp, Position = new Vector2(2f, 3f) });
        World.StepUntil(() => bravo.Events.Any(e => e.EventName == "Hello") && bravo.Nicknames.Count > 0
            && bravo.Received.Any(m => m.GetSpawnID() == (byte)HRDSpawnID.WeaponLevelUp));
        Assert.Equal("alpha", bravo.Nicknames[0].Nickname);

        // Two of the server's events in one sync tick: the newer one goes out.
        Manager.BroadcastEvent("FreeRoamMusic");
        // Both events go out in one tick and only the newer one is sent; its arguments "5" and
        // "Wave 2" arrive as "5;Wave 2;".
        Manager.BroadcastEvent("NextWave", "5", "Wave 2");
        World.StepUntil(() => bravo.Received.Any(m => m is EventBroadcastData e && e.Arguments == "5;Wave 2;"));
        var pickup = (SimpleSyncEntityData)bravo.Received.First(m => m.GetSpawnID() == (byte)HRDSpawnID.WeaponLevelUp);
        Assert.Equal(new Vector3(2f, 0f, 3f), pickup.Position);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void J09_LostPlayerIsRemovedAfter30SecondsAndTheEmptyServerQuits()
    {
        int port = World.FreePort();
        StartServer(port);
        var alpha = new Peer(port, "alpha", HRDWeaponType.AssaultRifle, HRDColorID.Red);
        var bravo = new Peer(port, "bravo", HRDWeaponType.SniperRifle, HRDColorID.Green);

        alpha.Net.Disconnect();
        // A disconnected player's lost time is recorded in _timeouts under its agent ID.
        World.StepUntil(() => Timeouts().ContainsKey(alpha.ID));
        World.Step(30);
        // Thirty frames do not remove it, because the timeout is measured on DateTime.Now, not on
        // frames.
        Assert.NotNull(Manager.GetSyncObject(alpha.ID));

        // The timeout is on the wall clock: take 30 s off the time alpha was lost.
        Timeouts()[alpha.ID] = DateTime.Now.AddSeconds(-31);
        // Removal sends peers a KillSyncData for the lost player and unregisters its object.
        World.StepUntil(() => bravo.Received.Any(m => m is KillSyncData && m.GetID() == alpha.ID));
        Assert.Null(Manager.GetSyncObject(alpha.ID));
        // The server keeps running while one player remains.
        Assert.False(Quitting);

        bravo.Net.Disconnect();
        World.StepUntil(() => Timeouts().ContainsKey(bravo.ID));
        Timeouts()[bravo.ID] = DateTime.Now.AddSeconds(-31);
        // Removing the last player makes the server quit.
        World.StepUntil(() => Quitting);
    }

    static Dictionary<ulong, DateTime> Timeouts()
    {
        // Returns the handler's own dictionary, so writes to it change the server's timeouts.
        return (Dictionary<ulong, DateTime>)typeof(iHRDNetServerBase).GetField("_timeouts", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Manager.Handler);
    }

    [Fact]
    public void J11_AllPlayersDeadEndsTheMatchOnEverySideAndTheServerQuits()
    {
        int port = World.FreePort();
        StartServer(port);
        var alpha = new Peer(port, "alpha", HRDWeaponType.AssaultRifle, HRDColorID.Red);
        var bravo = new Peer(port, "bravo", HRDWeaponType.Shotgun, HRDColorID.Blue);

        alpha.SendState(0f, -5f, 0);
        // One dead player of two is not enough: no ChangeGameState goes out.
        World.Step(10);
        Assert.DoesNotContain(bravo.Received, m => m is EventBroadcastData e && e.EventName == "ChangeGameState");
        bravo.SendState(1f, -5f, 0);
        // Game over reaches a peer as ChangeGameState with arguments "1;".
        Func<Peer, bool> over = p => p.Received.Any(m => m is EventBroadcastData e && e.EventName == "ChangeGameState" && e.Arguments == "1;");
        World.StepUntil(() => over(alpha) && over(bravo));
        Assert.False(Quitting);
        // The server does not quit at game over, only after further frames.
        World.Step(41, 0.25f);
        Assert.True(Quitting);
    }

    [Fact]
    public void J23_ChatFromOneClientReachesTheOthersAndTheServer()
    {
        int port = World.FreePort();
        StartServer(port);
        var alpha = new Peer(port, "alpha", HRDWeaponType.AssaultRifle, HRDColorID.Red);
        var bravo = new Peer(port, "bravo", HRDWeaponType.Shotgun, HRDColorID.Blue);

        var chat = new BucketSync();
        // Chat travels as a SendChat event with arguments "nickname;text;".
        chat.Messages.Add(new EventBroadcastData { EventName = "SendChat", Arguments = "alpha;hello;", Context = 6, ID = alpha.ID, OwnerID = alpha.ID });
        alpha.Net.Send(BucketSync.Flag, chat);
        World.StepUntil(() => bravo.Received.Any(m => m is EventBroadcastData e && e.EventName == "SendChat" && e.Arguments == "alpha;hello;"));
        // The server's own chat shows the line as "alpha: hello".
        Assert.EndsWith("alpha: hello", UnityEngine.Object.FindObjectOfType<HRDGameChat>().GetComponent<Text>().text);
    }

    // ---- the client side ----

    /// <summary>A match server played by the test.</summary>
    class StandInServer
    {
        public readonly NetworkServerSimple Net = new NetworkServerSimple();
        public NetworkConnection Conn;
        public readonly List<PlayerRegister> Registers = new List<PlayerRegister>();
        public readonly List<BucketSync> Buckets = new List<BucketSync>();
        public readonly List<NicknameQuery> Queries = new List<NicknameQuery>();

        public StandInServer(int port)
        {
            // Conn stays null until the first PlayerRegister arrives, so Send can only be used
            // after that.
            Net.RegisterHandler(PlayerRegister.Flag, m => { Conn = m.conn; Registers.Add(m.ReadMessage<PlayerRegister>()); });
            Net.RegisterHandler(BucketSync.Flag, m => Buckets.Add(m.ReadMessage<BucketSync>()));
            Net.RegisterHandler(NicknameQuery.Flag, m => Queries.Add(m.ReadMessage<NicknameQuery>()));
            Assert.True(Net.Listen(port));
        }

        public IEnumerable<HRDMessageBase> Received { get { return Buckets.SelectMany(b => b.Messages); } }

        public void Until(Func<bool> condition)
        {
            // Nothing else drives this server, so Update runs on every step of the wait.
            World.StepUntil(() => { Net.Update(); return condition(); });
        }

        public void Send(bool force, params HRDMessageBase[] messages)
        {
            // ForceUpdate true marks a full bucket, as a server sends to a client that has just
            // joined.
            var bucket = new BucketSync { ForceUpdate = force };
            bucket.Messages.AddRange(messages);
            Conn.Send(BucketSync.Flag, bucket);
        }
    }

    static EntitySyncData State(ulong id, ulong owner, HRDSpawnID spawn, byte context, float x, float z)
    {
        return new EntitySyncData { ID = id, OwnerID = owner, SpawnID = (byte)spawn, Context = context, PositionAndRotation = new Vector3(x, z, 0f), Health = 100 };
    }

    static EventBroadcastData Event(ulong owner, string name, string arguments)
    {
        return new EventBroadcastData { ID = owner, OwnerID = owner, Context = 6, EventName = name, Arguments = arguments };
    }

    /// <summary>
    /// Agent IDs: this client's player is 5, the other player 6, the generator 1.
    /// </summary>
    const ulong Me = 5, Other = 6, GeneratorID = 1;

    /// <summary>Loads level01 as the lobby client does on StartGame, and plays the server until this
    /// client has its player (id 5), another player (id 6) and the generator.</summary>
    static StandInServer StartClient(Guid match)
    {
        int port = World.FreePort();
        var server = new StandInServer(port);
        // The client registers with these settings: nickname, weapon and colour, and the match it
        // joins.
        HRDGameUtils.Settings = new HRDGameSettings { Nickname = "alpha", LastWeapon = HRDWeaponType.Shotgun, LastColor = HRDColorID.Blue, LastMatchID = match };
        World.LoadLevel01(HRDNetType.Client, port, match);

        server.Until(() => server.Registers.Count > 0);
        // The agent ID goes out before the full bucket, so the client knows which player is its
        // own.
        server.Conn.Send(NewAgentID.Flag, new NewAgentID { ID = Me });
        // The generator uses context 14 and owner 0; both players use 22 and own themselves.
        server.Send(true,
            State(GeneratorID, 0, HRDSpawnID.Generator, 14, 0f, 0f),
            State(Me, Me, HRDSpawnID.Player_Shotgun, 22, 3f, 4f),
            State(Other, Other, HRDSpawnID.Player_Rifle, 22, 6f, 4f));
        // The wait ends once the controller has taken this client's player.
        server.Until(() => Controller.Player != null);
        return server;
    }

    static HRDPlayerController Controller { get { return UnityEngine.Object.FindObjectOfType<HRDPlayerController>(); } }

    /// <summary>
    /// Passing true includes inactive children, needed for HUD panels that start hidden.
    /// </summary>
    static T Hud<T>() { return GameObject.Find("HUD").GetComponentInChildren<T>(true); }

    static Transform Sync(ulong id) { return Manager.GetSyncObject(id).transform; }

    [Fact]
    public void J10_MatchClientJoinsFollowsOthersAndSendsItsOwnState()
    {
        World.Reset();
        GameObject generator = null;
        // The generator is passed in the event's first argument while the client joins, so the
        // listener is subscribed before StartClient and removed after it.
        Core.GameEvent onGenerator = (s, a) => generator = (GameObject)a[0];
        Core.SubscribeEvent("OnSetGenerator", onGenerator);
        var server = StartClient(Guid.NewGuid());
        Core.UnsubscribeEvent("OnSetGenerator", onGenerator);

        Assert.Equal("alpha", server.Registers[0].Nickname);
        Assert.Equal((byte)HRDWeaponType.Shotgun, server.Registers[0].WeaponType);
        Assert.Equal((byte)HRDColorID.Blue, server.Registers[0].ColorID);
        Assert.Equal(Me, Controller.Player.GetComponent<HRDNetPlayer>().ID);
        // The state's (3, 4) places the player at (3, 0, 4).
        Assert.Equal(new Vector3(3f, 0f, 4f), Controller.Player.transform.position);
        Assert.Same(Manager.GetSyncObject(GeneratorID), generator);
        // 1920 * 0.6667 is 1280.064, cast to 1280.
        Assert.Equal((int)(1920 * 0.6667f), Screen.width);

        // Another player's state is followed.
        server.Send(false, State(Other, Other, HRDSpawnID.Player_Rifle, 22, 8f, 4f));
        // The followed position is compared within 0.05 instead of exactly.
        server.Until(() => Vector3.Distance(Sync(Other).position, new Vector3(8f, 0f, 4f)) < 0.05f);

        // A killed object is unregistered at once and destroyed later.
        var other = Sync(Other).gameObject;
        server.Send(false, new KillSyncData { ID = Other, OwnerID = Other, Context = 22 });
        server.Until(() => Manager.GetSyncObject(Other) == null);
        // Unity's null check shows the object still exists after it has been unregistered.
        Assert.True(other != null);

        // The left axis moves this player, whose state goes to the server; nobody else's does.
        World.Stick("LeftStick", new Vector2(1f, 0f));
        // Pushing right from x = 3 must produce a sent state with x past 4.
        server.Until(() => server.Received.Any(m => m.GetID() == Me && ((EntitySyncData)m).PositionAndRotation.x > 4f));
        World.Stick("LeftStick", Vector2.zero);
        // Every state the client sent carries its own ID.
        Assert.All(server.Received.Where(m => m is EntitySyncData), m => Assert.Equal(Me, m.GetID()));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void J11_GameOverShowsThePanelAndBackToLobbyClearsTheMatch()
    {
        World.Reset();
        var server = StartClient(Guid.NewGuid());
        var panel = Hud<HRDGameOverScreen>();
        // The game state is first set to Ingame locally, so the panel starts hidden.
        Core.BroadcastEvent("ChangeGameState", this, ((int)HRDGameState.Ingame).ToString());
        Assert.False(panel.gameObject.activeSelf);

        // The argument is the state's number followed by a semicolon.
        server.Send(false, Event(0, "ChangeGameState", ((int)HRDGameState.GameOverByGeneratorDeplete) + ";"));
        server.Until(() => panel.gameObject.activeSelf);
        Assert.Equal("Game Over", panel.GetComponent<Text>().text);
        Assert.Equal("Why did you let the generator die...why?", panel.Submessage.text);

        // The button's onClick is invoked directly, without pointer input.
        panel.transform.Find("BackToLobby").GetComponent<Button>().onClick.Invoke();
        World.Step(2);
        Assert.Equal(HostScenes.ReturnWarRoom, EngineLoop.ActiveSceneName);
        // Going back from game over clears the last match ID.
        Assert.Equal(Guid.Empty, HRDGameUtils.Settings.LastMatchID);
    }

    [Fact]
    public void J12_ReconnectOverlayCountsDownAndReturnsToTheLobby()
    {
        World.Reset();
        var match = Guid.NewGuid();
        var server = StartClient(match);
        var overlay = Hud<HRDUIConnectingToServer>();
        // The overlay hides once the client is connected.
        server.Until(() => !overlay.gameObject.activeSelf);

        // Stopping the server drops the client's connection.
        server.Net.Stop();
        World.StepUntil(() => overlay.gameObject.activeSelf);
        // After 30 frames the overlay is counting down.
        World.Step(30);
        Assert.StartsWith("Going back to lobby in...", overlay.CountDownText.text);
        World.StepUntil(() => EngineLoop.ActiveSceneName == HostScenes.ReturnWarRoom, 30f, 0.25f);
        // Returning after a lost connection keeps the match ID, unlike returning from game over.
        Assert.Equal(match, HRDGameUtils.Settings.LastMatchID);
    }

    [Fact]
    public void J12_SentAwayByTheServerTheClientGoesBackToTheLobby()
    {
        World.Reset();
        var server = StartClient(Guid.NewGuid());
        // A DisconnectCommand from the server sends the client back to the war room.
        server.Conn.Send(DisconnectCommand.Flag, new DisconnectCommand { Reason = (byte)DisconnectReason.Timeout });
        World.StepUntil(() => EngineLoop.ActiveSceneName == HostScenes.ReturnWarRoom, 30f, 0.25f);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void J23_ChatLineGoesToTheServerWithoutSemicolonsAndControlIsOffWhileTyping()
    {
        World.Reset();
        var server = StartClient(Guid.NewGuid());
        var chat = UnityEngine.Object.FindObjectOfType<HRDGameChat>();
        var player = Controller.Player.transform;

        // With the chat field focused the stick does not move the player, so x stays 3.
        chat.ChatBar.isFocused = true;
        World.Step();
        World.Stick("LeftStick", new Vector2(1f, 0f));
        World.Step(10);
        World.Stick("LeftStick", Vector2.zero);
        Assert.Equal(3f, player.position.x);

        // Semicolons are removed from the line, so "hi;there" is sent as "alpha;hithere;".
        chat.ChatBar.text = "hi;there";
        chat.ChatBar.onEndEdit.Invoke(chat.ChatBar.text);
        server.Until(() => server.Received.Any(m => m is EventBroadcastData e && e.EventName == "SendChat"));
        Assert.Equal("alpha;hithere;", server.Received.OfType<EventBroadcastData>().First(e => e.EventName == "SendChat").Arguments);

        // A chat event from another player is shown as "bravo: hello".
        server.Send(false, Event(Other, "SendChat", "bravo;hello;"));
        server.Until(() => chat.GetComponent<Text>().text.EndsWith("bravo: hello"));
    }

    [Fact]
    public void J22_NicknameLabelAsksTheServerAndShowsTheName()
    {
        World.Reset();
        var server = StartClient(Guid.NewGuid());
        var label = Sync(Other).GetComponentInChildren<HRDNicknameDisplay>().GetComponent<Text>();

        // The label asks the server for the other player's name with a NicknameQuery; the reply
        // with the name fills the label.
        server.Until(() => server.Queries.Any(q => q.ID == Other));
        server.Conn.Send(NicknameQuery.Flag, new NicknameQuery { ID = Other, Nickname = "bravo" });
        server.Until(() => label.text == "bravo");
    }
}
