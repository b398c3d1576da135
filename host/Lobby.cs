// The lobby server's, the action server's and the server browser's first scenes.
using UnityEngine;
using UnityEngine.UI;

public static partial class HostScenes
{
    public const string LobbyScene = "Assets/scenes/lobby.unity";

    static string RegisterLobby()
    {
        EngineLoop.RegisterScene(LobbyScene, BuildLobby);
        return LobbyScene;
    }

    static void BuildLobby()
    {
        var manager = new GameObject("NetManager").AddComponent<HRDNetManager>();
        manager.NetType = HRDNetType.Lobby;
        manager.Port = 8080;
        manager.SpawnItems = new HRDSpawnItem[0];
        new GameObject("GameUtils").AddComponent<HRDGameUtils>();
        var status = new GameObject("LobbyStatus", typeof(RectTransform));
        status.AddComponent<Text>();
        status.AddComponent<HRDLobbyStatus>();
    }

    static string RegisterActionServer()
    {
        return null;
    }

    static string RegisterListener()
    {
        return null;
    }
}
