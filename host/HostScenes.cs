// The example host's scenes: what each program's first scene holds, as a designer would lay it out.
// Each builder makes just the objects and components that the scripts look up or bind.
using UnityEngine;

public static partial class HostScenes
{
    public const string Level01 = "Assets/scenes/level01.unity";
    public const string ReturnWarRoom = "Assets/scenes/returnwarroom.unity";

    /// <summary>Registers a program's scenes and prefabs; returns its first scene, or null.</summary>
    public static string Register(string program)
    {
        switch (program)
        {
            case "lobby": return RegisterLobby();
            case "actionserver": return RegisterActionServer();
            case "listener": return RegisterListener();
            case "client": return RegisterClient();
        }
        return null;
    }
}
