/*
 * Runs an air-strike marker: a warning reticle sized to the hit radius, a missile dropped from
 * above that lands after the delay, and a single damage check at landing. PrepareAndStartAttack
 * starts the reticle and the missile and schedules StartAttack after the delay; the next Update
 * overlaps a sphere against the Player and GoodNPC layers, damages what it found and ends the
 * attack. Damage to the locally controlled player is applied directly, while other entities are
 * damaged through a network message.
 */
using UnityEngine;
using System;

public class MissileReticleController : MonoBehaviour
{
    public float hitRadius;
    public bool isAttacking;
    /// <summary>
    /// Fixed buffer of five colliders; beyond five overlaps, the extra colliders are not reported.
    /// </summary>
    private Collider[] hits = new Collider[5];
    public short damageToPlayerPerHit;
    public GameObject missilePrefab;
    private LayerMask mask;
    private const SyncContext Context = SyncContext.ClientSim | SyncContext.ServerSim;


    public ParticleSystem warningReticle;
    public ParticleSystem explosionParticles;
    
    void Awake()
    {
        HRDGameLayer l = HRDGameLayer.Player | HRDGameLayer.GoodNPC;
        mask = HRDGameUtils.GetCombinedLayer(l);
    }

    void Update()
    {
        if (isAttacking)
        {
            // Once armed, the missile lands: whatever in the mask overlaps the sphere then takes
            // damage once, and the attack ends whether or not anything was hit.
            bool hitAnyOne = DetectHit(mask) > 0;
            if (hitAnyOne)
            {
                DealDamage();
            }
            StopAttack();
        }
    }

    public void PrepareAndStartAttack(float radius, float delay, HRDAttackStructure st)
    {
        hitRadius = radius;
        ShowReticle();
        SpawnAirToGroundMissile(delay , st);
        Invoke("StartAttack", delay);
    }

    void ShowReticle()
    {
        ParticleSystem.MainModule main = warningReticle.main;
        // Start size is a diameter, so it is twice the radius.
        main.startSize = hitRadius * 2;
        warningReticle.Play();
    }

    void StartAttack()
    {
        isAttacking = true;
        explosionParticles.Play();
    }


    void StopAttack()
    {
        isAttacking = false;
        explosionParticles.Stop();
        warningReticle.Stop();
    }

    int DetectHit(LayerMask layerMask)
    {
        return Physics.OverlapSphereNonAlloc(transform.position, hitRadius, hits, layerMask);
    }

    void DealDamage()
    {
        foreach (var x in hits)
        {
            if(x == null)
                continue;

            HRDEntityData ed = x.GetComponent<HRDEntityData>();
            if (ed == null)
                continue;

            // Players other than the one this client controls are skipped here, so a player takes
            // this damage only on the client controlling it.
            if (HRDGameUtils.IsInGameLayer(
                ed.gameObject.layer,
                HRDGameLayer.Player))
            {
                // is player
                if (ed.ID == Singleton<HRDNetManager>.Instance.Handler.ControlID)
                {
                    //locally deal dmg to our player
                    ed.Health -= damageToPlayerPerHit;
                }
            }
            else
            {
                DamageSyncData d = new DamageSyncData();
                d.ID = ed.ID;
                d.Damage = damageToPlayerPerHit;
                d.DamageContext = (int)DamageType.Environment;
                d.Context = (byte)Context;
                Singleton<HRDNetManager>.Instance.SendCompactMessage(d);
            }
        }

        // Clearing the buffer stops colliders from this strike from being damaged again by a later
        // strike that finds fewer hits.
        Array.Clear(hits, 0, hits.Length);
    }

    void OnDrawGizmos()
    {
        if (isAttacking)
            Gizmos.color = Color.red;
        else
            Gizmos.color = Color.white;

        Gizmos.DrawWireSphere(transform.position, hitRadius);
    }

   

    void SpawnAirToGroundMissile(float delay, HRDAttackStructure st)
    {
        float heightOfMissile = 50.0f;
        // Speed covers the 50-unit drop in exactly the delay: a 2-second delay gives 25 units per
        // second, and the missile is destroyed as it arrives.
        float speed = heightOfMissile / delay;
        GameObject missileRef = Instantiate(
            st.Prefab,
            transform.position + Vector3.up * heightOfMissile,
            Quaternion.identity
        );
        var mCont = missileRef.GetComponent<HRDMissileController>();
        mCont.transform.LookAt(transform.position);
        mCont.constantSpeed = true;
        mCont.constantSpeedAmount = speed;

        Destroy(mCont.gameObject, delay);
    }
}
