/*
 * Rebuilds the server list under ServerPanel each time an "UpdateServers" event arrives. It
 * creates one ServerPrefab per GameServerPing argument.
 */
using UnityEngine;

public class HRDLobbyFrontEnd:MonoBehaviour
{
    public Transform ServerPanel;
    public GameObject ServerPrefab;

    void Start()
    {
        Core.SubscribeEvent("UpdateServers", OnUpdateServers);
    }

    void OnDestroy()
    {
        Core.UnsubscribeEvent("UpdateServers", OnUpdateServers);
    }

    void OnUpdateServers(object sender, params object[] args)
    {
        // Old entries are removed first, so the panel shows only the servers in the latest event.
        Core.DeleteChildren(ServerPanel.gameObject);

        foreach(object o in args)
        {
            // Arguments of any other type are skipped.
            if (o is GameServerPing)
            {
                // Create server status prefab and
                GameObject newServer = GameObject.Instantiate(ServerPrefab);
                newServer.transform.SetParent(ServerPanel, false);

                // grab the status component and
                // initialize it with this server ping
                HRDServerStatus serverstatus = newServer.GetComponent<HRDServerStatus>();
                serverstatus.SetStatus( o as GameServerPing);
            }
        }
    }

    void Update()
    {

    }
}
