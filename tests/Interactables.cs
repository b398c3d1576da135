using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>HRDInteractable (J19) and the charge drone (J18), in level01.</summary>
public class Interactables
{
    /// <summary>Loads level01 as the match server.</summary>
    static void StartServer()
    {
        World.Reset();
        World.LoadLevel01(HRDNetType.Server, World.FreePort(), Guid.NewGuid());
        World.Step(2);
    }

    [Fact]
    public void J18_ChargeDroneTakesChargeAtThePortAndDeliversItToTheGenerator()
    {
        StartServer();
        var drone = UnityEngine.Object.FindObjectOfType<HRDDroneBrain>().GetEntityData();
        var generator = GameObject.FindGameObjectWithTag(HostScenes.AlphaBaseTag).GetComponent<HRDEntityData>();
        generator.Health = 40;

        World.StepUntil(() => (drone.InventoryContent & InteractableRequrement.Charge) != 0, 20f, 0.1f);
        Assert.Equal(40, generator.Health);
        World.StepUntil(() => generator.Health > 40, 20f, 0.1f);
        Assert.Equal(generator.CurrentMaxHealth, generator.Health);
        Assert.Equal(InteractableRequrement.None, drone.InventoryContent);

        // A client's copy of the generator, engaged by a player walking past, reports its state
        // while the drone's next delivery runs: the delivery still ends, and the drone delivers again.
        var use = generator.GetComponent<HRDInteractable>();
        var client = new NetworkClient();
        client.Connect("127.0.0.1", HRDGameUtils.Data.Port);
        World.StepUntil(() => client.isConnected);
        int changes = 0;
        use.OnChangeState += (state, user) => changes++;
        Action<InteractState> report = state =>
        {
            int seen = changes;
            var bucket = new BucketSync();
            bucket.Messages.Add(new InteractableData { ID = generator.ID, OwnerID = 5, Context = (byte)generator.Context, State = (byte)state });
            client.Send(BucketSync.Flag, bucket);
            World.StepUntil(() => changes > seen, 5f, 0.01f);
        };
        for (int trip = 0; trip < 2; trip++)
        {
            generator.Health = 40;
            World.StepUntil(() => use.ItemState == InteractState.InUse, 20f, 0.1f);
            report(InteractState.Engaged);
            report(InteractState.Enabled);
            Assert.Equal(InteractState.InUse, use.ItemState);
            World.StepUntil(() => generator.Health > 40, 5f, 0.1f);
            Assert.Equal(InteractableRequrement.None, drone.InventoryContent);
        }
        client.Shutdown();
        Assert.Empty(EngineLoop.Exceptions);
    }

    /// <summary>Presses a touch button at the start of a frame, where the EventSystem runs, before
    /// the scripts that read it.</summary>
    class Press : MonoBehaviour
    {
        public VirtualButton Button;

        void Update()
        {
            if (Button != null) Button.OnPointerDown(new PointerEventData());
            Button = null;
        }
    }

    const ulong Me = 5, Other = 6;

    /// <summary>Loads level01 as the match client against a server played here, which gives it its
    /// player (5) and a team-mate (6); returns what the client sends.</summary>
    static List<HRDMessageBase> StartClient(out NetworkServerSimple server)
    {
        World.Reset();
        int port = World.FreePort();
        var net = server = new NetworkServerSimple();
        var received = new List<HRDMessageBase>();
        NetworkConnection conn = null;
        net.RegisterHandler(PlayerRegister.Flag, m => conn = m.conn);
        net.RegisterHandler(BucketSync.Flag, m => received.AddRange(m.ReadMessage<BucketSync>().Messages));
        Assert.True(net.Listen(port));
        HRDGameUtils.Settings = new HRDGameSettings { Nickname = "alpha" };
        World.LoadLevel01(HRDNetType.Client, port, Guid.NewGuid());
        World.StepUntil(() => { net.Update(); return conn != null; });

        conn.Send(NewAgentID.Flag, new NewAgentID { ID = Me });
        var bucket = new BucketSync { ForceUpdate = true };
        bucket.Messages.Add(new EntitySyncData { ID = Me, OwnerID = Me, SpawnID = (byte)HRDSpawnID.Player_Rifle, Context = 22, PositionAndRotation = new Vector3(3f, 4f, 0f), Health = 100 });
        bucket.Messages.Add(new EntitySyncData { ID = Other, OwnerID = Other, SpawnID = (byte)HRDSpawnID.Player_Rifle, Context = 22, PositionAndRotation = new Vector3(7f, 4f, 0f), Health = 100 });
        conn.Send(BucketSync.Flag, bucket);
        World.StepUntil(() => { net.Update(); return Controller.Player != null && Singleton<HRDNetManager>.Instance.GetSyncObject(Other) != null; });
        World.Step();
        return received;
    }

    static HRDPlayerController Controller { get { return UnityEngine.Object.FindObjectOfType<HRDPlayerController>(); } }

    /// <summary>Walks the player along +x until it engages something.</summary>
    static void WalkToEngage()
    {
        World.Stick("LeftStick", new Vector2(1f, 0f));
        World.StepUntil(() => Controller.EngagedInteractable != null);
        World.Stick("LeftStick", Vector2.zero);
    }

    static void PressAction()
    {
        var press = UnityEngine.Object.FindObjectOfType<HRDGameUtils>().gameObject.AddComponent<Press>();
        press.Button = GameObject.Find("Action").GetComponent<VirtualButton>();
        World.Step();
    }

    [Fact]
    public void J19_ReviveATeamMatePickUpPartsAndBuildWithThem()
    {
        NetworkServerSimple server;
        var sent = StartClient(out server);
        var action = GameObject.Find("Action").GetComponent<Button>();
        var mate = Singleton<HRDNetManager>.Instance.GetSyncObject(Other);
        var revive = mate.GetComponent<HRDInteractable>();
        var bar = mate.GetComponentInChildren<HRDInteractProgressBar>();

        // The team-mate dies (as its client reports) and becomes a revive point; walking up to it
        // engages it and enables the action button.
        Assert.False(action.interactable);
        var dead = new BucketSync();
        dead.Messages.Add(new EntitySyncData { ID = Other, OwnerID = Other, Context = 22, PositionAndRotation = new Vector3(7f, 4f, 0f), State = (byte)StateType.Dead });
        server.connections.First(c => c != null).Send(BucketSync.Flag, dead);
        World.StepUntil(() => { server.Update(); return revive.ItemState == InteractState.Enabled; });
        WalkToEngage();
        Assert.Same(revive, Controller.EngagedInteractable);
        Assert.True(action.interactable);

        // Holding the action button revives it over Duration (3 s), the bar filling meanwhile.
        PressAction();
        Assert.Equal(InteractState.InUse, revive.ItemState);
        World.Step(44);
        Assert.True(bar.bar.transform.parent.gameObject.activeSelf);
        Assert.InRange(bar.bar.fillAmount, 0.45f, 0.55f);
        World.Step(48);
        Assert.Equal(InteractState.Used, revive.ItemState);
        Assert.False(bar.bar.transform.parent.gameObject.activeSelf);
        Assert.Equal(100, mate.GetComponent<HRDEntityData>().Health);
        Assert.False(action.interactable);
        World.StepUntil(() => { server.Update(); return sent.OfType<EntityRevive>().Any(r => r.ID == Other && r.OwnerID == Me); });
        Assert.Equal((byte)InteractState.Used, sent.OfType<InteractableData>().Last(d => d.ID == Other).State);

        // The server announces the level's parts and its dead turret further along; the parts are
        // picked up, then the turret is built with them.
        const ulong Parts = 7, Turret = 8;
        var level = new BucketSync { ForceUpdate = true };
        level.Messages.Add(new EntitySyncData { ID = Parts, SpawnID = (byte)HRDSpawnID.TurretPart, Context = 14, PositionAndRotation = new Vector3(11f, 4f, 0f), Health = 100 });
        level.Messages.Add(new EntitySyncData { ID = Turret, SpawnID = (byte)HRDSpawnID.Turret, Context = 14, PositionAndRotation = new Vector3(19f, 4f, 0f), State = (byte)StateType.Dead });
        server.connections.First(c => c != null).Send(BucketSync.Flag, level);
        World.StepUntil(() => { server.Update(); return Singleton<HRDNetManager>.Instance.GetSyncObject(Turret) != null; });
        var parts = Singleton<HRDNetManager>.Instance.GetSyncObject(Parts).GetComponent<HRDInteractable>();
        var turret = Singleton<HRDNetManager>.Instance.GetSyncObject(Turret).GetComponent<HRDInteractable>();
        WalkToEngage();
        Assert.Same(parts, Controller.EngagedInteractable);
        PressAction();
        World.Step(61);
        Assert.Equal(InteractState.Used, parts.ItemState);
        Assert.Equal(InteractableRequrement.Parts, Controller.Player.GetEntityData().InventoryContent);

        WalkToEngage();
        PressAction();
        World.Step(61);
        Assert.Equal(InteractState.Used, turret.ItemState);
        Assert.Equal(InteractableRequrement.None, Controller.Player.GetEntityData().InventoryContent);
        World.StepUntil(() => { server.Update(); return sent.OfType<EntityRevive>().Any(r => r.ID == Turret); });
        Assert.Empty(EngineLoop.Exceptions);
    }

    /// <summary>A user holding items by flag, as a drone or a player's controller does.</summary>
    class Holder : MonoBehaviour, IInteractableUser
    {
        public InteractableRequrement Items;

        public void UserSend(InteractableRequrement req, InteractableCallBack callback)
        {
            if ((Items & req) == 0) return;
            Items &= ~req;
            callback(req, null);
        }

        public void UserReceive(InteractableRequrement req, object data) { Items |= req; }
        public ulong UserID { get { return 0; } }
        public GameObject UserObject { get { return gameObject; } }
    }

    /// <summary>The server's level01 without its drone, and a user standing away from everything.</summary>
    static Holder StartServerWithUser()
    {
        StartServer();
        // The drone starts beside the generator: it is taken out of reach before it goes.
        var drone = UnityEngine.Object.FindObjectOfType<HRDDroneBrain>().gameObject;
        drone.transform.position = new Vector3(-30f, 0f, -30f);
        World.Step();
        UnityEngine.Object.Destroy(drone);
        var user = new GameObject("User").AddComponent<Holder>();
        user.gameObject.layer = LayerMask.NameToLayer("GoodNPC");
        user.gameObject.AddComponent<SphereCollider>();
        user.transform.position = new Vector3(30f, 0f, 30f);
        World.Step();
        return user;
    }

    [Fact]
    public void OnlyAUserEngagesAnEnabledInteractableAndLeavingReleasesIt()
    {
        var user = StartServerWithUser();
        var engagements = new List<object[]>();
        Core.GameEvent record = (sender, args) => engagements.Add(args);
        Core.SubscribeEvent("OnInteractableEngage", record);
        var port = GameObject.FindGameObjectWithTag(HostScenes.ChargePortTag).GetComponent<HRDInteractable>();

        // A trigger, or a body that is neither a user nor a player, does not engage.
        var sensor = new GameObject("Sensor").AddComponent<SphereCollider>();
        sensor.isTrigger = true;
        var enemy = new GameObject("Enemy").AddComponent<SphereCollider>();
        enemy.gameObject.layer = LayerMask.NameToLayer("NPC");
        sensor.transform.position = enemy.transform.position = port.transform.position;
        World.Step(2);
        Assert.Equal(InteractState.Enabled, port.ItemState);
        Assert.Empty(engagements);

        user.transform.position = port.transform.position;
        World.Step();
        Assert.Equal(InteractState.Engaged, port.ItemState);
        Assert.Equal(new object[] { true, user.gameObject, InteractableRequrement.None }, engagements.Single());

        user.transform.position = new Vector3(30f, 0f, 30f);
        World.Step();
        Assert.Equal(InteractState.Enabled, port.ItemState);
        Assert.Equal(new object[] { false, user.gameObject, InteractableRequrement.None }, engagements.Last());

        // A disabled one does not engage.
        port.ItemState = InteractState.Disabled;
        user.transform.position = port.transform.position;
        World.Step();
        Assert.Equal(InteractState.Disabled, port.ItemState);
        Assert.Equal(2, engagements.Count);
        Core.UnsubscribeEvent("OnInteractableEngage", record);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void UseNeedsEngagementAndTheRequirementAndEndsEarlyWithoutAnExchange()
    {
        var user = StartServerWithUser();
        var port = GameObject.FindGameObjectWithTag(HostScenes.ChargePortTag).GetComponent<HRDInteractable>();
        var generator = GameObject.FindGameObjectWithTag(HostScenes.AlphaBaseTag).GetComponent<HRDInteractable>();
        var health = generator.GetComponent<HRDEntityData>();
        health.Health = 40;

        // Not engaged: refused. Engaged without the charge the generator asks: refused.
        Assert.False(generator.StartInteracting(InteractableRequrement.Charge, user));
        user.transform.position = generator.transform.position;
        World.Step();
        Assert.False(generator.StartInteracting(InteractableRequrement.Parts, user));

        // Claiming a charge it does not hold runs the use, but nothing is taken or refilled.
        Assert.True(generator.StartInteracting(InteractableRequrement.Charge, user));
        World.Step(70);
        Assert.Equal(InteractState.Enabled, generator.ItemState);
        Assert.Equal(40, health.Health);

        // At the port, letting go or leaving before the end gives no charge.
        user.transform.position = port.transform.position;
        World.Step();
        Assert.True(port.StartInteracting(InteractableRequrement.None, user));
        World.Step(30);
        port.StopInteracting();
        Assert.Equal(InteractState.Engaged, port.ItemState);
        Assert.True(port.StartInteracting(InteractableRequrement.None, user));
        World.Step(30);
        user.transform.position = new Vector3(30f, 0f, 30f);
        World.Step(40);
        Assert.Equal(InteractState.Enabled, port.ItemState);
        Assert.Equal(InteractableRequrement.None, user.Items);
        Assert.Empty(EngineLoop.Exceptions);
    }
}
