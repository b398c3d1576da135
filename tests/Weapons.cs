/*
 * Builds a bare match client with MatchPeer.Client(1) and hand-made shooters, fires each player
 * weapon at NPCs placed along or around its aim, and reads the damage per target that the peer
 * receives. Shooter makes an entity with id 1, the client's player id, and gives it a weapon_fx
 * child at height 1.3 holding the line, particle and audio components. The weapon component is
 * added last, after those children exist.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The player weapons' rules on a match client whose player is agent 1: damage zones, levels, cone, piercing.</summary>
public class Weapons
{
    /// <summary>
    /// yaw turns the shooter about y: 0 aims along +z and 180 along -z; line false leaves out the
    /// LineRenderer.
    /// </summary>
    static GameObject Shooter<T>(float yaw, bool line = true) where T : MonoBehaviour
    {
        var go = new GameObject("Shooter");
        go.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        go.AddComponent<HRDNetMinion>().ID = 1;
        var fx = new GameObject("weapon_fx");
        fx.transform.SetParent(go.transform);
        fx.transform.localPosition = new Vector3(0f, 1.3f, 0f);
        if (line) fx.AddComponent<LineRenderer>();
        fx.AddComponent<ParticleSystem>();
        fx.AddComponent<AudioSource>();
        go.AddComponent<T>();
        return go;
    }

    [Fact]
    public void ShotgunDamagesByZoneWithinItsConeAndLevelsWidenTheZones()
    {
        var peer = MatchPeer.Client(1);
        HRDShotgun gun = null;
        var clip = new AudioClip();
        EngineLoop.Build(() =>
        {
            new GameObject("Sound").AddComponent<HRDSoundManager>().Player_Shotgun = clip;
            gun = Shooter<HRDShotgun>(180f).GetComponent<HRDShotgun>();
            gun.soundFXtype = WeaponSoundsEffect.PlayerShotgun;
            // Targets at about 3.2, 7.1 and 12 along -z fall in successive damage zones and take
            // 100, 50 and 25.
            MatchPeer.Npc(11, new Vector3(-1, 0, -3));
            MatchPeer.Npc(12, new Vector3(1, 0, -7));
            MatchPeer.Npc(13, new Vector3(0, 0, -12));
            MatchPeer.Npc(14, new Vector3(6, 0, -1)); // 80 degrees off the aim: outside the 60 degree cone
        });
        World.Step();
        Assert.Same(clip, gun.GetComponentInChildren<AudioSource>().clip);

        gun.StartAttack();
        // Waits for three targets to be hit; the assert then finds no entry for id 14.
        peer.StepUntil(() => peer.Damage().Count >= 3);
        gun.StopAttack();
        Assert.Equal(new[] { (11UL, 100), (12UL, 50), (13UL, 25) }, peer.Damage().Select(d => (d.Key, d.Value)));

        // After two level-ups the 3.2 and 7.1 targets both take 110 and the 12 target takes 55.
        gun.LevelUp();
        gun.LevelUp();
        // Clearing Received makes the second volley's sums start from zero.
        peer.Received.Clear();
        gun.StartAttack();
        peer.StepUntil(() => peer.Damage().Count >= 3);
        Assert.Equal(new[] { (11UL, 110), (12UL, 110), (13UL, 55) }, peer.Damage().Select(d => (d.Key, d.Value)));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void RifleFiresEachFrameWhenItsRateIsAboveTheFrameRateAndHitsWithoutATracer()
    {
        var peer = MatchPeer.Client(1);
        HRDAssaultRifle gun = null, bare = null;
        EngineLoop.Build(() =>
        {
            new GameObject("Sound").AddComponent<HRDSoundManager>();
            gun = Shooter<HRDAssaultRifle>(0f).GetComponent<HRDAssaultRifle>();
            bare = Shooter<HRDAssaultRifle>(180f, false).GetComponent<HRDAssaultRifle>();
            MatchPeer.Npc(31, new Vector3(0, 0, 5));
            MatchPeer.Npc(32, new Vector3(0, 0, -5));
        });
        World.Step();

        // 60 shots a second at 50 frames a second: a shot of 1 each frame.
        gun.StartAttack();
        bare.StartAttack();
        // 10 frames of 0.02 s give 10 hits of 1 on each target, and the shooter without a
        // LineRenderer hits as well.
        World.Step(10, 0.02f);
        gun.StopAttack();
        bare.StopAttack();
        peer.StepUntil(() => peer.Damage().Values.Sum() >= 20);
        Assert.Equal(new[] { (31UL, 10), (32UL, 10) }, peer.Damage().Select(d => (d.Key, d.Value)));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void SniperPiercesTwoTargetsAndItsTracerEndsAtTheLastHit()
    {
        var peer = MatchPeer.Client(1);
        HRDSniperRifle gun = null;
        EngineLoop.Build(() =>
        {
            new GameObject("Sound").AddComponent<HRDSoundManager>();
            gun = Shooter<HRDSniperRifle>(0f).GetComponent<HRDSniperRifle>();
            MatchPeer.Npc(21, new Vector3(0, 0, 5));
            MatchPeer.Npc(22, new Vector3(0, 0, 10));
            MatchPeer.Npc(23, new Vector3(0, 0, 15));
        });
        World.Step();

        gun.StartAttack();
        World.Step();
        gun.StopAttack();
        peer.StepUntil(() => peer.Damage().Count > 0);
        // One shot hits 21 and 22 for 4 each, and 23 at z 15 is not hit.
        Assert.Equal(new[] { (21UL, 4), (22UL, 4) }, peer.Damage().Select(d => (d.Key, d.Value)));
        // The tracer ends at the second hit, z 10, at the fx height of 1.3.
        Assert.Equal(new Vector3(0f, 1.3f, 10f), gun.GetComponentInChildren<LineRenderer>().GetPosition(1));
    }
}
