// level01: one layout for the match server and the match client; each script keeps or removes
// itself by NetType.
using UnityEngine;

public static partial class HostScenes
{
    /// <summary>Registers level01 and the prefabs its spawn table names.</summary>
    static void RegisterLevel01()
    {
    }
}
