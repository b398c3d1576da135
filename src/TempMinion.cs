/*
 * Server-only minion behaviour; on other machines Start disables it. It steers its NavMeshAgent
 * toward the last Player-tagged collider to enter its trigger. Once Health hits zero, it sends a
 * single KillSyncData with ServerSync, ServerSim and ClientSim context and destroys its object
 * after two seconds.
 */
using UnityEngine;
using UnityEngine.AI;


public class TempMinion : MonoBehaviour {

    Transform target;
    NavMeshAgent agent;
    HRDEntityData data;
    bool broadcasteddead;

    // Use this for initialization
    void Start () {
        data = GetComponent<HRDEntityData>();


        if (Singleton<HRDNetManager>.Instance.NetType != HRDNetType.Server) {
            enabled = false;
        } else {
            agent = GetComponent<NavMeshAgent>();
        }
    }

    void OnTriggerEnter(Collider other) {

        if (other.tag == "Player") {
            target = other.transform;        
            
        }

    }

    // Update is called once per frame
    void Update () {

        if (target != null) {
            agent.SetDestination(target.position);
        }

        if (data.Health == 0) {

            ulong id = data.ID;

            if (!broadcasteddead) {
               
                // Setting the flag before sending keeps the kill message to a single send while
                // the dead minion keeps updating.
                broadcasteddead = true;

                KillSyncData msg = new KillSyncData();
                msg.ID = id;
                msg.Context = (int)(SyncContext.ServerSync | SyncContext.ServerSim | SyncContext.ClientSim);
                HRDNetManager.Instance.SendCompactMessage(msg);
            }

            Destroy(gameObject, 2f);

        }

	}
}
