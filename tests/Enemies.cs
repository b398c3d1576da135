using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Keeps the calls of a Core event while it is alive.</summary>
sealed class EventLog : IDisposable
{
    readonly string name;
    public readonly List<object[]> Calls = new List<object[]>();

    public EventLog(string name)
    {
        this.name = name;
        Core.SubscribeEvent(name, On);
    }

    void On(object sender, params object[] args) { Calls.Add(args); }

    public void Dispose() { Core.UnsubscribeEvent(name, On); }
}

/// <summary>The worlds the enemy and wave tests play in, and the peers the tests play.</summary>
static class EnemyWorld
{
    public static HRDNetManager Manager { get { return Singleton<HRDNetManager>.Instance; } }

    /// <summary>level01 as the action server loads it on StartGame.</summary>
    public static void StartServer(int port)
    {
        World.Reset();
        World.LoadLevel01(HRDNetType.Server, port, Guid.NewGuid());
        World.Step(2);
    }

    /// <summary>A bare match server: game utils and a net manager with the enemies' spawn table.</summary>
    public static void BareServer()
    {
        World.Reset();
        HRDGameUtils.Data = null;
        EngineLoop.Build(() =>
        {
            new GameObject("GameUtils").AddComponent<HRDGameUtils>();
            var net = new GameObject("NetManager").AddComponent<HRDNetManager>();
            net.NetType = HRDNetType.Server;
            net.Port = World.FreePort();
            net.SpawnItems = HostScenes.EnemySpawnItems().ToArray();
        });
        World.Step();
    }

    public static T Spawn<T>(HRDSpawnID id, float x, float z)
    {
        return Manager.Spawn(id, new Vector3(x, 0f, z), Quaternion.identity).GetComponent<T>();
    }

    /// <summary>A match client played by the test, registered as "alpha".</summary>
    public class Peer
    {
        public readonly NetworkClient Net = new NetworkClient();
        public ulong ID;
        public readonly List<HRDMessageBase> Received = new List<HRDMessageBase>();

        public Peer(int port)
        {
            Net.RegisterHandler(NewAgentID.Flag, m => ID = m.ReadMessage<NewAgentID>().ID);
            Net.RegisterHandler(BucketSync.Flag, m => Received.AddRange(m.ReadMessage<BucketSync>().Messages));
            Net.RegisterHandler(EventBroadcastData.Flag, m => Received.Add(m.ReadMessage<EventBroadcastData>()));
            Net.Connect("127.0.0.1", port);
            World.StepUntil(() => Net.isConnected);
            Net.Send(PlayerRegister.Flag, new PlayerRegister { Nickname = "alpha" });
            World.StepUntil(() => ID != 0 && Received.Count > 0);
        }

        public IEnumerable<EventBroadcastData> Events(string name)
        {
            return Received.OfType<EventBroadcastData>().Where(e => e.EventName == name);
        }

        public void Send(params HRDMessageBase[] messages)
        {
            var bucket = new BucketSync();
            bucket.Messages.AddRange(messages);
            Net.Send(BucketSync.Flag, bucket);
        }
    }

    public const ulong Me = 5, GeneratorID = 1;

    /// <summary>A match server played by the test.</summary>
    public class StandInServer
    {
        public readonly NetworkServerSimple Net = new NetworkServerSimple();
        public NetworkConnection Conn;
        public readonly List<HRDMessageBase> Received = new List<HRDMessageBase>();

        public StandInServer(int port)
        {
            Net.RegisterHandler(PlayerRegister.Flag, m => Conn = m.conn);
            Net.RegisterHandler(BucketSync.Flag, m => Received.AddRange(m.ReadMessage<BucketSync>().Messages));
            Assert.True(Net.Listen(port));
        }

        public void Until(Func<bool> condition, float seconds = 10f)
        {
            World.StepUntil(() => { Net.Update(); return condition(); }, seconds);
        }

        /// <summary>Steps simulated seconds in tenths, serving the client meanwhile; each tenth waits a
        /// moment of real time, so what either side sent has arrived by the next.</summary>
        public void Play(float seconds)
        {
            for (int i = 0; i < seconds * 10; i++) { Net.Update(); World.Step(1, 0.1f); System.Threading.Thread.Sleep(5); }
        }

        public void Send(bool force, params HRDMessageBase[] messages)
        {
            var bucket = new BucketSync { ForceUpdate = force };
            bucket.Messages.AddRange(messages);
            Conn.Send(BucketSync.Flag, bucket);
        }
    }

    public static EntitySyncData State(ulong id, HRDSpawnID spawn, StateType state, float x, float z, float yaw = 0f)
    {
        return new EntitySyncData { ID = id, OwnerID = id == Me ? Me : 0, SpawnID = (byte)spawn, Context = id == Me ? (byte)22 : (byte)14, PositionAndRotation = new Vector3(x, z, yaw), State = (byte)state, Health = 100 };
    }

    /// <summary>level01 as the lobby client loads it on StartGame, with this client's player (id 5,
    /// at 0,0) and the generator (id 1, at 3,4).</summary>
    public static StandInServer StartClient()
    {
        World.Reset();
        int port = World.FreePort();
        var server = new StandInServer(port);
        HRDGameUtils.Settings = new HRDGameSettings { Nickname = "alpha" };
        World.LoadLevel01(HRDNetType.Client, port, Guid.NewGuid());
        server.Until(() => server.Conn != null);
        server.Conn.Send(NewAgentID.Flag, new NewAgentID { ID = Me });
        server.Send(true, State(GeneratorID, HRDSpawnID.Generator, StateType.Idle, 3f, 4f), State(Me, HRDSpawnID.Player_Rifle, StateType.Navigate, 0f, 0f));
        server.Until(() => Manager.GetSyncObject(Me) != null && Manager.GetSyncObject(GeneratorID) != null);
        return server;
    }
}

/// <summary>Enemies on the server (J16) and their ghosts on the clients (J17).</summary>
public class Enemies
{
    static HRDNetManager Manager { get { return EnemyWorld.Manager; } }

    [Fact]
    public void J16_EnemiesChaseShootRamSpawnAndReportKills()
    {
        int port = World.FreePort();
        EnemyWorld.StartServer(port);
        var peer = new EnemyWorld.Peer(port);
        using (var kills = new EventLog("OneNPCKilled"))
        {
            var minion = EnemyWorld.Spawn<HRDMinionShooterBrain>(HRDSpawnID.Enemy_Minion, 0f, 11f);
            var drone = EnemyWorld.Spawn<HRDSuicideMinionBrain>(HRDSpawnID.Enemy_SuicideDrone, 6f, 8f);
            var turret = EnemyWorld.Spawn<HRDTurretBrain>(HRDSpawnID.Enemy_Turret, -5f, 6f);
            var mech = EnemyWorld.Spawn<HRDMinionShooterBrain>(HRDSpawnID.Enemy_BabyDMech, 5f, 3f);
            World.Step();
            ulong droneID = drone.GetEntityData().ID;
            var generator = GameObject.FindGameObjectWithTag(HostScenes.AlphaBaseTag).transform;
            mech.RequestChangeState(StateType.AttackPrimary, generator);
            mech.ChangeState(StateType.AttackSecondary);

            // The minion closes in to weapon range and shoots; the turret turns to its target and
            // fires; the drone rams its target and dies; the mech's spawn gun adds drones outside the wave.
            bool minionShot = false, turretShot = false;
            World.StepUntil(() => (minionShot |= minion.CurrentState == StateType.AttackPrimary)
                & (turretShot |= turret.CurrentState == StateType.AttackPrimary) & drone == null, 20f, 0.1f);
            // Once blown up, the drone stays dead: one kill goes out for it.
            Assert.Single(peer.Received, m => m is KillSyncData k && k.ID == droneID);
            Assert.Single(kills.Calls);
            var spawned = Object.FindObjectsOfType<HRDSuicideMinionBrain>().Select(b => b.GetEntityData());
            Assert.Contains(spawned, d => !d.IncludedInWave);

            // A shot minion dies: the kill goes to the clients and to the wave.
            ulong id = minion.GetEntityData().ID;
            minion.GetEntityData().Health = 0;
            World.StepUntil(() => peer.Received.Any(m => m is KillSyncData k && k.ID == id));
            Assert.Equal(StateType.Dead, minion.CurrentState);
            Assert.False(minion.GetComponent<CapsuleCollider>().enabled);
            Assert.Equal(2, kills.Calls.Count);
        }

        // A turret holding its target's look rotation with the other sign is facing it: it attacks.
        var player = Manager.GetSyncObject(peer.ID).transform;
        var facing = EnemyWorld.Spawn<HRDTurretBrain>(HRDSpawnID.Enemy_Turret, player.position.x + 8f, player.position.z);
        var away = player.position - facing.transform.position;
        away.y = 0f;
        var look = Quaternion.LookRotation(away, Vector3.up);
        facing.transform.rotation = new Quaternion(-look.x, -look.y, -look.z, -look.w);
        World.StepUntil(() => facing.CurrentState == StateType.AttackPrimary, 5f, 0.1f);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void MineHurtsMostAtItsCentreAndOneStartedButNeverTouchedGoes()
    {
        var server = EnemyWorld.StartClient();
        var player = Manager.GetSyncObject(EnemyWorld.Me).GetComponent<HRDEntityData>();
        var mines = Object.FindObjectsOfType<HRDExplodeOnImpact>().OrderBy(m => m.transform.position.x).ToArray();
        mines[1].StartAttack();
        player.transform.position = mines[0].transform.position;
        server.Play(6f);
        Assert.Equal(70, player.Health);
        Assert.True(mines[0] != null && mines[1] == null);
    }

    [Fact]
    public void SpawnGunStoppedDuringARoundStopsWhenTheRoundEnds()
    {
        EnemyWorld.BareServer();
        HRDSpawnGun gun = null;
        EngineLoop.Build(() =>
        {
            gun = new GameObject("Gun").AddComponent<HRDSpawnGun>();
            gun.SpawnIDs = new[] { HRDSpawnID.Enemy_Turret };
            gun.SpawnsPerRound = 2;
        });
        gun.StartAttack();
        World.Step(24, 0.1f);
        Assert.Single(Object.FindObjectsOfType<HRDTurretBrain>());
        gun.StopAttack();
        World.Step(60, 0.1f);
        Assert.Equal(2, Object.FindObjectsOfType<HRDTurretBrain>().Length);
    }

    static bool Attacking(HRDBossBrain boss)
    {
        return boss.CurrentState == StateType.AttackPrimary || boss.CurrentState == StateType.AttackSecondary || boss.CurrentState == StateType.AttackTertiary;
    }

    [Fact]
    public void J16_BossAttacksTheBaseAndDies()
    {
        int port = World.FreePort();
        EnemyWorld.StartServer(port);
        var peer = new EnemyWorld.Peer(port);
        var boss = EnemyWorld.Spawn<HRDBossBrain>(HRDSpawnID.Enemy_BossA, 0f, 8f);

        // It engages the generator and picks a pattern; the clients get the pattern's targets.
        World.StepUntil(() => Attacking(boss), 20f, 0.1f);
        ulong generator = GameObject.FindGameObjectWithTag(HostScenes.AlphaBaseTag).GetComponent<HRDEntityData>().ID;
        World.StepUntil(() => peer.Received.OfType<RememberTargetSyncData>().Any(r => r.TargetIDs.Contains(generator)));

        // Death gets through the pattern's lock-out.
        using (var kills = new EventLog("OneNPCKilled"))
        {
            boss.GetEntityData().Health = 0;
            World.Step();
            Assert.Equal(StateType.Dead, boss.CurrentState);
            Assert.Single(kills.Calls);
        }
        World.StepUntil(() => peer.Received.Any(m => m is KillSyncData k && k.ID == boss.GetEntityData().ID));
        Assert.Empty(EngineLoop.Exceptions);
    }

    /// <summary>A structure on the GoodNPC layer.</summary>
    static GameObject Wall(float x, float z)
    {
        var wall = new GameObject("Wall");
        wall.layer = LayerMask.NameToLayer("GoodNPC");
        wall.transform.position = new Vector3(x, 0f, z);
        wall.AddComponent<BoxCollider>();
        wall.AddComponent<HRDNetMinion>();
        return wall;
    }

    static Transform Home(float z)
    {
        var home = new GameObject("Home").transform;
        home.position = new Vector3(0f, 0f, z);
        SimpleSingleton<HRDGameUtils>.Instance.Remember(ObjectiveTag.AlphaBase.ToString(), home);
        return home;
    }

    [Fact]
    public void BossIsHeldInItsPatternUntilItEndsThenGoesOn()
    {
        EnemyWorld.BareServer();
        Home(-30f);
        var boss = EnemyWorld.Spawn<HRDBossBrain>(HRDSpawnID.Enemy_BossA, 0f, 0f);
        var wall = Wall(4f, 0f);
        World.StepUntil(() => Attacking(boss), 5f, 0.1f);

        var targets = new[] { wall.transform };
        Assert.False(boss.RequestChangeState(StateType.Engaged, targets));
        Assert.False(boss.RequestChangeState(StateType.AttackSecondary, targets));

        // With nothing left in sight, the boss heads for the base once the pattern is over.
        Object.Destroy(wall);
        World.StepUntil(() => boss.transform.position.z < -1f, 40f, 0.1f);
        Assert.False(Attacking(boss));
    }

    [Fact]
    public void J16_BossPatternsOnTheClientHurtThePlayerAndTheGenerator()
    {
        var server = EnemyWorld.StartClient();
        var player = Manager.GetSyncObject(EnemyWorld.Me).GetComponent<HRDEntityData>();
        player.CurrentMaxHealth = player.Health = 10000;
        const ulong Boss = 40;
        server.Send(false, EnemyWorld.State(Boss, HRDSpawnID.Enemy_BossA, StateType.Navigate, 0f, 6f));
        server.Until(() => Manager.GetSyncObject(Boss) != null);
        server.Play(0.5f);
        Action<StateType, ulong[]> attack = (pattern, targets) =>
        {
            server.Send(false, new RememberTargetSyncData { ID = Boss, Context = 12, RememberTag = ObjectiveTag.InProximity.ToString(), TargetIDs = targets },
                EnemyWorld.State(Boss, HRDSpawnID.Enemy_BossA, pattern, 0f, 6f));
        };
        Func<int> balls = () => Object.FindObjectsOfType<HRDMissileController>().Count(m => m.name.StartsWith("EnergyBall"));

        // Balls, semi-tracker, windmill and hot potato; the balls stop once the pattern is over.
        attack(StateType.AttackPrimary, new[] { EnemyWorld.Me, EnemyWorld.GeneratorID });
        server.Play(8f);
        server.Send(false, EnemyWorld.State(Boss, HRDSpawnID.Enemy_BossA, StateType.Navigate, 0f, 6f));
        server.Play(5f);
        Assert.Equal(0, balls());

        // Missile flourish, rain of missiles, a pause, bullet spin and bullet rain.
        attack(StateType.AttackSecondary, new[] { EnemyWorld.Me, EnemyWorld.GeneratorID });
        server.Play(13f);
        server.Send(false, EnemyWorld.State(Boss, HRDSpawnID.Enemy_BossA, StateType.Navigate, 0f, 6f));
        server.Play(1f);

        // Hot on your heels (for its attack duration), spin cycle, laser sweep (at its radius, the
        // beam along the emitter) and laser flurry, on a single target.
        attack(StateType.AttackTertiary, new[] { EnemyWorld.Me });
        server.Play(4f);
        Assert.DoesNotContain(Object.FindObjectsOfType<BulletReticleController>(), r => r.isAttacking);
        server.Play(5f);
        var sweep = Object.FindObjectsOfType<LaserEmitterController>().Where(l => l.isAttacking).ToArray();
        Assert.Equal(2, sweep.Length);
        foreach (var laser in sweep)
        {
            Assert.Equal(0.5f, laser.laserRadius);
            var line = laser.GetComponent<LineRenderer>();
            Assert.True(Vector3.Dot((line.GetPosition(1) - line.GetPosition(0)).normalized, laser.transform.forward) > 0.99f);
        }
        server.Play(5f);

        // A pattern on one target still running when one on two targets starts: its last attack,
        // the hot potato, still goes at its own target.
        server.Send(false, EnemyWorld.State(Boss, HRDSpawnID.Enemy_BossA, StateType.Navigate, 0f, 6f));
        attack(StateType.AttackPrimary, new[] { EnemyWorld.Me });
        server.Play(4f);
        server.Send(false, EnemyWorld.State(Boss, HRDSpawnID.Enemy_BossA, StateType.Navigate, 0f, 6f));
        attack(StateType.AttackSecondary, new[] { EnemyWorld.Me, EnemyWorld.GeneratorID });
        server.Until(() => Object.FindObjectsOfType<HRDMissileController>().Any(m => m.isHoming
            && Vector3.Dot(m.transform.forward, (player.transform.position - m.transform.position).normalized) > 0.9f), 2f);
        Assert.Empty(EngineLoop.Exceptions);
        Assert.True(player.Health < 10000);

        // What the client sends for the generator takes effect on the match server.
        var sent = server.Received.OfType<DamageSyncData>().Where(d => d.ID == EnemyWorld.GeneratorID).ToArray();
        Assert.NotEmpty(sent);
        int port = World.FreePort();
        EnemyWorld.StartServer(port);
        var peer = new EnemyWorld.Peer(port);
        var generator = GameObject.FindGameObjectWithTag(HostScenes.AlphaBaseTag).GetComponent<HRDEntityData>();
        short before = generator.Health;
        foreach (var d in sent) d.ID = generator.ID;
        peer.Send(sent);
        World.StepUntil(() => generator.Health < before);
    }

    [Fact]
    public void BossGhostAimsAtItsTargetsUsesItsWholePoolAndTakesItAlong()
    {
        EnemyWorld.StartClient();
        var o = new Vector3(20f, 0f, 20f);
        var boss = Object.Instantiate(HostScenes.BossPrefab(false), o, Quaternion.Euler(0f, 90f, 0f)).GetComponent<HRDBossBrain>();
        boss.bulletReticleCount = 2;
        HRDAttackStructure[] p = boss.PrimaryAttack, s = boss.SecondaryAttack;
        boss.PrimaryAttack = new[] { p[1] };
        boss.SecondaryAttack = new[] { p[3], s[4], s[3] };
        Transform a = new GameObject("A").transform, b = new GameObject("B").transform;
        a.position = o + new Vector3(0f, 0f, -6f);
        b.position = o + new Vector3(6f, 0f, 0f);
        World.Step();
        Action<StateType, Transform[]> attack = (pattern, targets) =>
        {
            boss.ChangeState(StateType.Navigate);
            boss.Remember(ObjectiveTag.InProximity.ToString(), targets);
            Assert.True(boss.RequestChangeState(pattern));
        };

        // A semi-tracker opens a pattern on fewer targets than the last; the hot potato leaves
        // facing its target; bullet rain and spin take both reticles, and both go with the boss.
        attack(StateType.AttackPrimary, new[] { a, b });
        attack(StateType.AttackPrimary, new[] { a });
        attack(StateType.AttackSecondary, new[] { a });
        var missile = Object.FindObjectsOfType<HRDMissileController>().Single(m => m.name.StartsWith("Missile"));
        Assert.True(Vector3.Dot(missile.transform.forward, Vector3.back) > 0.99f);
        World.Step(80, 0.1f);
        Assert.All(Object.FindObjectsOfType<BulletReticleController>(), r => Assert.True(Vector3.Distance(r.transform.position, o) > 1f));
        Object.Destroy(boss.gameObject);
        World.Step(2);
        Assert.Empty(Object.FindObjectsOfType<BulletReticleController>());
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void MissileLandingWhereNobodyStandsEndsItsStrike()
    {
        EnemyWorld.BareServer();
        MissileReticleController reticle = null;
        GameObject missile = null;
        EngineLoop.Build(() =>
        {
            reticle = Object.Instantiate(HostScenes.MissileReticlePrefab()).GetComponent<MissileReticleController>();
            missile = new GameObject("Missile", typeof(HRDMissileController));
        });
        reticle.PrepareAndStartAttack(2f, 0.5f, new HRDAttackStructure { Prefab = missile });
        World.Step(10, 0.1f);
        Assert.False(reticle.isAttacking);
    }

    [Fact]
    public void J17_GhostsMirrorTheServersStates()
    {
        var server = EnemyWorld.StartClient();
        var player = Manager.GetSyncObject(EnemyWorld.Me).GetComponent<HRDEntityData>();
        const ulong Minion = 20, Turret = 21, Drone = 22, ChargeDrone = 23;
        server.Send(false,
            EnemyWorld.State(Minion, HRDSpawnID.Enemy_Minion, StateType.Navigate, 0f, 6f, 180f),
            EnemyWorld.State(Turret, HRDSpawnID.Enemy_Turret, StateType.Idle, -6f, 6f),
            EnemyWorld.State(Drone, HRDSpawnID.Enemy_SuicideDrone, StateType.Engaged, 1.5f, 2f),
            EnemyWorld.State(ChargeDrone, HRDSpawnID.ChargeDrone, StateType.Navigate, 6f, 0f));
        server.Until(() => Manager.GetSyncObject(ChargeDrone) != null);
        server.Play(0.5f);
        var minion = Manager.GetSyncObject(Minion);
        var turret = Manager.GetSyncObject(Turret);
        var drone = Manager.GetSyncObject(Drone);
        var chargeDrone = Manager.GetSyncObject(ChargeDrone);

        // Attacking: the minion's animator and rifle (hitting this player), the turret's, the drone's animator.
        server.Send(false,
            EnemyWorld.State(Minion, HRDSpawnID.Enemy_Minion, StateType.AttackPrimary, 0f, 4f, 180f),
            EnemyWorld.State(Turret, HRDSpawnID.Enemy_Turret, StateType.AttackPrimary, -6f, 6f),
            EnemyWorld.State(ChargeDrone, HRDSpawnID.ChargeDrone, StateType.Interact, 6f, 0f));
        server.Play(1f);
        Assert.Equal(2, minion.GetComponent<Animator>().GetInteger("state"));
        Assert.Equal(new Vector3(0f, 0f, 4f), minion.transform.position, new Vector3Near());
        Assert.Equal(2, turret.GetComponentInChildren<Animator>().GetInteger("state"));
        Assert.Equal((int)StateType.Interact, chargeDrone.GetComponent<Animator>().GetInteger("state"));
        Assert.True(player.Health < 100);

        // Dead: the minion's hit collider is off and it goes; the turret hides its head until it is
        // back up; the drone blows up next to this player and the generator.
        server.Send(false,
            EnemyWorld.State(Minion, HRDSpawnID.Enemy_Minion, StateType.Dead, 0f, 4f, 180f),
            EnemyWorld.State(Turret, HRDSpawnID.Enemy_Turret, StateType.Dead, -6f, 6f));
        server.Play(0.2f);
        Assert.False(minion.GetComponent<CapsuleCollider>().enabled);
        Assert.False(turret.transform.Find("Head").gameObject.activeSelf);
        short health = player.Health;
        server.Send(false, EnemyWorld.State(Drone, HRDSpawnID.Enemy_SuicideDrone, StateType.Dead, 1.5f, 2f));
        server.Play(2.5f);
        Assert.True(minion == null && drone == null);
        int blast = health - player.Health;
        Assert.True(blast > 0);
        Assert.Contains(server.Received, m => m is DamageSyncData d && d.ID == EnemyWorld.GeneratorID && d.DamageContext == (byte)DamageType.AreaDamage);
        server.Send(false, EnemyWorld.State(Turret, HRDSpawnID.Enemy_Turret, StateType.Idle, -6f, 6f));
        server.Play(0.2f);
        Assert.True(turret.transform.Find("Head").gameObject.activeSelf);

        // The boss's ghost enters Dead as the server's does and goes with the kill message after it.
        const ulong Boss = 24;
        server.Send(false, EnemyWorld.State(Boss, HRDSpawnID.Enemy_BossA, StateType.Navigate, 0f, 12f));
        server.Until(() => Manager.GetSyncObject(Boss) != null);
        var boss = Manager.GetSyncObject(Boss).GetComponent<HRDBossBrain>();
        server.Send(false, EnemyWorld.State(Boss, HRDSpawnID.Enemy_BossA, StateType.Dead, 0f, 12f),
            new KillSyncData { ID = Boss, Context = (byte)(SyncContext.ServerSync | SyncContext.ServerSim | SyncContext.ClientSim) });
        server.Play(0.2f);
        Assert.Equal(StateType.Dead, boss.CurrentState);
        Assert.Null(Manager.GetSyncObject(Boss));
        server.Play(2.5f);
        Assert.True(boss == null);

        // A kill message before the Dead state: no ghost of a minion or a boss is left in the level,
        // and a drone next to this player blows up once, as with its Dead state alone.
        const ulong Killed = 25, KilledBoss = 26, KilledDrone = 27;
        server.Send(false, EnemyWorld.State(Killed, HRDSpawnID.Enemy_Minion, StateType.Navigate, 3f, 8f),
            EnemyWorld.State(KilledBoss, HRDSpawnID.Enemy_BossA, StateType.Navigate, 0f, 12f),
            EnemyWorld.State(KilledDrone, HRDSpawnID.Enemy_SuicideDrone, StateType.Engaged, 1.5f, 2f));
        server.Until(() => new[] { Killed, KilledBoss, KilledDrone }.All(id => Manager.GetSyncObject(id) != null));
        server.Play(0.2f);
        health = player.Health;
        server.Send(false, new KillSyncData { ID = Killed, Context = (byte)(SyncContext.ServerSync | SyncContext.ServerSim | SyncContext.ClientSim) },
            EnemyWorld.State(Killed, HRDSpawnID.Enemy_Minion, StateType.Dead, 3f, 8f),
            new KillSyncData { ID = KilledBoss, Context = (byte)(SyncContext.ServerSync | SyncContext.ServerSim | SyncContext.ClientSim) },
            EnemyWorld.State(KilledBoss, HRDSpawnID.Enemy_BossA, StateType.Dead, 0f, 12f),
            new KillSyncData { ID = KilledDrone, Context = (byte)(SyncContext.ClientSync | SyncContext.ServerSim) },
            EnemyWorld.State(KilledDrone, HRDSpawnID.Enemy_SuicideDrone, StateType.Dead, 1.5f, 2f));
        server.Play(2.5f);
        Assert.DoesNotContain(Object.FindObjectsOfType<HRDNetMinion>(), m => m.ID == Killed);
        Assert.DoesNotContain(Object.FindObjectsOfType<HRDNetBoss>(), b => b.ID == KilledBoss);
        Assert.Equal(blast, health - player.Health);
        Assert.Empty(EngineLoop.Exceptions);
    }

    class Vector3Near : IEqualityComparer<Vector3>
    {
        public bool Equals(Vector3 a, Vector3 b) { return Vector3.Distance(a, b) < 0.05f; }
        public int GetHashCode(Vector3 v) { return 0; }
    }

    [Fact]
    public void VolitionDoesTheHighestObjectiveThatSucceeds()
    {
        EnemyWorld.BareServer();
        var home = Home(-20f);
        var minion = EnemyWorld.Spawn<HRDMinionShooterBrain>(HRDSpawnID.Enemy_Minion, 0f, 0f);

        // Nothing in sight: the attack objective drops out and the minion walks home.
        World.Step(3);
        Assert.Equal(StateType.Navigate, minion.CurrentState);
        Assert.Equal(home.position, minion.agent.destination);

        // A structure in sight: the attack objective is raised above going home.
        Wall(4f, 0f);
        World.Step(40);
        Assert.Equal(StateType.AttackPrimary, minion.CurrentState);
    }

    [Fact]
    public void MinionGivesUpATargetThatDied()
    {
        EnemyWorld.BareServer();
        var minion = EnemyWorld.Spawn<HRDMinionShooterBrain>(HRDSpawnID.Enemy_Minion, 0f, 0f);
        var target = EnemyWorld.Spawn<HRDTurretBrain>(HRDSpawnID.Enemy_Turret, 0f, 5f);
        World.Step();
        minion.RequestChangeState(StateType.AttackPrimary, target.transform);
        World.Step(3);
        Assert.Equal(StateType.AttackPrimary, minion.CurrentState);

        target.GetEntityData().Health = 0;
        World.Step(2);
        Assert.Equal(StateType.Navigate, minion.CurrentState);
    }
}
