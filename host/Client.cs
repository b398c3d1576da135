// The game client's front end: its first scene, the war room scene it returns to, and the screens.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class HostScenes
{
    public const string ClientScene = "Assets/scenes/frontend.unity";

    // The paths HRDUIManagers' screen table loads the screens from.
    const string LoginScreen = "UI/Login";
    const string WarRoomScreen = "UI/WarRoom";
    const string WeaponScreen = "UI/WeaponSelection";
    const string ColorScreen = "UI/ColorSelection";
    const string LoadingScreen = "UI/LevelLoading";
    const string CreditsScreen = "UI/Credits";
    const string SplashScreen = "UI/Splash";

    static string RegisterClient()
    {
        // Both front-end scenes come from the same builder and differ only in the screen they open
        // on. A fresh start shows the splash (LogoIntro). ReturnWarRoom opens straight on
        // StartMenu, which the screen table maps to the login screen.
        EngineLoop.RegisterScene(ClientScene, () => BuildFrontEnd(HRDGameUI.LogoIntro));
        EngineLoop.RegisterScene(ReturnWarRoom, () => BuildFrontEnd(HRDGameUI.StartMenu));
        // Each screen is registered under the same path constant that the screen table in
        // BuildFrontEnd names, so the two stay in step. Each prefab factory is called here, once,
        // during registration.
        EngineLoop.RegisterResource(LoginScreen, LoginPrefab());
        EngineLoop.RegisterResource(WarRoomScreen, WarRoomPrefab());
        EngineLoop.RegisterResource(WeaponScreen, WeaponPickerPrefab());
        EngineLoop.RegisterResource(ColorScreen, ColorPickerPrefab());
        EngineLoop.RegisterResource(LoadingScreen, LoadingPrefab());
        EngineLoop.RegisterResource(CreditsScreen, CreditsPrefab());
        EngineLoop.RegisterResource(SplashScreen, SplashPrefab());
        // level01 is registered in the same call as the front end, so this program's registrations
        // include the match scene.
        RegisterLevel01();
        // This value is what Register hands back as the client's first scene.
        return ClientScene;
    }

    /// <summary>The front end and the war room scene: the lobby connection, the helpers and the screen manager, which opens the
    /// start screen (the splash, which leads to the login screen, or the login screen itself).</summary>
    static void BuildFrontEnd(HRDGameUI start)
    {
        // The front end's net manager is a lobby client. Its spawn table is an array of length
        // zero rather than null, because the front end names no spawnable items.
        var net = new GameObject("NetManager");
        var manager = net.AddComponent<HRDNetManager>();
        manager.NetType = HRDNetType.LobbyClient;
        manager.SpawnItems = new HRDSpawnItem[0];
        net.AddComponent<HRDLobbyClientData>();

        new GameObject("GameUtils").AddComponent<HRDGameUtils>();

        var sound = new GameObject("SoundManager");
        sound.AddComponent<AudioSource>();
        sound.AddComponent<HRDSoundManager>();

        var ui = new GameObject("UIManagers").AddComponent<HRDUIManagers>();
        // The canvas prefab given to the manager holds just a RectTransform and a Canvas.
        ui.CanvasPrefab = EngineLoop.Prefab("Canvas", go => { go.AddComponent<RectTransform>(); go.AddComponent<Canvas>(); });
        // The start screen depends on the scene (see RegisterClient); the back-to-menu target is
        // StartMenu in both scenes.
        ui.StartUI = start;
        ui.BackToMenuUI = HRDGameUI.StartMenu;
        // Seven entries, one for each screen registered in RegisterClient. Each entry maps an
        // HRDGameUI value to the resource path its screen is loaded from.
        ui.uISources = new List<HRDUIManagers.UISource>
        {
            new HRDUIManagers.UISource { UI = HRDGameUI.StartMenu, Source = LoginScreen },
            new HRDUIManagers.UISource { UI = HRDGameUI.PickCharacter, Source = WarRoomScreen },
            new HRDUIManagers.UISource { UI = HRDGameUI.WeaponSelection, Source = WeaponScreen },
            new HRDUIManagers.UISource { UI = HRDGameUI.ColorSelection, Source = ColorScreen },
            new HRDUIManagers.UISource { UI = HRDGameUI.LoadScreen, Source = LoadingScreen },
            new HRDUIManagers.UISource { UI = HRDGameUI.Credits, Source = CreditsScreen },
            new HRDUIManagers.UISource { UI = HRDGameUI.LogoIntro, Source = SplashScreen },
        };
    }

    static GameObject LoginPrefab()
    {
        return EngineLoop.Prefab("Login", go =>
        {
            // Screen adds the RectTransform and CanvasGroup before the panel script, so the script
            // is the last component on the root.
            var panel = FrontEndUi.Screen<HRDLoginPanel>(go);
            panel.tbNickname = FrontEndUi.Node("Nickname", go).AddComponent<InputField>();
            // Feedback is created with no text and switched off right after, so it shows nothing
            // until it is turned back on.
            panel.feedback = FrontEndUi.Label("Feedback", go, "");
            panel.feedback.gameObject.SetActive(false);
            FrontEndUi.Click("Login", go, panel.LoginPressed);
            // Only the Rejoin button is kept on the panel; the Login and Credits buttons are wired
            // to listeners and not stored.
            panel.Rejoin = FrontEndUi.Click("Rejoin", go, panel.RejoinPressed);
            FrontEndUi.Click("Credits", go, panel.ShowCredits);
            // The version label is created empty and carries HRDVersionDisplay on its own object.
            FrontEndUi.Label("Version", go, "").gameObject.AddComponent<HRDVersionDisplay>();
        });
    }

    // The Login and Rejoin buttons' bool argument, set in the inspector on their TryLogin call.
    static void LoginPressed(this HRDLoginPanel panel) { panel.TryLogin(false); }
    static void RejoinPressed(this HRDLoginPanel panel) { panel.TryLogin(true); }

    static GameObject WarRoomPrefab()
    {
        return EngineLoop.Prefab("WarRoom", go =>
        {
            var room = FrontEndUi.Screen<HRDWarRoom>(go);
            // Players is the container for the player rows. The cast holds because Node always
            // creates its object with a RectTransform.
            room.PlayerStats = (RectTransform)FrontEndUi.Node("Players", go).transform;
            // Each war room prefab builds its own row prefab, whose fields point at its named
            // children.
            room.PlayerStatsPrefab = PlayerRowPrefab();
            room.Countdown = FrontEndUi.Label("Countdown", go, "");

            var join = FrontEndUi.Click("Join", go, room.SubmitReady);
            // The join label is a child of the Join button, not of the screen root, and starts as
            // "JOIN"; the status label is a child of the root and starts as "(Standby)".
            room.JoinButtonText = FrontEndUi.Label("Text", join.gameObject, "JOIN");
            room.StatusButtonText = FrontEndUi.Label("Status", go, "(Standby)");

            var weapon = FrontEndUi.Click("Weapon", go, room.SelectWeapon);
            // The weapon icon script and its Label child sit on the Weapon button itself.
            weapon.gameObject.AddComponent<HRDWeaponSelectorIcon>().Label = FrontEndUi.Label("Label", weapon.gameObject, "");

            var color = FrontEndUi.Click("Color", go, room.SelectColor);
            // The colour swatch is a child of the Color button, with the Image and HRDColorDisplay
            // on one object.
            var swatch = FrontEndUi.Node("Swatch", color.gameObject);
            swatch.AddComponent<Image>();
            swatch.AddComponent<HRDColorDisplay>();
        });
    }

    static GameObject PlayerRowPrefab()
    {
        return EngineLoop.Prefab("PlayerStats", go =>
        {
            // A row is a plain UI object, not a screen, so it gets a RectTransform but no
            // CanvasGroup.
            go.AddComponent<RectTransform>();
            var row = go.AddComponent<HRDLobbyPlayerStats>();
            row.Nickname = FrontEndUi.Label("Nickname", go, "");
            row.Status = FrontEndUi.Label("Status", go, "");
            row.Color = FrontEndUi.Node("Color", go).AddComponent<Image>();
            row.Icon = FrontEndUi.Node("Icon", go).AddComponent<Image>();
            // One named sprite per weapon, matching the three choices that WeaponPickerPrefab
            // offers.
            row.Assault = new Sprite { name = "Assault" };
            row.Shotgun = new Sprite { name = "Shotgun" };
            row.Sniper = new Sprite { name = "Sniper" };
        });
    }

    static GameObject WeaponPickerPrefab()
    {
        return EngineLoop.Prefab("WeaponSelection", go =>
        {
            var picker = FrontEndUi.Screen<HRDWeaponSelection>(go);
            // Three weapon buttons and a Cancel button, each a child of the screen root and wired
            // to the picker.
            FrontEndUi.Click("Assault", go, picker.SelectAssault);
            FrontEndUi.Click("Shotgun", go, picker.SelectShotgun);
            FrontEndUi.Click("Sniper", go, picker.SelectSniper);
            FrontEndUi.Click("Cancel", go, picker.Cancel);
        });
    }

    static GameObject ColorPickerPrefab()
    {
        return EngineLoop.Prefab("ColorSelection", go =>
        {
            var picker = FrontEndUi.Screen<HRDChangeColor>(go);
            // Nine colour buttons plus Cancel, each wired to its own picker method, so adding a
            // colour takes a new button and a new method.
            FrontEndUi.Click("Red", go, picker.SelectRed);
            FrontEndUi.Click("Blue", go, picker.SelectBlue);
            FrontEndUi.Click("White", go, picker.SelectWhite);
            FrontEndUi.Click("Green", go, picker.SelectGreen);
            FrontEndUi.Click("Yellow", go, picker.SelectYellow);
            FrontEndUi.Click("Orange", go, picker.SelectOrange);
            FrontEndUi.Click("Pink", go, picker.SelectPink);
            FrontEndUi.Click("Purple", go, picker.SelectPurple);
            FrontEndUi.Click("LightBlue", go, picker.SelectLightBlue);
            FrontEndUi.Click("Cancel", go, picker.Cancel);
        });
    }

    static GameObject LoadingPrefab()
    {
        return EngineLoop.Prefab("LevelLoading", go =>
        {
            var loading = FrontEndUi.Screen<HRDUILevelLoading>(go);
            loading.Title = FrontEndUi.Label("Title", go, "Loading");
            loading.Percent = FrontEndUi.Label("Percent", go, "0%");
            loading.ProgressBar = FrontEndUi.Node("ProgressBar", go).AddComponent<Image>();
            // The hint label starts empty, and the three hint lines are held on its own
            // HRDHintRandomizer.
            FrontEndUi.Label("Hint", go, "").gameObject.AddComponent<HRDHintRandomizer>().Hints = new[]
            {
                "Keep the generator alive: if it falls, the game is over.",
                "Carry turret parts to the turret to build it, or to the wall to mend it.",
                "Hold the action button by a fallen team-mate to revive them.",
            };
        });
    }

    /// <summary>The splash: it opens the login screen after its delay or on a tap.</summary>
    static GameObject SplashPrefab()
    {
        return EngineLoop.Prefab("Splash", go =>
        {
            var page = FrontEndUi.Screen<PLTransitionPage>(go);
            page.GameUI = HRDGameUI.StartMenu;
            page.ShowCursor = true;
        });
    }

    static GameObject CreditsPrefab()
    {
        return EngineLoop.Prefab("Credits", go =>
        {
            var credits = FrontEndUi.Screen<PLCredit>(go);
            credits.ContentText = FrontEndUi.Label("Content", go, "Credits");
            credits.scroller = FrontEndUi.Node("Scrollbar", go).AddComponent<Scrollbar>();
            // The listener is added after scroller is assigned, because it goes on that same
            // Scrollbar's onValueChanged. CheckSliderPosition receives each new scroll value.
            credits.scroller.onValueChanged.AddListener(credits.CheckSliderPosition);
            FrontEndUi.Click("Close", go, credits.Close);
        });
    }

    /// <summary>Builds the screens' UI objects.</summary>
    static class FrontEndUi
    {
        /// <summary>A screen's root: a RectTransform, the CanvasGroup the screen manager fades, and the screen's script.</summary>
        public static T Screen<T>(GameObject go) where T : Component
        {
            go.AddComponent<RectTransform>();
            go.AddComponent<CanvasGroup>();
            return go.AddComponent<T>();
        }

        public static GameObject Node(string name, GameObject parent)
        {
            // The RectTransform is added at creation. SetParent with worldPositionStays false
            // keeps the node's local position, rotation and scale at their defaults relative to
            // the parent.
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        public static Text Label(string name, GameObject parent, string text)
        {
            // Label and Click both build on Node, so every label and button is its own named child
            // of the parent.
            var label = Node(name, parent).AddComponent<Text>();
            label.text = text;
            return label;
        }

        public static Button Click(string name, GameObject parent, UnityAction onClick)
        {
            var button = Node(name, parent).AddComponent<Button>();
            // The listener is added in code, so it is not one of the Button's persistent calls.
            button.onClick.AddListener(onClick);
            return button;
        }
    }
}
