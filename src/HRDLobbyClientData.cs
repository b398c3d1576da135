/*
 * Holds Inspector-set addresses and ports for a lobby server and an action server, a client status
 * value and a reconnect delay; Start and Update do nothing.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using UnityEngine.SceneManagement;

public class HRDLobbyClientData : MonoBehaviour 
{
    [Header("Client")]
    public HRDGameStatus CurrentStatus;

    [Header("Lobby Server")]
    public string LobbyIP = "127.0.0.1";
    public short LobbyPort = 8080;

    [Header("Action Server")]
    public string IP = "127.0.0.1";
    public short Port = 8081;

    public float ReconnectTime = 2f;

	// Use this for initialization
	void Start () 
    {
        
    }

	// Update is called once per frame
	void Update () 
    {

	}
}
