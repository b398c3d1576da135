/*
 * Moves a missile in one of three modes (accelerating, constant speed, or homing started from
 * outside through StartHoming). On touching a collider in TargetLayers it applies damage and
 * destroys itself. Damage to the locally controlled entity is subtracted directly, while damage to
 * any other entity is sent as a DamageSyncData message.
 */
using UnityEngine;
using System.Collections;

public class HRDMissileController : MonoBehaviour
{
    [EnumFlag]
    public HRDGameLayer TargetLayers = HRDGameLayer.Player | HRDGameLayer.GoodNPC;

    public float delay = 0;
    public float accelerationFactor;
    public float maxSpeedSqr;
    public short damage;
    public float destroyAfterSeconds;
    public bool isHoming = false;

    public bool constantSpeed = false;
    public float constantSpeedAmount = 1;

    private float totalAccel = 1;

    private const SyncContext Context = SyncContext.ClientSim | SyncContext.ServerSim;

    /// <summary>
    /// Homing missiles skip both the timed destroy and self-driven movement until StartHoming is
    /// called; constant-speed missiles get no timed destroy, so here only a hit removes them.
    /// </summary>
    private void Start()
    {
        if (isHoming)
        {
            return;
        }
        if (!constantSpeed)
        {
            Destroy(gameObject, destroyAfterSeconds);
        }
        Move();
    }
    
    private void Move()
    {
        //Check if missile movement is constant
        if (!constantSpeed)
        {
            StartCoroutine(Accelerate());
        }
        else
        {
            StartCoroutine(MoveConstantSpeed(constantSpeedAmount));
        }
    }

    // Fixed constant speed movement
    private IEnumerator MoveConstantSpeed(float speed)
    {
        Vector3 movement = Vector3.zero;
        while (true)
        {
            movement = transform.forward *                      //Get current forward direction
                       (Time.deltaTime * speed);                //Factor in speed and trying to achieve smooth movement

            transform.Translate(movement, Space.World);          //Makes this object translate, so it travels in world in the direction of calculated smooth movement
            yield return null;
        }
    }

    /// <summary>
    /// Starts at 1 unit per second after delay and multiplies speed by 1 + accelerationFactor/100
    /// each frame, e.g. 5 gives ×1.05. Growth stops once the squared per-frame step reaches
    /// maxSpeedSqr, so the cap measures distance per frame, not per second.
    /// </summary>
    private IEnumerator Accelerate()
    {
       yield return new WaitForSeconds(delay);
        Vector3 movement = Vector3.zero;
        while (true)
        {
            movement = transform.forward *          //Get current forward direction
                       (Time.deltaTime * totalAccel); //Factor in constant acceleration and trying to achieve smooth movement

            transform.Translate(movement, Space.World);

            if (movement.sqrMagnitude < maxSpeedSqr)
            {
                totalAccel *= (1 + accelerationFactor / 100);
            }
            yield return null;
        }
    }


    #region Multiplayer Missiles Movements

    public void StartHoming(Transform target, HRDMissileController missile, float missileSpeed, float missileTurnRate)
    {
        StartCoroutine(FollowTarget(target, missile, missileSpeed, missileTurnRate));
    }

    /// <summary>
    /// The missile argument is what moves, not necessarily this object: each frame it turns toward
    /// the target by at most missileTurnRate degrees per second, then advances along its own
    /// forward axis. The loop only ends when the coroutine stops, such as when this object is
    /// destroyed.
    /// </summary>
    private IEnumerator FollowTarget(Transform target, HRDMissileController missile, float missileSpeed, float missileTurnRate)
    {
        Quaternion targetLookDirection = Quaternion.identity;
        Vector3 direction = Vector3.zero;
        while (true)
        { 
            direction = target.position - missile.transform.position;
            targetLookDirection = Quaternion.LookRotation(direction);

            missile.transform.rotation = Quaternion.RotateTowards(missile.transform.rotation, targetLookDirection, missileTurnRate * Time.deltaTime);
            
            //Move the missile forward by speed
            missile.transform.Translate(Vector3.forward * missileSpeed * Time.deltaTime, Space.Self);

            yield return null;
        }
    }
    
    #endregion

    private void OnTriggerEnter(Collider other)
    {
        if (HRDGameUtils.IsInGameLayer(other.gameObject.layer, TargetLayers))
        {
            DealDamage(other.gameObject);
        }
    }

    /// <summary>
    /// Entities without HRDEntityData are ignored and the missile survives. The ID check against
    /// the local handler's ControlID decides between a direct health change and a network damage
    /// message; the missile is destroyed after either.
    /// </summary>
    private void DealDamage(GameObject target)
    {
        HRDEntityData entdata = target.GetComponent<HRDEntityData>();
        if (entdata == null)
        {
            return;
        }
        if (entdata.ID == Singleton<HRDNetManager>.Instance.Handler.ControlID)
        {
            entdata.Health -= damage;
        }
        else
        {
            DamageSyncData data = new DamageSyncData()
            {
                ID = entdata.ID,
                Damage = damage,
                DamageContext = (int)DamageType.Missile                
            };
            data.Context = (byte)Context;
            Singleton<HRDNetManager>.Instance.SendCompactMessage(data);
        }
        Destroy(gameObject);
    }
}
