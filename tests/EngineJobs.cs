/*
 * Tests for the front end's screens, touch controls and helper components, run inside the
 * simulated engine loop. Each test calls World.Reset, builds objects in EngineLoop.Build or as
 * prefabs registered as resources, advances frames with World.Step, and asserts on the resulting
 * state. ScreenPrefab, Child and Screens assemble the scene pieces, and Count finds live screen
 * instances by their clone name. Every test ends by asserting EngineLoop.Exceptions is empty. An
 * exception thrown by a component during any step therefore fails the test even when every other
 * assertion passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The front end's screens (J26, J28), touch input (J29) and the helpers (J31), each in a small
/// scene laid out as a designer would, with screen prefabs registered for Resources.Load.
/// </summary>
public class EngineJobs
{
    /// <summary>
    /// Wraps EngineLoop.Prefab so every screen root gets a RectTransform and a CanvasGroup before
    /// the caller's build callback runs. The CanvasGroup's alpha is what the tests read to follow
    /// fades, and it is the component Count searches for.
    /// </summary>
    static GameObject ScreenPrefab(string name, Action<GameObject> build = null)
    {
        return EngineLoop.Prefab(name, g =>
        {
            g.AddComponent<RectTransform>();
            g.AddComponent<CanvasGroup>();
            if (build != null) build(g);
        });
    }

    /// <summary>
    /// Creates a named child with a RectTransform and returns the requested component added to it.
    /// SetParent with false keeps the child's local position, rotation and scale rather than its
    /// world ones.
    /// </summary>
    static T Child<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    /// <summary>The screen manager with its canvas prefab and each screen registered under "EngineJobs/name".</summary>
    static HRDUIManagers Screens(HRDGameUI start, float startFade, params (HRDGameUI ui, GameObject prefab)[] screens)
    {
        // This canvas prefab is handed to the manager as CanvasPrefab; J26 later checks that an
        // opened screen's parent carries a Canvas.
        var canvas = EngineLoop.Prefab("Canvas", g => g.AddComponent<Canvas>());
        var sources = new List<HRDUIManagers.UISource>();
        foreach (var s in screens)
        {
            // The same path string is both registered as a resource and stored as the source, so
            // each HRDGameUI value maps to the prefab built for it.
            EngineLoop.RegisterResource("EngineJobs/" + s.prefab.name, s.prefab);
            sources.Add(new HRDUIManagers.UISource { UI = s.ui, Source = "EngineJobs/" + s.prefab.name });
        }
        HRDUIManagers manager = null;
        // The manager is created and configured in a single Build callback; the local variable
        // captures it so it can be returned afterwards.
        EngineLoop.Build(() =>
        {
            manager = new GameObject("UIManagers").AddComponent<HRDUIManagers>();
            manager.CanvasPrefab = canvas;
            manager.StartUI = start;
            manager.StartFadeIn = startFade;
            manager.uISources = sources;
        });
        return manager;
    }

    /// <summary>
    /// Unity names instantiated objects with a "(Clone)" suffix, so this counts live instances of
    /// one screen prefab rather than the prefab itself.
    /// </summary>
    static int Count(string screen)
    {
        return UnityEngine.Object.FindObjectsOfType<CanvasGroup>().Count(c => c.gameObject.name == screen + "(Clone)");
    }

    [Fact]
    public void J26_ScreensOpenReplaceCloseAndLoadingLoadsTheLevel()
    {
        World.Reset();
        const string level = "Assets/scenes/j26level.unity";
        EngineLoop.RegisterScene(level, () => new GameObject("LevelRoot"));
        var loading = ScreenPrefab("Loading", g =>
        {
            var l = g.AddComponent<HRDUILevelLoading>();
            l.Title = Child<Text>(g, "Title");
            l.Percent = Child<Text>(g, "Percent");
            l.ProgressBar = Child<Image>(g, "Bar");
        });
        var ui = Screens(HRDGameUI.LogoIntro, 1f, (HRDGameUI.LogoIntro, ScreenPrefab("Logo")), (HRDGameUI.StartMenu, ScreenPrefab("Menu")), (HRDGameUI.LoadScreen, loading), (HRDGameUI.Credits, ScreenPrefab("Credits")));

        // After one frame the start screen exists under the canvas and has begun its 1 s fade-in,
        // so its alpha is partway up. Thirty more frames complete the fade.
        World.Step();
        var logo = ui.CurrentUIObject;
        var logoGroup = logo.GetComponent<CanvasGroup>();
        Assert.Equal("Logo(Clone)", logo.name);
        Assert.NotNull(logo.transform.parent.GetComponent<Canvas>());
        Assert.InRange(logoGroup.alpha, 0.01f, 0.5f);
        World.Step(30);
        Assert.Equal(1f, logoGroup.alpha);

        // Credits is opened and closed at once, so after the old logo goes the menu is again the
        // current screen.
        var menu = ui.OpenReplace(HRDGameUI.StartMenu);
        ui.Close(ui.Open(HRDGameUI.Credits));
        World.Step(6);
        // Six frames in, the replaced logo is mid fade-out. By 14 frames it is destroyed, which
        // Unity's overloaded == reports as null.
        Assert.True(logo != null && logoGroup.alpha < 1f && logoGroup.alpha > 0f);
        World.Step(8);
        Assert.True(logo == null);
        Assert.Same(menu, ui.CurrentUIObject);
        Assert.Equal(1f, menu.GetComponent<CanvasGroup>().alpha);
        // Options has no registered source, so Open returns null instead of throwing.
        Assert.Null(ui.Open(HRDGameUI.Options));

        // The level path is static and must be set before the loading screen opens, since the
        // screen reads it to start the load.
        HRDUILevelLoading.LevelToLoad = level;
        var screen = ui.OpenReplace(HRDGameUI.LoadScreen, 1f).GetComponent<HRDUILevelLoading>();
        World.Step();
        Assert.Equal(("0%", 0f), (screen.Percent.text, screen.ProgressBar.fillAmount));
        // Waits up to 60 frames for the first progress change. The screen then shows 25% while the
        // level is not yet the active scene.
        for (int i = 0; i < 60 && screen.Percent.text == "0%"; i++) World.Step();
        Assert.Equal(("25%", 0.25f, false), (screen.Percent.text, screen.ProgressBar.fillAmount, screen == null));
        Assert.NotEqual(level, SceneManager.GetActiveScene().name);
        // Three more frames finish the load. The level's root object appears and the manager is
        // destroyed with the old scene.
        World.Step(3);
        Assert.Equal(level, SceneManager.GetActiveScene().name);
        Assert.NotNull(GameObject.Find("LevelRoot"));
        Assert.True(ui == null);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void J28_TransitionPageOpensItsScreenOnce()
    {
        // Runs once with a tap and once without, so both the early path and the delayed path that
        // open the next screen are checked.
        foreach (bool tap in new[] { true, false })
        {
            World.Reset();
            Cursor.visible = true;
            var page = ScreenPrefab("Splash", g =>
            {
                var p = g.AddComponent<PLTransitionPage>();
                p.GameUI = HRDGameUI.StartMenu;
                p.Delay = 1f;
            });
            var ui = Screens(HRDGameUI.LogoIntro, 0.1f, (HRDGameUI.LogoIntro, page), (HRDGameUI.StartMenu, ScreenPrefab("Menu")));
            World.Step(2);
            var splash = (IPointerDownHandler)ui.CurrentUIObject.GetComponent<PLTransitionPage>();
            // The splash hides the cursor once it is showing.
            Assert.False(Cursor.visible);

            if (tap) splash.OnPointerDown(new PointerEventData());
            // A tap opens the menu immediately, with no frame stepped. Without it the 1 s Delay
            // (30 frames) must pass, and 31 frames cover both cases.
            Assert.Equal(tap ? 1 : 0, Count("Menu"));
            World.Step(31);
            Assert.Equal(1, Count("Menu"));
            // A second tap after the menu is already open must not open another menu. The splash
            // itself is gone 65 frames later.
            splash.OnPointerDown(new PointerEventData());
            World.Step(65);
            Assert.Equal(1, Count("Menu"));
            Assert.Equal(0, Count("Splash"));
        }
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void J28_HintVersionMessageAndPostProcessShowAtStart()
    {
        World.Reset();
        Text hint = null, version = null, message = null;
        PostProcessingBehaviour post = null;
        var android = ScriptableObject.CreateInstance<PostProcessingProfile>();
        var hints = new[] { "HINT: a", "HINT: b", "HINT: c" };
        EngineLoop.Build(() =>
        {
            hint = new GameObject("Hint", typeof(RectTransform)).AddComponent<Text>();
            var randomizer = hint.gameObject.AddComponent<HRDHintRandomizer>();
            randomizer.Hints = new[] { "a", "b", "c" };
            randomizer.Delay = 1f;
            version = new GameObject("Version", typeof(RectTransform)).AddComponent<Text>();
            version.gameObject.AddComponent<HRDVersionDisplay>();
            message = new GameObject("Message", typeof(RectTransform)).AddComponent<Text>();
            var typer = message.gameObject.AddComponent<HRDUIMessage>();
            typer.Message = "Hi!";
            typer.TextSpeed = 0.1f;
            var camera = new GameObject("Camera");
            post = camera.AddComponent<PostProcessingBehaviour>();
            var loader = camera.AddComponent<PostProcessLoader>();
            loader.Desktop = ScriptableObject.CreateInstance<PostProcessingProfile>();
            loader.Android = android;
        });

        World.Step();
        // After one frame the version text, the first typed character and the Android profile are
        // all in place.
        Assert.Equal("v 3.28", version.text);
        Assert.Equal("H", message.text);
        Assert.Same(android, post.profile);
        // The hint is shown with a "HINT: " prefix; its index among the three is kept to check the
        // next one.
        int first = Array.IndexOf(hints, hint.text);
        Assert.True(first >= 0);
        World.Step(4);
        // With TextSpeed 0.1 s per character, frame 5 shows two characters and frame 35 shows the
        // whole message.
        Assert.Equal("Hi", message.text);
        World.Step(30);
        Assert.Equal("Hi!", message.text);
        // By frame 35 the 1 s hint delay has passed once, so the hint moved to the next entry,
        // wrapping with modulo 3.
        Assert.Equal(hints[(first + 1) % 3], hint.text);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void J28_CreditsScrollAndCloseAtTheEnd()
    {
        World.Reset();
        var credits = ScreenPrefab("Credits", g =>
        {
            var c = g.AddComponent<PLCredit>();
            c.ContentText = Child<Text>(g, "Content");
            c.ContentText.text = "Made by";
            c.scroller = Child<Scrollbar>(g, "Scrollbar");
            // The test wires the scrollbar's change event to CheckSliderPosition, which is what
            // closes the screen once the scroll reaches its end.
            c.scroller.onValueChanged.AddListener(c.CheckSliderPosition);
            c.ScrollSpeed = 1f;
            c.newLines = 2;
        });
        var ui = Screens(HRDGameUI.StartMenu, 0.1f, (HRDGameUI.StartMenu, ScreenPrefab("Menu")), (HRDGameUI.Credits, credits));
        World.Step(5);
        var screen = ui.Open(HRDGameUI.Credits, 0.1f);
        var credit = screen.GetComponent<PLCredit>();

        World.Step();
        // newLines 2 appends two line breaks to the content, and the scroll starts near the top
        // value of 1.
        Assert.Equal("Made by\n\n", credit.ContentText.text);
        Assert.True(credit.scroller.value > 0.9f);
        World.Step(14);
        // Fifteen frames (0.5 s) at ScrollSpeed 1 bring the scrollbar near its middle.
        Assert.InRange(credit.scroller.value, 0.4f, 0.6f);
        World.Step(30);
        // Thirty more frames reach the end. The credits screen destroys itself, leaving the menu
        // as the current screen.
        Assert.True(screen == null);
        Assert.NotNull(ui.CurrentUIObject);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void J28_TouchOnlyControlsHideWhenAMouseIsPresent()
    {
        World.Reset();
        // With a mouse reported present, the touch-only controls deactivate themselves on their
        // first frame.
        Input.mousePresent = true;
        GameObject toggle = null, stick = null, action = null, label = null;
        EngineLoop.Build(() =>
        {
            toggle = new GameObject("TouchHint", typeof(RectTransform));
            toggle.AddComponent<HRDUIToggleControl>();
            stick = new GameObject("LeftStick", typeof(RectTransform));
            stick.AddComponent<Joystick>().JoystickKnub = Child<RectTransform>(stick, "Knub");
            action = new GameObject("Action", typeof(RectTransform));
            action.AddComponent<Button>();
            action.AddComponent<VirtualButton>();
            action.AddComponent<HRDActionButton>();
            label = new GameObject("Label", typeof(RectTransform));
        });
        World.Step();
        // The plain label has no touch component and stays active, so hiding is limited to the
        // touch controls.
        Assert.Equal((false, false, false, true), (toggle.activeSelf, stick.activeSelf, action.activeSelf, label.activeSelf));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void J29_TouchControlsFeedCoreInput()
    {
        World.Reset();
        Joystick stick = null;
        VirtualButton fire = null;
        Button action = null;
        EngineLoop.Build(() =>
        {
            var hud = new GameObject("HUD", typeof(RectTransform));
            stick = Child<Joystick>(hud, "LeftStick");
            stick.transform.position = new Vector3(100, 100, 0);
            stick.axisName = "Left";
            stick.JoystickKnub = Child<RectTransform>(stick.gameObject, "Knub");
            fire = Child<VirtualButton>(hud, "Fire");
            fire.ButtonName = "Fire1";
            action = Child<Button>(hud, "Action");
            action.gameObject.AddComponent<VirtualButton>().ButtonName = "action";
            action.gameObject.AddComponent<HRDActionButton>();
        });
        World.Step();

        // The stick sits at (100,100) and the press lands at (130,140), an offset of (30,40) with
        // length 50. The axes are therefore 0.6 and 0.8, and the knob's y is 0.8 scaled by 10,
        // giving 8.
        stick.OnPointerDown(new PointerEventData { position = new Vector2(130, 140) });
        World.Step();
        Assert.Equal(0.6f, Core.GetAxis("Leftx"), 4);
        Assert.Equal(0.8f, Core.GetAxis("Lefty"), 4);
        Assert.Equal(8f, stick.JoystickKnub.localPosition.y, 4);
        // Releasing zeroes both axes, whether the pointer is released at the stick's centre or at
        // the pressed offset.
        stick.OnPointerUp(new PointerEventData { position = new Vector2(100, 100) });
        World.Step();
        Assert.Equal((0f, 0f), (Core.GetAxis("Leftx"), Core.GetAxis("Lefty")));
        stick.OnPointerDown(new PointerEventData { position = new Vector2(130, 140) });
        World.Step();
        stick.OnPointerUp(new PointerEventData { position = new Vector2(130, 140) });
        World.Step();
        Assert.Equal((0f, 0f), (Core.GetAxis("Leftx"), Core.GetAxis("Lefty")));

        // A press registers as down and pressed in the same frame, with no step needed.
        fire.OnPointerDown(new PointerEventData());
        Assert.True(Core.GetButtonDown("Fire1") && Core.GetButtonPressed("Fire1"));
        // Two frames later the down edge is cleared while the button stays pressed.
        World.Step(2);
        Assert.True(!Core.GetButtonDown("Fire1") && Core.GetButtonPressed("Fire1"));
        fire.OnPointerUp(new PointerEventData());
        // Release sets the up edge and clears pressed immediately; the next frame clears the up
        // edge.
        Assert.True(Core.GetButtonUp("Fire1") && !Core.GetButtonPressed("Fire1"));
        World.Step();
        Assert.False(Core.GetButtonUp("Fire1"));

        var button = action.GetComponent<VirtualButton>();
        // The action button starts disabled and non-interactable. It follows the
        // OnPlayerInteractableEngage event's boolean in both directions.
        Assert.True(!action.interactable && button.Disabled);
        Core.BroadcastEvent("OnPlayerInteractableEngage", this, true);
        Assert.True(action.interactable && !button.Disabled);
        Core.BroadcastEvent("OnPlayerInteractableEngage", this, false);
        Assert.True(!action.interactable && button.Disabled);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void J31_ActionManagerAndRotatorTurnTransforms()
    {
        World.Reset();
        Transform turret = null, fan = null;
        EngineLoop.Build(() =>
        {
            new GameObject("ActionManager").AddComponent<HRDActionManager>();
            turret = new GameObject("Turret").transform;
            var rotator = new GameObject("Fan").AddComponent<Rotator>();
            rotator.SpeedRotation = 90f;
            fan = rotator.transform;
        });
        World.Step();
        // The turret starts at identity, facing forward, which is 90 degrees from the target
        // direction (right).
        var target = Quaternion.LookRotation(Vector3.right);
        Func<float> left = () => Quaternion.Angle(turret.rotation, target);

        // RunAction applies a first rotation during the call itself, before any frame is stepped.
        Singleton<HRDActionManager>.Instance.RunAction(new RotatorAction(turret, Vector3.right, 1f));
        float afterFirst = left();
        Assert.True(afterFirst < 90f);
        World.Step(10);
        Assert.True(left() < afterFirst);
        // The fan has run 11 frames of 1/30 s at 90 degrees per second: 11 × 3 = 33 degrees.
        Assert.Equal(33f, fan.eulerAngles.y, 2);
        World.Step(100);
        // The action has stopped by now: ten more frames leave the angle unchanged.
        float end = left();
        World.Step(10);
        Assert.Equal(end, left());
        // 100 ticks, each a Slerp by deltaTime * 0.1 of what is left: 90 * (1 - 1/300)^100.
        Assert.InRange(end, 64f, 65f);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void J31_TriggerOpensADoorAndSparksDestroyThemselves()
    {
        World.Reset();
        GameObject door = null, gate = null, spark = null;
        Transform player = null, npc = null;
        EngineLoop.Build(() =>
        {
            new GameObject("GameUtils").AddComponent<HRDGameUtils>();
            door = new GameObject("Door");
            var activate = door.AddComponent<HRDActivateOnEvent>();
            activate.EventNameToEnable = "OpenDoor";
            activate.DisableOnStart = true;
            gate = new GameObject("Gate");
            gate.AddComponent<BoxCollider>().isTrigger = true;
            var fire = gate.AddComponent<HRDTriggerFireEvent>();
            fire.TriggerLayer = HRDGameLayer.Player;
            fire.EventName = "OpenDoor";
            fire.Arguments = "true";
            fire.DisableUponTrigger = true;
            npc = new GameObject("Minion") { layer = LayerMask.NameToLayer("NPC") }.transform;
            npc.gameObject.AddComponent<SphereCollider>();
            npc.position = new Vector3(10, 0, 0);
            player = new GameObject("Player") { layer = LayerMask.NameToLayer("Player") }.transform;
            player.gameObject.AddComponent<SphereCollider>();
            player.position = new Vector3(-10, 0, 0);
            spark = new GameObject("Spark");
            spark.AddComponent<ParticleSystem>().duration = 0.5f;
            spark.AddComponent<HRDParticleSelfDestruct>().Particles = spark.GetComponent<ParticleSystem>();
        });
        World.Step();
        // DisableOnStart deactivates the door on its first frame.
        Assert.False(door.activeSelf);

        // An NPC-layer body inside the trigger does not fire the event. Only the Player layer
        // matches TriggerLayer.
        npc.position = Vector3.zero;
        World.Step();
        Assert.False(door.activeSelf);
        player.position = Vector3.zero;
        World.Step();
        // The player entering fires OpenDoor, which enables the door. DisableUponTrigger then
        // turns the gate off.
        Assert.True(door.activeSelf);
        Assert.False(gate.activeSelf);

        Assert.True(spark != null);
        // The particle duration of 0.5 s is 15 frames, after which the spark destroys its own
        // GameObject.
        World.Step(15);
        Assert.True(spark == null);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void J31_AnimatorStatesAndTempPlayerStateDriveTheBrain()
    {
        World.Reset();
        HRDSimpleBrain brain = null;
        Animator animator = null;
        TempPlayerState temp = null;
        EngineLoop.Build(() =>
        {
            brain = new GameObject("Player").AddComponent<HRDSimpleBrain>();
            animator = Child<Animator>(brain.gameObject, "Model");
            var motor = ScriptableObject.CreateInstance<HRDEntityMotor>();
            motor.StateChange = StateType.AttackPrimary;
            animator.behaviours.Add(motor);
            temp = new GameObject("TempPlayerState").AddComponent<TempPlayerState>();
        });
        World.Step();

        // Playing the animator state runs the motor behaviour, which sets the brain to the motor's
        // StateChange value.
        animator.Play("Attack");
        Assert.Equal(StateType.AttackPrimary, brain.CurrentState);

        // TempPlayerState acts on the player named by OnSetPlayer, so that event is broadcast
        // before ChangeState. In this test, 1 maps to Interact and 5 to Navigate.
        Core.BroadcastEvent("OnSetPlayer", this, brain.gameObject);
        temp.ChangeState(1);
        Assert.Equal(StateType.Interact, brain.CurrentState);
        temp.ChangeState(5);
        Assert.Equal(StateType.Navigate, brain.CurrentState);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void J31_ServerHelpersReachThePeers()
    {
        World.Reset();
        // Shared game data is cleared so the manager set up below provides it.
        HRDGameUtils.Data = null;
        int port = World.FreePort();
        GameObject serverOnly = null, clientOnly = null;
        HRDNetMinion minion = null;
        Transform player = null;
        EngineLoop.Build(() =>
        {
            var manager = new GameObject("NetManager").AddComponent<HRDNetManager>();
            manager.NetType = HRDNetType.Server;
            manager.Port = port;
            manager.SpawnItems = new HRDSpawnItem[0];
            new GameObject("GameUtils").AddComponent<HRDGameUtils>();
            serverOnly = new GameObject("ServerOnly");
            serverOnly.AddComponent<HRDNetSideIsDestory>().NetSide = HRDNetType.Server;
            clientOnly = new GameObject("ClientOnly");
            clientOnly.AddComponent<HRDNetSideIsDestory>().NetSide = HRDNetType.Client;

            var gate = new GameObject("Gate");
            gate.transform.position = new Vector3(0, 0, 20);
            gate.AddComponent<SphereCollider>().isTrigger = true;
            var fire = gate.AddComponent<HRDTriggerFireEvent>();
            fire.TriggerLayer = HRDGameLayer.Player;
            fire.EventName = "OpenDoor";
            fire.Arguments = "true";
            fire.NetworkBroadcast = true;

            minion = new GameObject("Minion").AddComponent<HRDNetMinion>();
            minion.ID = 7;
            minion.gameObject.AddComponent<UnityEngine.AI.NavMeshAgent>();
            minion.gameObject.AddComponent<SphereCollider>().radius = 3f;
            minion.GetComponent<SphereCollider>().isTrigger = true;
            minion.gameObject.AddComponent<TempMinion>();
            player = new GameObject("Player") { layer = LayerMask.NameToLayer("Player"), tag = "Player" }.transform;
            player.gameObject.AddComponent<CapsuleCollider>();
            player.position = new Vector3(10, 0, 0);
        });

        var received = new List<HRDMessageBase>();
        var peer = new NetworkClient();
        // The peer collects every message in each BucketSync it receives, so later checks can
        // filter by message type.
        peer.RegisterHandler(BucketSync.Flag, m => received.AddRange(m.ReadMessage<BucketSync>().Messages));
        World.Step();
        peer.Connect("127.0.0.1", port);
        World.StepUntil(() => peer.isConnected);
        // On the server, the object marked for the server survives and the client-only one is
        // destroyed.
        Assert.True(serverOnly != null);
        Assert.True(clientOnly == null);

        // The player steps inside the minion's 3-unit trigger radius, and within ten frames the
        // minion has moved toward it along +x.
        player.position = new Vector3(2, 0, 0);
        World.Step(10);
        Assert.True(minion.transform.position.x > 0.5f);
        player.position = new Vector3(0, 0, 20);
        // Reaching the gate broadcasts OpenDoor to peers. The arguments arrive with a trailing
        // semicolon, "true;".
        World.StepUntil(() => received.OfType<EventBroadcastData>().Any());
        var opened = received.OfType<EventBroadcastData>().Single();
        Assert.Equal(("OpenDoor", "true;"), (opened.EventName, opened.Arguments));

        // Zero health destroys the minion, and the peer receives exactly one kill message carrying
        // its ID, 7.
        minion.Health = 0;
        World.StepUntil(() => minion == null);
        World.Step(10);
        Assert.Equal(new ulong[] { 7 }, received.OfType<KillSyncData>().Select(k => k.ID));
        peer.Shutdown();
        Assert.Empty(EngineLoop.Exceptions);

        // TempPlayerGoto on the server's level01: a left click on the ground spawns a minion there
        World.Reset();
        World.LoadLevel01(HRDNetType.Server, World.FreePort(), Guid.NewGuid());
        World.Step(2);
        new GameObject("TempPlayerGoto").AddComponent<TempPlayerGoto>();
        // The screen point is chosen so that a ray from the main camera hits the level's ground
        // collider, which the next assertions confirm.
        Input.mousePosition = new Vector3(1400f, 300f, 0f);
        RaycastHit ground;
        Assert.True(Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out ground));
        Assert.Equal("Ground", ground.collider.name);
        // The shooter brains present before the click are recorded, so Except isolates the single
        // minion the click spawns.
        var before = UnityEngine.Object.FindObjectsOfType<HRDMinionShooterBrain>();
        // The left button is reported down for exactly one frame, so only one spawn is requested.
        Input.mouseButtonsDown.Add(0);
        World.Step();
        Input.mouseButtonsDown.Clear();
        var spawned = UnityEngine.Object.FindObjectsOfType<HRDMinionShooterBrain>().Except(before).Single();
        // The spawn is compared on the ground plane only, ignoring y, and allows half a unit for
        // the walking it has already started.
        Assert.True(Vector3.Distance(new Vector3(ground.point.x, 0f, ground.point.z), spawned.transform.position) < 0.5f); // it has begun to walk
        Assert.Empty(EngineLoop.Exceptions);
    }
}
