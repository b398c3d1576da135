/*
 * Runs the action server started by World.Start against a loopback lobby built from
 * NetworkServerSimple. The test polls that lobby inside World.StepUntil, so the lobby's handlers
 * run between engine steps. The one test follows the server through its pings: two in Standby,
 * then InGame after the lobby sends StartGameData, then the player counts as a client connects and
 * leaves, then GameOver after a ChangeGameState event. xUnit builds and disposes a new instance
 * for each test, so the constructor and Dispose clear HRDGameUtils.Data, and Dispose also resets
 * EngineLoop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

/// <summary>The action server through its host scene; the lobby is a stand-in server.</summary>
public class ActionServer : IDisposable
{
    public ActionServer() { HRDGameUtils.Data = null; }

    public void Dispose()
    {
        EngineLoop.Reset();
        HRDGameUtils.Data = null;
    }

    [Fact]
    public void J07_ActionServerPingsStartsTheMatchAndReportsGameOver()
    {
        int lobbyPort = World.FreePort(), port = World.FreePort();
        World.Start("actionserver", "-ip", "127.0.0.1", "-port", port.ToString(), "-lobbyip", "127.0.0.1", "-lobbyport", lobbyPort.ToString());
        var lobby = new NetworkServerSimple();
        var pings = new List<GameServerPing>();
        NetworkConnection conn = null;
        // The ping's connection is kept so that StartGameData can be sent back over it. Pings are
        // appended in order, so the last entry always holds the newest reported state.
        lobby.RegisterHandler(GameServerPing.Flag, m => { conn = m.conn; pings.Add(m.ReadMessage<GameServerPing>()); });
        Assert.True(lobby.Listen(lobbyPort)); // after World.Start: the world's reset stops every server

        // Waiting for two pings checks that the server pings more than once while it stands by.
        // Every ping must carry Standby, the given address and port, and a zero start time.
        World.StepUntil(() => { lobby.Update(); return pings.Count == 2; });
        Assert.All(pings, p => Assert.Equal(((byte)HRDGameStatus.Standby, "127.0.0.1", (short)port, 0L), (p.Status, p.IP, p.Port, p.DateTimeGameStarted)));

        var match = Guid.NewGuid();
        conn.Send(StartGameData.Flag, new StartGameData { IP = "127.0.0.1", Port = (short)port, MatchID = match });
        World.StepUntil(() => { lobby.Update(); return pings[pings.Count - 1].Status == (byte)HRDGameStatus.InGame; });
        Assert.Equal(HostScenes.Level01, EngineLoop.ActiveSceneName);
        Assert.Equal((HRDNetType.Server, match), (HRDGameUtils.DataNetType, HRDGameUtils.Data.MatchID));
        Assert.NotEqual(0L, pings[pings.Count - 1].DateTimeGameStarted);

        // the ping counts the match's players for the server browser: one connected, then one lost
        var player = new NetworkClient();
        player.Connect("127.0.0.1", port);
        World.StepUntil(() => player.isConnected);
        player.Send(PlayerRegister.Flag, new PlayerRegister { Nickname = "alpha" });
        World.StepUntil(() => { lobby.Update(); return pings[pings.Count - 1].ConnectedPlayers == 1; });
        player.Disconnect();
        World.StepUntil(() => { lobby.Update(); return (pings[pings.Count - 1].ConnectedPlayers, pings[pings.Count - 1].DisconnectedPlayers) == (0, 1); });

        // The test raises the game-over state itself through Core.BroadcastEvent, with the test
        // object as sender. The server must then report GameOver in a later ping.
        Core.BroadcastEvent("ChangeGameState", this, HRDGameState.GameOverByDeath);
        World.StepUntil(() => { lobby.Update(); return pings[pings.Count - 1].Status == (byte)HRDGameStatus.GameOver; });
    }
}
