/*
 * Singleton that spawns one random HRDSpawnID at a given position through the net manager when a
 * drop roll succeeds.
 */
using UnityEngine;

public class HRDDropManager : SimpleSingleton<HRDDropManager>
{
    public HRDSpawnID[] IDs;

    void Awake()
    {
        InitSingleton();
    }

    void OnDestroy()
    {
        UninitSingleton();
    }

    void Start()
    {

    }

    void Update()
    {

    }

    public void Drop(int dropchance, Vector3 position)
    {
        // The integer Random.Range excludes its upper bound, so dropchance 5 yields 0 to 4, which
        // is a 1 in 5 chance.
        int drop = Random.Range(0, dropchance);

        if (drop == 0)
        {
            int ran = Random.Range(0, IDs.Length);
            HRDSpawnID id = IDs[ran];
            Singleton<HRDNetManager>.Instance.Spawn(id, position, Quaternion.identity);
        }
    }
}
