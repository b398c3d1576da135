/*
 * Drives a kamikaze NPC through Navigate, Engaged and Dead states. Any request to navigate, attack
 * or engage records args[0] as the target and enters Engaged. Engaged chases the target, speeds up
 * inside MaintainDist, and switches to Dead once within DistanceToTargetToDetonate. Dead stops
 * movement, reports the kill for wave NPCs, sends a kill message and destroys the object two
 * seconds later. Update also forces Dead when health reaches zero.
 */
using UnityEngine;

public class HRDSuicideMinionBrain : HRDEntityBrain
{
    public Transform _target;
    public float MaintainDist;
    public float BlastRadius;
    public float DistanceToTargetToDetonate = 0.5f;
    public float RammingSpeedFactor = 3.0f;
    private float rammingSpeed;
    private float originalSpeed;

    private HRDEntityData data;

    public override bool RequestChangeState(StateType state, params object[] args)
    {
        switch (state)
        {
            case StateType.Navigate:
            case StateType.AttackPrimary:
            case StateType.Engaged:
                {
                    // args must hold at least one element, and the first must be a Transform for
                    // Engaged to read its position.
                    _target = args[0] as Transform;
                    return ChangeState(StateType.Engaged);
                }
            default:
                {
                    // Other states are forwarded with their arguments and reported as accepted,
                    // whatever ChangeState returns.
                    ChangeState(state, args);
                    return true;
                }
        }
    }

    private void OnDestroy()
    {
        // The unregister is skipped when no net manager instance exists.
        if (Singleton<HRDNetManager>.Instance != null)
        {
            Singleton<HRDNetManager>.Instance.UnregisterObject(data.ID);
        }
    }

    public override bool IsAlive()
    {
        // A drone that has rammed its target is Dead with its health left, and stays so.
        return data.Health > 0 && CurrentState != StateType.Dead;
    }

    // Use this for initialization
    void Start()
    {
        InitializeBrain();
        RegisterState(new Navigate(this));
        RegisterState(new Engaged(this));
        RegisterState(new Dead(this));
        originalSpeed = agent.speed;
        // With RammingSpeedFactor 3 and an agent speed of 2, the ramming speed is 6.
        rammingSpeed = RammingSpeedFactor * originalSpeed;
        ChangeState(StateType.Navigate);
        data = this.GetComponent<HRDEntityData>();
    }

    // Update is called once per frame
    void Update()
    {
        UpdateMachine();
        // Zero or negative health requests Dead through the default branch, only once, because the
        // check skips a brain already in Dead.
        if (CurrentState != StateType.Dead && data.Health <= 0)
        {
            RequestChangeState(StateType.Dead);
        }
    }

    public override HRDEntityData GetEntityData()
    {
        return data;
    }

    private class Navigate : HRDBaseState<HRDSuicideMinionBrain>
    {

        public override StateType State
        {
            get
            {
                return StateType.Navigate;
            }
        }

        public Navigate(HRDSuicideMinionBrain machine) : base(machine)
        {
        }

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

    private class Engaged : HRDBaseState<HRDSuicideMinionBrain>
    {

        public override StateType State
        {
            get
            {
                return StateType.Engaged;
            }
        }

        public Engaged(HRDSuicideMinionBrain machine) : base(machine)
        {
        }

        public override bool OnStateEnter(iHRDState prevState, object[] args)
        {
            return true;
        }

        public override void OnStateExit()
        {

        }

        public override void OnStateUpdate()
        {
            var pos = Machine._target.position;
            var myPos = Machine.transform.position;
            var dist = Vector3.Distance(pos, myPos);

            // Reaching the target counts as detonation: Dead is entered directly, and no damage is
            // applied to the target here.
            if (Machine.DistanceToTargetToDetonate > dist)
            {
                Machine.ChangeState(StateType.Dead);
            }
            else
            {
                // With MaintainDist 4, a distance of 3 uses ramming speed, and a distance of 5
                // restores the original speed.
                if (Machine.MaintainDist > dist)
                {
                    Machine.agent.speed = Machine.rammingSpeed;
                }
                else
                {
                    Machine.agent.speed = Machine.originalSpeed;
                }
                // The destination is refreshed every frame so the agent follows a moving target.
                Machine.SetDestination(pos);
            }
        }
    }

    private class Dead : HRDBaseState<HRDSuicideMinionBrain>
    {

        public override StateType State
        {
            get
            {
                return StateType.Dead;
            }
        }

        /// <summary>
        /// The flag belongs to the state instance, so re-entering Dead does not report the kill
        /// twice; the kill message and delayed Destroy are still issued on each entry.
        /// </summary>
        private bool broadcasteddead;

        public Dead(HRDSuicideMinionBrain machine) : base(machine)
        {
        }

        public override bool OnStateEnter(iHRDState prevState, object[] args)
        {
            Machine.StopTravel(false);
            var ID = Machine.data.ID;

            // Only NPCs counted in a wave raise OneNPCKilled.
            if (broadcasteddead == false && Machine.data.IncludedInWave == true)
            {
                Core.BroadcastEvent("OneNPCKilled", this);
                broadcasteddead = true;
            }
            var killSyncData = new KillSyncData();
            killSyncData.ID = ID;
            killSyncData.Context = (byte)(SyncContext.ClientSync | SyncContext.ServerSim);
            Singleton<HRDNetManager>.Instance.SendCompactMessage(killSyncData);
            // The object stays in the scene for two more seconds before it is destroyed.
            GameObject.Destroy(Machine.gameObject, 2);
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
