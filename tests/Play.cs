/*
 * Drives level01 and bare one-sided worlds through the engine loop to check player control, weapon
 * hits, pickups, the self-repairing wall, the HUD, the camera, music and entity data rules.
 * MatchPeer plays the server end over loopback. Once a client connects, the peer keeps the
 * connection, hands out an agent id and sends entity states in forced buckets. Every BucketSync
 * the client sends is flattened into Received, so a test can sum damage or look for a kill. Each
 * test starts with MatchPeer.Level01, MatchPeer.Client, Side or World.Reset, because these clear
 * the shared world. MatchPeer.StepUntil pumps the peer's server and the engine frames together so
 * that replies get through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Stands in for the match server on loopback: keeps what a match client sends and sends it messages.</summary>
class MatchPeer
{
    /// <summary>
    /// The handlers registered in the constructor run only from Server.Update, which StepUntil
    /// calls on each frame, so client sends wait unread between steps.
    /// </summary>
    public readonly NetworkServerSimple Server = new NetworkServerSimple();
    /// <summary>
    /// Picked at construction so that Listen and the client net manager use the same port.
    /// </summary>
    public readonly int Port = World.FreePort();
    /// <summary>
    /// Gathers the inner messages of every bucket the client sends during the whole test; a test
    /// clears it to measure a second round on its own.
    /// </summary>
    public readonly List<HRDMessageBase> Received = new List<HRDMessageBase>();
    /// <summary>
    /// Stays null until the client's connect is handled, so Send or Level01's agent id message used
    /// before that would throw.
    /// </summary>
    public NetworkConnection Conn;

    public MatchPeer()
    {
        // Each new connection replaces the stored one, so only the latest client can be sent to.
        Server.RegisterHandler(MsgType.Connect, m => Conn = m.conn);
        // A bucket's inner messages are appended in arrival order; the bucket itself is not kept.
        Server.RegisterHandler(BucketSync.Flag, m => Received.AddRange(m.ReadMessage<BucketSync>().Messages));
        Server.Listen(Port);
    }

    /// <summary>A bare match client (net manager and game utils) whose player is agent id, connected to a new peer.</summary>
    public static MatchPeer Client(ulong id)
    {
        World.Reset();
        // Clears any StartGameData left by an earlier test before the new objects are built.
        HRDGameUtils.Data = null;
        var peer = new MatchPeer();
        EngineLoop.Build(() =>
        {
            new GameObject("GameUtils").AddComponent<HRDGameUtils>();
            var net = new GameObject("NetManager").AddComponent<HRDNetManager>();
            net.NetType = HRDNetType.Client;
            // The client's port is the peer's, so it connects to this peer.
            net.Port = peer.Port;
            net.SpawnItems = new HRDSpawnItem[0];
        });
        // The player id is set directly, with no NewAgentID message as Level01 sends.
        HRDNetClient.PlayerID = id;
        return peer;
    }

    /// <summary>
    /// Level01 hands this agent id to the client and also uses it as the player entity's id and
    /// owner, so State gives it the self-owned context.
    /// </summary>
    public const ulong Me = 5;

    /// <summary>Loads level01 as the lobby client does on StartGame, gives it agent id 5 and sends its
    /// player (at 3, 4) with the other states; returns once the controller has the player.</summary>
    public static MatchPeer Level01(HRDSpawnID player, params HRDMessageBase[] states)
    {
        World.Reset();
        var peer = new MatchPeer();
        World.LoadLevel01(HRDNetType.Client, peer.Port, Guid.NewGuid());
        // Waits for the connect so that Conn can be used.
        peer.StepUntil(() => peer.Conn != null);
        // The agent id goes first, as its own message outside a bucket, before the player state
        // that carries the same id.
        peer.Conn.Send(NewAgentID.Flag, new NewAgentID { ID = Me });
        // The player starts at x 3, z 4 with yaw 0, owned by itself.
        peer.Send(State(Me, Me, player, 3f, 4f, 0f));
        peer.Send(states);
        // Returns only once the controller holds the player and the net manager has a sync object
        // for each extra state's id; with no states, All is true and only the player is awaited.
        peer.StepUntil(() => Controller.Player != null && states.All(m => Singleton<HRDNetManager>.Instance.GetSyncObject(m.GetID()) != null));
        return peer;
    }

    /// <summary>
    /// Looked up on each call because every test loads a new world; null when no controller exists.
    /// </summary>
    public static HRDPlayerController Controller { get { return UnityEngine.Object.FindObjectOfType<HRDPlayerController>(); } }

    /// <summary>An entity's state as the server sends it: a player owns itself, anything else is the server's.</summary>
    public static EntitySyncData State(ulong id, ulong owner, HRDSpawnID spawn, float x, float z, float yaw, StateType state = StateType.Unknown, short health = 100)
    {
        // An owner equal to the id picks 22 and any other owner picks 14: State(5, 5, ...) gives
        // 22 and State(20, 0, ...) gives 14.
        byte context = (byte)(owner == id ? 22 : 14);
        // x, z and yaw are packed into the Vector3's x, y and z, so (3f, 12f, 180f) is sent as (3,
        // 12, 180).
        return new EntitySyncData { ID = id, OwnerID = owner, SpawnID = (byte)spawn, Context = context, PositionAndRotation = new Vector3(x, z, yaw), State = (byte)state, Health = health };
    }

    public void Send(params HRDMessageBase[] messages)
    {
        // One bucket per call with ForceUpdate on, whatever the number of messages; with none, an
        // empty bucket is sent.
        var bucket = new BucketSync { ForceUpdate = true };
        bucket.Messages.AddRange(messages);
        Conn.Send(BucketSync.Flag, bucket);
    }

    /// <summary>An enemy on the NPC layer with a body collider.</summary>
    public static HRDNetMinion Npc(ulong id, Vector3 position)
    {
        var go = new GameObject("Npc" + id);
        go.layer = LayerMask.NameToLayer("NPC");
        go.transform.position = position;
        go.AddComponent<CapsuleCollider>().center = new Vector3(0f, 1f, 0f);
        var data = go.AddComponent<HRDNetMinion>();
        data.ID = id;
        data.TargetPosition = position;
        return data;
    }

    /// <summary>The damage received so far, summed by target id, in id order.</summary>
    public SortedDictionary<ulong, int> Damage()
    {
        // Keys stay in ascending order, so a test can compare the result with an ordered array of
        // (id, total) pairs.
        var sum = new SortedDictionary<ulong, int>();
        foreach (var d in Received.OfType<DamageSyncData>())
            sum[d.ID] = (sum.TryGetValue(d.ID, out int s) ? s : 0) + d.Damage;
        return sum;
    }

    public void StepUntil(Func<bool> condition)
    {
        // Each frame first drains the server's incoming messages and then tests the condition;
        // World.StepUntil throws TimeoutException after its default 10 seconds.
        World.StepUntil(() => { Server.Update(); return condition(); });
    }
}

/// <summary>Player control, drops and pickups, structures, the HUD and sound (J13, J14, J20-J22, J30), and the rules under them.</summary>
public class Play
{
    /// <summary>A bare world of one side: game utils and a net manager with the given spawn items.</summary>
    static void Side(HRDNetType side, params HRDSpawnItem[] items)
    {
        // Same setup as MatchPeer.Client but without a peer: the net manager gets its own free
        // port, on which nothing in the test listens.
        World.Reset();
        HRDGameUtils.Data = null;
        EngineLoop.Build(() =>
        {
            new GameObject("GameUtils").AddComponent<HRDGameUtils>();
            var net = new GameObject("NetManager").AddComponent<HRDNetManager>();
            net.NetType = side;
            net.Port = World.FreePort();
            net.SpawnItems = items;
        });
    }

    /// <summary>
    /// The cast throws if the controlled player is not an HRDPlayerBrain.
    /// </summary>
    static HRDPlayerBrain Player { get { return (HRDPlayerBrain)MatchPeer.Controller.Player; } }

    /// <summary>
    /// Inactive children are included so that hidden HUD items such as the countdown can be found;
    /// First throws if no child of type T has the name.
    /// </summary>
    static T Hud<T>(string name) where T : Component { return GameObject.Find("HUD").transform.GetComponentsInChildren<T>(true).First(c => c.name == name); }

    [Fact]
    public void J13_PlayerMovesAimsAttacksDiesAndRespawnsAtThePortal()
    {
        var peer = MatchPeer.Level01(HRDSpawnID.Player_Rifle);
        var data = Player.GetEntityData();

        // Stick steps one frame itself, and ten more frames must carry the player from x 3 past
        // 3.5.
        World.Stick("LeftStick", new Vector2(1f, 0f));
        World.Step(10);
        World.Stick("LeftStick", Vector2.zero);
        Assert.True(Player.transform.position.x > 3.5f);

        // Pushing the aim stick up both turns and fires: the heading must lie within about 2.6
        // degrees of +z (cosine above 0.999).
        World.Stick("RightStick", new Vector2(0f, 1f));
        World.Step(2);
        Assert.Equal(StateType.AttackPrimary, Player.CurrentState);
        Assert.True(Vector3.Dot(Vector3.forward, Player.Heading.normalized) > 0.999f);
        World.Stick("RightStick", Vector2.zero);
        World.Step();
        Assert.Equal(StateType.Navigate, Player.CurrentState);

        // The mouse at the bottom left corner aims down and left of the player; Fire1 attacks.
        Input.mousePresent = true;
        Input.mousePosition = new Vector3(1f, 1f, 0f);
        World.Step(2);
        Assert.True(Player.Heading.x < 0f && Player.Heading.z < 0f);
        Assert.Equal(StateType.Navigate, Player.CurrentState);
        Core.SetButton("Fire1", ButtonState.Down);
        World.Step();
        Assert.Equal(StateType.AttackPrimary, Player.CurrentState);
        Core.SetButton("Fire1", ButtonState.Up);
        World.Step();
        Assert.Equal(StateType.Navigate, Player.CurrentState);

        // Dead at 0 health; the countdown shows and the player comes back at the portal.
        var countDown = Hud<Text>("ReviveCountDown");
        var portal = GameObject.FindGameObjectWithTag(HostScenes.PortalTag).transform.position;
        // Health is set on the entity data taken before the first death, and the later checks read
        // that same object.
        data.Health = 0;
        World.Step(2);
        Assert.Equal(StateType.Dead, Player.CurrentState);
        Assert.True(countDown.gameObject.activeSelf);
        // The countdown starts from 10 seconds.
        Assert.Equal("Respawning in 10.00", countDown.text);
        // 21 frames of 0.5 s make 10.5 s, past the 10 second countdown.
        World.Step(21, 0.5f);
        Assert.Equal((StateType.Navigate, (short)100), (Player.CurrentState, data.Health));
        Assert.True(Vector3.Distance(portal, Player.transform.position) <= 2f);

        // Dead again and revived by a team-mate where it lies: the countdown goes.
        Player.transform.position = new Vector3(3f, 0f, 4f);
        data.Health = 0;
        World.Step(2);
        // A revive for the player sent from another owner id, 6, through the peer.
        peer.Send(new EntityRevive { ID = MatchPeer.Me, OwnerID = 6, Context = 6 });
        // Waits on health because the revive arrives over the network; the position check then
        // shows the player stayed where it lay.
        peer.StepUntil(() => data.Health == 100);
        World.Step(2);
        Assert.Equal(new Vector3(3f, 0f, 4f), Player.transform.position);
        Assert.False(countDown.gameObject.activeSelf);

        // Dead again: the Respawn button brings it back at the portal at once.
        data.Health = 0;
        World.Step(2);
        // The Respawn button is a child of the countdown text.
        countDown.GetComponentInChildren<Button>().onClick.Invoke();
        World.Step(2);
        Assert.Equal(StateType.Navigate, Player.CurrentState);
        Assert.True(Vector3.Distance(portal, Player.transform.position) <= 2f);
        World.Step();
        Assert.False(countDown.gameObject.activeSelf);
        // The test also fails if EngineLoop recorded any exception during the run.
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void J14_RifleDamageToAnEnemyGoesToTheServerAndAnEnemyShotHurtsThePlayerHere()
    {
        // A minion ghost 8 ahead of the player, facing it, then attacking.
        var minion = MatchPeer.State(20, 0, HRDSpawnID.Enemy_Minion, 3f, 12f, 180f, StateType.Navigate);
        var peer = MatchPeer.Level01(HRDSpawnID.Player_Rifle, minion);
        // The same state is sent again with AttackPrimary once the ghost exists, so the minion
        // starts attacking.
        minion.State = (byte)StateType.AttackPrimary;
        peer.Send(minion);
        World.Stick("RightStick", new Vector2(0f, 1f));
        // Aiming up fires the rifle until damage to id 20 reaches the peer.
        peer.StepUntil(() => peer.Damage().ContainsKey(20));
        World.Stick("RightStick", Vector2.zero);

        var hit = peer.Received.OfType<DamageSyncData>().First();
        // The first hit names the player as attacker, with the AssaultRifle damage context.
        Assert.Equal((MatchPeer.Me, (byte)DamageType.AssaultRifle), (hit.Attacker, hit.DamageContext));
        Assert.True(Player.GetEntityData().Health < 100);
        // The minion's shot lowers health on this client, yet no damage to the player is reported
        // to the peer.
        Assert.False(peer.Damage().ContainsKey(MatchPeer.Me));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void J20_WeaponPickupLevelsTheWeaponShowsInTheIndicatorAndIsGone()
    {
        // Pickup 30 lies 3 units ahead of the player, who starts at z 4.
        var pickup = new SimpleSyncEntityData { ID = 30, SpawnID = (byte)HRDSpawnID.WeaponLevelUp, Context = 14, Position = new Vector3(3f, 0f, 7f) };
        var peer = MatchPeer.Level01(HRDSpawnID.Player_Rifle, pickup);
        var weapon = (HRDAssaultRifle)Player.Weapon;

        World.Stick("LeftStick", new Vector2(0f, 1f));
        // Walks forward until the client reports the pickup's id 30 as killed.
        peer.StepUntil(() => peer.Received.Any(m => m is KillSyncData && m.GetID() == 30));
        World.Stick("LeftStick", Vector2.zero);
        World.Step();
        Assert.Equal(Level.One, weapon.CurrentLevel);
        Assert.Equal(InteractableRequrement.WeaponOne, Player.GetEntityData().InventoryContent);
        Assert.True(Hud<Image>("Weapon1").gameObject.activeSelf);
        Assert.False(Hud<Image>("Weapon2").gameObject.activeSelf);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<HRDWeaponUpgradePickup>());
    }

    [Fact]
    public void J21_WallMendsItselfAndStandsAgainAfterItsCountdown()
    {
        // Runs level01 as the server, with no peer.
        World.Reset();
        World.LoadLevel01(HRDNetType.Server, World.FreePort(), Guid.NewGuid());
        World.Step(2);
        var repair = UnityEngine.Object.FindObjectOfType<HRDSelfRepair>();
        var wall = repair.GetComponent<HRDEntityData>();

        wall.Health = 50;
        // 60 frames of 1/30 s make 2 s, so a rise from 50 to 53 or 54 is a mend of about 1.5 to 2
        // per second.
        World.Step(60);
        Assert.InRange(wall.Health, 53, 54);

        wall.Health = 0;
        // After 5 s the bar is between 0.4 and 0.6, and after 11 s in all it is hidden, so the
        // countdown takes about 10 s.
        World.Step(10, 0.5f);
        Assert.True(repair.ReviveBar.gameObject.activeSelf);
        Assert.InRange(repair.ReviveBar.fillAmount, 0.4f, 0.6f);
        World.Step(12, 0.5f);
        Assert.False(repair.ReviveBar.gameObject.activeSelf);
        // The wall stands again with low health and its brain back at Idle.
        Assert.InRange(wall.Health, 1, 3);
        Assert.Equal(StateType.Idle, repair.GetComponent<HRDSimpleBrain>().CurrentState);
    }

    [Fact]
    public void J22_HealthBarsImpactFlashMiniMapAndCameraFollowThePlayer()
    {
        // Player 6 stands at (6, 4) and minion 20 at (3, 10), around the player at (3, 4).
        var peer = MatchPeer.Level01(HRDSpawnID.Player_Rifle,
            MatchPeer.State(6, 6, HRDSpawnID.Player_Shotgun, 6f, 4f, 0f),
            MatchPeer.State(20, 0, HRDSpawnID.Enemy_Minion, 3f, 10f, 180f, StateType.Navigate));
        var sync = Singleton<HRDNetManager>.Instance;
        var other = sync.GetSyncObject(6).transform.Find("FloatingBar");
        var body = Player.GetComponentInChildren<SkinnedMeshRenderer>().material;
        // Kept to check that the flash goes back to this colour.
        var colour = body.color;

        // Own health: the HUD bar and a red flash for a frame or so.
        Player.GetEntityData().Health = 40;
        World.Step();
        // Health 40 of a maximum of 100 fills 0.4 of the bar.
        Assert.Equal(0.4f, Hud<Image>("PlayerHealth").fillAmount);
        // The red channel reads 2.5 during the flash; two frames later the saved colour is back.
        Assert.Equal(2.5f, body.color.r);
        World.Step(2);
        Assert.Equal(colour, body.color);

        // The minimap shows the enemy (red) and the other player (green) around the player, and zooms.
        World.Step(31);
        var miniMap = UnityEngine.Object.FindObjectOfType<HRDUIMiniMap>();
        var dots = miniMap.GetComponentsInChildren<Image>().Where(i => i.gameObject.activeSelf).ToArray();
        // The exact local positions fix where the minion and player 6 land on the map relative to
        // the player.
        Assert.Contains(dots, d => d.color.Equals(Color.red) && d.transform.localPosition == new Vector3(6f, 20f, 0f));
        Assert.Contains(dots, d => d.color.Equals(Color.green) && d.transform.localPosition == new Vector3(12f, 8f, 0f));
        var zoom = miniMap.ParentMap.Find("Zoom").GetComponent<Button>();
        // Each press toggles the map scale between 1.2 and 1.
        zoom.onClick.Invoke();
        Assert.Equal(1.2f, miniMap.ParentMap.localScale.x);
        zoom.onClick.Invoke();
        Assert.Equal(1f, miniMap.ParentMap.localScale.x);

        // Another player at 0: its floating bar empties and shows the dead icon.
        peer.Send(MatchPeer.State(6, 6, HRDSpawnID.Player_Shotgun, 6f, 4f, 0f, StateType.Dead, 0));
        peer.StepUntil(() => other.Find("Life").Find("DeadIcon").gameObject.activeSelf);
        Assert.Equal(0f, other.Find("Health").GetComponent<Image>().fillAmount);

        // The camera has come round to look at the player; the bars over players face it.
        var camera = Camera.main.transform;
        var look = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
        // Cuts the screen-centre ray at the ground plane y 0 by moving origin.y / -direction.y
        // along it; that point must lie within 0.5 of the player.
        var ground = look.origin + look.direction * (look.origin.y / -look.direction.y);
        Assert.True(Vector3.Distance(ground, Player.transform.position) < 0.5f);
        // The bar over player 6 faces the same way as the camera to within about 2.6 degrees.
        Assert.True(Vector3.Dot(camera.forward, other.forward) > 0.999f);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void J22_ServerCameraPansAtTheRightAndBottomEdgesAndCentresAFocusedPoint()
    {
        Side(HRDNetType.Server);
        Transform camera = null;
        EngineLoop.Build(() =>
        {
            // A server side has no level here, so the test builds its own camera with CameraPan.
            camera = new GameObject("Main Camera", typeof(Camera), typeof(CameraPan)).transform;
            camera.tag = "MainCamera";
            camera.SetPositionAndRotation(new Vector3(0f, 20f, -14f), Quaternion.Euler(55f, 0f, 0f));
        });
        // The top-right pixel must pan the camera along +x and +z.
        Input.mousePosition = new Vector3(Screen.width - 1, Screen.height - 1);
        World.Step(3);
        Assert.True(camera.position.x > 0f && camera.position.z > -14f);
        // The bottom-centre pixel must pan it back along z.
        Input.mousePosition = new Vector3(Screen.width / 2, 0f);
        var z = camera.position.z;
        World.Step(3);
        Assert.True(camera.position.z < z);

        // The centred mouse stays off the edges while the camera focuses.
        Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2);
        Core.BroadcastEvent("FocusCamera", this, new Vector3(4f, 2f, 6f), false);
        // 300 frames make 10 s; the screen-centre ray, cut at height 2, must then meet (4, 2, 6)
        // within 0.05.
        World.Step(300);
        var look = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
        Assert.True(Vector3.Distance(look.origin + look.direction * ((look.origin.y - 2f) / -look.direction.y), new Vector3(4f, 2f, 6f)) < 0.05f);
    }

    [Fact]
    public void J30_MusicFollowsTheWavesAndTheWeaponHasItsClip()
    {
        var peer = MatchPeer.Level01(HRDSpawnID.Player_Shotgun);
        var sound = SimpleSingleton<HRDSoundManager>.Instance;
        var music = sound.GetComponent<AudioSource>();
        // The shotgun player's weapon_fx source holds the sound manager's Player_Shotgun clip.
        Assert.Same(sound.Player_Shotgun, Player.transform.Find("weapon_fx").GetComponent<AudioSource>().clip);

        // The arguments are a countdown and a title separated by semicolons; the wave must switch
        // the music to Combat and play it, and FreeRoamMusic must switch it to FreeRoam.
        peer.Conn.Send(EventBroadcastData.Flag, new EventBroadcastData { EventName = "NextWave", Arguments = "10;Wave;", Context = 6 });
        peer.StepUntil(() => music.clip == sound.Combat);
        Assert.True(music.isPlaying);
        peer.Conn.Send(EventBroadcastData.Flag, new EventBroadcastData { EventName = "FreeRoamMusic", Arguments = "", Context = 6 });
        peer.StepUntil(() => music.clip == sound.FreeRoam);
    }

    [Fact]
    public void EntityDataClampsHealthAndKeepsItemsByFlag()
    {
        World.Reset();
        var data = new GameObject("Entity").AddComponent<HRDNetMinion>();
        // Health is clamped to the current maximum, 100, and to 0; setting 150 at full health
        // changes nothing, so HasHealthChanged stays false.
        data.Health = 150;
        Assert.Equal(100, data.Health);
        Assert.False(data.HasHealthChanged);
        data.Health = -20;
        Assert.Equal(0, data.Health);
        // HasHealthChanged reads true once and false the next time, so reading it clears it.
        Assert.True(data.HasHealthChanged);
        Assert.False(data.HasHealthChanged);
        // Two calls take the maximum to 200, and 250 is clamped to it.
        data.AddMaxHealth();
        data.AddMaxHealth();
        data.Health = 250;
        Assert.Equal((200, 200), (data.CurrentMaxHealth, data.Health));

        var part = new object();
        object item = null;
        data.AddItem(InteractableRequrement.Parts, part);
        data.AddItem(InteractableRequrement.Charge, 1);
        // A mask with any matching flag finds the item: Parts | HealthOne returns the Parts object
        // and removes its flag, leaving Charge.
        Assert.True(data.GetItem(InteractableRequrement.Parts | InteractableRequrement.HealthOne, ref item));
        Assert.Same(part, item);
        Assert.Equal(InteractableRequrement.Charge, data.InventoryContent);
        // Parts cannot be taken a second time.
        Assert.False(data.GetItem(InteractableRequrement.Parts, ref item));

        data.ResetData();
        // ResetData sets maximum and health back to 100 and empties the inventory.
        Assert.Equal((100, 100, InteractableRequrement.None), (data.CurrentMaxHealth, data.Health, data.InventoryContent));
        Assert.False(data.GetItem(InteractableRequrement.Charge, ref item));
    }

    [Fact]
    public void OnlyTheServersCopyOfAKilledEnemyDropsAPickup()
    {
        // The same setup runs once as a client and once as the server, and Side resets the world
        // on each pass.
        foreach (var side in new[] { HRDNetType.Client, HRDNetType.Server })
        {
            var pickup = HostScenes.WeaponPickupPrefab();
            // The net manager gets a WeaponLevelUp spawn item made from the pickup prefab.
            Side(side, HostScenes.NpcItem(HRDSpawnID.WeaponLevelUp, pickup, pickup));
            HRDNetMinion enemy = null;
            EngineLoop.Build(() =>
            {
                new GameObject("DropManager").AddComponent<HRDDropManager>().IDs = new[] { HRDSpawnID.WeaponLevelUp };
                enemy = MatchPeer.Npc(3, new Vector3(0f, 0f, 4f));
                enemy.gameObject.AddComponent<HRDEntityDrop>().RatioToDrop = 1;
            });
            World.Step(2);
            enemy.Health = 0;
            World.Step();
            // Killing the enemy and then destroying it must leave one pickup on the server and
            // none on the client.
            UnityEngine.Object.Destroy(enemy.gameObject);
            World.Step();
            Assert.Equal(side == HRDNetType.Server ? 1 : 0, UnityEngine.Object.FindObjectsOfType<HRDWeaponUpgradePickup>().Length);
        }
    }
}
