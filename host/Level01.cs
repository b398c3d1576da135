// level01: one layout for the match server and the match client; each script keeps or removes
// itself by NetType. The prefab factories below are public so tests can build on them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

public static partial class HostScenes
{
    // The tags HRDGameUtils looks its bases up by.
    public const string AlphaBaseTag = "AlphaBase";
    /// <summary>
    /// These tag constants are also the object names given to HRDGameUtils in BuildLevel01. The
    /// Generator, EnemyGenerator and ChargePort prefabs and the Portal object carry them as tags.
    /// </summary>
    public const string BetaBaseTag = "BetaBase";
    public const string ChargePortTag = "ChargePort";
    public const string PortalTag = "Portal";

    /// <summary>Registers level01 and the prefabs its spawn table names.</summary>
    public static void RegisterLevel01()
    {
        // BuildLevel01 is passed as a delegate, not called, so SpawnTable and its prefab factories
        // run only when that delegate is invoked.
        EngineLoop.RegisterScene(Level01, BuildLevel01);
    }

    /// <summary>The spawn table: the players, structures, drone and pickups, then the enemies (Level01Enemies.cs).</summary>
    static HRDSpawnItem[] SpawnTable()
    {
        // The table holds three player items, then eight NPC items, then whatever EnemySpawnItems
        // returns.
        var items = new List<HRDSpawnItem>();
        items.Add(PlayerItem(HRDSpawnID.Player_Rifle, PlayerPrefab(HRDWeaponType.AssaultRifle)));
        items.Add(PlayerItem(HRDSpawnID.Player_Shotgun, PlayerPrefab(HRDWeaponType.Shotgun)));
        items.Add(PlayerItem(HRDSpawnID.Player_Sniper, PlayerPrefab(HRDWeaponType.SniperRifle)));
        // A structure built once serves as both the server and the client prefab, so both sides
        // instantiate the same layout.
        var generator = GeneratorPrefab();
        items.Add(NpcItem(HRDSpawnID.Generator, generator, generator));
        var enemyGenerator = EnemyGeneratorPrefab();
        items.Add(NpcItem(HRDSpawnID.Enemy_Generator, enemyGenerator, enemyGenerator));
        var chargePort = ChargePortPrefab();
        items.Add(NpcItem(HRDSpawnID.Charge_Port, chargePort, chargePort));
        // The drone and the turret are built twice, once with server true and once with false,
        // because their server and client prefabs differ.
        items.Add(NpcItem(HRDSpawnID.ChargeDrone, ChargeDronePrefab(true), ChargeDronePrefab(false)));
        var wall = WallPrefab();
        items.Add(NpcItem(HRDSpawnID.WallFriendly, wall, wall));
        var pickup = WeaponPickupPrefab();
        items.Add(NpcItem(HRDSpawnID.WeaponLevelUp, pickup, pickup));
        var parts = TurretPartPrefab();
        items.Add(NpcItem(HRDSpawnID.TurretPart, parts, parts));
        items.Add(NpcItem(HRDSpawnID.Turret, TurretPrefab(true), TurretPrefab(false)));
        // Enemy entries come last, after every fixed entry.
        items.AddRange(EnemySpawnItems());
        return items.ToArray();
    }

    /// <summary>A player: owned and simulated by its client, synchronised through the server.</summary>
    public static HRDSpawnItem PlayerItem(HRDSpawnID id, GameObject prefab)
    {
        // Players set ClientSimulated and leave ServerSimulated unset, the reverse of NpcItem.
        // Both sides synchronise, and one prefab serves both.
        return new HRDSpawnItem { Name = id.ToString(), SpawnID = id, ServerSynchronize = true, ClientSynchronize = true, ClientSimulated = true, ServerPrefab = prefab, ClientPrefab = prefab };
    }

    /// <summary>An NPC, structure or pickup: simulated by the server, synchronised to the clients.</summary>
    public static HRDSpawnItem NpcItem(HRDSpawnID id, GameObject serverPrefab, GameObject clientPrefab)
    {
        // Only ServerSimulated is set here; ClientSimulated is left unset.
        return new HRDSpawnItem { Name = id.ToString(), SpawnID = id, ServerSynchronize = true, ServerSimulated = true, ClientSynchronize = true, ServerPrefab = serverPrefab, ClientPrefab = clientPrefab };
    }

    static void BuildLevel01()
    {
        // The object-name fields get the tag constants. The names HRDGameUtils holds therefore
        // match the tags on the Generator, EnemyGenerator, ChargePort and Portal objects.
        var utils = new GameObject("GameUtils").AddComponent<HRDGameUtils>();
        utils.AlphaBaseObjectName = AlphaBaseTag;
        utils.BetaBaseObjectName = BetaBaseTag;
        utils.ChargePortObjectName = ChargePortTag;
        utils.PortalAlphaBaseName = PortalTag;

        // The action server or the lobby client sets HRDGameUtils.Data and DataNetType before
        // loading; they replace this role, address and port.
        var manager = new GameObject("NetManager").AddComponent<HRDNetManager>();
        manager.NetType = HRDNetType.Client;
        manager.Port = 8081;
        // SpawnTable runs again each time this scene is built.
        manager.SpawnItems = SpawnTable();

        var drops = new GameObject("DropManager").AddComponent<HRDDropManager>();
        // The drop manager is given only the weapon upgrade id.
        drops.IDs = new[] { HRDSpawnID.WeaponLevelUp };

        var sound = new GameObject("SoundManager");
        sound.AddComponent<AudioSource>();
        var soundManager = sound.AddComponent<HRDSoundManager>();
        soundManager.FreeRoam = new AudioClip();
        soundManager.Combat = new AudioClip();
        soundManager.Player_AssaultRifle = new AudioClip();
        soundManager.Player_Shotgun = new AudioClip();
        soundManager.Player_SniperRifle = new AudioClip();
        soundManager.AutoPlayBGMusic = true;

        var camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        // The camera is 20 up and 14 back, pitched 55 degrees down. Its forward ray drops 0.819
        // per unit and advances 0.574, so it reaches y 0 after about 24.4 units, at z ≈ 14 − 14 =
        // 0: the view centres near the generator marker at the origin.
        camera.transform.position = new Vector3(0f, 20f, -14f);
        camera.transform.rotation = Quaternion.Euler(55f, 0f, 0f);
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraPan>();
        camera.AddComponent<PostProcessingBehaviour>();
        var post = camera.AddComponent<PostProcessLoader>();
        // One profile object fills all three platform slots.
        post.Desktop = post.Android = post.IOS = ScriptableObject.CreateInstance<PostProcessingProfile>();

        new GameObject("PlayerController").AddComponent<HRDPlayerController>();

        var level = new GameObject("Level");
        var ground = new GameObject("Ground");
        ground.layer = LayerMask.NameToLayer("Ground");
        ground.transform.SetParent(level.transform, false);
        // The box is 1 thick and centred at y −0.5, so its top is at y 0, where the markers stand.
        // It is 80 wide and centred on z 20, so it spans x −40 to 40 and z −20 to 60. That covers
        // the portal at z −5 and the enemy generator at z 40.
        ground.transform.position = new Vector3(0f, -0.5f, 20f);
        ground.AddComponent<BoxCollider>().size = new Vector3(80f, 1f, 80f);

        var portal = new GameObject("Portal");
        // The portal carries PortalTag, the same string that PortalAlphaBaseName holds.
        portal.tag = PortalTag;
        portal.transform.SetParent(level.transform, false);
        portal.transform.position = new Vector3(0f, 0f, -5f);

        // Only the two generators get a starting health, 100 and 500. A 0 makes Spawner add a
        // plain HRDSpawnerOne. The enemy generator's 500 matches the health EnemyGeneratorPrefab
        // sets.
        Spawner(level, "GeneratorSpawner", HRDSpawnID.Generator, new Vector3(0f, 0f, 0f), 100);
        Spawner(level, "EnemyGeneratorSpawner", HRDSpawnID.Enemy_Generator, new Vector3(0f, 0f, 40f), 500);
        Spawner(level, "ChargePortSpawner", HRDSpawnID.Charge_Port, new Vector3(15f, 0f, 10f), 0);
        Spawner(level, "ChargeDroneSpawner", HRDSpawnID.ChargeDrone, new Vector3(3f, 0f, 0f), 0);
        Spawner(level, "WallSpawner", HRDSpawnID.WallFriendly, new Vector3(-6f, 0f, 12f), 0);
        Spawner(level, "TurretPartSpawner", HRDSpawnID.TurretPart, new Vector3(-5f, 0f, 3f), 0);
        Spawner(level, "TurretSpawner", HRDSpawnID.Turret, new Vector3(6f, 0f, 12f), 0);

        BuildWaves(level);
        BuildHud();
    }

    /// <summary>A server-side spawner marker; with a health it sets the spawned object's starting health.</summary>
    static void Spawner(GameObject level, string name, HRDSpawnID id, Vector3 position, short health)
    {
        var marker = new GameObject(name);
        marker.transform.SetParent(level.transform, false);
        marker.transform.position = position;
        // Any positive health picks HRDSpawnerWithHealth. Zero or a negative value picks
        // HRDSpawnerOne, which takes no health. Both spawners get the Server net type and the same
        // SpawnID.
        if (health > 0)
        {
            var spawner = marker.AddComponent<HRDSpawnerWithHealth>();
            spawner.Type = HRDNetType.Server;
            spawner.SpawnID = id;
            spawner.InitialHealth = health;
        }
        else
        {
            var spawner = marker.AddComponent<HRDSpawnerOne>();
            spawner.Type = HRDNetType.Server;
            spawner.SpawnID = id;
        }
    }

    static void BuildHud()
    {
        // The HUD root has no parent, so UI leaves it at the scene root. It gets its own Canvas,
        // and every other HUD object is its descendant.
        var hud = UI("HUD", null);
        hud.AddComponent<Canvas>();

        // Game over: the panel's own Text is the main message.
        var gameOver = UI("GameOver", hud);
        gameOver.AddComponent<Text>();
        var gameOverScreen = gameOver.AddComponent<HRDGameOverScreen>();
        gameOverScreen.Submessage = UI("Submessage", gameOver).AddComponent<Text>();
        var backToLobby = UI("BackToLobby", gameOver).AddComponent<Button>();
        // BackToLobby is wired but not stored, while the Cancel button is both wired and kept on
        // the screen.
        backToLobby.onClick.AddListener(gameOverScreen.BackToLobby);
        gameOverScreen.CancelButton = UI("Cancel", gameOver).AddComponent<Button>();
        gameOverScreen.CancelButton.onClick.AddListener(gameOverScreen.CancelExit);

        // The touch action button: enabled while the player is engaged with an interactable.
        var action = UI("Action", hud);
        action.AddComponent<Button>();
        action.AddComponent<VirtualButton>().ButtonName = "action";
        action.AddComponent<HRDActionButton>();

        // The touch sticks that move and aim the player (the axes HRDPlayerController reads), hidden with a mouse.
        var touch = UI("TouchControls", hud);
        touch.AddComponent<HRDUIToggleControl>();
        // Each stick is placed by transform position: the left one at (150, 150), the right one at
        // (1770, 150). The axis names are "left_axis_" and "right_axis_".
        Stick(touch, "LeftStick", "left_axis_", new Vector3(150f, 150f, 0f));
        Stick(touch, "RightStick", "right_axis_", new Vector3(1770f, 150f, 0f));

        var wave = UI("WaveCountDown", hud);
        wave.AddComponent<Text>();
        wave.AddComponent<HRDWaveCountDown>();

        var revive = UI("ReviveCountDown", hud);
        revive.AddComponent<Text>();
        var reviveCountDown = revive.AddComponent<HRDReviveCountDown>();
        // The Respawn button is a child of the revive countdown and calls its ForceRespawn.
        UI("Respawn", revive).AddComponent<Button>().onClick.AddListener(reviveCountDown.ForceRespawn);

        // The chat text sits in a frame whose height it scrolls within.
        var chatFrame = UI("ChatFrame", hud);
        var chat = UI("Chat", chatFrame);
        chat.AddComponent<Text>();
        var gameChat = chat.AddComponent<HRDGameChat>();
        gameChat.AutoAddToChat = true;
        // ChatBar and ShowChat are children of the HUD root, outside the chat frame.
        gameChat.ChatBar = UI("ChatBar", hud).AddComponent<InputField>();
        gameChat.ShowChatMobileOnly = UI("ShowChat", hud).AddComponent<Button>();

        var reconnect = UI("ConnectingToServer", hud);
        reconnect.AddComponent<Image>();
        var connecting = reconnect.AddComponent<HRDUIConnectingToServer>();
        connecting.CountDownText = UI("CountDown", reconnect).AddComponent<Text>();
        // The reconnect panel's BackToLobby button calls GoBackToLobby on the connecting script.
        UI("BackToLobby", reconnect).AddComponent<Button>().onClick.AddListener(connecting.GoBackToLobby);

        var mapFrame = UI("MiniMapFrame", hud);
        // ParentMap is the frame, the MiniMap's parent, not the MiniMap itself. Map nodes come
        // from the small prefab that holds a RectTransform and an Image.
        var miniMap = UI("MiniMap", mapFrame).AddComponent<HRDUIMiniMap>();
        miniMap.ParentMap = mapFrame.transform;
        miniMap.Prefab = EngineLoop.Prefab("MapNode", node =>
        {
            node.AddComponent<RectTransform>();
            node.AddComponent<Image>();
        });
        miniMap.PlayerColor = Color.green;
        miniMap.FriendlyColor = Color.white;
        miniMap.EnemyColor = Color.red;
        UI("Zoom", mapFrame).AddComponent<Button>().onClick.AddListener(miniMap.ToggleMapZoom);

        var health = UI("PlayerHealth", hud);
        health.AddComponent<Image>();
        var healthBar = health.AddComponent<HRDEntityHealthBar>();
        // The HUD health bar and the item indicator both follow the active entity through the
        // event name "OnSetPlayer". A player's floating health bar is instead given its data
        // directly.
        healthBar.ListenToActiveEntity = true;
        healthBar.EventNameListenTo = "OnSetPlayer";

        var items = UI("PlayerItems", hud);
        var itemIndicator = items.AddComponent<HRDEntityItemIndicator>();
        itemIndicator.ListenToActiveEntity = true;
        itemIndicator.EventNameListenTo = "OnSetPlayer";
        itemIndicator.chargeindicator = UI("Charge", items).AddComponent<Image>();
        itemIndicator.partindicator = UI("Parts", items).AddComponent<Image>();
        // Three images each for the health and weapon levels, ordered 1 to 3.
        itemIndicator.HealthLevels = new[] { UI("Health1", items).AddComponent<Image>(), UI("Health2", items).AddComponent<Image>(), UI("Health3", items).AddComponent<Image>() };
        itemIndicator.WeaponLevels = new[] { UI("Weapon1", items).AddComponent<Image>(), UI("Weapon2", items).AddComponent<Image>(), UI("Weapon3", items).AddComponent<Image>() };
    }

    static void Stick(GameObject parent, string name, string axis, Vector3 position)
    {
        // The knob is a UI child of the stick; the cast holds because UI always adds a
        // RectTransform.
        var stick = UI(name, parent).AddComponent<Joystick>();
        stick.transform.position = position;
        stick.axisName = axis;
        stick.JoystickKnub = (RectTransform)UI("Knub", stick.gameObject).transform;
    }

    static GameObject UI(string name, GameObject parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        // A null parent leaves the object at the scene root, which BuildHud relies on for the HUD.
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go;
    }

    static GameObject Child(GameObject parent, string name, Vector3 localPosition)
    {
        // Unlike UI, Child makes a plain Transform and sets a local position, for the 3D parts of
        // a prefab.
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    /// <summary>A player of the weapon's type: net data, brain, weapon with its "weapon_fx", agent,
    /// animator, the "Soldier" body, the floating bar, and the interactable a team-mate revives.</summary>
    public static GameObject PlayerPrefab(HRDWeaponType weapon)
    {
        // The prefab name uses the enum's name; for example, HRDWeaponType.Shotgun gives
        // "Player_Shotgun".
        return EngineLoop.Prefab("Player_" + weapon, go =>
        {
            go.layer = LayerMask.NameToLayer("Player");
            var data = go.AddComponent<HRDNetPlayer>();
            data.ChangeColor = true;
            var brain = go.AddComponent<HRDPlayerBrain>();
            // Only Shotgun and SniperRifle are matched. Any other weapon value, AssaultRifle
            // included, gets the assault rifle.
            switch (weapon)
            {
                case HRDWeaponType.Shotgun: go.AddComponent<HRDShotgun>().soundFXtype = WeaponSoundsEffect.PlayerShotgun; break;
                case HRDWeaponType.SniperRifle: go.AddComponent<HRDSniperRifle>().soundFXtype = WeaponSoundsEffect.PlayerSniperRifle; break;
                default: go.AddComponent<HRDAssaultRifle>().soundFXtype = WeaponSoundsEffect.PlayerAssaultRifle; break;
            }
            go.AddComponent<NavMeshAgent>().speed = 5f;
            var animator = go.AddComponent<Animator>();
            // The animator parameters are added by name and type: state and weapon_type as ints,
            // direction_x and direction_z as floats.
            animator.AddParameter("state", AnimatorControllerParameterType.Int);
            animator.AddParameter("weapon_type", AnimatorControllerParameterType.Int);
            animator.AddParameter("direction_x", AnimatorControllerParameterType.Float);
            animator.AddParameter("direction_z", AnimatorControllerParameterType.Float);
            // The solid capsule is centred 1 up with a radius of 0.5. The trigger sphere, radius
            // 1.5, gives the revive interactable its reach, against 3 on structures.
            var body = go.AddComponent<CapsuleCollider>();
            body.center = new Vector3(0f, 1f, 0f);
            body.radius = 0.5f;
            var reach = go.AddComponent<SphereCollider>();
            reach.isTrigger = true;
            reach.radius = 1.5f;
            var revive = go.AddComponent<HRDInteractable>();
            revive.ItemType = InteractType.Deadplayer;
            // A revive has a Duration of 3, one more than the 2 that Interactable gives
            // structures.
            revive.Duration = 3f;

            Child(go, "Soldier", Vector3.zero).AddComponent<SkinnedMeshRenderer>();
            // weapon_fx sits at HRDGameUtils.WeaponHeight and 0.5 in front, holding a particle
            // system, a line renderer and an audio source.
            var fx = Child(go, "weapon_fx", new Vector3(0f, HRDGameUtils.WeaponHeight, 0.5f));
            fx.AddComponent<ParticleSystem>();
            fx.AddComponent<LineRenderer>();
            fx.AddComponent<AudioSource>();

            // The brain keeps the bar's RectTransform, while the bar's parts are bound directly to
            // data and revive.
            brain.FloatingBar = FloatingBar(go, data, revive);
        });
    }

    /// <summary>The bar over a player: health, nickname, the dead icon and the revive progress.</summary>
    static RectTransform FloatingBar(GameObject player, HRDEntityData data, HRDInteractable revive)
    {
        var bar = UI("FloatingBar", player);
        // With the capsule's default height of 2 centred at 1, its top is at 2, so the bar floats
        // 0.5 above it. The bar carries its own Canvas and a billboard.
        bar.transform.localPosition = new Vector3(0f, 2.5f, 0f);
        bar.AddComponent<Canvas>();
        bar.AddComponent<CameraFacingBillboard>();
        var health = UI("Health", bar);
        health.AddComponent<Image>();
        health.AddComponent<HRDEntityHealthBar>().data = data;
        var nickname = UI("Nickname", bar);
        nickname.AddComponent<Text>();
        nickname.AddComponent<HRDNicknameDisplay>().Data = data;
        var life = UI("Life", bar).AddComponent<HRDLifeIndicator>();
        life.Data = data;
        life.Icon = UI("DeadIcon", life.gameObject).AddComponent<Image>();
        var progress = UI("ReviveProgress", bar).AddComponent<HRDInteractProgressBar>();
        progress.Interactable = revive;
        progress.icon = UI("Icon", progress.gameObject).AddComponent<Image>();
        // The fill Image sits inside a Frame child under the progress object.
        progress.bar = UI("Bar", UI("Frame", progress.gameObject)).AddComponent<Image>();
        return (RectTransform)bar.transform;
    }

    /// <summary>A structure: net data, a simple brain, a body on the layer, the interactable and
    /// its progress bar.</summary>
    static GameObject Structure(GameObject go, string tag, string layer, InteractType type, InteractableRequrement requirement)
    {
        go.tag = tag;
        go.layer = LayerMask.NameToLayer(layer);
        go.AddComponent<HRDNetMinion>();
        go.AddComponent<HRDSimpleBrain>();
        // The 2 by 2 by 2 box centred 1 up spans y 0 to 2, so the structure rests on the ground
        // top at y 0.
        var body = go.AddComponent<BoxCollider>();
        body.center = new Vector3(0f, 1f, 0f);
        body.size = new Vector3(2f, 2f, 2f);
        Interactable(go, type, requirement);
        return go;
    }

    /// <summary>An interactable of 2 s, its reach and its progress bar.</summary>
    static void Interactable(GameObject go, InteractType type, InteractableRequrement requirement)
    {
        // The trigger sphere of radius 3 is the interactable's reach, twice a player's 1.5.
        var reach = go.AddComponent<SphereCollider>();
        reach.isTrigger = true;
        reach.radius = 3f;
        var interactable = go.AddComponent<HRDInteractable>();
        interactable.ItemType = type;
        interactable.Requirement = requirement;
        interactable.Duration = 2f;
        interactable.ItemState = InteractState.Enabled;
        var bar = UI("InteractBar", go);
        // The progress bar hangs 3 up, above the 2-high body, and the interactable starts enabled.
        bar.transform.localPosition = new Vector3(0f, 3f, 0f);
        var progress = bar.AddComponent<HRDInteractProgressBar>();
        progress.Interactable = interactable;
        progress.icon = UI("Icon", bar).AddComponent<Image>();
        progress.bar = UI("Bar", UI("Frame", bar)).AddComponent<Image>();
    }

    /// <summary>The team's generator (tag AlphaBase): enemies go for it, the drone charges it.</summary>
    public static GameObject GeneratorPrefab()
    {
        return EngineLoop.Prefab("Generator", go =>
            Structure(go, AlphaBaseTag, "GoodNPC", InteractType.Generator, InteractableRequrement.Charge));
    }

    /// <summary>The enemy generator (tag BetaBase) on the NPC layer: destroying it wins.</summary>
    public static GameObject EnemyGeneratorPrefab()
    {
        return EngineLoop.Prefab("EnemyGenerator", go =>
        {
            go.tag = BetaBaseTag;
            go.layer = LayerMask.NameToLayer("NPC");
            var data = go.AddComponent<HRDNetMinion>();
            // One chained assignment sets all four health values to 500, the same as the enemy
            // generator spawner's starting health.
            data.InitialMaxHealth = data.CurrentMaxHealth = data.CappedMaxHealth = data._currentHealth = 500;
            go.AddComponent<HRDSimpleBrain>();
            var body = go.AddComponent<BoxCollider>();
            // A 3 by 3 by 3 box centred 1.5 up, which again rests at y 0; no interactable is
            // added.
            body.center = new Vector3(0f, 1.5f, 0f);
            body.size = new Vector3(3f, 3f, 3f);
        });
    }

    /// <summary>A friendly wall: it mends itself and, once destroyed, stands again after its
    /// countdown (HRDSelfRepair, with the revive bar); parts rebuild it sooner.</summary>
    public static GameObject WallPrefab()
    {
        return EngineLoop.Prefab("Wall", go =>
        {
            // The wall uses the "Untagged" tag and, like the turret, requires parts.
            Structure(go, "Untagged", "GoodNPC", InteractType.Wall, InteractableRequrement.Parts);
            var repair = go.AddComponent<HRDSelfRepair>();
            repair.CountdownTime = 10f;
            repair.RateOfRepair = 2f;
            var bar = UI("ReviveBar", go);
            // The revive bar hangs 3.5 up, above the interact bar at 3.
            bar.transform.localPosition = new Vector3(0f, 3.5f, 0f);
            repair.ReviveBar = bar.AddComponent<Image>();
        });
    }

    /// <summary>Turret parts: a player picks them up to build the turret or mend the wall.</summary>
    public static GameObject TurretPartPrefab()
    {
        return EngineLoop.Prefab("TurretPart", go =>
            Structure(go, "Untagged", "Interactable", InteractType.TurretPart, InteractableRequrement.None));
    }

    /// <summary>The team's turret: it stands dead until a player builds it with parts, then turns
    /// to the enemies it senses; its ghost fires at them and hides the head while dead.</summary>
    public static GameObject TurretPrefab(bool server)
    {
        return EngineLoop.Prefab(server ? "Turret" : "TurretGhost", go =>
        {
            go.layer = LayerMask.NameToLayer("GoodNPC");
            // Current health starts at 0, so the turret begins dead, and its interactable requires
            // parts.
            go.AddComponent<HRDNetMinion>()._currentHealth = 0;
            Interactable(go, InteractType.Turret, InteractableRequrement.Parts);
            // TurretBody is given the server flag, the EnemyNPC layer and an attack-on-sight
            // priority instance.
            TurretBody(go, server, HRDGameLayer.EnemyNPC, ScriptableObject.CreateInstance<HRDObjectiveAttackOnSightPriority>());
        });
    }

    /// <summary>The charge port (tag ChargePort) the drone takes charge from.</summary>
    public static GameObject ChargePortPrefab()
    {
        return EngineLoop.Prefab("ChargePort", go =>
            Structure(go, ChargePortTag, "Interactable", InteractType.ChargePort, InteractableRequrement.None));
    }

    /// <summary>The charge drone: on the server a drone brain with its objectives (charge at the
    /// port, deliver to the generator); on clients a ghost brain mirroring its state.</summary>
    public static GameObject ChargeDronePrefab(bool server)
    {
        return EngineLoop.Prefab(server ? "ChargeDrone" : "ChargeDroneGhost", go =>
        {
            go.layer = LayerMask.NameToLayer("GoodNPC");
            go.AddComponent<HRDNetMinion>();
            // The drone moves at speed 3, slower than a player's 5.
            go.AddComponent<NavMeshAgent>().speed = 3f;
            var animator = go.AddComponent<Animator>();
            animator.AddParameter("state", AnimatorControllerParameterType.Int);
            animator.AddParameter("nav_speed", AnimatorControllerParameterType.Float);
            var body = go.AddComponent<SphereCollider>();
            body.center = new Vector3(0f, 1f, 0f);
            if (server)
            {
                go.AddComponent<HRDDroneBrain>();
                var volition = go.AddComponent<HRDVolitionController>();
                // Four objectives in go-then-act pairs: a GOTO and a charge at ChargePort, then a
                // GOTO and an interact at AlphaBase. Each GOTO starts and stays Dormant with
                // AlwaysThink off. Each action starts Done, turns Strong on activation and always
                // thinks.
                volition.Objectives = new[]
                {
                    Objective<HRDObjectiveGOTO>(ObjectiveTag.ChargePort, ObjectiveLevel.Dormant, ObjectiveLevel.Dormant, false),
                    Objective<HRDObjectiveChargePort>(ObjectiveTag.ChargePort, ObjectiveLevel.Done, ObjectiveLevel.Strong, true),
                    Objective<HRDObjectiveGOTO>(ObjectiveTag.AlphaBase, ObjectiveLevel.Dormant, ObjectiveLevel.Dormant, false),
                    Objective<HRDObjectiveInteract>(ObjectiveTag.AlphaBase, ObjectiveLevel.Done, ObjectiveLevel.Strong, true),
                };
            }
            else
            {
                // The ghost brain is handed the animator directly, and clients get no volition
                // controller.
                go.AddComponent<HRDGhostDroneBrain>().animCtrl = animator;
            }
        });
    }

    static HRDObjective Objective<T>(ObjectiveTag tag, ObjectiveLevel initial, ObjectiveLevel onActivate, bool alwaysThink) where T : iHRDObjectiveLogic, new()
    {
        // Every objective gets its own logic instance from CreateInstance, so no two objectives
        // share one.
        return new HRDObjective { Tag = tag, InitialLevel = initial, LevelOnActivate = onActivate, AlwaysThink = alwaysThink, Logic = ScriptableObject.CreateInstance<T>() };
    }

    /// <summary>A weapon upgrade pickup: a trigger on the Item layer.</summary>
    public static GameObject WeaponPickupPrefab()
    {
        return EngineLoop.Prefab("WeaponUpgrade", go =>
        {
            go.layer = LayerMask.NameToLayer("Item");
            go.AddComponent<HRDWeaponUpgradePickup>();
            // The pickup spins at 90 and has a trigger radius of 0.75.
            go.AddComponent<Rotator>().SpeedRotation = 90f;
            var trigger = go.AddComponent<SphereCollider>();
            trigger.isTrigger = true;
            trigger.radius = 0.75f;
        });
    }
}
