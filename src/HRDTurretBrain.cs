/*
 * Runs a stationary turret through Idle, Engaged, AttackPrimary and Dead states. An attack request
 * stores args[0] as the target and enters Engaged. Engaged turns the turret on the horizontal
 * plane and switches to AttackPrimary once the target is within weaponAttackRange or the turret
 * fully faces it. AttackPrimary keeps tracking the target. Both states fall back to Idle when the
 * target's brain reports it dead or any exception is thrown. Update enters Dead at zero health,
 * and Revive restores full health and returns to Idle.
 */
using UnityEngine;

public class HRDTurretBrain : HRDEntityBrain
{
    Transform _target;
    HRDEntityData data;

    public float RotationSpeed = 5f;
    /// <summary>
    /// Distance in world units under which Engaged hands over to AttackPrimary.
    /// </summary>
    float weaponAttackRange = 6.5f;

    public override bool RequestChangeState(StateType state, params object[] args)
    {
        // Override if one of the attack states is requested
        switch (state)
        {
            case StateType.AttackPrimary:
            case StateType.AttackSecondary:
            case StateType.AttackTertiary:
                {
                    // Any attack request needs args[0]; a non-Transform leaves _target null, and
                    // Engaged then simply waits.
                    _target = args[0] as Transform;
                    return ChangeState(StateType.Engaged);
                }

            case StateType.Revive:
                {
                    // Health is refilled before the state changes; otherwise the Update health
                    // check would send the turret straight back to Dead.
                    data.Health = data.CurrentMaxHealth;
                    return ChangeState(StateType.Idle);
                }

            default:
                return ChangeState(state, args);
        }
    }

    public override HRDEntityData GetEntityData()
    {
        return data;
    }

    public override bool IsAlive()
    {
        // Only health decides liveness here; the current state is not consulted.
        return data.Health > 0;
    }

    // Use this for initialization
    void Start()
    {
        // Entity data is fetched before the machine starts, because the Revive branch and Update
        // read it.
        data = this.GetComponent<HRDEntityData>();
        InitializeBrain();
        RegisterState(new Attack(this));
        RegisterState(new Engage(this));
        RegisterState(new Idle(this));
        RegisterState(new Dead(this));
        ChangeState(StateType.Idle);
    }

    // Update is called once per frame
    void Update()
    {
        UpdateMachine();
        if (CurrentState != StateType.Dead && data.Health <= 0)
        {
            RequestChangeState(StateType.Dead);
        }
    }

    private void OnDrawGizmos()
    {
        // Draws the inherited SenseRadius, not weaponAttackRange.
        Gizmos.DrawWireSphere(transform.position, SenseRadius);
    }

    private class Attack : HRDBaseState<HRDTurretBrain>
    {

        public override StateType State
        {
            get
            {
                return StateType.AttackPrimary;
            }
        }

        Quaternion LookAtRotation;
        Vector3 lastKnownPosition = Vector3.zero;
        Transform target = null;
        HRDEntityBrain brain = null;

        public Attack(HRDTurretBrain machine) : base(machine)
        {
        }

        public override bool OnStateEnter(iHRDState prevState, object[] args)
        {
            target = Machine._target;
            // A target without an HRDEntityBrain leaves brain null, so the liveness check below is
            // skipped for it.
            brain = target.GetComponent<HRDEntityBrain>();
            return true;
        }

        public override void OnStateExit()
        {

        }

        public override void OnStateUpdate()
        {
            try
            {
                if (brain != null && !brain.IsAlive())
                {
                    Machine.ChangeState(StateType.Idle);
                    return;
                }
                lastKnownPosition = target.transform.position;

                Vector3 _direction = lastKnownPosition - Machine.transform.position;
                // Dropping the vertical component keeps the turret turning only about its up axis.
                _direction.y = 0;
                LookAtRotation = Quaternion.LookRotation(_direction, Vector3.up);

                if (Machine.transform.rotation != LookAtRotation)
                {
                    // RotateTowards takes degrees, so RotationSpeed 5 at 60 fps turns about 0.083
                    // degrees per frame.
                    Machine.transform.rotation = Quaternion.RotateTowards(Machine.transform.rotation, LookAtRotation, Machine.RotationSpeed * Time.deltaTime);
                }
            }
            catch (System.Exception)
            {
                // Any exception, for instance from reading a destroyed target's transform, drops
                // the turret to Idle.
                Machine.ChangeState(StateType.Idle);
            }
        }
    }

    private class Engage : HRDBaseState<HRDTurretBrain>
    {

        public override StateType State
        {
            get
            {
                return StateType.Engaged;
            }
        }

        Quaternion LookAtRotation;
        Vector3 lastKnownPosition = Vector3.zero;
        Transform target = null;
        HRDEntityBrain brain = null;

        public Engage(HRDTurretBrain machine) : base(machine)
        {
        }

        public override bool OnStateEnter(iHRDState prevState, object[] args)
        {
            target = Machine._target;
            brain = null;
            // Unity's bool conversion also treats a destroyed Transform as absent.
            if (target)
                brain = target.GetComponent<HRDEntityBrain>();
            return true;
        }

        public override void OnStateExit()
        {

        }

        public override void OnStateUpdate()
        {
            try
            {
                // With no target this state does nothing, and the turret stays Engaged.
                if (target)
                {
                    if (brain != null && !brain.IsAlive())
                    {
                        Machine.ChangeState(StateType.Idle);
                        return;
                    }
                    var dist = Vector3.Distance(target.position, Machine.transform.position);
                    // The facing goal is recomputed only when the target has moved;
                    // lastKnownPosition starts at the origin.
                    if (lastKnownPosition != target.transform.position)
                    {
                        lastKnownPosition = target.transform.position;

                        Vector3 _direction = lastKnownPosition - Machine.transform.position;
                        _direction.y = 0;
                        LookAtRotation = Quaternion.LookRotation(_direction, Vector3.up);
                    }

                    // In range the turret attacks at once, whatever its current facing.
                    if (dist < Machine.weaponAttackRange)
                    {
                        Machine.ChangeState(StateType.AttackPrimary);
                    }
                    else if (Machine.transform.rotation != LookAtRotation)
                    {
                        Machine.transform.rotation = Quaternion.RotateTowards(Machine.transform.rotation, LookAtRotation, Machine.RotationSpeed * Time.deltaTime);
                    }
                    else
                    {
                        // Out of range but facing the target also leads to AttackPrimary; Unity's
                        // Quaternion comparison is approximate. So range decides only whether
                        // turning comes first.
                        Machine.ChangeState(StateType.AttackPrimary);
                    }
                }
            }
            catch (System.Exception)
            {
                Machine.ChangeState(StateType.Idle);
            }
        }
    }

    private class Idle : HRDBaseState<HRDTurretBrain>
    {

        public override StateType State
        {
            get
            {
                return StateType.Idle;
            }
        }

        public Idle(HRDTurretBrain machine) : base(machine)
        {
        }

        public override bool OnStateEnter(iHRDState prevState, object[] args)
        {
            return true;
        }

        public override void OnStateExit()
        {

        }

        /// <summary>
        /// Idle does nothing; the turret stays here until another state is requested.
        /// </summary>
        public override void OnStateUpdate()
        {

        }
    }

    private class Dead : HRDBaseState<HRDTurretBrain>
    {

        public override StateType State
        {
            get
            {
                return StateType.Dead;
            }
        }

        public Dead(HRDTurretBrain machine) : base(machine)
        {
        }

        /// <summary>
        /// Dead only marks the state; nothing is destroyed, and a Revive request leads back to
        /// Idle.
        /// </summary>
        public override bool OnStateEnter(iHRDState prevState, object[] args)
        {
            return true;
        }

        public override void OnStateExit()
        {

        }

        public override void OnStateUpdate()
        {

        }
    }
}
