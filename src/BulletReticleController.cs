/*
 * Drives a ground reticle that first warns and then damages any player or friendly NPC inside its
 * sphere. PrepareAttack sizes the reticle and plays it. StartHoming snaps the reticle under a
 * target, starts damage after the delay, steers toward the target, and stops when the time runs
 * out. While isAttacking is set, Update applies damage at most once per timeBetweenEachHit, using
 * a five-slot buffer that the overlap test fills and each damage pass clears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BulletReticleController : MonoBehaviour
{
    public float hitRadius; // hit radius of the attack itself
    public bool isAttacking;
    /// <summary>
    /// At most five colliders are recorded per check; OverlapSphereNonAlloc drops any further
    /// overlaps.
    /// </summary>
    private Collider[] hits = new Collider[5];
    private const SyncContext Context = SyncContext.ClientSync | SyncContext.ServerSim;

    public short damageToPlayerPerHit;
    public float timeBetweenEachHit;
    private float timeOfLastDamageDealt;

    private LayerMask mask;

    public ParticleSystem warningReticle;
    public ParticleSystem hitSparksMainEmitter;


    void Awake()
    {
        HRDGameLayer layer = HRDGameLayer.Player | HRDGameLayer.GoodNPC;
        // Only the Player and GoodNPC layers are tested for hits.
        mask = (LayerMask)HRDGameUtils.GetCombinedLayer(layer);
    }

    void Update()
    {
        // The timer moves only when something was hit, so a target that enters after a quiet spell
        // is damaged on the very next frame; with timeBetweenEachHit 0.5, hits land no closer than
        // half a second apart.
        if (isAttacking && Time.time - timeOfLastDamageDealt >= timeBetweenEachHit)
        {
            if (DetectHit(mask) > 0)
            {
                DealDamage();
                timeOfLastDamageDealt = Time.time;
            }
        }
    }

    public void PrepareAttack(float radius)
    {
        hitRadius = radius;
        ShowReticle();
    }

    private void ShowReticle()
    {
        ParticleSystem.MainModule main = warningReticle.main;

        // Particle start size is a diameter, so a radius of 1.5 gives a size of 3.
        main.startSize = hitRadius * 2;
        warningReticle.Play();
    }

    public void StartAttack()
    {
        isAttacking = true;

        // fx
        var hitSparksShape = hitSparksMainEmitter.shape;
        hitSparksShape.radius = hitRadius;
        hitSparksMainEmitter.Play();
    }

    public void StopAttack()
    {
        isAttacking = false;

        hitSparksMainEmitter.Stop();
        warningReticle.Stop();
    }

    public void StartHoming(Transform target, float speed, float duration, float delayBeforeDealingDamage)
    {
        StartCoroutine(FollowTarget(target, speed, duration, delayBeforeDealingDamage));
    }

    private IEnumerator FollowTarget(Transform target, float speed, float duration, float delayBeforeDealingDamage)
    {
        // place the lil soldier
        transform.position = target.position + (Vector3.up * 0.1f);

        // motion
        Invoke("StartAttack", delayBeforeDealingDamage);    // waits for reticle expand duration before attacking.

        // Waits the same delay that the Invoke uses, so movement begins when damage does.
        yield return new WaitForSeconds(delayBeforeDealingDamage);
        float startTime = Time.time;
        Vector3 direction = Vector3.zero;
        float lastUpdateTime = Time.time;
        float updateDelay = 0.5f;
        while (Time.time - startTime < duration)
        {
            // Direction starts at zero and is re-aimed only every 0.5 s, so the reticle stays put
            // for the first half second. After that it moves in straight legs toward wherever the
            // target was at each re-aim.
            if (Time.time - lastUpdateTime >= updateDelay)
            {
                direction = (target.transform.position - transform.position).normalized;
                lastUpdateTime = Time.time;
            }
            // This is a world-space step of speed units per second; a speed of 4 at 60 fps moves
            // about 0.067 units per frame.
            transform.Translate(direction * speed * Time.deltaTime, Space.World);

            yield return null;
        }

        StopAttack();
    }

    private int DetectHit(LayerMask layerMask)
    {
        int numberOfHits = Physics.OverlapSphereNonAlloc(transform.position, hitRadius, hits, layerMask);
        return numberOfHits;
    }

    private void DealDamage()
    {
        Collider currentHit;
        HRDEntityData targetEntity;
        for (int i = 0; i < hits.Length; i++)
        {
            currentHit = hits[i];
            if (currentHit == null)
            {
                continue;
            }
            targetEntity = currentHit.GetComponent<HRDEntityData>();
            if (targetEntity == null)
            {
                continue;
            }
            // A player is damaged only when it is the locally controlled one, and other players'
            // entities are skipped. Non-player entities are damaged through a network message
            // instead.
            if (HRDGameUtils.IsInGameLayer(targetEntity.gameObject.layer, HRDGameLayer.Player))
            {
                if (targetEntity.ID == Singleton<HRDNetManager>.Instance.Handler.ControlID)
                {
                    targetEntity.Health -= damageToPlayerPerHit;
                }
            }
            else
            {
                DamageSyncData data = new DamageSyncData
                {
                    ID = targetEntity.ID,
                    Damage = damageToPlayerPerHit,
                    DamageContext = (int)DamageType.OneTimeDealtByNPC
                };
                data.Context = (byte)(SyncContext.ClientSim | SyncContext.ServerSim);
                Singleton<HRDNetManager>.Instance.SendCompactMessage(data);
            }
        }
        // Clearing stops this pass's entries from being damaged again when a later overlap fills
        // fewer slots.
        Array.Clear(hits, 0, hits.Length);
    }

    private void OnDrawGizmos()
    {
        if (isAttacking)
        {
            Gizmos.color = Color.red;
        }
        else
        {
            Gizmos.color = Color.white;
        }

        // The sphere is red while attacking and white otherwise.
        Gizmos.DrawWireSphere(transform.position, hitRadius);
    }
}
