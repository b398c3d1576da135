using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Unitilities;

/// <summary>
/// A commonly-shared base class for net servers.
/// Handles universal behavior for servers.
/// </summary>
public abstract class iHRDNetServerBase : iHRDNetHandler
{

	// A private delegate.
	private delegate void TimeoutCallback();

	/// The current next available id to use for an object
	protected ulong _currentID;

	/// <summary>
	/// The status of this particular server - relatively needed for CLIENT/SERVER idnetification
	/// </summary>
	protected HRDNetStatus _status;

	/// The network server instance
	protected NetworkServerSimple _server;

	/// <summary>
	/// A bunch of timeout tracking variables
	/// </summary>
	private Dictionary<ulong, DateTime> _timeouts = new Dictionary<ulong, DateTime>();
	/// <summary>
	/// Seconds a dropped connection may stay away before PlayerTimeout de-registers it.
	/// </summary>
	private short timeoutDeregDuration = 30;

	/// <summary>
	/// Calls a player timeout occurence.
	/// </summary>
	/// <param name="playerID">The ID of the player that timed out</param>
	protected abstract void PlayerTimeout(ulong playerID);

	/// <summary>
	/// Whether or not to shutdown the net manager when everyone leaves, and there are no players
	/// </summary>
	protected ServerFreshness serverFreshness;

	/// <summary>
	/// A bool indicating whether or not the game over event has already been fired
	/// </summary>
	protected bool _firegameover;

	/// <summary>
	/// An object that stores generators per game
	/// </summary>
	protected HRDEntityData _generatorAlpha;
	protected HRDEntityData _generatorBeta;

	private bool _shuttingdown;
	/// <summary>
	/// Seconds from game over until the quit check fires.
	/// </summary>
	private float _shutdownDelay = 10f;

	public override HRDNetStatus Status
	{
		get { return _status; }
	}

	public override ulong ControlID
	{
		// The server's own control id; ids handed out by HRDNetServer start at 1.
		get { return 0; }
	}

	/// <summary>
	/// The registered players whose connection is lost, in their 30 seconds before de-registration.
	/// </summary>
	public int NumberOfTimeouts
	{
		get { return _timeouts.Count; }
	}

	public override bool Ping()
	{
		if (!IsServerActive)
		{
			Connect();
		}

		return IsServerActive;
	}

	protected bool IsServerActive
	{
		get {
			return _status == HRDNetStatus.Connected;
		}
	}

	public override void Update()
	{
		_server.Update();

		// Checked once per game: the first ending found sets _firegameover, and death outranks
		// both generator outcomes.
		if (!_firegameover && _connectionMap.Count > 0)
		{
			// Players with no entity in the sync map never count as alive, so if none has one the
			// game ends by death.
			bool allDead = true;
			foreach (ulong playerid in _connectionMap.Keys)
			{
				HRDSyncData playerdat;
				if (_syncObjectMap.TryGetValue(playerid, out playerdat))
				{
					if (playerdat is HRDEntityData)
					{
						HRDEntityData edat = (HRDEntityData) playerdat;
						if (edat.Health > 0)
						{
							allDead = false;
							break;
						}
					}
				}
			}

			if (allDead)
			{
				Core.BroadcastEvent("ChangeGameState", this, HRDGameState.GameOverByDeath);
				Manager.BroadcastEvent("ChangeGameState", ((int) HRDGameState.GameOverByDeath).ToString());
				_firegameover = true;
			}
			else if (_generatorAlpha != null && _generatorAlpha.Health == 0)
			{
				Core.BroadcastEvent("ChangeGameState", this, HRDGameState.GameOverByGeneratorDeplete);
				Manager.BroadcastEvent("ChangeGameState", ((int) HRDGameState.GameOverByGeneratorDeplete).ToString());
				_firegameover = true;
			}
			else if (_generatorBeta != null && _generatorBeta.Health == 0)
			{
				Core.BroadcastEvent("ChangeGameState", this, HRDGameState.WinGame);
				Manager.BroadcastEvent("ChangeGameState", ((int) HRDGameState.WinGame).ToString());
				_firegameover = true;
			}

			if (_firegameover)
			{
				_shuttingdown = true;
			}

		}

		foreach (KeyValuePair<ulong, NetworkConnection> rvpair in _connectionMap)
		{
			NetworkConnection conn = rvpair.Value;
			bool timeout = false;

			try
			{
				// A closed connection, a pending error, or an exception while checking starts the
				// timeout clock, and only once.
				if (!conn.isConnected || conn.lastError != NetworkError.Ok)
				{
					timeout = true;
				}
			}
			catch (Exception)
			{
				timeout = true;
			}

			if (timeout && !_timeouts.ContainsKey(rvpair.Key))
			{
				_timeouts.Add(rvpair.Key, DateTime.Now);
			}
		}

		List<ulong> rvlist = new List<ulong>();

		foreach (KeyValuePair<ulong, DateTime> pair in _timeouts)
		{
			if (_connectionMap.ContainsKey(pair.Key))
			{
				NetworkConnection conn = _connectionMap[pair.Key];

				// A player who returns within the window leaves the list without being
				// de-registered.
				if (conn.isConnected && conn.lastError == NetworkError.Ok)         // Player returns from timeout
				{
					rvlist.Add(pair.Key);
					continue;   // Remove this player from the timeout list this time
				}
			}
			
			if ((DateTime.Now - pair.Value).TotalSeconds >= timeoutDeregDuration)       // De-register if not returned after 30 seconds
			{
				PlayerTimeout(pair.Key);
				rvlist.Add(pair.Key);
			}
		}

		// Removal is deferred because _timeouts cannot change while it is being enumerated.
		foreach (ulong removed in rvlist)
		{
			_timeouts.Remove(removed);
		}

		ServerUpdate();

		if (_shuttingdown)
		{
			_shutdownDelay -= Time.deltaTime;
		}

		NetServerRestartCheck();
	}

	protected virtual void ServerUpdate()
	{
		
	}

	private void Shutdown()
	{
		Application.Quit();
	}

	private void NetServerRestartCheck()
	{
		if (serverFreshness == ServerFreshness.Used)
		{
			// A used server quits once empty, or once the delay after game over has run out.
			if (_connectionMap.Count <= 0 /* nobody's in the server */|| _shutdownDelay <= 0)
			{
				Shutdown();
			}
		}
	}

    protected void SendToAll(short msgType, MessageBase msg)
    {
        foreach(NetworkConnection conn in _server.connections)
        {
            // Null slots and closed connections are skipped.
            if(conn != null && conn.isConnected)   
                conn.Send(msgType, msg);
        }
    }

    public override GameObject SpawnObject(HRDSpawnID spawn_id, Vector3 position, Quaternion rotation)
    {
	    return null;
    }

    public override GameObject GetSyncObject(ulong id)
    {
        return null;
    }

    public override void Connect()
    {
        // Only a successful Listen marks the server connected; Ping retries it while inactive.
        if (_server.Listen(Manager.Port))
        {
            _status = HRDNetStatus.Connected;
        }
    }
}
