/*
 * Fills one server row from a GameServerPing: status name, IP and port, start time, and connected
 * and disconnected player counts.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class HRDServerStatus:MonoBehaviour
{
    public Text ServerInfo;
    public Text ServerTime;
    public Text PlayersInfo;
    public Text Status;

	// Use this for initialization
	void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}

    public void SendServerMessage()
    {
        
    }

    public void RestartServer()
    {

    }

    public void SetStatus(GameServerPing ping)
    {
        Status.text = ((HRDGameStatus)ping.Status).ToString();
        ServerInfo.text = string.Format("IP: {0}\nPort: {1}", ping.IP, ping.Port);
        // The ping's start time is read as ticks. Zero ticks gives DateTime.MinValue, which is
        // shown as "N/A".
        DateTime date = new DateTime(ping.DateTimeGameStarted);

        if(date != DateTime.MinValue)
        {
            ServerTime.text = string.Format("Started: {0}", date);
        }
        else
        {
            ServerTime.text = string.Format("Started: N/A");
        }
        PlayersInfo.text = string.Format("Players: {0}\nDisconnected: {1}", ping.ConnectedPlayers, ping.DisconnectedPlayers);
    }
}
