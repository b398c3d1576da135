// level01's enemies: their server and client prefabs (brains, weapons, attack patterns), and the
// waves (HRDMasterMind) with the spawner lists (HRDEventSpawner) that name the same events.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public static partial class HostScenes
{
    /// <summary>
    /// These three names tie HRDMasterMind's waves to the HRDEventSpawner lists. Each
    /// HRDWaveInstruction.EventName and each HRDSpawnList.EventName in BuildWaves uses one of these
    /// constants, so the strings on both sides always match.
    /// </summary>
    public const string WaveMinions = "WaveMinions";
    public const string WaveMechs = "WaveMechs";
    public const string WaveBoss = "WaveBoss";

    /// <summary>Spawn items for every enemy the waves and the boss use.</summary>
    public static List<HRDSpawnItem> EnemySpawnItems()
    {
        // Each entry pairs a spawn ID with its server prefab (the builder called with true) and
        // its client prefab (called with false). These five IDs cover every ID the event spawners,
        // the turret spawners and the mech's spawn gun name.
        return new List<HRDSpawnItem>
        {
            NpcItem(HRDSpawnID.Enemy_Minion, MinionPrefab(true), MinionPrefab(false)),
            NpcItem(HRDSpawnID.Enemy_SuicideDrone, SuicideDronePrefab(true), SuicideDronePrefab(false)),
            NpcItem(HRDSpawnID.Enemy_BabyDMech, MechPrefab(true), MechPrefab(false)),
            NpcItem(HRDSpawnID.Enemy_Turret, EnemyTurretPrefab(true), EnemyTurretPrefab(false)),
            NpcItem(HRDSpawnID.Enemy_BossA, BossPrefab(true), BossPrefab(false)),
        };
    }

    /// <summary>Adds HRDMasterMind with its waves and the HRDEventSpawner lists to level01, the
    /// enemy turrets by the enemy base, and a mine field on the clients.</summary>
    public static void BuildWaves(GameObject level)
    {
        // The wave array's order is the progression order. Moving an entry changes which wave
        // follows which, not only the weighted first draw.
        var master = Child(level, "MasterMind", Vector3.zero).AddComponent<HRDMasterMind>();
        // The first wave is drawn by weight; each one then leads to the next in the list.
        master.Waves = new[]
        {
            new HRDWaveInstruction { EventName = WaveMinions, Weight = 3, Delay = 10, Sequencial = true },
            new HRDWaveInstruction { EventName = WaveMechs, Weight = 2, Delay = 15, Sequencial = true },
            new HRDWaveInstruction { EventName = WaveBoss, Weight = 1, Delay = 20, Sequencial = true, Title = "The Boss Is Coming!" },
        };

        // The two flank spawners each hold one list per event, so each reacts to both WaveMinions
        // and WaveMechs. On WaveMechs, west gives a mech then a minion, and east gives a drone
        // then a minion. Together that is one mech, one drone and two minions.
        EventSpawner(level, "SpawnWest", new Vector3(-15f, 0f, 34f),
            RandomList(WaveMinions, 3, HRDSpawnID.Enemy_Minion, HRDSpawnID.Enemy_SuicideDrone),
            FixedList(WaveMechs, HRDSpawnID.Enemy_BabyDMech, HRDSpawnID.Enemy_Minion));
        EventSpawner(level, "SpawnEast", new Vector3(15f, 0f, 34f),
            RandomList(WaveMinions, 3, HRDSpawnID.Enemy_Minion, HRDSpawnID.Enemy_SuicideDrone),
            FixedList(WaveMechs, HRDSpawnID.Enemy_SuicideDrone, HRDSpawnID.Enemy_Minion));
        // The boss spawner answers WaveBoss only, with a single fixed boss. It sits at z 33, just
        // short of the flank spawners at z 34.
        EventSpawner(level, "SpawnBoss", new Vector3(0f, 0f, 33f),
            FixedList(WaveBoss, HRDSpawnID.Enemy_BossA));

        // Unlike the wave spawners, these name no event. They are placed through Spawner at x ±6
        // and z 36, further along z than any wave spawn point.
        Spawner(level, "EnemyTurretWest", HRDSpawnID.Enemy_Turret, new Vector3(-6f, 0f, 36f), 0);
        Spawner(level, "EnemyTurretEast", HRDSpawnID.Enemy_Turret, new Vector3(6f, 0f, 36f), 0);

        // A mirrored pair at x ±8 and z 20, nearer the origin than every spawn point.
        Mine(level, new Vector3(-8f, 0f, 20f));
        Mine(level, new Vector3(8f, 0f, 20f));
    }

    /// <summary>
    /// The params lists become SpawnLists as passed, one list per event name. This lets a single
    /// spawner serve several waves.
    /// </summary>
    static void EventSpawner(GameObject level, string name, Vector3 position, params HRDSpawnList[] lists)
    {
        Child(level, name, position).AddComponent<HRDEventSpawner>().SpawnLists = lists;
    }

    /// <summary>Count enemies drawn from the IDs (more with more players), one a second.</summary>
    static HRDSpawnList RandomList(string eventName, int count, params HRDSpawnID[] ids)
    {
        // ids is the pool and count is how many draws to make. For example,
        // RandomList(WaveMinions, 3, Enemy_Minion, Enemy_SuicideDrone) makes three draws from two
        // IDs, paced by Interval at one per second.
        return new HRDSpawnList { EventName = eventName, IsRandom = true, RandomSpawnCount = count, Interval = 1f, IDs = ids };
    }

    /// <summary>Each of the IDs once, one a second.</summary>
    static HRDSpawnList FixedList(string eventName, params HRDSpawnID[] ids)
    {
        // Neither IsRandom nor RandomSpawnCount is set here. Only that separates a fixed list from
        // a random one built by RandomList.
        return new HRDSpawnList { EventName = eventName, Interval = 1f, IDs = ids };
    }

    /// <summary>A mine on the clients: it hurts the local player who walks into it.</summary>
    static void Mine(GameObject level, Vector3 position)
    {
        // The mine goes on the NPC layer like the enemies.
        var mine = Child(level, "Mine", position);
        mine.layer = LayerMask.NameToLayer("NPC");
        // HRDNetSideIsDestory is given HRDNetType.Client, which matches the summary's claim that
        // mines exist on the clients.
        mine.AddComponent<HRDNetSideIsDestory>().NetSide = HRDNetType.Client;
        var impact = mine.AddComponent<HRDExplodeOnImpact>();
        // The impact's Range of 3 is six times the collider's 0.5 radius. The small collider is
        // what must be touched; the Range is a separate, larger value.
        impact.Range = 3f;
        impact.Damage = 30f;
        mine.AddComponent<SphereCollider>().radius = 0.5f;
        // The kinematic Rigidbody gives the collider a body for physics contacts, while the mine
        // itself is never moved by physics.
        mine.AddComponent<Rigidbody>().isKinematic = true;
    }

    /// <summary>The body every enemy shares: net data, a collider on the NPC layer, the drop roll;
    /// on the server a nav agent, on clients an animator with the parameters the ghosts set.</summary>
    static Animator EnemyBody(GameObject go, bool server)
    {
        // Both sides get the NPC layer, the capsule and the animator. Only the nav agent depends
        // on server, so a client ghost built here has no agent; the boss adds one itself.
        go.layer = LayerMask.NameToLayer("NPC");
        var body = go.AddComponent<CapsuleCollider>();
        // The capsule's centre is raised 1 unit above the object's origin, with a radius of 0.5.
        body.center = new Vector3(0f, 1f, 0f);
        body.radius = 0.5f;
        if (server)
            go.AddComponent<NavMeshAgent>().speed = 3f;
        var animator = go.AddComponent<Animator>();
        // These four parameter names must stay as written, since the ghosts set parameters by
        // name. The turret's head animator carries only "state".
        animator.AddParameter("state", AnimatorControllerParameterType.Int);
        animator.AddParameter("direction_x", AnimatorControllerParameterType.Float);
        animator.AddParameter("direction_z", AnimatorControllerParameterType.Float);
        animator.AddParameter("nav_speed", AnimatorControllerParameterType.Float);
        return animator;
    }

    static T EnemyData<T>(GameObject go, short health) where T : HRDEntityData
    {
        var data = go.AddComponent<T>();
        // The chained assignment puts the same value into all four health fields. For example,
        // EnemyData<HRDNetMinion>(go, 60) starts a minion at 60 current, initial, current-max and
        // capped-max health.
        data.InitialMaxHealth = data.CurrentMaxHealth = data.CappedMaxHealth = data._currentHealth = health;
        return data;
    }

    /// <summary>Chase on sight (players and structures), else walk to the team's generator.</summary>
    static void ChaseOrGoToBase<T>(GameObject go) where T : iHRDObjectiveLogic, new()
    {
        // T is the on-sight logic each caller picks. The minion, drone and mech pass
        // HRDObjectiveAttackOnSightMinion, while the boss lists the same pair inline with
        // HRDObjectiveAttackOnSight.
        go.AddComponent<HRDVolitionController>().Objectives = new[]
        {
            Objective<T>(ObjectiveTag.InProximity, ObjectiveLevel.Dormant, ObjectiveLevel.Strong, true),
            Objective<HRDObjectiveGOTO>(ObjectiveTag.AlphaBase, ObjectiveLevel.Dormant, ObjectiveLevel.Dormant, false),
        };
    }

    /// <summary>An enemy rifle on a ghost, with its "weapon_fx" tracer.</summary>
    static HRDAssaultRifle EnemyRifle(GameObject go, float rateOfFire)
    {
        var rifle = go.AddComponent<HRDAssaultRifle>();
        // Rates come from the callers: 5 for the minion, 5 and 10 for the mech's two rifles, and 4
        // for the turret.
        rifle.RateOfFire = rateOfFire;
        // The rifle's Range of 10 is longer than the shooter brains' WeaponRange of 8.
        rifle.Range = 10f;
        rifle.Damage = 2f;
        // TargetLayers is a default that callers may override. TurretBody overwrites it with its
        // targets argument, which is why the rifle is returned.
        rifle.TargetLayers = HRDGameLayer.Player | HRDGameLayer.GoodNPC;
        rifle.soundFXtype = WeaponSoundsEffect.EnemyAssaultRifle;
        // The tracer object is placed at HRDGameUtils.WeaponHeight and 0.5 forward. Its
        // ParticleSystem and LineRenderer both live on it, and it is handed to the rifle as
        // WeaponFX.
        var fx = Child(go, "weapon_fx", new Vector3(0f, HRDGameUtils.WeaponHeight, 0.5f));
        fx.AddComponent<ParticleSystem>();
        fx.AddComponent<LineRenderer>();
        rifle.WeaponFX = fx;
        return rifle;
    }

    /// <summary>The blast a ghost leaves where it dies; it goes once its particles have played.</summary>
    static GameObject ExplosionPrefab()
    {
        return EngineLoop.Prefab("DeathExplosion", go =>
        {
            var particles = go.AddComponent<ParticleSystem>();
            // A one-second particle duration sets how long the blast lasts before
            // HRDParticleSelfDestruct removes it.
            particles.duration = 1f;
            go.AddComponent<HRDParticleSelfDestruct>().Particles = particles;
        });
    }

    /// <summary>The minion shooter: chases and shoots; its ghost fires the rifle.</summary>
    public static GameObject MinionPrefab(bool server)
    {
        // One lambda builds both sides. server picks the prefab name and which of the two branches
        // adds its parts.
        return EngineLoop.Prefab(server ? "Minion" : "MinionGhost", go =>
        {
            EnemyData<HRDNetMinion>(go, 60);
            var animator = EnemyBody(go, server);
            go.AddComponent<HRDEntityDrop>();
            if (server)
            {
                var brain = go.AddComponent<HRDMinionShooterBrain>();
                brain.SenseRadius = 12f;
                brain.SenseLayers = HRDGameLayer.Player | HRDGameLayer.GoodNPC;
                // The brain's WeaponRange of 8 is less than its SenseRadius of 12. Targets can
                // therefore be sensed before they are within firing distance.
                brain.WeaponRange = 8f;
                ChaseOrGoToBase<HRDObjectiveAttackOnSightMinion>(go);
            }
            else
            {
                var ghost = go.AddComponent<HRDGhostMinionBrain>();
                ghost.animCtrl = animator;
                ghost.Explosions = ExplosionPrefab();
                EnemyRifle(go, 5f);
            }
        });
    }

    /// <summary>The suicide drone: chases, rams at speed, and blows up; the blast goes off as its
    /// ghost is destroyed.</summary>
    public static GameObject SuicideDronePrefab(bool server)
    {
        // At 30, the drone has half a minion's health.
        return EngineLoop.Prefab(server ? "SuicideDrone" : "SuicideDroneGhost", go =>
        {
            EnemyData<HRDNetMinion>(go, 30);
            var animator = EnemyBody(go, server);
            go.AddComponent<HRDEntityDrop>();
            if (server)
            {
                var brain = go.AddComponent<HRDSuicideMinionBrain>();
                brain.SenseRadius = 12f;
                brain.SenseLayers = HRDGameLayer.Player | HRDGameLayer.GoodNPC;
                // The brain keeps 4 units away, detonates within 1.2 of its target, and has a
                // BlastRadius of 3.
                brain.MaintainDist = 4f;
                brain.BlastRadius = 3f;
                brain.DistanceToTargetToDetonate = 1.2f;
                ChaseOrGoToBase<HRDObjectiveAttackOnSightMinion>(go);
            }
            else
            {
                var ghost = go.AddComponent<HRDGhostMinionBrain>();
                ghost.animCtrl = animator;
                // The ghost waits 0.5 before it is destroyed, and the blast goes off with that
                // destruction.
                ghost.DelayDestroy = 0.5f;
                ghost.Explosions = ExplosionPrefab();
                var blast = go.AddComponent<HRDAreaDamage>();
                // The ghost's HRDAreaDamage radius of 3 repeats the brain's BlastRadius. Its
                // maximum of 30 equals the drone's own health.
                blast.Radius = 3f;
                blast.MaximumDamage = 30;
                blast.TargetLayers = HRDGameLayer.Player | HRDGameLayer.GoodNPC;
            }
        });
    }

    /// <summary>The baby mech: a shooter whose second attack is a spawn gun of suicide drones; its
    /// ghost has a rifle for each attack.</summary>
    public static GameObject MechPrefab(bool server)
    {
        return EngineLoop.Prefab(server ? "BabyDMech" : "BabyDMechGhost", go =>
        {
            EnemyData<HRDNetMinion>(go, 150);
            var animator = EnemyBody(go, server);
            go.AddComponent<HRDEntityDrop>();
            if (server)
            {
                var brain = go.AddComponent<HRDMinionShooterBrain>();
                // NumberOfAttackTypes = 2 matches the ghost's two rifles, fired at rates 5 and 10.
                brain.NumberOfAttackTypes = 2;
                brain.SenseRadius = 12f;
                brain.SenseLayers = HRDGameLayer.Player | HRDGameLayer.GoodNPC;
                brain.WeaponRange = 8f;
                var gun = go.AddComponent<HRDSpawnGun>();
                // The spawn gun fires two suicide drones per round, 1.5 units ahead.
                // Enemy_SuicideDrone must stay in EnemySpawnItems for this to find a prefab.
                gun.SpawnIDs = new[] { HRDSpawnID.Enemy_SuicideDrone };
                gun.SpawnsPerRound = 2;
                gun.Offset = new Vector3(0f, 0f, 1.5f);
                ChaseOrGoToBase<HRDObjectiveAttackOnSightMinion>(go);
            }
            else
            {
                var ghost = go.AddComponent<HRDGhostMinionBrain>();
                ghost.animCtrl = animator;
                ghost.Explosions = ExplosionPrefab();
                EnemyRifle(go, 5f);
                EnemyRifle(go, 10f);
            }
        });
    }

    /// <summary>The enemy turret: turns to its target (players first); its ghost fires and hides
    /// the head while dead.</summary>
    public static GameObject EnemyTurretPrefab(bool server)
    {
        return EngineLoop.Prefab(server ? "EnemyTurret" : "EnemyTurretGhost", go =>
        {
            // The turret skips EnemyBody, so it has no nav agent, no four-parameter animator and
            // no HRDEntityDrop. It sets the NPC layer itself.
            EnemyData<HRDNetMinion>(go, 200);
            go.layer = LayerMask.NameToLayer("NPC");
            // The priority logic is a ScriptableObject instance that favours the Player layer.
            // TurretBody uses it as the objective's Logic in place of a new() instance.
            var priority = ScriptableObject.CreateInstance<HRDObjectiveAttackOnSightPriority>();
            priority.PriorityTargetLayer = HRDGameLayer.Player;
            TurretBody(go, server, HRDGameLayer.Player | HRDGameLayer.GoodNPC, priority);
        });
    }

    /// <summary>A turret's body and head: on the server a brain that turns to the targets it senses,
    /// on the client a ghost that fires at them and hides the head while dead.</summary>
    static void TurretBody(GameObject go, bool server, HRDGameLayer targets, HRDObjectiveAttackOnSightPriority priority)
    {
        var body = go.AddComponent<CapsuleCollider>();
        body.center = new Vector3(0f, 1f, 0f);
        // The capsule sets only its centre and keeps the default radius. The head sits 1.5 up.
        var head = Child(go, "Head", new Vector3(0f, 1.5f, 0f));
        if (server)
        {
            var brain = go.AddComponent<HRDTurretBrain>();
            brain.SenseRadius = 10f;
            brain.SenseLayers = targets;
            brain.RotationSpeed = 90f;
            go.AddComponent<HRDVolitionController>().Objectives = new[]
            {
                new HRDObjective { Tag = ObjectiveTag.InProximity, InitialLevel = ObjectiveLevel.Dormant, LevelOnActivate = ObjectiveLevel.Strong, AlwaysThink = true, Logic = priority },
            };
        }
        else
        {
            // The head alone carries the ghost's animator, with just "state"; ghost.turretHead
            // points at the same head.
            var animator = head.AddComponent<Animator>();
            animator.AddParameter("state", AnimatorControllerParameterType.Int);
            var ghost = go.AddComponent<HRDGhostTurretBrain>();
            ghost.animCtrl = animator;
            ghost.turretHead = head;
            ghost.Explosions = ExplosionPrefab();
            // The turret's rifle fires at rate 4, and its TargetLayers are replaced with targets
            // so the ghost fires at what the brain senses.
            EnemyRifle(go, 4f).TargetLayers = targets;
        }
    }

    /// <summary>The boss: it engages what it senses and runs one of three attack patterns, which
    /// together use every instruction type. The server picks the pattern and the targets; the
    /// ghosts on the clients play it out with the reticle, laser and missile prefabs.</summary>
    public static GameObject BossPrefab(bool server)
    {
        // These prefabs are built before the boss prefab, on every BossPrefab call, for server and
        // client alike. The ball deals 5 with a lifetime of 4; the missile deals 10 with a
        // lifetime of 6.
        var ball = ProjectilePrefab("EnergyBall", 5, 4f);
        var missile = ProjectilePrefab("Missile", 10, 6f);
        var bulletReticle = BulletReticlePrefab();
        var missileReticle = MissileReticlePrefab();
        var laser = LaserEmitterPrefab();
        return EngineLoop.Prefab(server ? "BossA" : "BossAGhost", go =>
        {
            // At 1500, the boss has ten times a mech's 150 health.
            EnemyData<HRDNetBoss>(go, 1500);
            var animator = EnemyBody(go, server);
            // The ghost's Dead state stops travel too; with no destination its agent moves nothing.
            if (!server)
                go.AddComponent<NavMeshAgent>();
            // The brain is added on both sides; IsGhost marks the client copy.
            var brain = go.AddComponent<HRDBossBrain>();
            brain.IsGhost = !server;
            brain.animCtrl = animator;
            brain.SenseRadius = 15f;
            brain.SenseLayers = HRDGameLayer.Player | HRDGameLayer.GoodNPC;
            brain.AttackTargetDistance = 10f;
            // The brain gets 4 bullet reticles, 6 missile reticles and 8 laser emitters.
            brain.bulletReticlePrefab = bulletReticle;
            brain.bulletReticleCount = 4;
            brain.missileReticlePrefab = missileReticle;
            brain.missileReticleCount = 6;
            brain.laserEmitterPrefab = laser;
            brain.laserEmitterCount = 8;
            // Every primary attack carries a projectile prefab. Hot potato also sets its own
            // missileDamage of 15, alongside the missile prefab's damage of 10.
            brain.PrimaryAttack = new[]
            {
                Attack("Ball flourish", ball, new BallFlourishInstruction { numberOfBalls = 8, ballSpawnDistance = 1.5f, rateOfFire = 2f, repetitions = 3 }),
                Attack("Semi-tracker", ball, new SemiTrackerInstruction { trackerGroupSpawnDistance = 2f, rateOfFire = 0.5f, repetitions = 3 }),
                Attack("Windmill", ball, new WindmillInstruction { instructionType = WindmillInstructionType.Turning, numberOfBalls = 4, ballSpawnDistance = 1.5f, rateOfFire = 2f, spinSpeed = 90f, spinAngle = 180f, direction = SpinDirection.CCW }),
                Attack("Hot potato", missile, new HotPotatoInstruction { duration = 2f, missileSpawnDistance = 2f, missileSpeed = 6f, missileTurnRate = 90f, missileDamage = 15 }),
            };
            // The first two secondary attacks use the missile prefab. The other three pass null: a
            // wait, and two bullet attacks.
            brain.SecondaryAttack = new[]
            {
                Attack("Missile flourish", missile, new MissileFlourishInstruction { numberOfMissiles = 6, missileSpawnDistance = 2f, timeBetweenAttacks = 0.5f, repetitions = 3 }),
                Attack("Rain of missiles", missile, new RainOfMissilesInstruction { numberOfMissiles = 4, missileLandingDelay = 1f, timeBetweenMissilesFired = 0.25f, radius = 2f, minDistance = 3f, maxDistance = 9f }),
                Attack("Catch breath", null, new HRDWaitInstruction { duration = 1f }),
                Attack("Bullet spin", null, new BulletSpinInstruction { hitRadius = 1.5f, spinAngle = 360f, spinSpeed = 180f, distance = 5f, delayBeforeDealingDamage = 1f }),
                Attack("Bullet rain", null, new BulletRainInstruction { duration = 2f, hitRadius = 2f, attackDuration = 1.5f, delayBeforeDealingDamage = 0.5f }),
            };
            // No tertiary attack carries a prefab.
            brain.TertiaryAttack = new[]
            {
                Attack("Hot on your heels", null, new HotOnYourHeelsInstruction { duration = 4f, speed = 3f, attackDuration = 3f, radius = 1.5f, delayBeforeDealingDamage = 0.5f }),
                Attack("Spin cycle", null, new SpinCycleInstruction { numberOfLasers = 3, laserSpawnDistance = 1f, warningDuration = 1f, radius = 0.5f, spinAngle = 180f, spinSpeed = 90f }),
                Attack("Laser sweep", null, new LaserSweepInstruction { laserSpawnDistance = 1f, warningDuration = 1f, radius = 0.5f, maxAngle = 90f, sweepSpeed = 45f }),
                Attack("Laser flurry", null, new LaserFlurryInstruction { numberOfShots = 4, rateOfFire = 2f, laserSpawnDistance = 1f, warningDuration = 0.5f, laserDuration = 0.5f, radius = 0.5f }),
            };
            // Only the server gets objectives. The pair matches what ChaseOrGoToBase adds, but
            // with the plain HRDObjectiveAttackOnSight logic.
            if (server)
            {
                go.AddComponent<HRDVolitionController>().Objectives = new[]
                {
                    Objective<HRDObjectiveAttackOnSight>(ObjectiveTag.InProximity, ObjectiveLevel.Dormant, ObjectiveLevel.Strong, true),
                    Objective<HRDObjectiveGOTO>(ObjectiveTag.AlphaBase, ObjectiveLevel.Dormant, ObjectiveLevel.Dormant, false),
                };
            }
        });
    }

    static HRDAttackStructure Attack(string name, GameObject prefab, iHRDAttackInstruction instruction)
    {
        // prefab may be null; most secondary and all tertiary attacks pass null.
        return new HRDAttackStructure { Name = name, Prefab = prefab, Instruction = instruction };
    }

    /// <summary>An energy ball or missile: flies forward and hurts the player or structure it
    /// enters.</summary>
    static GameObject ProjectilePrefab(string name, short damage, float lifetime)
    {
        return EngineLoop.Prefab(name, go =>
        {
            var projectile = go.AddComponent<HRDMissileController>();
            projectile.accelerationFactor = 5f;
            // The projectile's speed settings (acceleration 5, maxSpeedSqr 0.25) are the same for
            // every projectile. Only damage and lifetime vary between the ball and the missile.
            projectile.maxSpeedSqr = 0.25f;
            projectile.damage = damage;
            projectile.destroyAfterSeconds = lifetime;
            var trigger = go.AddComponent<SphereCollider>();
            // As a trigger with a 0.3 radius, the projectile's collider overlaps what it meets
            // rather than bouncing off it.
            trigger.isTrigger = true;
            trigger.radius = 0.3f;
        });
    }

    public static GameObject BulletReticlePrefab()
    {
        return EngineLoop.Prefab("BulletReticle", go =>
        {
            var reticle = go.AddComponent<BulletReticleController>();
            // The bullet reticle deals 5 per hit, with 0.5 between hits. Its warning and sparks
            // are particle systems on their own child objects.
            reticle.damageToPlayerPerHit = 5;
            reticle.timeBetweenEachHit = 0.5f;
            reticle.warningReticle = Child(go, "Warning", Vector3.zero).AddComponent<ParticleSystem>();
            reticle.hitSparksMainEmitter = Child(go, "Sparks", Vector3.zero).AddComponent<ParticleSystem>();
        });
    }

    public static GameObject MissileReticlePrefab()
    {
        return EngineLoop.Prefab("MissileReticle", go =>
        {
            var reticle = go.AddComponent<MissileReticleController>();
            // The missile reticle deals 15 per hit and sets no interval between hits. Its warning
            // and explosion are particle systems on child objects.
            reticle.damageToPlayerPerHit = 15;
            reticle.warningReticle = Child(go, "Warning", Vector3.zero).AddComponent<ParticleSystem>();
            reticle.explosionParticles = Child(go, "Explosion", Vector3.zero).AddComponent<ParticleSystem>();
        });
    }

    public static GameObject LaserEmitterPrefab()
    {
        return EngineLoop.Prefab("LaserEmitter", go =>
        {
            // The LineRenderer sits on the emitter's own object; the warning sprite, beam and
            // splash are on children. The laser deals 3 per hit with 0.25 between hits.
            go.AddComponent<LineRenderer>();
            var laser = go.AddComponent<LaserEmitterController>();
            laser.damageToPlayerPerHit = 3;
            laser.timeBetweenEachHit = 0.25f;
            laser.attackWarning = Child(go, "Warning", Vector3.zero).AddComponent<SpriteRenderer>();
            laser.mainLaserFX = Child(go, "Beam", Vector3.zero).AddComponent<ParticleSystem>();
            laser.circleFX = Child(go, "Splash", Vector3.zero).AddComponent<ParticleSystem>();
        });
    }
}
