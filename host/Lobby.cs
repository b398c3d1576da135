// The lobby server's, the action server's and the server browser's first scenes.
using UnityEngine;
using UnityEngine.UI;

public static partial class HostScenes
{
    public const string LobbyScene = "Assets/scenes/lobby.unity";
    public const string ActionServerScene = "Assets/scenes/actionserver.unity";
    public const string ListenerScene = "Assets/scenes/listener.unity";

    static string RegisterLobby()
    {
        // Each path is only a key here: RegisterScene pairs it with the builder method that fills
        // that scene.
        EngineLoop.RegisterScene(LobbyScene, BuildLobby);
        // The path is returned so that the caller loads the scene that was just registered.
        return LobbyScene;
    }

    static void BuildLobby()
    {
        var manager = new GameObject("NetManager").AddComponent<HRDNetManager>();
        manager.NetType = HRDNetType.Lobby;
        manager.Port = 8080;
        manager.SpawnItems = new HRDSpawnItem[0];
        new GameObject("GameUtils").AddComponent<HRDGameUtils>();
        // The object is created with a RectTransform because the UI Text added next is laid out
        // through one.
        var status = new GameObject("LobbyStatus", typeof(RectTransform));
        status.AddComponent<Text>();
        status.AddComponent<HRDLobbyStatus>();
    }

    /// <summary>The action server waits in its own scene; StartGame loads level01 as the match server.</summary>
    static string RegisterActionServer()
    {
        // level01 has to be registered as well, though only ActionServerScene is returned to be
        // loaded at start.
        RegisterLevel01();
        EngineLoop.RegisterScene(ActionServerScene, BuildActionServer);
        return ActionServerScene;
    }

    static void BuildActionServer()
    {
        new GameObject("ActionServer").AddComponent<HRDNetActionServer>();
    }

    static string RegisterListener()
    {
        EngineLoop.RegisterScene(ListenerScene, BuildListener);
        return ListenerScene;
    }

    static void BuildListener()
    {
        var manager = new GameObject("NetManager").AddComponent<HRDNetManager>();
        manager.NetType = HRDNetType.LobbyListener;
        // Together with port 8080, this address reaches the lobby that BuildLobby sets up, so the
        // lobby must run on the same machine.
        manager.IP = "127.0.0.1";
        manager.Port = 8080;
        manager.SpawnItems = new HRDSpawnItem[0];
        var panel = new GameObject("ServerPanel", typeof(RectTransform));
        var frontEnd = new GameObject("LobbyFrontEnd").AddComponent<HRDLobbyFrontEnd>();
        frontEnd.ServerPanel = panel.transform;
        // The front end gets the panel's transform and a prefab made by EngineLoop from
        // BuildServerRow.
        frontEnd.ServerPrefab = EngineLoop.Prefab("ServerStatus", BuildServerRow);
    }

    /// <summary>A row of the server list: HRDServerStatus and its four texts.</summary>
    static void BuildServerRow(GameObject row)
    {
        var status = row.AddComponent<HRDServerStatus>();
        // Each text gets its own child object, since a Graphic such as Text allows only one per
        // GameObject.
        status.ServerInfo = RowText(row, "ServerInfo");
        status.ServerTime = RowText(row, "ServerTime");
        status.PlayersInfo = RowText(row, "PlayersInfo");
        status.Status = RowText(row, "Status");
    }

    static Text RowText(GameObject row, string name)
    {
        var text = new GameObject(name, typeof(RectTransform));
        // Passing false for worldPositionStays keeps the child's local position, rotation and
        // scale as created, instead of adjusting them to keep its world placement under the row.
        text.transform.SetParent(row.transform, false);
        return text.AddComponent<Text>();
    }
}
