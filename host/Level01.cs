// level01: one layout for the match server and the match client; each script keeps or removes
// itself by NetType.
using System.Collections.Generic;
using UnityEngine;

public static partial class HostScenes
{
    /// <summary>Registers level01 and the prefabs its spawn table names.</summary>
    static void RegisterLevel01()
    {
    }

    /// <summary>The spawn table: the players, structures, drone and pickups, then the enemies (Level01Enemies.cs).</summary>
    static HRDSpawnItem[] SpawnTable()
    {
        var items = new List<HRDSpawnItem>();
        items.AddRange(EnemySpawnItems());
        return items.ToArray();
    }
}
