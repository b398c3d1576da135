/*
 * Rolls a loot drop once per entity, and only on the server, either when its health reaches zero
 * or when the component is destroyed.
 */
using UnityEngine;

public class HRDEntityDrop : MonoBehaviour
{
    public int RatioToDrop = 5;
    HRDEntityData data;
    bool dropped;

    void Start()
    {
        data = GetComponent<HRDEntityData>();

        if (Singleton<HRDNetManager>.Instance.NetType != HRDNetType.Server)
        {
            // Setting dropped before Destroy makes the OnDestroy that follows skip RollDrop, so
            // non-server instances never roll.
            dropped = true;
            Destroy(this);
        }
    }

    void OnDestroy()
    {
        RollDrop();
    }

    void RollDrop()
    {
        if (!dropped)
        {
            // The flag is set first so that the Update check and the OnDestroy check cannot both
            // drop.
            dropped = true;

            if (SimpleSingleton<HRDDropManager>.Instance)
            {
                SimpleSingleton<HRDDropManager>.Instance.Drop(RatioToDrop, transform.position);                   
            }
        }
    }

    void Update()
    {
        if (data.Health == 0)
        {
            RollDrop();
        }
    }
}
