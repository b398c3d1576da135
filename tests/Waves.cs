using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Waves (J15): HRDMasterMind announces and fires them, the spawners spawn their lists,
/// kills end them; the clients' banner counts down.</summary>
public class Waves
{
    static readonly HRDSpawnID[] WaveIDs = { HRDSpawnID.Enemy_Minion, HRDSpawnID.Enemy_SuicideDrone, HRDSpawnID.Enemy_BabyDMech, HRDSpawnID.Enemy_BossA };

    static HRDEntityData[] WaveEnemies()
    {
        return Object.FindObjectsOfType<HRDEntityData>().Where(d => WaveIDs.Contains(d.SpawnID) && d.IncludedInWave).ToArray();
    }

    [Fact]
    public void J15_WaveIsAnnouncedSpawnedAndEndedByKills()
    {
        int port = World.FreePort();
        EnemyWorld.StartServer(port);
        var peer = new EnemyWorld.Peer(port);
        using (var planned = new EventLog("AddToMasterMind"))
        {
            // The first wave's countdown and title reach the client (cached in its full bucket).
            var announce = peer.Events("NextWave").Single().Arguments.Split(';');
            Assert.Contains(announce[0], new[] { "10", "15", "20" });
            Assert.NotEmpty(announce[1]);

            // After the countdown the wave's event spawns the spawners' lists, counted by the master mind.
            World.StepUntil(() => planned.Calls.Count > 0 && WaveEnemies().Length == planned.Calls.Sum(c => (int)c[0])
                && peer.Events("FreeRoamMusic").Any(), 40f, 0.1f);
            World.Step(10, 0.1f);
            Assert.Single(peer.Events("NextWave"));

            // Killing them ends the wave: the next one is announced.
            foreach (var enemy in WaveEnemies()) enemy.Health = 0;
            World.StepUntil(() => peer.Events("NextWave").Count() == 2, 10f, 0.1f);
        }
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void J15_ClientBannerCountsDownTheNextWaveThenShowsItsTitle()
    {
        var server = EnemyWorld.StartClient();
        var banner = Object.FindObjectOfType<HRDWaveCountDown>().GetComponent<UnityEngine.UI.Text>();
        Assert.False(banner.enabled);

        server.Send(false, new EventBroadcastData { EventName = "NextWave", Arguments = "2;Here they come;", Context = 6 });
        server.Until(() => banner.enabled);
        World.Step(1, 0.5f);
        Assert.StartsWith("NEXT WAVE: 1.", banner.text);
        World.Step(4, 0.5f);
        Assert.Equal("Here they come", banner.text);
    }

    static HRDWaveInstruction Wave(string name, float weight, bool sequential)
    {
        return new HRDWaveInstruction { EventName = name, Weight = weight, Sequencial = sequential };
    }

    /// <summary>Runs a master mind whose waves need no countdown and spawn nothing, so one fires
    /// each frame; returns their names in order.</summary>
    static string RunWaves(int frames, params HRDWaveInstruction[] waves)
    {
        EnemyWorld.BareServer();
        string order = "";
        var handlers = waves.Select(w => (Core.GameEvent)((s, a) => order += w.EventName)).ToArray();
        for (int i = 0; i < waves.Length; i++) Core.SubscribeEvent(waves[i].EventName, handlers[i]);
        EngineLoop.Build(() => new GameObject("MasterMind").AddComponent<HRDMasterMind>().Waves = waves);
        World.Step(frames);
        for (int i = 0; i < waves.Length; i++) Core.UnsubscribeEvent(waves[i].EventName, handlers[i]);
        return order;
    }

    [Fact]
    public void SequentialWavesFollowTheListAndWrapAround()
    {
        string order = RunWaves(30, Wave("A", 1, true), Wave("B", 1, true), Wave("C", 1, true));
        Assert.Equal(30, order.Length);
        int first = "ABC".IndexOf(order[0]);
        Assert.Equal(string.Concat(Enumerable.Range(first, 30).Select(i => "ABC"[i % 3])), order);
    }

    [Fact]
    public void RouletteDrawsWavesByWeight()
    {
        Random.InitState(7);
        string order = RunWaves(400, Wave("A", 1, false), Wave("B", 3, false), Wave("N", 0, false));
        Assert.Equal(400, order.Length);
        Assert.InRange(order.Count(c => c == 'A'), 70, 130);
        Assert.DoesNotContain('N', order);
    }
}
