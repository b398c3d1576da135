/*
 * Sniper rifle that, while attacking, fires each time its cooldown reaches zero. It casts a ray
 * along the aim from the sibling HRDEntityData, passing maxhits as the hit limit, and sends a
 * DamageSyncData for each target found when this shooter is the locally controlled one. Only the
 * rate of fire scales with CurrentLevel; range and damage stay fixed. A two-point tracer runs from
 * the muzzle to the last target or to full range. SetFX shows the tracer with flash and sound, and
 * Update hides it again once fxtimer runs out.
 */
using UnityEngine;


public class HRDSniperRifle : MonoBehaviour, iHRDWeapon {

    public WeaponSoundsEffect soundFXtype;

    /// <summary>
    /// Five shots per second at Level.Zero, a 0.2 s interval; Level.Three raises it to 8.75.
    /// </summary>
    public float RateOfFire = 5f;
    public float Range = 100f;
    public float Damage = 4f;


    [Header("Rate of Fire Factors")]
    public float LevelOneRateFactor = 1.1f;
    public float LevelTwoRateFactor = 1.5f;
    public float LevelThreeRateFactor = 1.75f;

    /// <summary>
    /// Hit limit handed to RayCastToAll.
    /// </summary>
    int maxhits = 2;
    bool toggle = true;
    /// <summary>
    /// Seconds left before Update hides the tracer; set to half the shot interval.
    /// </summary>
    float fxtimer = 0;
    float _shoottime;

    [EnumFlag]
    public HRDGameLayer TargetLayers = HRDGameLayer.EnemyNPC;

    const SyncContext Context = SyncContext.ServerSim | SyncContext.ClientSim;

    bool attack;

    HRDEntityData brain;

    ParticleSystem weaponflash;
    LineRenderer gunLine;
    AudioSource gunAudio;

    public Level CurrentLevel;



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

    float GetTimeShot() {
        return 1.0f / ComputedRateOfFire;
    }

    /// <summary>
    /// With true, restarts the flash and sound and points the tracer along the current aim at full
    /// Range; with false, only hides it.
    /// </summary>
    void SetFX(bool value) {

        if (value) {

            weaponflash.Stop();
            weaponflash.Play();

            if (gunAudio) {
                if (gunAudio.clip == null) {
                    gunAudio.clip = HRDSoundManager.Instance.GetWeaponSound(soundFXtype);
                }

                gunAudio.Play();
            }


            var muzzle = gunLine.transform.position;
            gunLine.SetPosition(0, muzzle);


            var aimCache = brain.GetAiming();
            gunLine.SetPosition(1, muzzle + aimCache * Range);

        }

        gunLine.enabled = value;
    }

    /// <summary>
    /// A fresh start clears the cooldown so Update fires on its next frame, and shows the effects
    /// at once; calls made while already attacking do nothing.
    /// </summary>
    public void StartAttack() {

        if (!attack) {
            _shoottime = 0;
            SetFX(true);
            attack = true;
        }
    }

    public HRDWeaponType WeaponType {
        get {
            return HRDWeaponType.SniperRifle;
        }
    }

    public void StopAttack() {
        attack = false;
    }

    private void Start() {

        brain = GetComponent<HRDEntityData>();

        

        var fxForSniperRifle = Core.FindChildByName("weapon_fx", transform);
        if (fxForSniperRifle != null) {

            weaponflash = fxForSniperRifle.GetComponent<ParticleSystem>();
            gunLine = fxForSniperRifle.GetComponent<LineRenderer>();
            gunAudio = fxForSniperRifle.GetComponent<AudioSource>();

            if (gunAudio != null) {
                gunAudio.clip = HRDSoundManager.Instance.GetWeaponSound(soundFXtype);
            }
        }



        SetFX(false);

    }

    /// <summary>
    /// Unscaled, so leveling does not change this weapon's reach.
    /// </summary>
    public float AttackRange {
        get {
            return Range;
        }
    }

    private void Update() {

        if (attack) {

            if (_shoottime <= 0) {

                _shoottime = GetTimeShot();

                fxtimer = _shoottime * 0.5f;

                SetFX(true);
               
                var aiming = brain.GetAiming();


                if (aiming != Vector3.zero) {
                    var gunmuzzle = gunLine.transform.position;
                    gunLine.SetPosition(0, gunmuzzle);


                    var raystart = transform.position + new Vector3(0, 1.3f);

                    aiming.Normalize();

                    var combinedlayer = HRDGameUtils.GetCombinedLayer(TargetLayers);

                    HRDSyncData[] results = HRDGameUtils.RayCastToAll<HRDSyncData>(raystart, aiming, Range, combinedlayer, maxhits);

                    float range = Range;

                    int count = results.Length;

                    short damage = 0;
                    // If a frame lasts longer than the remaining cooldown plus fxtimer, damage
                    // becomes Damage × frame time × rate; otherwise it is the flat Damage. Just
                    // after firing at Level.Zero these are 0.2 and 0.1, so a 0.4 s frame gives 4 ×
                    // 0.4 × 5 = 8.
                    if (Time.deltaTime > _shoottime + fxtimer) {
                        damage = (short)(Damage * Time.deltaTime * ComputedRateOfFire);
                    } else {
                        damage = (short)Damage;
                    }


                    if (count > 0) {

                        for (int i = 0; i < count; i++) {

                            HRDSyncData hit_data = results[i];

                            DamageSyncData data = new DamageSyncData {
                                ID = hit_data.ID,
                                Attacker = brain.ID,
                                Damage = damage,
                                DamageContext = (int)DamageType.SniperRifle,
                            };

                            data.Context = (int)Context;
                            // Sends only when this shooter's ID is the handler's ControlID.
                            if (brain.ID == HRDNetManager.Instance.Handler.ControlID) {
                               
                                HRDNetManager.Instance.SendCompactMessage(data);
                            }

                            // The tracer is cut to the horizontal distance to the target, measured
                            // at muzzle height; with several hits, the last entry in results sets
                            // it.
                            var hittingpoint = (hit_data).transform.position;

                            hittingpoint.y = gunmuzzle.y;

                            range = (hittingpoint - gunmuzzle).magnitude;
                        }

                    }
                    gunLine.SetPosition(1, gunmuzzle + aiming * range);

                }


                // The firing frame counts toward the next shot too.
                _shoottime -= Time.deltaTime;
            } else {
                _shoottime -= Time.deltaTime;
            }
        }


        // Runs whether or not attacking, so once fxtimer is used up the tracer is hidden every
        // frame, including after an attack stops.
        if (fxtimer <= 0) {
            SetFX(false);
        } else {
            fxtimer -= Time.deltaTime;
        }


    }

    /// <summary>
    /// The same capped step as the shotgun, but here it affects only the rate of fire.
    /// </summary>
    public void LevelUp() {
        if (CurrentLevel < Level.Three) {
            CurrentLevel = CurrentLevel + 1;
        }else {
            return;
        }
    }

    public void LevelReset() {
        CurrentLevel = Level.Zero;
    }
}
