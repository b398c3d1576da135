// The game client's front end: its first scene, the war room scene it returns to, and the screens.
using UnityEngine;
using UnityEngine.UI;

public static partial class HostScenes
{
    static string RegisterClient()
    {
        return null;
    }
}
