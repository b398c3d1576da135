/*
 * Tests that the server browser scene, pointed at a local NetworkServerSimple acting as its lobby,
 * builds one row per GameServerPing it receives in a BucketSync and formats each row's status,
 * address, start time and player counts. The constructor clears HRDGameUtils.Data and Dispose
 * resets the engine loop, so each test starts from a fresh world. The test first waits for the
 * scene's RegisterListener message to learn the browser's connection, then pushes the same bucket
 * twice and checks that the panel still holds exactly two rows.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

/// <summary>The server browser through its host scene; the lobby is a stand-in server.</summary>
public class Listener : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance per test, so this clears the static data before every test.
    /// </summary>
    public Listener() { HRDGameUtils.Data = null; }

    public void Dispose() { EngineLoop.Reset(); }

    [Fact]
    public void J08_ListenerShowsARowPerActionServer()
    {
        int port = World.FreePort();
        World.Start("listener");
        HRDNetManager.Instance.Port = port; // the scene's lobby is 127.0.0.1:8080
        var lobby = new NetworkServerSimple();
        NetworkConnection listener = null;
        // The handler only keeps the connection, which is the test's one way to send the browser a
        // server list.
        lobby.RegisterHandler(RegisterListener.Flag, m => listener = m.conn);
        Assert.True(lobby.Listen(port)); // after World.Start: the world's reset stops every server
        // Nothing else drives this NetworkServerSimple, so its Update is pumped inside the wait
        // predicate.
        World.StepUntil(() => { lobby.Update(); return listener != null; });

        var started = new DateTime(2024, 5, 1, 20, 30, 0);
        var bucket = new BucketSync();
        bucket.Messages.Add(new GameServerPing { Status = (byte)HRDGameStatus.Standby, IP = "127.0.0.1", Port = 8081 });
        bucket.Messages.Add(new GameServerPing { Status = (byte)HRDGameStatus.InGame, IP = "127.0.0.1", Port = 8082, ConnectedPlayers = 2, DisconnectedPlayers = 1, DateTimeGameStarted = started.Ticks });
        // Two sends of the same two pings must still leave two rows, so each list replaces the
        // rows instead of adding to them.
        listener.Send(BucketSync.Flag, bucket);
        listener.Send(BucketSync.Flag, bucket); // the lobby resends the list every sync tick
        Transform panel = UnityEngine.Object.FindObjectOfType<HRDLobbyFrontEnd>().ServerPanel;
        World.StepUntil(() => panel.childCount == 2 && panel.GetComponentsInChildren<HRDServerStatus>().Length == 2);
        World.Step();

        var rows = panel.GetComponentsInChildren<HRDServerStatus>();
        Assert.Equal(2, panel.childCount);
        // A Standby ping with no start ticks and no player counts shows "Started: N/A" and zeros.
        Assert.Equal(("Standby", "IP: 127.0.0.1\nPort: 8081", "Started: N/A", "Players: 0\nDisconnected: 0"), (rows[0].Status.text, rows[0].ServerInfo.text, rows[0].ServerTime.text, rows[0].PlayersInfo.text));
        // The start time comes back through DateTime's default ToString, so the expected text
        // follows the current culture's format.
        Assert.Equal(("InGame", "IP: 127.0.0.1\nPort: 8082", "Started: " + started, "Players: 2\nDisconnected: 1"), (rows[1].Status.text, rows[1].ServerInfo.text, rows[1].ServerTime.text, rows[1].PlayersInfo.text));
    }
}
