/*
 * Rebuilds a text summary of the lobby every frame. It reads the player count and each game
 * server's status, address and match ID straight from the HRDNetLobby held by the network manager.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class HRDLobbyStatus:MonoBehaviour
{
    Text text;
    HRDNetLobby _lobby;

	void Start ()
    {
        text = GetComponent<Text>();
        // This is a direct cast, so it throws if the manager's Handler is not an HRDNetLobby.
        _lobby = (HRDNetLobby)Singleton<HRDNetManager>.Instance.Handler;
    }

    void UpdateStatus()
    {
        Dictionary<string, PlayerRegister> playerstats = _lobby._playerStats;

        string info = "Action Servers\n";
        info += string.Format("Players At Lobby: {0}, \n", playerstats.Count);
        // With no servers, only the header and the player count line are shown.
        if (_lobby._gameServers.Count > 0)
        {
            foreach (HRDNetConnectionNode node in _lobby._gameServers.Values)
            {
                info += GetActionServerStats(node);
                info += "\n";
            }
        }
       

        text.text = info;
    }

    string GetActionServerStats(HRDNetConnectionNode node)
    {
        string info = string.Format("Server: {0}\n", node.Status);
        info += string.Format("IP: {0}   Port: {1}\n", node.IP, node.Port);
        info += string.Format("Match ID: {0}", node.MatchID);

        return info;
    }

    void Update()
    {
        UpdateStatus();
    }
}
