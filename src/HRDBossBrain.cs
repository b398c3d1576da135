/*
 * Drives a networked boss enemy through a state machine with six states: navigating, engaging,
 * three attack patterns and death. Each attack pattern is built from serialized instruction
 * arrays. The non-ghost instance picks the nearest living target, draws one of the three attack
 * states at random, broadcasts the chosen attack and its target IDs, and holds the attack state
 * for a countdown. The ghost instance recalls those targets and runs ExecuteInstructions, which
 * starts one coroutine per instruction, spaces them by each instruction's computed duration and
 * then returns to Engaged with the same targets. Missile reticles, bullet reticles and laser
 * emitters come from round-robin pools built in Start, and a child object of the boss carries the
 * rotation of the energy-ball volleys. Several attacks turn the boss transform itself, so those
 * turns add up across attacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class HRDBossBrain : HRDEntityBrain {

    [Header("Brain Stuff")]
    public bool IsGhost = false;

    /// <summary>
    /// Cached from the same GameObject in Start. IsAlive, Update, GetEntityData and the network
    /// messages all read it, so none of them work before Start has run.
    /// </summary>
    private HRDEntityData bossData;
    /// <summary>
    /// Only touched when IsGhost is true. It receives the state number and the two movement blend
    /// values.
    /// </summary>
    public Animator animCtrl;

    [Header("Attack Instructions")]
    [SerializeField]
    public HRDAttackStructure[] PrimaryAttack;
    [SerializeField]
    public HRDAttackStructure[] SecondaryAttack;
    [SerializeField]
    public HRDAttackStructure[] TertiaryAttack;

    /// <summary>
    /// Number of targets the running sequence cycles over. The attack state sets it before the
    /// sequence starts, and it is the wrap limit of targetIndex.
    /// </summary>
    protected int maxTargets;

    /// <summary>
    /// Holds the last state passed to ChangeState through RequestChangeState, whether or not that
    /// change then succeeded.
    /// </summary>
    public StateType temp;

    /// <summary>
    /// Reading this advances the cursor before returning it, so each read picks the next target.
    /// With maxTargets 3 and the cursor at 0, reads return 1, 2, 0, 1, so the first target in the
    /// array is used last. Attacks take this value modulo their own targets length, which keeps the
    /// index in range even if the array and maxTargets differ.
    /// </summary>
    protected int targetIndex
    {
        get
        {
            _targetIndex += 1;
            if (_targetIndex >= maxTargets)
            {
                _targetIndex = 0;
            }
            return _targetIndex;
        }
        set
        {
            // Writes are clamped to 0 through maxTargets minus 1. When maxTargets is 0 that range
            // is empty, but the next read still wraps the cursor back to 0.
            _targetIndex = Mathf.Clamp(value, 0, maxTargets - 1);
        }
    }

    private int _targetIndex = 0;

    /// <summary>
    /// Seconds left in the current attack on the non-ghost side. Entering an attack state sets it,
    /// and that state's update counts it down. While it is above zero, RequestChangeState refuses
    /// every state except Dead.
    /// </summary>
    private float nextattack = 0f;

    /// <summary>
    /// Divides the ghost's per-frame displacement before it goes to the animator, so a larger value
    /// gives smaller blend values for the same movement.
    /// </summary>
    public float SprintSpeed = 2f;
    /// <summary>
    /// Engage requests an attack once the nearest living target is closer than this. A target
    /// farther away is walked towards instead.
    /// </summary>
    public float AttackTargetDistance = 10f;



    public override bool RequestChangeState(StateType state, params object[] args)
    {
        // Two gates apply in order. First, an attack request is refused while any attack state is
        // current. Second, anything but Dead is refused while nextattack is positive. Dead passes
        // both, so a boss killed mid-attack can always die.
        if (state == StateType.AttackPrimary || state == StateType.AttackSecondary || state == StateType.AttackTertiary)
        {
            //if the boss is currently attacking, do not allow changing to another attack
            if (_currentState == StateType.AttackPrimary || _currentState == StateType.AttackSecondary || _currentState == StateType.AttackTertiary)
            {
                return false;
            }
        }

        if (nextattack > 0f && state != StateType.Dead)
        {
            //while the current attack sequence is still running, deny everything but death
            return false;
        }

        temp = state;
        // The ghost pushes the requested state number to the animator before ChangeState runs, so
        // the animation changes even if the state change is then refused.
        if(IsGhost)
        {
            animCtrl.SetInteger("state", (int)state);
        }
        return ChangeState(state, args);
    }

    public override bool SetDestination(Vector3 target)
    {
        //don't allow the target to change when in the middle of the attack state
        if (CurrentState == StateType.AttackPrimary || CurrentState == StateType.AttackSecondary || CurrentState == StateType.AttackTertiary)
        {
            return false;
        }
        // Outside the attack states, the request goes unchanged to the base brain's navigation.
        return base.SetDestination(target);
    }

    /// <summary>
    /// Child of the boss, created by InitialiseEnergyBallAttacks. Its rotation sets the firing
    /// directions of both energy-ball patterns, and it keeps any turn they apply between attacks.
    /// </summary>
    private GameObject energyballShooter;

    /// <summary>
    /// Position at the end of the last animated frame. Update measures against it, and only updates
    /// it in the states that animate movement.
    /// </summary>
    private Vector3 prevPosition;

    private void Start()
    {
        // InitializeBrain runs first so the states can be registered, and then the machine enters
        // Navigate. The pools and the shooter object are built after that. The attack coroutines
        // index these arrays, so no attack can run before Start has finished.
        InitializeBrain();
        RegisterState(new Navigate(this));
        RegisterState(new Engage(this));
        RegisterState(new AttackPrimary(this));
        RegisterState(new AttackSecondary(this));
        RegisterState(new AttackTertiary(this));
        RegisterState(new Dead(this));

        ChangeState(StateType.Navigate);

        InitialiseMissileReticles(missileReticleCount);
        InitialiseBulletReticles(bulletReticleCount);
        InitialiseLaserEmitters(laserEmitterCount);

        InitialiseEnergyBallAttacks();

        bossData = this.GetComponent<HRDEntityData>();

        // Resets the target cursor directly, so no clamp against maxTargets is applied here.
        _targetIndex = 0;

        // Seeding prevPosition with the spawn point keeps the first animated frame from measuring
        // a jump from the origin.
        prevPosition = this.transform.position;
    }

    /// <summary>
    /// Height added to the boss position for raised spawns: energy balls, missiles, laser emitters
    /// and the Bullet Rain reticle.
    /// </summary>
    Vector3 bossAttackHeightOffset = new Vector3(0f, 1.3f, 0f);
    /// <summary>
    /// Smaller height used for the reticles that sit on the ground, in Bullet Spin and Rain of
    /// Missiles.
    /// </summary>
    Vector3 bossGroundedAttackHeightOffset = new Vector3(0f, 0.1f, 0f);

    public override bool IsAlive()
    {
        // Health of exactly 0 counts as dead, the same test Update uses.
        return bossData.Health > 0;
    }

    private void Update()
    {
        // The state machine updates first, so the animation and the death check below see the
        // state after this frame's transition.
        UpdateMachine();

        if (IsGhost)
        {
            // Only these three states feed the movement blend. In other states prevPosition is not
            // updated, so the first frame back in one of them measures movement across the whole
            // gap.
            if (CurrentState == StateType.Navigate || CurrentState == StateType.AttackPrimary || CurrentState == StateType.Engaged)
            {
                Vector3 initialRot = transform.eulerAngles;
                Quaternion initialQuat = transform.rotation;
                Vector3 currPos = transform.position;
                // delta is previous minus current, so it points opposite to the movement.
                // Multiplying by the inverse rotation expresses it in the boss's local axes, and
                // the blend values take local z and negated local x. magn is this frame's distance
                // over SprintSpeed; for example, 0.1 units in a frame with SprintSpeed 2 gives
                // 0.05.
                var delta = prevPosition - currPos;
                float magn = delta.magnitude / SprintSpeed;
                prevPosition = currPos;
                var lDir = Quaternion.Inverse(initialQuat) * delta.normalized;
                animCtrl.SetFloat("direction_x", lDir.z * magn);
                animCtrl.SetFloat("direction_z", -lDir.x * magn);
            }
        }
        else
        {
            // Only the non-ghost side turns zero health into Dead. It goes through
            // RequestChangeState, which lets Dead through even mid-attack. The CurrentState check
            // stops a new request every frame once dead.
            if (CurrentState != StateType.Dead && bossData.Health <= 0)
            {
                RequestChangeState(StateType.Dead);
            }
        }
    }

    #region ExecuteScripts

    /// <summary>
    /// Runs on the ghost side, started by the attack state. Each instruction's attack starts as its
    /// own coroutine and runs alongside the others. This loop only waits the instruction's computed
    /// duration before starting the next one, so an attack that outlasts that time overlaps the
    /// next. An instruction of none of the listed types still costs its duration.
    /// </summary>
    IEnumerator ExecuteInstructions(HRDAttackStructure[] instructions, Transform[] targets)
    {
        foreach (HRDAttackStructure st in instructions)
        {
            iHRDAttackInstruction inst = st.Instruction;
            if (inst is BallFlourishInstruction)
            {
                BallFlourishInstruction ballinst = (BallFlourishInstruction)inst;
                StartCoroutine(ExecuteBallFlourish(ballinst, st));
            }
            else if (inst is SemiTrackerInstruction)
            {
                SemiTrackerInstruction semiTrackerInstruction = (SemiTrackerInstruction)inst;
                StartCoroutine(ExecuteSemiTracker(semiTrackerInstruction, st, targets));
            }
            else if (inst is WindmillInstruction)
            {
                WindmillInstruction windmillInstruction = (WindmillInstruction)inst;
                StartCoroutine(ExecuteWindmill(windmillInstruction, st));
            }
            else if (inst is MissileFlourishInstruction)
            {
                MissileFlourishInstruction missileFlourishInstruction = (MissileFlourishInstruction)inst;
                StartCoroutine(ExecuteMissileFlourish(missileFlourishInstruction, st));
            }
            else if (inst is RainOfMissilesInstruction)
            {
                RainOfMissilesInstruction rainOfMissilesInstruction = (RainOfMissilesInstruction)inst;
                StartCoroutine(ExecuteRainOfMissiles(rainOfMissilesInstruction, st));
            }
            else if (inst is HotPotatoInstruction)
            {
                HotPotatoInstruction hotPotatoInstruction = (HotPotatoInstruction)inst;
                StartCoroutine(ExecuteHotPotato(hotPotatoInstruction, st, targets));
            }
            else if (inst is BulletSpinInstruction)
            {
                BulletSpinInstruction bulletSpinInstruction = (BulletSpinInstruction)inst;
                StartCoroutine(ExecuteBulletSpin(bulletSpinInstruction, st));
            }
            else if (inst is BulletRainInstruction)
            {
                BulletRainInstruction bulletRainInstruction = (BulletRainInstruction)inst;
                StartCoroutine(ExecuteBulletRain(bulletRainInstruction, st, targets));
            }
            else if (inst is HotOnYourHeelsInstruction)
            {
                HotOnYourHeelsInstruction hotOnYourHeelsInstruction = (HotOnYourHeelsInstruction)inst;
                StartCoroutine(ExecuteHotOnYourHeels(hotOnYourHeelsInstruction, st, targets));
            }
            else if (inst is SpinCycleInstruction)
            {
                SpinCycleInstruction spinCycleInstruction = (SpinCycleInstruction)inst;
                StartCoroutine(ExecuteSpinCycle(spinCycleInstruction, st));
            }
            else if (inst is LaserSweepInstruction)
            {
                LaserSweepInstruction laserSweepInstruction = (LaserSweepInstruction)inst;
                StartCoroutine(ExecuteSweep(laserSweepInstruction, st));
            }
            else if (inst is LaserFlurryInstruction)
            {
                LaserFlurryInstruction laserFlurryInstruction = (LaserFlurryInstruction)inst;
                StartCoroutine(ExecuteLaserFlurry(laserFlurryInstruction, st));
            }

            // The same ComputeRealDuration is summed into nextattack on the non-ghost side, which
            // adds 3 seconds on top of the total.
            float delay = inst.ComputeRealDuration();
            yield return new WaitForSeconds(delay);
        }
        // return to engaged after performing the attacks, whilst passing the players that were found earlier to not have to re-search
        ChangeState(StateType.Engaged, targets);
    }

    #endregion

    #region BallFlowerAttack

    IEnumerator ExecuteBallFlourish(BallFlourishInstruction ballinst, HRDAttackStructure st)
    {
        // Every check logs before the coroutine stops, so one bad instruction reports all of its
        // problems at once.
        bool error = false;
        if (ballinst.numberOfBalls <= 0) { Debug.LogError("Malformed Ball Flourish instruction, \"Number of Balls\" value must be more than 0"); error = true; }
        if (ballinst.rateOfFire <= 0f) { Debug.LogError("Malformed Ball Flourish instruction, \"Volleys Per Second\" value must be more than 0"); error = true; }
        if (ballinst.repetitions <= 0) { Debug.LogError("Malformed Ball Flourish instruction, \"No. of Volleys\" value must be more than 0"); error = true; }
        if (error) { yield break; }

        // For example, rateOfFire 4 with repetitions 3 fires at 0, 0.25 and 0.5 seconds, and the
        // coroutine ends a further 0.25 seconds later.
        float delay = 1 / ballinst.rateOfFire;
        for (int i = 0; i < ballinst.repetitions; i++)
        {
            BFFire(ballinst, st);
            // After each volley the shooter turns by half the gap between balls, so the next
            // volley fills the gaps left by the last one.
            BFRotate(ballinst.numberOfBalls);
            yield return new WaitForSeconds(delay);
        }
    }

    /// <summary>
    /// Spawns one ring of energy balls around the shooter, evenly spaced and facing outwards. The
    /// balls are not parented, so later shooter turns leave the balls already fired where they are.
    /// </summary>
    private void BFFire(BallFlourishInstruction ballinst, HRDAttackStructure st)
    {
        int numberOfBalls = ballinst.numberOfBalls;
        float ballSpawnDistance = ballinst.ballSpawnDistance;
        GameObject energyballprefab = st.Prefab;
        // Number of balls if manually set to 0 will set to 1
        if (numberOfBalls == 0) { numberOfBalls = 1; }
        // The 0.1 degree margin in the loop stops float rounding from adding an extra ball near
        // 360. With 8 balls the step is 45, so balls go out at 0, 45 and so on up to 315, and
        // currentAngle then reaches 360 and the loop ends. With 7 balls the sum can land just
        // short of 360, and the margin absorbs that.
        float angleIncrements = 360.0f / numberOfBalls;
        float currentAngle = 0.0f;
        // While loop will continue as long as we haven't spawned balls for the full 360 degrees
        while (360 - currentAngle > 0.1f)
        {
            // Instantiate a new energy ball
            GameObject energyball = Instantiate(energyballprefab, energyballShooter.transform.position + bossAttackHeightOffset, energyballShooter.transform.rotation * Quaternion.AngleAxis(currentAngle, transform.up));
            // Offset the ball from the rotating parent. This allows each ball to orientate with thin walls more effectively.
            energyball.transform.Translate(Vector3.forward * ballSpawnDistance);
            // Increment the angle so the next ball shoots towards a new direction
            currentAngle += angleIncrements;
        }
    }

    private void BFRotate(int numberOfBalls)
    {
        // For 8 balls this gives 360 / 8 / 2 = 22.5 degrees, applied in the shooter's local space.
        float rotAmount = 360.0f / numberOfBalls / 2;
        energyballShooter.transform.Rotate(Vector3.up * rotAmount);
    }

    #endregion

    #region SemiTrackerAttack

    IEnumerator ExecuteSemiTracker(SemiTrackerInstruction instruction, HRDAttackStructure st, Transform[] targets)
    {
        bool error = false;
        if (instruction.rateOfFire <= 0f) { Debug.LogError("Malformed Semi-tracker instruction, \"Shots Per Second\" value must be more than 0"); error = true; }
        if (instruction.repetitions <= 0) { Debug.LogError("Malformed Semi-tracker instruction, \"No. of Shots\" value must be more than 0"); error = true; }
        if (error) { yield break; }

        float delay = 1 / instruction.rateOfFire;
        for (int i = 0; i < instruction.repetitions; i++)
        {
            // Each shot reads targetIndex, which advances the shared cursor, so shots cycle
            // through the targets. Any other attack reading the cursor at the same time also
            // advances it.
            var target = targets[targetIndex % targets.Length];

            // Create the tracker group orb
            GameObject attack = Instantiate(st.Prefab, transform.position + bossAttackHeightOffset, Quaternion.identity);


            // The look point keeps the orb's own height, so LookAt only turns it horizontally
            // towards the target.
            Vector3 targetLook = Vector3.zero;
            targetLook.x = target.position.x;
            targetLook.y = attack.transform.position.y;
            targetLook.z = target.position.z;

            // Orientate to the target
            attack.transform.LookAt(targetLook);

            // Offset the semi tracker spawning group from the boss so they dont immediately home in
            attack.transform.Translate(attack.transform.forward * instruction.trackerGroupSpawnDistance, Space.World);

            yield return new WaitForSeconds(delay);
        }
    }

    #endregion

    #region WindmillAttack

    IEnumerator ExecuteWindmill(WindmillInstruction instruction, HRDAttackStructure st)
    {
        bool error = false;
        if (instruction.numberOfBalls <= 0) { Debug.LogError("Malformed Windmill instruction, \"Number Of Balls\" value must be more than 0"); error = true; }
        if (instruction.rateOfFire <= 0f) { Debug.LogError("Malformed Windmill instruction, \"Shots Per Second\" value must be more than 0"); error = true; }
        // The checks depend on the type: Stationary needs a duration, and Turning needs a speed
        // and an angle. A type value other than these two passes validation but matches neither
        // case of the switch below, so nothing fires.
        switch (instruction.instructionType)
        {
            case WindmillInstructionType.Stationary:
                if (instruction.duration <= 0f) { Debug.LogError("Malformed Windmill instruction, \"Duration\" value must be more than 0"); error = true; }
                break;
            case WindmillInstructionType.Turning:
                if (instruction.spinSpeed <= 0f) { Debug.LogError("Malformed Windmill instruction, \"Degrees Per Second\" value must be more than 0"); error = true; }
                if (instruction.spinAngle <= 0f) { Debug.LogError("Malformed Windmill instruction, \"Degrees To Spin\" value must be more than 0"); error = true; }
                break;
        }
        if (error) { yield break; }

        // Declare variables
        Coroutine attackCrt = null;

        // Perform according to instruction type
        switch (instruction.instructionType)
        {
            // If windmill type is turning, start firing and spin object by angle
            case WindmillInstructionType.Turning:
                // WindmillFire loops forever, so this coroutine keeps its handle and stops it.
                // Both branches call StopCoroutine before ending.
                attackCrt = StartCoroutine(WindmillFire(instruction.numberOfBalls, instruction.ballSpawnDistance, instruction.rateOfFire, st));
                float degreesSpun = 0f;
                while (instruction.spinAngle > degreesSpun)
                {
                    Quaternion previousRotation = energyballShooter.transform.rotation;
                    // The sign of the step comes from the direction enum cast to int. The loop
                    // ends once the accumulated turn reaches spinAngle, either way.
                    float spin = (Time.deltaTime * instruction.spinSpeed * (int)instruction.direction);
                    Quaternion rot = Quaternion.AngleAxis(spin, Vector3.up);
                    energyballShooter.transform.Rotate(Vector3.up, spin);
                    // SetAiming receives the world forward turned by this frame's step only, not
                    // by the shooter's total turn.
                    SetAiming((rot) * Vector3.forward);
                    // Abs lets either direction count towards spinAngle. For example, spinSpeed 90
                    // at 60 frames per second adds 1.5 degrees a frame, so a 180 degree spin takes
                    // about 120 frames.
                    degreesSpun += Mathf.Abs(spin);
                    yield return null;
                }
                StopCoroutine(attackCrt);
                yield break;

            // If Windmill type is Stationary, simply start firing for the duration specified
            case WindmillInstructionType.Stationary:
                attackCrt = StartCoroutine(WindmillFire(instruction.numberOfBalls, instruction.ballSpawnDistance, instruction.rateOfFire, st));
                float startTime = Time.time;
                // The limit is ComputeRealDuration, the same time ExecuteInstructions waits for
                // this instruction.
                while (Time.time - startTime < instruction.ComputeRealDuration())
                {
                    yield return null;
                }
                StopCoroutine(attackCrt);
                yield break;
        }
    }
    
    /// <summary>
    /// Fires a full ring every 1 / rateOfFire seconds until it is stopped. Each ring is built from
    /// the shooter's current rotation, so in a Turning windmill successive rings are offset by
    /// however far the shooter has turned. ExecuteWindmill has already checked numberOfBalls and
    /// rateOfFire.
    /// </summary>
    IEnumerator WindmillFire(int numberOfBalls, float ballSpawnDistance, float rateOfFire, HRDAttackStructure st)
    {
        float timebetweenVol = 1 / rateOfFire;
        while (true)
        {
            float angleIncrements = 360.0f / numberOfBalls;
            float currentAngle = 0.0f;
            // While loop will continue as long as we haven't spawned balls for the full 360 degrees
            while (360 - currentAngle > 0.1f)
            {
                // Instantiate a new energy ball
                GameObject energyball = Instantiate(st.Prefab, energyballShooter.transform.position + bossAttackHeightOffset, energyballShooter.transform.rotation * Quaternion.AngleAxis(currentAngle, transform.up));
                // Offset the ball from the rotating parent. This allows each ball to orientate with thin walls more effectively.
                energyball.transform.Translate(Vector3.forward * ballSpawnDistance);
                // Increment the angle so the next ball shoots towards a new direction
                currentAngle += angleIncrements;
            }
            yield return new WaitForSeconds(timebetweenVol);
        }
    }

    /// <summary>
    /// Called from Start. A second call returns early and keeps the existing shooter.
    /// </summary>
    private void InitialiseEnergyBallAttacks()
    {
        // If it already exists, return
        if (energyballShooter != null)
            return;

        // Create a new game object that parents all new energy balls. This allows for easier rotating of balls
        energyballShooter = new GameObject();
        // As a child, the shooter moves and turns with the boss, and the ball attacks add their
        // own rotation on top.
        energyballShooter.transform.parent = transform;
        energyballShooter.transform.position = transform.position;
        energyballShooter.transform.rotation = transform.rotation;
    }

    #endregion

    #region SpinCycleAttack

    IEnumerator ExecuteSpinCycle(SpinCycleInstruction instruction, HRDAttackStructure st)
    {
        bool error = false;
        if (instruction.numberOfLasers <= 0) { Debug.LogError("Malformed Spin Cycle instruction, \"Number of Lasers\" value must be more than 0"); error = true; }
        if (instruction.warningDuration <= 0f) { Debug.LogError("Malformed Spin Cycle instruction, \"Warning Duration\" value must be more than 0"); error = true; }
        if (instruction.radius <= 0f) { Debug.LogError("Malformed Spin Cycle instruction, \"Laser Radius\" value must be more than 0"); error = true; }
        if (instruction.spinAngle <= 0f) { Debug.LogError("Malformed Spin Cycle instruction, \"Degrees To Spin\" value must be more than 0"); error = true; }
        if (instruction.spinSpeed <= 0f) { Debug.LogError("Malformed Spin Cycle instruction, \"Degrees Per Second\" value must be more than 0"); error = true; }
        if (error) { yield break; }

        // Retrieve the emitters for this attack
        LaserEmitterController[] emitters = new LaserEmitterController[instruction.numberOfLasers];
        // Emitters come from the round-robin pool. Asking for more than laserEmitterCount wraps
        // the pool, so the array can hold the same emitter twice, and only its last placement
        // counts.
        for (int i = 0; i < instruction.numberOfLasers; i++)
        {
            emitters[i] = laserEmitters[GetNewLaserEmitterIndex()];
        }

        float angleIncrements = 360.0f / instruction.numberOfLasers;
        float currentAngle = 0.0f;
        int count = 0;

        // Spreads the emitters evenly around the boss; with 4 lasers they sit at 0, 90, 180 and
        // 270 degrees, each pushed laserSpawnDistance out along its own forward. count matches the
        // number of loop passes, so it stays inside the array.
        while (360 - currentAngle > 0.1f)
        {
            LaserEmitterController emitter = emitters[count];
            emitter.transform.position = transform.position + bossAttackHeightOffset;
            emitter.transform.rotation = transform.rotation * Quaternion.AngleAxis(currentAngle, transform.up);
            emitter.transform.Translate(emitter.transform.forward * instruction.laserSpawnDistance, Space.World);
            // Parenting to the boss makes the lasers turn with it during the spin below.
            // ReturnParent at the end hands them back.
            emitter.transform.SetParent(transform);
            count++;
            currentAngle += angleIncrements;
        }

        foreach (LaserEmitterController emitter in emitters)
        {
            emitter.PrepareAttack(instruction.radius, true);
            // Each beam is scheduled through Invoke to start after warningDuration, the same time
            // the wait below lasts, so the spin begins as the beams switch on.
            emitter.Invoke("StartAttack", instruction.warningDuration);
        }

        yield return new WaitForSeconds(instruction.warningDuration);

        float degreesSpun = 0f;
        while (instruction.spinAngle > degreesSpun)
        {
            Quaternion previousRotation = transform.rotation;
            // The boss itself turns, carrying the emitters and every other child with it.
            // Quaternion.Angle gives the unsigned angle of each frame's turn, so either direction
            // counts towards spinAngle. The boss keeps its final heading afterwards.
            transform.Rotate(Vector3.up * (Time.deltaTime * instruction.spinSpeed * (int)instruction.direction));
            degreesSpun += Quaternion.Angle(previousRotation, transform.rotation);
            yield return null;
        }

        foreach (LaserEmitterController emitter in emitters)
        {
            emitter.StopAttack();
            emitter.ReturnParent();
        }
    }

    #endregion

    #region SweepAttack

    IEnumerator ExecuteSweep(LaserSweepInstruction instruction, HRDAttackStructure st)
    {
        bool error = false;
        if (instruction.warningDuration <= 0f) { Debug.LogError("Malformed Laser Sweep instruction, \"Warning Duration\" value must be more than 0"); error = true; }
        if (instruction.radius <= 0f) { Debug.LogError("Malformed Laser Sweep instruction, \"Laser Radius\" value must be more than 0"); error = true; }
        if (instruction.maxAngle <= 0f) { Debug.LogError("Malformed Laser Sweep instruction, \"Degrees To Sweep\" value must be more than 0"); error = true; }
        if (instruction.sweepSpeed <= 0f) { Debug.LogError("Malformed Laser Sweep instruction, \"Degrees Per Second\" value must be more than 0"); error = true; }
        if (error) { yield break; }

        // Always spawn 2 emitters for a sweep attack
        LaserEmitterController[] emitters = new LaserEmitterController[2];
        for (int i = 0; i < emitters.Length; i++)
        {
            emitters[i] = laserEmitters[GetNewLaserEmitterIndex()];
        }

        foreach (LaserEmitterController emitter in emitters)
        {
            // Both emitters start at the same point in front of the boss, facing the boss's
            // forward.
            emitter.transform.position = transform.position + bossAttackHeightOffset;
            emitter.transform.rotation = transform.rotation;
            emitter.transform.Translate(emitter.transform.forward * instruction.laserSpawnDistance, Space.World);
            emitter.transform.SetParent(transform);
        }

        for (int i = 0; i < emitters.Length; i++)
        {
            if (i == 0)
            {
                // The first emitter is prepared with CW and is turned by a positive angle below.
                // The second is prepared with CCW and turned by a negative angle.
                emitters[i].PrepareForSweepAttack(instruction.radius, SpinDirection.CW);
            }
            else
            {
                emitters[i].PrepareForSweepAttack(instruction.radius, SpinDirection.CCW);
            }

            emitters[i].Invoke("StartAttack", instruction.warningDuration);
        }

        yield return new WaitForSeconds(instruction.warningDuration);

        float degreesSwept = 0f;
        // Each frame both emitters swing the same amount about the boss's vertical axis, in
        // opposite directions. Progress is read from the first emitter alone. Because both start
        // at the same point, maxAngle 90 leaves the beams 180 degrees apart when the sweep ends.
        while (instruction.maxAngle > degreesSwept)
        {
            Quaternion previousRotation = emitters[0].transform.rotation;
            for (int i = 0; i < emitters.Length; i++)
            {
                if (i == 0)
                {
                    emitters[i].transform.RotateAround(transform.position, transform.up, Time.deltaTime * instruction.sweepSpeed * 1);
                }
                else
                {
                    emitters[i].transform.RotateAround(transform.position, transform.up, Time.deltaTime * instruction.sweepSpeed * -1);
                }
            }
            degreesSwept += Quaternion.Angle(previousRotation, emitters[0].transform.rotation);
            yield return null;
        }

        foreach (LaserEmitterController emitter in emitters)
        {
            emitter.StopAttack();
            emitter.ReturnParent();
        }
    }

    #endregion

    #region LaserFlurryAttack

    IEnumerator ExecuteLaserFlurry(LaserFlurryInstruction instruction, HRDAttackStructure st)
    {
        bool error = false;
        if (instruction.numberOfShots <= 0) { Debug.LogError("Malformed Laser Flurry instruction, \"No. of Shots\" value must be more than 0"); error = true; }
        if (instruction.rateOfFire <= 0f) { Debug.LogError("Malformed Laser Flurry instruction, \"Shots Per Second\" value must be more than 0"); error = true; }
        if (instruction.warningDuration <= 0f) { Debug.LogError("Malformed Laser Flurry instruction, \"Warning Duration\" value must be more than 0"); error = true; }
        if (instruction.laserDuration <= 0f) { Debug.LogError("Malformed Laser Flurry instruction, \"Laser Duration\" value must be more than 0"); error = true; }
        if (instruction.radius <= 0f) { Debug.LogError("Malformed Laser Flurry instruction, \"Laser Radius\" value must be more than 0"); error = true; }
        if (error) { yield break; }

        // Provides an emitter for every shot that can be live at once. Each emitter stays busy for
        // the warning plus the laser time, and a new shot starts every 1 / rateOfFire. For
        // example, warning 1, laser 0.5 and rateOfFire 4 give ceil(1.5 / 0.25) + 1 = 7. The count
        // can exceed the pool, which then wraps.
        int emittersRequired = Mathf.CeilToInt((instruction.warningDuration + instruction.laserDuration) / (1 / instruction.rateOfFire)) + 1;
        LaserEmitterController[] emitters = new LaserEmitterController[emittersRequired];
        for (int i = 0; i < emitters.Length; i++)
        {
            emitters[i] = laserEmitters[GetNewLaserEmitterIndex()];
        }

        float delay = 1 / instruction.rateOfFire;
        int totalShotsTaken = 0;
        int emitterIndex = 0;


        foreach (LaserEmitterController emitter in emitters)
        {
            // All emitters stay parented for the whole flurry, so lasers already placed move and
            // turn with the boss.
            emitter.transform.SetParent(transform);
        }

        while (totalShotsTaken < instruction.numberOfShots)
        {
            // Each shot has a random direction: the emitter is placed ahead of the boss, then
            // swung around the boss's vertical axis by 0 to 360 degrees.
            float randomAngle = UnityEngine.Random.Range(0f, 360f);
            LaserEmitterController emitter = emitters[emitterIndex];
            emitter.transform.position = transform.position + bossAttackHeightOffset;
            emitter.transform.rotation = transform.rotation;
            emitter.transform.Translate(emitter.transform.forward * instruction.laserSpawnDistance, Space.World);
            emitter.transform.RotateAround(transform.position, transform.up, randomAngle);
            emitter.PrepareAttack(instruction.radius, true);
            // Start and stop are scheduled with Invoke, so each beam runs on its own timer while
            // this loop moves on to the next shot.
            emitter.Invoke("StartAttack", instruction.warningDuration);
            emitter.Invoke("StopAttack", instruction.laserDuration + instruction.warningDuration);

            // emitterIndex cycles through this attack's own array, separately from the pool
            // cursor.
            emitterIndex++;
            if (emitterIndex >= emitters.Length)
            {
                emitterIndex = 0;
            }

            totalShotsTaken++;
            yield return new WaitForSeconds(delay);
        }
        // The last pass has already waited one delay. This waits the rest of the last shot's
        // warning and laser time, so that beam ends before the emitters are handed back.
        yield return new WaitForSeconds(instruction.laserDuration + instruction.warningDuration - delay);

        foreach (LaserEmitterController emitter in emitters)
        {
            emitter.ReturnParent();
        }
    }

    #endregion

    #region Laser Emitter Pooling

    /// <summary>
    /// Index of the emitter handed out last; GetNewLaserEmitterIndex advances it.
    /// </summary>
    private int laserEmitterIndex;
    private LaserEmitterController[] laserEmitters;
    public int laserEmitterCount;
    public GameObject laserEmitterPrefab;

    /// <summary>
    /// Builds laserEmitterCount emitters under a new holder with no parent, each taking its
    /// LaserEmitterController from the prefab instance. After that, the holder is reached only
    /// through an emitter's parent, in OnDestroy.
    /// </summary>
    private void InitialiseLaserEmitters(int amount)
    {
        laserEmitters = new LaserEmitterController[amount];
        var holder = new GameObject("Laser Emitter Holder");
        for (int i = 0; i < amount; i++)
        {
            GameObject laserEmitterObj = Instantiate(laserEmitterPrefab, transform.position, Quaternion.identity, holder.transform);
            laserEmitters[i] = laserEmitterObj.GetComponent<LaserEmitterController>();
        }
    }

    /// <summary>
    /// Advances before returning, so with 3 emitters successive calls give 1, 2, 0, 1. The pool
    /// needs at least one entry, because even an empty array gets index 0 back.
    /// </summary>
    private int GetNewLaserEmitterIndex()
    {
        laserEmitterIndex++;
        if (laserEmitterIndex >= laserEmitters.Length)
        {
            laserEmitterIndex = 0;
        }
        return laserEmitterIndex;
    }

    #endregion

    #region HotPotato

    IEnumerator ExecuteHotPotato(HotPotatoInstruction instruction, HRDAttackStructure st, Transform[] targets)
    {
        bool error = false;
        if (instruction.missileSpeed <= 0f) { Debug.LogError("Malformed Hot Potato instruction, \"Missile Speed\" value must be more than 0"); error = true; }
        if (instruction.missileTurnRate <= 0f) { Debug.LogError("Malformed Hot Potato instruction, \"Missile Turn Rate\" value must be more than 0"); error = true; }
        if (instruction.missileDamage <= 0) { Debug.LogError("Malformed Hot Potato instruction, \"Missile Damage On Hit\" value must be more than 0"); error = true; }
        if (error) { yield break; }

        Transform target = targets[targetIndex % targets.Length];
        // The aim direction runs from the boss's base position to the target's, not from the
        // raised spawn point.
        Vector3 direction = target.position - transform.position;
        GameObject missileObj = Instantiate(st.Prefab, transform.position + bossAttackHeightOffset, transform.rotation);
        HRDMissileController missile = missileObj.GetComponent<HRDMissileController>();
        // FromToRotation turns the missile's current forward onto the aim direction, including any
        // vertical part. The missile is then pushed out along that forward by
        // missileSpawnDistance.
        missile.transform.rotation = Quaternion.FromToRotation(missile.transform.forward, direction) * missile.transform.rotation;
        missile.transform.Translate(Vector3.forward * instruction.missileSpawnDistance);
        missile.damage = instruction.missileDamage;
        missile.isHoming = true;
        missile.StartHoming(target, missile, instruction.missileSpeed, instruction.missileTurnRate);
        // Everything above runs inside StartCoroutine, in the frame the attack starts. From then
        // on, the missile's own homing does the work.
        yield break;
    }

    #endregion

    #region MissileFlowerAttack


    IEnumerator ExecuteMissileFlourish(MissileFlourishInstruction instruction, HRDAttackStructure st)
    {
        bool error = false;
        if (instruction.numberOfMissiles <= 0) { Debug.LogError("Malformed Missile Flourish instruction, \"Number of Missiles\" value must be more than 0"); error = true; }
        if (instruction.repetitions <= 0) { Debug.LogError("Malformed Missile Flourish instruction, \"Times To Do\" value must be more than 0"); error = true; }
        if (error) { yield break; }

        // The wait follows every repetition, the last one included, so the coroutine ends
        // timeBetweenAttacks after the final ring.
        for (int i = 0; i < instruction.repetitions; i++)
        {
            MissileFlourishFire(instruction.numberOfMissiles, instruction.missileSpawnDistance, st);
            MissileFlourishRotate(instruction.numberOfMissiles);

            yield return new WaitForSeconds(instruction.timeBetweenAttacks);
        }
    }


    /// <summary>
    /// Same ring layout as BFFire, but centred on the boss transform itself rather than on the
    /// shooter.
    /// </summary>
    private void MissileFlourishFire(int numberOfMissiles, float missileSpawnDistance, HRDAttackStructure st)
    {
        float angleIncrements = 360.0f / numberOfMissiles;
        float currentAngle = 0.0f;
        // While loop will continue as long as we haven't spawned missiles for the full 360 degrees
        while (360 - currentAngle > 0.1f)
        {
            // Instantiate a new missile
            GameObject missile = Instantiate(st.Prefab, transform.position + bossAttackHeightOffset, transform.rotation * Quaternion.AngleAxis(currentAngle, transform.up));
            // Offset the missile from the rotating parent. This allows each missile to correctly orientate with walls
            missile.transform.Translate(Vector3.forward * missileSpawnDistance);
            // Increment the angle so the next missile shoots towards a new direction
            currentAngle += angleIncrements;
        }

    }

    private void MissileFlourishRotate(int numberOfMissiles)
    {
        // With 6 missiles, the boss turns 360 / 6 / 2 = 30 degrees after each ring, so the next
        // ring fills the gaps. The turn stays on the boss after the attack.
        float rotAmount = 360.0f / numberOfMissiles / 2;
        transform.Rotate(Vector3.up * rotAmount);
    }

    #endregion

    #region RainOfMissilesAttack

    IEnumerator ExecuteRainOfMissiles(RainOfMissilesInstruction instruction, HRDAttackStructure st)
    {
        bool error = false;
        if (instruction.numberOfMissiles <= 0) { Debug.LogError("Malformed Rain of Missiles instruction, \"Number Of Missiles\" value must be more than 0"); error = true; }
        if (instruction.missileLandingDelay <= 0f) { Debug.LogError("Malformed Rain of Missiles instruction, \"Missile Landing Delay\" value must be more than 0"); error = true; }
        if (instruction.radius <= 0f) { Debug.LogError("Malformed Rain of Missiles instruction, \"Missile Explosion Radius\" value must be more than 0"); error = true; }
        if (instruction.maxDistance <= 0f) { Debug.LogError("Malformed Rain of Missiles instruction, \"Maximum Attack Distance\" value must be more than 0"); error = true; }
        if (error) { yield break; }
        for (int i = 0; i < instruction.numberOfMissiles; i++)
        {
            // Spawn in missile out of view
            float randomAngle = UnityEngine.Random.Range(0f, 360f);
            // The distance is drawn between minDistance and maxDistance. Only maxDistance is
            // checked above.
            float randomDistance = UnityEngine.Random.Range(instruction.minDistance, instruction.maxDistance);
            // The reticle is reused from the pool and only its position is reset. The random turn
            // adds to whatever rotation it kept, and the push then follows a direction set by that
            // rotation.
            MissileReticleController reticle = missileReticles[GetNewMissileReticleIndex()];
            reticle.transform.position = transform.position + bossGroundedAttackHeightOffset;
            reticle.transform.RotateAround(reticle.transform.position, reticle.transform.up, randomAngle);
            reticle.transform.Translate(reticle.transform.forward * randomDistance);
            // From here the reticle handles the landing with the radius, the delay and the attack
            // structure. This coroutine only spaces the reticles timeBetweenMissilesFired apart.
            reticle.PrepareAndStartAttack(instruction.radius, instruction.missileLandingDelay, st);
            yield return new WaitForSeconds(instruction.timeBetweenMissilesFired);
        }
    }

    #endregion

    #region Missile Reticle Pooling

    private int missileReticleIndex;
    private MissileReticleController[] missileReticles;
    public int missileReticleCount;
    public GameObject missileReticlePrefab;

    /// <summary>
    /// Same round-robin as the laser pool: the cursor advances first, so index 0 is handed out only
    /// after wrapping.
    /// </summary>
    private int GetNewMissileReticleIndex()
    {
        missileReticleIndex++;
        if (missileReticleIndex >= missileReticles.Length)
        {
            missileReticleIndex = 0;
        }
        return missileReticleIndex;
    }
    /// <summary>
    /// The holder has no parent. OnDestroy finds it through missileReticles[0].
    /// </summary>
    private void InitialiseMissileReticles(int amount)
    {
        missileReticles = new MissileReticleController[amount];
        var holder = new GameObject("Missile Reticle Holder");
        for (int i = 0; i < amount; i++)
        {
            GameObject reticleObj = Instantiate(missileReticlePrefab, transform.position, Quaternion.identity, holder.transform);
            missileReticles[i] = reticleObj.GetComponent<MissileReticleController>();
        }
    }

    #endregion

    #region BulletSpinAttack

    IEnumerator ExecuteBulletSpin(BulletSpinInstruction instruction, HRDAttackStructure st)
    {
        bool error = false;
        if (instruction.hitRadius <= 0f) { Debug.LogError("Malformed Bullet Spin instruction, \"Hit Radius\" value must be more than 0"); error = true; }
        if (instruction.spinAngle <= 0f) { Debug.LogError("Malformed Bullet Spin instruction, \"Degrees To Spin\" value must be more than 0"); error = true; }
        if (instruction.spinSpeed <= 0f) { Debug.LogError("Malformed Bullet Spin instruction, \"Degrees Per Second\" value must be more than 0"); error = true; }
        if (instruction.distance <= 0f) { Debug.LogError("Malformed Bullet Spin instruction, \"Attack Distance\" value must be more than 0"); error = true; }
        if (instruction.delayBeforeDealingDamage <= 0f) { Debug.LogError("Malformed Bullet Spin instruction, \"Warning Duration\" value must be more than 0"); error = true; }
        if (error) { yield break; }

        float degreesSpun = 0f;
        BulletReticleController reticle = bulletReticles[GetNewBulletReticleIndex()];
        // The pool holder is read before reparenting, so the reticle can be put back under it once
        // the spin ends.
        Transform reticleHolder = reticle.transform.parent;
        reticle.transform.position = transform.position + bossGroundedAttackHeightOffset;
        reticle.transform.rotation = transform.rotation;
        reticle.transform.Translate(Vector3.forward * instruction.distance);
        // As a child of the boss, the reticle sweeps a circle of radius distance around it while
        // the boss turns below.
        reticle.transform.SetParent(transform);
        reticle.PrepareAttack(instruction.hitRadius);
        reticle.Invoke("StartAttack", instruction.delayBeforeDealingDamage);
        yield return new WaitForSeconds(instruction.delayBeforeDealingDamage);
        // The spin begins when the reticle's StartAttack fires. Each frame's turn is measured as
        // an unsigned angle, as in Spin Cycle, and the boss keeps its final heading.
        while (instruction.spinAngle > degreesSpun)
        {
            Quaternion previousRotation = transform.rotation;
            transform.Rotate(Vector3.up * (Time.deltaTime * instruction.spinSpeed * (int)instruction.direction));
            degreesSpun += Quaternion.Angle(previousRotation, transform.rotation);
            yield return null;
        }
        reticle.StopAttack();
        // The reticle goes back under its pool holder, where OnDestroy looks for it.
        reticle.transform.parent = reticleHolder;
    }

    #endregion

    #region BulletRainAttack

    IEnumerator ExecuteBulletRain(BulletRainInstruction instruction, HRDAttackStructure st, Transform[] targets)
    {
        bool error = false;
        if (instruction.hitRadius <= 0f) { Debug.LogError("Malformed Bullet Rain instruction, \"Hit Radius\" value must be more than 0"); error = true; }
        if (instruction.attackDuration <= 0f) { Debug.LogError("Malformed Bullet Rain instruction, \"Attack Duration\" value must be more than 0"); error = true; }
        if (instruction.delayBeforeDealingDamage <= 0f) { Debug.LogError("Malformed Bullet Rain instruction, \"Warning Duration\" value must be more than 0"); error = true; }
        if (error) { yield break; }
        // This coroutine finishes inside StartCoroutine. The reticle is placed once on the
        // target's current position, raised by the airborne height offset, and does not follow the
        // target. The two Invokes make it deal damage for attackDuration seconds, starting when
        // the warning ends.
        BulletReticleController reticle = bulletReticles[GetNewBulletReticleIndex()];
        var target = targets[targetIndex % targets.Length];
        reticle.transform.position = target.position + bossAttackHeightOffset;
        reticle.PrepareAttack(instruction.hitRadius);
        reticle.Invoke("StartAttack", instruction.delayBeforeDealingDamage);
        reticle.Invoke("StopAttack", instruction.attackDuration + instruction.delayBeforeDealingDamage);
    }

    #endregion

    #region HotOnYourHeelsAttack

    IEnumerator ExecuteHotOnYourHeels(HotOnYourHeelsInstruction instruction, HRDAttackStructure st, Transform[] targets)
    {
        bool error = false;
        if (instruction.speed <= 0f) { Debug.LogError("Malformed Hot On Your Heels instruction, \"Reticle Chase Speed\" value must be more than 0"); error = true; }
        if (instruction.attackDuration <= 0f) { Debug.LogError("Malformed Hot On Your Heels instruction, \"Attack Duration\" value must be more than 0"); error = true; }
        if (instruction.radius <= 0f) { Debug.LogError("Malformed Hot On Your Heels instruction, \"Attack Radius\" value must be more than 0"); error = true; }
        if (instruction.delayBeforeDealingDamage <= 0f) { Debug.LogError("Malformed Hot On Your Heels instruction, \"Warning Duration\" value must be more than 0"); error = true; }
        if (error) { yield break; }
        // Also finishes inside StartCoroutine. From here the reticle's own homing chases the
        // chosen target, using the given speed, duration and warning.
        BulletReticleController reticle = bulletReticles[GetNewBulletReticleIndex()];
        var target = targets[targetIndex % targets.Length];
        reticle.PrepareAttack(instruction.radius);
        reticle.StartHoming(target, instruction.speed, instruction.attackDuration, instruction.delayBeforeDealingDamage);
        yield break;
    }

    #endregion

    #region Bullet Reticle Pooling

    private int bulletReticleIndex;
    private BulletReticleController[] bulletReticles;
    public int bulletReticleCount;
    public GameObject bulletReticlePrefab;

    private int GetNewBulletReticleIndex()
    {
        bulletReticleIndex++;
        if (bulletReticleIndex >= bulletReticles.Length)
        {
            bulletReticleIndex = 0;
        }
        return bulletReticleIndex;
    }
    /// <summary>
    /// Builds bulletReticleCount reticles under a holder with no parent. Bullet Spin moves one
    /// under the boss for a while and then puts it back.
    /// </summary>
    private void InitialiseBulletReticles(int amount)
    {
        bulletReticles = new BulletReticleController[amount];
        var holder = new GameObject("Bullet Reticle Holder");
        for (int i = 0; i < amount; i++)
        {
            GameObject reticleObj = Instantiate(bulletReticlePrefab, transform.position, Quaternion.identity, holder.transform);
            bulletReticles[i] = reticleObj.GetComponent<BulletReticleController>();
        }
    }

    #endregion

    /// <summary>
    /// Each holder is found through the first pooled object's parent. This needs every pool to be
    /// non-empty and the pooled objects to still sit under their holders.
    /// </summary>
    private void OnDestroy()
    {
        Destroy(bulletReticles[0].transform.parent.gameObject);
        Destroy(missileReticles[0].transform.parent.gameObject);
        Destroy(laserEmitters[0].transform.parent.gameObject);
    }

    private void OnDrawGizmos()
    {
        // Draws the base brain's SenseRadius in the editor.
        Gizmos.DrawWireSphere(transform.position, SenseRadius);
    }

    public override HRDEntityData GetEntityData()
    {
        // Null until Start has cached it.
        return bossData;
    }

    /// <summary>
    /// Has no logic of its own: entry always succeeds and the update does nothing. Start enters it,
    /// and the non-ghost attack countdown returns to it.
    /// </summary>
    private class Navigate : HRDBaseState<HRDBossBrain>
    {

        public Navigate(HRDBossBrain machine) : base(machine) { }

        public override bool OnStateEnter(iHRDState prevState, object[] args)
        {
            return true;
        }

        public override void OnStateExit() { }

        public override void OnStateUpdate() { }

        public override StateType State
        {
            get
            {
                return StateType.Navigate;
            }
        }
    }

    private class Engage : HRDBaseState<HRDBossBrain>
    {
        /// <summary>
        /// The entry arguments, stored as they came and cast back to Transform[] on each update.
        /// </summary>
        private object[] storedtargets;
        bool reset = true;

        private StateType RandomiseAttackPattern()
        {
            // The integer Random.Range excludes its upper bound, so each of the three attack
            // states is drawn with equal chance.
            switch (UnityEngine.Random.Range(0, 3))
            {
                case 0:
                    return StateType.AttackPrimary;
                case 1:
                    return StateType.AttackSecondary;
                case 2:
                    return StateType.AttackTertiary;
                default:
                    return StateType.AttackPrimary;
            }
        }

        public Engage(HRDBossBrain machine) : base(machine) { }

        public override bool OnStateEnter(iHRDState prevState, object[] args)
        {
            // Entry needs at least one argument and returns false without one. The Transform[]
            // cast in OnStateUpdate works only when the args array itself is a Transform[]. That
            // holds when ExecuteInstructions passes its targets array straight through the params
            // parameter.
            if (args != null && args.Length > 0)
            {
                storedtargets = args;
                reset = true;
                return true;
            }

            return false;

        }

        public override void OnStateExit()
        {

        }

        public override void OnStateUpdate()
        {
            var net = Singleton<HRDNetManager>.Instance;
            // Only the non-ghost side decides anything here. A ghost in this state does nothing
            // per frame.
            if (!Machine.IsGhost)
            {
                var currentPos = Machine.transform.position;

                var targets = storedtargets as Transform[];

                // Compute the closest target
                IEnumerable<Transform> validTargets = targets.Where(x =>
                {
                    HRDEntityData e = x.GetComponent<HRDEntityData>();

                    if (e != null)
                    {
                        if (e.Health > 0)
                            return true;
                    }
                    return false;
                });

                // These start values mean that nothing has been found yet. A living target 100000
                // or more units away is never chosen.
                var closestLocation = new Vector3(10000, 10000, 10000);
                float closestDistance = 100000;
                bool found = false;

                foreach (var t in validTargets)
                {
                    float distance = Vector3.Distance(currentPos, t.position);
                    if (distance < closestDistance)
                    {
                        closestLocation = t.position;
                        closestDistance = distance;
                        found = true;
                    }
                }

                // Path towards or attack
                if (found)
                {
                    // In range, a random attack is requested with the living targets; if
                    // RequestChangeState refuses it, the boss neither moves nor attacks this
                    // frame. Out of range, the boss heads for the nearest target.
                    if (closestDistance < Machine.AttackTargetDistance)
                    {
                        Machine.RequestChangeState(RandomiseAttackPattern(), validTargets.ToArray());
                        reset = false;
                    }
                    else
                    {
                        Machine.SetDestination(closestLocation);
                    }
                }
            }
        }

        public override StateType State
        {
            get
            {
                return StateType.Engaged;
            }
        }
    }

    private class Dead : HRDBaseState<HRDBossBrain>
    {
        /// <summary>
        /// Kept per state object, so the kill event is broadcast at most once even if Dead is
        /// entered again. The kill sync message goes out on every entry.
        /// </summary>
        bool broadcasteddead = false;
        public Dead(HRDBossBrain machine) : base(machine) { }

        public override bool OnStateEnter(iHRDState prevState, object[] args)
        {
            if (Machine.IsGhost)
            {
                Machine.animCtrl.SetInteger("state", (int)State);
            }
            // Travel is stopped on entry and again on every update, so nothing restarts it during
            // the 2 second destroy delay.
            Machine.StopTravel(false);

            // The ID is read before the broadcast and kept for the sync message.
            ulong cachedid = Machine.bossData.ID;
            if (!broadcasteddead)
            {
                Core.BroadcastEvent("OneNPCKilled", this);
                broadcasteddead = true;
            }

            KillSyncData xs = new KillSyncData();
            xs.ID = cachedid;
            // This context must match whatever the receiver of KillSyncData expects. The attack
            // sync below uses ClientSync | ServerSim.
            xs.Context = (byte)(SyncContext.ServerSync | SyncContext.ServerSim | SyncContext.ClientSim);
            Singleton<HRDNetManager>.Instance.SendCompactMessage(xs);

            // The boss is destroyed 2 seconds after entry. That also runs OnDestroy, which removes
            // the pool holders.
            GameObject.Destroy(Machine.gameObject, 2f);
            return true;
        }

        public override void OnStateExit()
        {

        }

        public override void OnStateUpdate()
        {
            Machine.StopTravel(false);
        }

        public override StateType State
        {
            get
            {
                return StateType.Dead;
            }
        }
    }

    private class AttackPrimary : HRDBaseState<HRDBossBrain>
    {
        /// <summary>
        /// Set by each constructor: a subclass runs this constructor and then overwrites the field,
        /// so one class serves all three attacks. The field picks the instruction array, the
        /// reported State and the AttackType byte.
        /// </summary>
        protected StateType attackstate = StateType.AttackPrimary;
        public AttackPrimary(HRDBossBrain machine) : base(machine)
        {
            attackstate = StateType.AttackPrimary;
        }

        public override StateType State
        {
            get
            {
                return attackstate;
            }
        }

        public override bool OnStateEnter(iHRDState prevState, object[] args)
        {

            var net = Singleton<HRDNetManager>.Instance;

            // Starts empty, so an attackstate outside the three cases runs no instructions and
            // adds nothing to the countdown.
            HRDAttackStructure[] attackToDo = new HRDAttackStructure[0];

            switch (attackstate)
            {
                case StateType.AttackPrimary:
                    attackToDo = Machine.PrimaryAttack;
                    break;
                case StateType.AttackSecondary:
                    attackToDo = Machine.SecondaryAttack;
                    break;
                case StateType.AttackTertiary:
                    attackToDo = Machine.TertiaryAttack;
                    break;
            }

            if (!Machine.IsGhost)
            {

                // The countdown is 3 seconds plus the computed duration of every instruction. For
                // example, instructions of 2 and 1.5 seconds keep the boss in this state for 6.5
                // seconds.
                Machine.nextattack = 3f;

                foreach (HRDAttackStructure att in attackToDo)
                {
                    Machine.nextattack += att.Instruction.ComputeRealDuration();
                }

                var targets = args as Transform[];

                // Targets are sent over the network as IDs, so each target must carry
                // HRDEntityData.
                var targetIDs = Array.ConvertAll<Transform, ulong>(targets, x =>
                {
                    HRDEntityData e = x.GetComponent<HRDEntityData>();
                    return e.ID;
                });

                RememberTargetSyncData rs = new RememberTargetSyncData();
                rs.ID = Machine.bossData.ID;
                rs.OwnerID = net.Handler.ControlID;
                rs.RememberTag = ObjectiveTag.InProximity.ToString();
                rs.TargetIDs = targetIDs;
                rs.AttackContext = 0;
                // AttackType carries this state's number as a byte, next to the remembered target
                // IDs.
                rs.AttackType = (byte)attackstate;
                rs.Context = (byte)(SyncContext.ClientSync | SyncContext.ServerSim);
                net.SendCompactMessage(rs);

                Machine.StopTravel(false);
            }
            else
            {
                Transform[] targets = null;
                // The ghost first tries targets remembered as Transforms, then falls back to
                // remembered IDs and resolves each one through the net manager. An ID with no sync
                // object leaves a null entry in the array.
                bool success = Machine.Recall<Transform[]>(ObjectiveTag.InProximity.ToString(), ref targets);

                if (!success)
                {
                    ulong[] tids = null;
                    success = Machine.Recall<ulong[]>(ObjectiveTag.InProximity.ToString(), ref tids);
                    if (success)
                    {
                        int count = tids.Length;
                        targets = new Transform[count];

                        for (int i = 0; i < count; i++)
                        {
                            GameObject g = net.GetSyncObject(tids[i]);
                            if (g != null)
                            {
                                targets[i] = g.transform;
                            }
                        }
                    }
                }


                if (targets != null)
                {
                    // maxTargets is assigned before the sequence coroutine is started, because
                    // everything up to the first yield inside ExecuteInstructions runs during
                    // StartCoroutine itself.
                    Machine.maxTargets = targets.Length;
                    Machine.StartCoroutine(Machine.ExecuteInstructions(attackToDo, targets));
                }
                else
                {
                    // With no targets the sequence is not started, and nothing further happens
                    // here on the ghost side.
                    Machine.maxTargets = 0;
                }
            }

            return true;
        }

        public override void OnStateExit()
        {
            // Goes through the clamping setter, so the next sequence begins from a reset cursor.
            Machine.targetIndex = 0;
        }

        public override void OnStateUpdate()
        {
            if (!Machine.IsGhost)
            {
                // When the countdown runs out, the machine goes straight to Navigate through
                // ChangeState rather than RequestChangeState.
                Machine.nextattack -= Time.deltaTime;
                if (Machine.nextattack <= 0f)
                {
                    Machine.ChangeState(StateType.Navigate);
                }
            }
        }
    }

    /// <summary>
    /// Behaves exactly like AttackPrimary, except that attackstate selects SecondaryAttack.
    /// </summary>
    private class AttackSecondary : AttackPrimary
    {
        public AttackSecondary(HRDBossBrain machine) : base(machine)
        {
            attackstate = StateType.AttackSecondary;
        }
    }

    /// <summary>
    /// Behaves exactly like AttackPrimary, except that attackstate selects TertiaryAttack.
    /// </summary>
    private class AttackTertiary : AttackPrimary
    {
        public AttackTertiary(HRDBossBrain machine) : base(machine)
        {
            attackstate = StateType.AttackTertiary;
        }
    }

}
