/*
 * Hitscan automatic weapon: while attacking, Update fires one ray per shot interval along the
 * owner's aim, damages what it hits and shows a tracer, flash and sound for half an interval.
 * Start must run first to find the owner entity, the effect components and the layer mask.
 * CurrentLevel, moved by LevelUp and LevelReset, scales both damage and rate of fire. Non-player
 * targets are damaged through network messages, while the local player's Health is changed in
 * place.
 */
using UnityEngine;

public class HRDAssaultRifle : MonoBehaviour, iHRDWeapon
{
    public float RateOfFire = 60;
    public float Range = 30f;
    public float Damage = 1.5f;

    [Header("Damage Factors")]
    public float LevelOneDamageFactor = 1.04f;
    public float LevelTwoDamageFactor = 1.1f;
    public float LevelThreeDamageFactor = 1.25f;

    [Header("Rate of Fire Factors")]
    public float LevelOneRateFactor = 1.1f;
    public float LevelTwoRateFactor = 1.5f;
    public float LevelThreeRateFactor = 1.75f;

    [EnumFlag]
    public HRDGameLayer TargetLayers = HRDGameLayer.EnemyNPC;

    float ComputedDamage
    {
      get {
        // Level.Zero, and any value not listed, falls to the default and uses the base Damage
        // unscaled.
        switch (CurrentLevel)
        {
          default: return Damage;
          case Level.One:  return Damage * LevelOneDamageFactor;
          case Level.Two:  return Damage * LevelTwoDamageFactor;
          case Level.Three: return Damage * LevelThreeDamageFactor;
        }
      }
    }
    float ComputedRateOfFire
    {
      get
      {
        switch (CurrentLevel)
        {
          default: return RateOfFire;
          case Level.One: return RateOfFire * LevelOneRateFactor;
          case Level.Two: return RateOfFire * LevelTwoRateFactor;
          case Level.Three: return RateOfFire * LevelThreeRateFactor;
        }
      }
    }

    bool attack = false;
    HRDEntityData brain;
    ParticleSystem weaponflash;
    LineRenderer gunLine;
    AudioSource gunAudio;
    public WeaponSoundsEffect soundFXtype;
    private Light gunLight;
    public GameObject WeaponFX;

    public Level CurrentLevel;
    int ComputedMask;

    /// <summary>
    /// Seconds between shots: at RateOfFire 60 and Level.Two (factor 1.5) this is 1/90, about 0.011
    /// s.
    /// </summary>
    float GetTimeShot()
    {
        return 1.0f / ComputedRateOfFire;
    }

    /// <summary>
    /// Turning on restarts the flash, plays the shot sound (loading the clip if it is still empty)
    /// and lays the tracer out to full Range along the aim; turning off only hides the line and
    /// light.
    /// </summary>
    void SetFX(bool value)
    {
      if(value)
      {
        if (weaponflash)
        {
          weaponflash.Stop();
          weaponflash.Play();
        }
        if (gunAudio)
        {
          if(gunAudio.clip == null)
            gunAudio.clip = SimpleSingleton<HRDSoundManager>.Instance.GetWeaponSound(soundFXtype);
          gunAudio.Play();
        }
        if(gunLine != null)
        {
          Vector3 start = gunLine.transform.position;
          gunLine.SetPosition(0, start);
          Vector3 forward = brain.GetAiming();

          gunLine.SetPosition(1, start + (forward * Range));
        }
        
      }

      if (gunLine != null)
        gunLine.enabled = value;
      if (gunLight != null)
        gunLight.enabled = value;
    }

    private const SyncContext Context = (SyncContext.ServerSim | SyncContext.ClientSim);



    float fxtimer;
    float _shoottime;
    /// <summary>
    /// A call while already attacking changes nothing, so holding the trigger does not reset the
    /// shot timer; zeroing it makes the next Update fire at once.
    /// </summary>
    public void StartAttack()
    {
        if (!attack)
        {
            _shoottime = 0;
            SetFX(true);
            attack = true;
        }
    }
    public void StopAttack()
    {
      attack = false;
      SetFX(false);
    }

    // Use this for initialization
    void Start()

    {
        brain = GetComponent<HRDEntityData>();

        Transform child = null;
        if (WeaponFX != null)
            child = WeaponFX.transform;
        else
            child = Core.FindChildByName("weapon_fx", this.transform);

        if (child != null)
        {
          weaponflash = child.GetComponent<ParticleSystem>();
          gunLine = child.GetComponent<LineRenderer>();
          gunAudio = child.GetComponent<AudioSource>();

          if(gunAudio != null)
            gunAudio.clip = SimpleSingleton<HRDSoundManager>.Instance.GetWeaponSound(soundFXtype);

          Light flare = child.GetComponent<Light>();
          if (flare)
            Destroy(flare);

        }
      
        SetFX(false);
        // The mask is built once here, so changes to TargetLayers after Start are not picked up.
        ComputedMask = HRDGameUtils.GetCombinedLayer(TargetLayers);
    }

    public float AttackRange
    {
      get { return Range; }
    }

    public HRDWeaponType WeaponType
    {
        get { return HRDWeaponType.AssaultRifle; }
    }

    // Update is called once per frame
    void Update()
    {
        if (attack)
        {
            if(_shoottime <= 0)
            {
              _shoottime = GetTimeShot();
              fxtimer = _shoottime * 0.5f;
              SetFX(true);

              // reducer starts at full range and, after being passed by ref to the ray cast, is
              // used as the tracer length.
              float reducer = AttackRange;
              Vector3 forward = brain.GetAiming();
              if (forward != Vector3.zero)
              {
                // Without a gunLine the shot still hits; only the tracer is left out.
                Vector3 start = gunLine != null ? gunLine.transform.position : transform.position;

                if (gunLine != null)
                  gunLine.SetPosition(0, start);
                // The ray starts 1.3 units above this object's position, not at the tracer start.
                Vector3 origin = this.transform.position + new Vector3(0, 1.3f);
                forward.Normalize();
                HRDSyncData[] hitTarget = HRDGameUtils.RayCastLine<HRDSyncData>(origin, forward, ComputedMask, 1, ref reducer);
                int length = hitTarget.Length;

                short damagedone = 0;
                // When a frame lasts longer than one and a half shot intervals, damage is scaled
                // to the time the frame covered: Damage 1.5 at 60 per second over a 0.05 s frame
                // gives 4.5, truncated to 4; otherwise one shot's 1.5 truncates to 1.
                if(Time.deltaTime > _shoottime + fxtimer)
                {
                  damagedone = (short)(ComputedDamage * Time.deltaTime * ComputedRateOfFire);
                } else 
                  damagedone = (short)ComputedDamage;


                if (length > 0)
                {
                  for (int i = 0; i < length; i++)
                  {
                    HRDSyncData hit = hitTarget[i];
                    if (hit == null)
                      continue;

                    Component isPlayer = hit.GetComponent<HRDPlayerBrain>();

                    if(isPlayer == null)
                    {
                      DamageSyncData hurt = new DamageSyncData()
                      {
                        ID = hit.ID,
                        Attacker = brain.ID,
                        Damage = damagedone,
                        DamageContext = (int)DamageType.AssaultRifle
                      };
                      hurt.Context = (byte)(SyncContext.ServerSim | SyncContext.ClientSim);

                      // The message is sent only when this shooter is the locally controlled
                      // entity or the target has the same OwnerID as the shooter.
                      if (brain.ID == Singleton<HRDNetManager>.Instance.Handler.ControlID || hit.OwnerID == brain.OwnerID)
                        Singleton<HRDNetManager>.Instance.SendCompactMessage(hurt);

                    }

                    HRDEntityData hitEntity = hitTarget[i] as HRDEntityData;
                    // A player is damaged only when it is the locally controlled one; its Health
                    // is lowered in place and kept at zero or more.
                    if (isPlayer != null && hit.ID == Singleton<HRDNetManager>.Instance.Handler.ControlID)
                    {
                      Vector3 local = hit.transform.position;

                      local.y = start.y;
                      short newHealth = (short)(hitEntity.Health - damagedone);
                      hitEntity.Health = (short)Mathf.Max(0, newHealth);
                    }
                  }
                  if (gunLine != null)
                    gunLine.SetPosition(1, start + forward * reducer );
                }
                else
                {
                  // With nothing on the target layers hit, a second cast on all other layers only
                  // sets the tracer length.
                  HRDGameUtils.RayCastLine<HRDSyncData>(origin, forward, ~ComputedMask, 1, ref reducer);
                  if (gunLine != null)
                    gunLine.SetPosition(1, start + forward * reducer);
                } 
              }
              // The firing frame counts toward the next shot too.
              _shoottime -= Time.deltaTime;
            } else
            {
                _shoottime -= Time.deltaTime;
            }
        }

        if (fxtimer <= 0)
            SetFX(false);
        else
            fxtimer -= Time.deltaTime;
    }


    /// <summary>
    /// The level stops at Three; further calls do nothing.
    /// </summary>
    public void LevelUp()
    {
        if (CurrentLevel < Level.Three)
            CurrentLevel++;
        else
            return;
    }

    public void LevelReset()
    {
        CurrentLevel = Level.Zero;
    }
}
