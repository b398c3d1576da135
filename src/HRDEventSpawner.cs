/*
 * Spawns configured entities when named Core events fire, on the server only. HRDEventSpawner
 * subscribes each HRDSpawnList to its event in OnEnable and gives it an Owner to run coroutines
 * on. Each firing starts a Spawn coroutine that announces its count through the AddToMasterMind
 * event. It then spawns at the owner's position and rotation one attempt at a time, waiting
 * Interval between attempts.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class HRDSpawnList
{
    public string EventName;
    [HideInInspector]
    public MonoBehaviour Owner;

    public bool IsRandom;
    public float Interval;
    public HRDSpawnID[] IDs;

    public int RandomSpawnCount = 1;

    public void OnSpawnEvent(object sender, params object[] args)
    {
        Owner.StartCoroutine(Spawn(Singleton<HRDNetManager>.Instance));
    }

    IEnumerator Spawn(HRDNetManager manager)
    {
        Vector3 pos = Owner.transform.position;
        Quaternion rot = Owner.transform.rotation;

        if (IsRandom)
        {
            // Random lists scale with connections. With 4 connections the factor is 1 + 0.9 = 1.9,
            // so RandomSpawnCount 5 becomes 9 after truncation. One or zero connections keep the
            // factor at 1.
            float multiplier = (manager.Handler.NumberOfConnections - 1) * 0.3f;
            multiplier = 1 + Mathf.Max(multiplier, 0);

            int nb = (int)(RandomSpawnCount * multiplier);
            int ids = IDs.Length;

            Core.BroadcastEvent("AddToMasterMind", this, nb);

            while (nb > 0)
            {
                int ridx = Random.Range(0, ids);
                HRDSpawnID id = IDs[ridx];

                GameObject obj = manager.Spawn(id, pos, rot);

                // Only a non-null spawn decrements nb, so a failed attempt is retried after the
                // next wait until nb spawns succeed.
                if (obj != null)
                    nb--;

                yield return new WaitForSeconds(Interval);
            }
        }
        else
        {
            int nb = IDs.Length;
            Core.BroadcastEvent("AddToMasterMind", this, nb);
            int i = 0;
            while (nb > 0)
            {
                // Ordered lists cycle through IDs and stop after IDs.Length successful spawns.
                // After a failure, the wrap to the start can spawn some IDs twice.
                if (i >= IDs.Length)
                    i = 0;

                HRDSpawnID id = IDs[i++];
                GameObject obj = manager.Spawn(id, pos, rot);

                if (obj != null)
                    nb--;

                yield return new WaitForSeconds(Interval);
            }
        }
    }
}

public class HRDEventSpawner : MonoBehaviour
{
    [SerializeField]
    public HRDSpawnList[] SpawnLists;

    void Start()
    {
        // OnEnable has already subscribed by this point, and destroying the object runs OnDisable,
        // which removes those subscriptions.
        if (Singleton<HRDNetManager>.Instance.NetType != HRDNetType.Server)
        {
            Destroy(this.gameObject);
        }
    }

    void OnEnable()
    {
        foreach (var p in SpawnLists)
        {
            // Owner must be set before subscribing because OnSpawnEvent starts its coroutine on
            // it.
            p.Owner = this;
            Core.SubscribeEvent(p.EventName, p.OnSpawnEvent);
        }
    }

    void OnDisable()
    {
        foreach (var p in SpawnLists)
        {
            Core.UnsubscribeEvent(p.EventName, p.OnSpawnEvent);
        }
    }

    void Update()
    {

    }
}
