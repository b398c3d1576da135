/*
 * Shotgun weapon that Update drives frame by frame while StartAttack has set the attack flag. When
 * the cooldown runs out, it reads the aim from the sibling HRDEntityData and cone-casts for
 * targets in TargetLayers. Each target in clear line of sight gets one of three damage values,
 * chosen by distance. Hits on non-players become DamageSyncData messages, sent only by the locally
 * controlled shooter. A hit on the locally controlled player lowers that player's Health directly.
 * Rate of fire, range, zone edges and damage all scale with CurrentLevel, and ShowFX then draws
 * the pellet lines with flash and sound.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class HRDShotgun : MonoBehaviour, iHRDWeapon {

    public WeaponSoundsEffect soundFXtype;

    public HRDWeaponType WeaponType {
        get {
            return HRDWeaponType.Shotgun;
        }
    }


    /// <summary>
    /// Shots per second at Level.Zero; the wait between shots is its inverse, so 1.5 gives about
    /// 0.67 s.
    /// </summary>
    public float RateOfFire = 1.5f;
    public float Range = 15f;
    /// <summary>
    /// Full damage for targets closer than Zone1MaxDistance after range scaling; zone 2 reaches to
    /// Zone2MaxDistance, and zone 3 covers everything beyond it.
    /// </summary>
    public float Zone1Damage = 100f;
    public float Zone1MaxDistance = 5F;

    [Header("Damage Factors")]
    public float LevelOneDamageFactor = 1.04f;
    public float LevelTwoDamageFactor = 1.1f;
    public float LevelThreeDamageFactor = 1.25f;


    public float Zone2Damage = 50f;
    public float Zone2MaxDistance = 10F;
    public float Zone3Damage = 25f;
    /// <summary>
    /// Used both as the cone radius handed to ConeCast and as the ± sideways offset of each drawn
    /// pellet line.
    /// </summary>
    public float SpreadRadius = 10f;
    public float SpreadAngle = 60f;



    public float gunLineDuration;
    /// <summary>
    /// Seconds until the next shot may fire; reloaded on firing and counted down only while
    /// attacking, so it can dip below zero.
    /// </summary>
    float _shoottime;
    /// <summary>
    /// How long ShowLines keeps the pellet lines visible; set to half the shot interval.
    /// </summary>
    float fxtimer;
    int _numberOfLinesPerShot;


    [Header("Rate of Fire Factors")]
    public float LevelOneRateFactor = 1.1f;
    public float LevelTwoRateFactor = 1.5f;
    public float LevelThreeRateFactor = 1.75f;

    [Header("Range Factors")]
    public float LevelOneRangeFactor = 1.1f;
    public float LevelTwoRangeFactor = 1.5f;
    public float LevelThreeRangeFactor = 1.75f;


    float shotTimer;

    [EnumFlag]
    public HRDGameLayer TargetLayers = HRDGameLayer.EnemyNPC;

    /// <summary>
    /// Sent as the int Context of each damage message, 24.
    /// </summary>
    const SyncContext Context = SyncContext.ServerSim | SyncContext.ClientSim;

    bool attack;

    /// <summary>
    /// Sibling HRDEntityData that supplies the aim vector and the shooter's network ID.
    /// </summary>
    HRDEntityData brain;

    ParticleSystem weaponflash;
    LineRenderer gunLine;
    AudioSource gunAudio;

    public Level CurrentLevel;
    /// <summary>
    /// Handle to the running ShowLines coroutine, kept so the next shot can stop it first.
    /// </summary>
    Coroutine showlinescoro;

    /// <summary>
    /// Each pellet takes two line points, muzzle then end, so the setter sizes the LineRenderer to
    /// twice the count; it needs gunLine, so use it only after Start has found it.
    /// </summary>
    public int NumberOfLinesPerShot {
        get {
            return _numberOfLinesPerShot;
        }
        set {
            _numberOfLinesPerShot = value;
            gunLine.positionCount = value * 2;
        }
    }

    /// <summary>
    /// Zone damages and the rate below are the base value times the current level's factor; an
    /// unlisted level falls back to the base value.
    /// </summary>
    float ComputedZone1Damage {
        get {
            switch (CurrentLevel) {
                case Level.Zero:
                    return Zone1Damage;
                case Level.One:
                    return Zone1Damage * LevelOneDamageFactor;
                case Level.Two:
                    return Zone1Damage * LevelTwoDamageFactor;
                case Level.Three:
                    return Zone1Damage * LevelThreeDamageFactor;
                default:
                    return Zone1Damage;
            }
        }
    }

    float ComputedZone2Damage {
        get {
            switch (CurrentLevel) {
                case Level.Zero:
                    return Zone2Damage;
                case Level.One:
                    return Zone2Damage * LevelOneDamageFactor;
                case Level.Two:
                    return Zone2Damage * LevelTwoDamageFactor;
                case Level.Three:
                    return Zone2Damage * LevelThreeDamageFactor;
                default:
                    return Zone2Damage;
            }
        }
    }

    float ComputedZone3Damage {
        get {
            switch (CurrentLevel) {
                case Level.Zero:
                    return Zone3Damage;
                case Level.One:
                    return Zone3Damage * LevelOneDamageFactor;
                case Level.Two:
                    return Zone3Damage * LevelTwoDamageFactor;
                case Level.Three:
                    return Zone3Damage * LevelThreeDamageFactor;
                default:
                    return Zone3Damage;
            }
        }
    }

    float ComputedRateOfFire {
        get {
            switch (CurrentLevel) {
                case Level.Zero:
                    return RateOfFire;
                case Level.One:
                    return RateOfFire * LevelOneRateFactor;
                case Level.Two:
                    return RateOfFire * LevelTwoRateFactor;
                case Level.Three:
                    return RateOfFire * LevelThreeRateFactor;
                default:
                    return RateOfFire;
            }
        }
    }

    /// <summary>
    /// Scales any distance by the level's range factor; used for the maximum range and both zone
    /// edges.
    /// </summary>
    float ComputedRange(float range) {
        switch (CurrentLevel) {
            case Level.Zero:
                return range;
            case Level.One:
                return range * LevelOneRangeFactor;
            case Level.Two:
                return range * LevelTwoRangeFactor;
            case Level.Three:
                return range * LevelThreeRangeFactor;
            default:
                return range;
        }
    }

    /// <summary>
    /// Effects for one shot. Its raycasts only shape the drawn lines and deal no damage.
    /// </summary>
    void ShowFX(Vector3 muzzle, Vector3 aiming) {

        // Stopping the earlier coroutine and disabling the line first lets ShowLines, which exits
        // when the line is already enabled, show it again.
        if (showlinescoro != null) {
            gunLine.enabled = false;
            StopCoroutine(showlinescoro);
        }


        showlinescoro = StartCoroutine(ShowLines());


        // Stop then Play restarts the flash from the beginning even if the previous one is still
        // playing.
        weaponflash.Stop();
        weaponflash.Play();
        
        if (gunAudio) {
            // Retries fetching the clip if Start left it empty.
            if (gunAudio.clip == null) {
                gunAudio.clip = HRDSoundManager.Instance.GetWeaponSound(soundFXtype);
            }
            gunAudio.Play();
        }


        float randomX = 0f;
        float randomY = 0f;

        float distance = 0f;

        Ray randomRay = new Ray();

        RaycastHit hit;

        var range = ComputedRange(Range);

        // Even indices hold the muzzle and odd ones a pellet end, so with five pellets points 0–9
        // zigzag muzzle, end, muzzle, end, fanning five rays from the muzzle.
        for (int i = 0; i < NumberOfLinesPerShot * 2; i++) {

            if (i % 2 == 0) {
                gunLine.SetPosition(i, muzzle);
            } else {
                // A random offset within ±SpreadRadius along world X is added to the aim scaled by
                // range.
                randomX = Random.Range(-(SpreadRadius), (SpreadRadius));
                randomRay.origin = muzzle;
                randomRay.direction = (aiming * range) + Vector3.right * randomX + Vector3.up * randomY;
                randomRay.direction.Normalize();

                
                // A drawn line stops at the first collider hit, or runs the full scaled range on a
                // miss.
                if (Physics.Raycast(
                        randomRay,
                        out hit,
                        range
                    )) {

                    distance = Vector3.Distance(muzzle, hit.point);

                    gunLine.SetPosition(i, randomRay.origin + (randomRay.direction * distance));

                } else {

                    gunLine.SetPosition(i, randomRay.origin + (randomRay.direction * range));
                }
            }
        }


    }

    /// <summary>
    /// Only sets the flag; Update fires once _shoottime has run down.
    /// </summary>
    public void StartAttack() {
        attack = true;
    }

    /// <summary>
    /// Leaves _shoottime as it is; since it counts down only while attacking, any remaining
    /// cooldown resumes at the next StartAttack.
    /// </summary>
    public void StopAttack() {
        attack = false;
    }

    private void Start() {

        brain = GetComponent<HRDEntityData>();


        // The flash, line and audio all come from a child named weapon_fx.
        var fxForShotGun = Core.FindChildByName("weapon_fx", transform);

        if (fxForShotGun != null) {

            weaponflash = fxForShotGun.GetComponent<ParticleSystem>();
            gunLine = fxForShotGun.GetComponent<LineRenderer>();
            gunAudio = fxForShotGun.GetComponent<AudioSource>();
            if (gunAudio != null) {
                gunAudio.clip = HRDSoundManager.Instance.GetWeaponSound(soundFXtype);
            }

        }


        gunLine.enabled = false;
        gunLine.SetPosition(0, transform.position);

        // Five pellets per shot give the line ten points.
        NumberOfLinesPerShot = 5;
    }

    /// <summary>
    /// The level-scaled range, the same reach the cone cast uses.
    /// </summary>
    public float AttackRange {
        get {
            return ComputedRange(Range);
        }
    }

    private void Update() {

        // Compared with whether a hit has an HRDPlayerBrain, so the direct Health change below
        // applies only to player targets.
        bool othernetworklogic = true;

        if (attack) {

            if (_shoottime <= 0) {

                _shoottime = GetTimeBetweenShots();

                fxtimer = _shoottime * 0.5f;

                var aiming = brain.GetAiming();

                // A zero aim fires nothing but has already restarted the cooldown.
                if (aiming != Vector3.zero) {

                    var gunmuzzle = gunLine.transform.position;

                    // Casts start 1.3 units above the shooter's origin, while targets below are
                    // sampled at a world height of 1.3.
                    var raystart = transform.position + new Vector3(0,1.3f);

                    aiming.Normalize();

                    var combinedlayer = HRDGameUtils.GetCombinedLayer(TargetLayers);


                    var range = ComputedRange(Range);

                    // Asks HRDGameUtils.ConeCast for HRDSyncData components on TargetLayers, given
                    // the scaled range, SpreadRadius and SpreadAngle.
                    HRDSyncData[] results =
                    HRDGameUtils.ConeCast<HRDSyncData>(
                        raystart,
                        aiming,
                        transform.up,
                        combinedlayer,
                        range,
                        SpreadRadius,
                        SpreadAngle);

                    int count = results.Length;

                    Component resultmonobehaviour;

                    float damage = 0f;

                    RaycastHit raycasthit;

                    var computedzone1 = ComputedRange(Zone1MaxDistance);
                    var computedzone2 = ComputedRange(Zone2MaxDistance);

                    if (count > 0) {

                        for (int i = 0; i < count; i++) {

                            var hit_data = results[i];

                           

                            // Non-null only for players; it decides between sending a message and
                            // changing Health directly.
                            resultmonobehaviour = hit_data.GetComponent<HRDPlayerBrain>();

                            var targetposition = hit_data.transform.position;
                            targetposition.y = 1.3f;
                            // Line-of-sight check: the first collider on the ray toward the target
                            // must be the target itself, so anything in between blocks the damage.
                            if (Physics.Raycast(raystart, (targetposition - raystart).normalized ,out raycasthit)) {
                                if (raycasthit.collider.gameObject == hit_data.gameObject) {

                                    // At Level.Zero, a hit 7 units away is past 5 and under 10, so
                                    // it takes zone 2 damage of 50; past 10 it takes 25.
                                    var distance = raycasthit.distance;

                                    // A distance exactly equal to the zone 1 edge takes zone 2
                                    // damage.
                                    if (distance < computedzone1) {
                                        damage = ComputedZone1Damage;
                                    } else if (distance >= computedzone1 && distance < computedzone2) {
                                        damage = ComputedZone2Damage;
                                    } else {
                                        damage = ComputedZone3Damage;
                                    }

                                    // Hits on non-players are reported over the network; the short
                                    // cast drops any fraction, so zone 3 at Level.Two, 27.5, is
                                    // sent as 27.
                                    if (resultmonobehaviour == null) {

                                        DamageSyncData data = new DamageSyncData {
                                            ID = hit_data.ID,
                                            Attacker = brain.ID,
                                            Damage = (short)damage,
                                            DamageContext = (int)DamageType.ShotGun,
                                        };

                                        data.Context = (int)Context;

                                        // Sends only when this shooter's ID matches the handler's
                                        // ControlID; other instances compute the hit but send
                                        // nothing.
                                        if (brain.ID == HRDNetManager.Instance.Handler.ControlID) {
                                            HRDNetManager.Instance.SendCompactMessage(data);
                                        }

                                    }


                                    var entitydata = results[i] as HRDEntityData;

                                    if ((resultmonobehaviour != null) == othernetworklogic && hit_data != null) {

                                        // Only the player whose ID matches ControlID takes the
                                        // damage here.
                                        if (hit_data.ID == HRDNetManager.Instance.Handler.ControlID) {

                                            // doing damage here
                                            var totaldamage = (short)(entitydata.Health - damage);

                                            entitydata.Health = (short)Mathf.Max(0, totaldamage);
                                        }
                                    }

                                }

                            }

                            


                        }

                    }


                    // Effects play even when nothing was hit.
                    ShowFX(gunmuzzle, aiming);

                }



                // The firing frame counts toward the next shot too.
                _shoottime -= Time.deltaTime;
            } else {
                _shoottime -= Time.deltaTime;
            }

        }


    }

    /// <summary>
    /// Seconds per shot, the inverse of the level-scaled rate of fire.
    /// </summary>
    float GetTimeBetweenShots() {
        return 1.0f / ComputedRateOfFire;
    }

    /// <summary>
    /// Shows the pellet lines for fxtimer seconds, then hides them; exits at once if the line is
    /// already showing.
    /// </summary>
    IEnumerator ShowLines() {
        if (gunLine.enabled) yield break;
        gunLine.enabled = true;
        yield return new WaitForSeconds(fxtimer);
        gunLine.enabled = false;

    }

    /// <summary>
    /// Steps up one level and stops at Level.Three; further calls do nothing.
    /// </summary>
    public void LevelUp() {
        if (CurrentLevel < Level.Three) {
            CurrentLevel = CurrentLevel + 1;
        }else {
            return;
        }
    }

    /// <summary>
    /// Returns every scaled stat to its base value.
    /// </summary>
    public void LevelReset() {
        CurrentLevel = Level.Zero;
    }
}
