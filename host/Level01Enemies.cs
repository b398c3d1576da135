// level01's enemies: their server and client prefabs (brains, weapons, attack patterns), and the
// waves (HRDMasterMind) with the spawner lists (HRDEventSpawner) that name the same events.
using System.Collections.Generic;
using UnityEngine;

public static partial class HostScenes
{
    /// <summary>Spawn items for every enemy the waves and the boss use.</summary>
    static List<HRDSpawnItem> EnemySpawnItems()
    {
        return new List<HRDSpawnItem>();
    }

    /// <summary>Adds HRDMasterMind with its waves and the HRDEventSpawner lists to level01.</summary>
    static void BuildWaves(GameObject level)
    {
    }
}
