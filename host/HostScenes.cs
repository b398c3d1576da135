// The example host's scenes: what each program's first scene holds, as a designer would lay it out.
// Each builder makes just the objects and components that the scripts look up or bind.
using UnityEngine;
using UnityEngine.UI;

public static partial class HostScenes
{
    public const string LobbyScene = "Assets/scenes/lobby.unity";

    /// <summary>Registers a program's scenes and prefabs; returns its first scene, or null.</summary>
    public static string Register(string program)
    {
        switch (program)
        {
            case "lobby":
                EngineLoop.RegisterScene(LobbyScene, BuildLobby);
                return LobbyScene;
        }
        return null;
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
}
