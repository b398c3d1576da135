/*
 * Mouse test helper: each left or right click casts a ray from the main camera to the scene. If
 * agentTest is set, the hit point becomes its destination. With no agent on the server, a left
 * click spawns an Enemy_Minion and a right click an Enemy_BossA at that point.
 */
using UnityEngine;
using UnityEngine.AI;


public class TempPlayerGoto : MonoBehaviour {

    public NavMeshAgent agentTest;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {

        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)) {

            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

            RaycastHit hit;

            if (Physics.Raycast(ray, out hit)) {

                if (agentTest != null) {

                    agentTest.SetDestination(hit.point);

                } else {
                    // On a client with no agent, only the local player's object and brain are
                    // looked up.
                    if (Singleton<HRDNetManager>.Instance.NetType == HRDNetType.Server) {

                        var spawnid = (Input.GetMouseButtonDown(0) ? HRDSpawnID.Enemy_Minion :
                            HRDSpawnID.Enemy_BossA);
                        // Only x and z are copied, so spawns sit at y = 0 whatever the hit height.
                        Vector3 destination = Vector3.zero;

                        destination.x = hit.point.x;
                        destination.z = hit.point.z;
                        Singleton<HRDNetManager>.Instance.Spawn(spawnid, destination, Quaternion.identity);

                    } else {

                        GameObject playerObject = Singleton<HRDNetManager>.Instance.GetSyncObject(HRDNetClient.PlayerID);
                        HRDPlayerBrain player = playerObject != null ? playerObject.GetComponent<HRDPlayerBrain>() : null;

                        if (agentTest != null) {
                            agentTest.SetDestination(hit.point);
                        }

                    }
                }
                

            }
        }
	}
}
