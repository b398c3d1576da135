/*
 * Controls one laser emitter: an optional warning sprite, a line and particle beam, and periodic
 * damage. PrepareAttack sets the radius and can lay the warning sprite along the beam. StartAttack
 * hides the warning and raises isAttacking, and StopAttack lowers it. Each Update applies damage
 * at most once per timeBetweenEachHit, then draws or hides the beam to match isAttacking.
 * ReturnParent reattaches the emitter to the parent captured in Awake.
 */
using System.Linq;
using UnityEngine;

public class LaserEmitterController : MonoBehaviour
{
    private Transform emitterHolder;

    public float laserRadius; // hit radius of the attack itself
    private float laserLength = 200f; // length of the overall attack itself, not the firing. Need to cap the effect somewhere.

    public bool isAttacking;

    /// <summary>
    /// DetectHit fills this array and sorts it nearest first by distance to each collider's
    /// transform.
    /// </summary>
    private Collider[] hits; // list of all things hit by a laser
    /// <summary>
    /// Caps how many of the nearest colliders DealDamage handles per damage tick.
    /// </summary>
    public int raycastsPerHitCheck = 5;    

    private const SyncContext Context = SyncContext.ClientSync | SyncContext.ServerSim;

    public short damageToPlayerPerHit;
    public float timeBetweenEachHit;
    private float timeOfLastDamageDealt;

    // Spoofed warning effects p much
    public SpriteRenderer attackWarning;        // ye olde visual cue of incoming laser
    private LineRenderer laserLine;   // ye olde visual tracer of imminent threat
    public ParticleSystem mainLaserFX;    // shimmering actual laser effect
    public ParticleSystem circleFX;       // fun splashing fx around the collision point

    private LayerMask mask;

    void Awake()
    {
        HRDGameLayer layer = HRDGameLayer.Player | HRDGameLayer.GoodNPC;
        mask = (LayerMask)HRDGameUtils.GetCombinedLayer(layer);
        // The parent is captured once, so ReturnParent restores the Awake-time parent even after
        // the emitter has been moved elsewhere.
        emitterHolder = this.transform.parent;
        laserLine = GetComponent<LineRenderer>();
    }

    void Update()
    {
        if (isAttacking && Time.time - timeOfLastDamageDealt >= timeBetweenEachHit)
        {
            // The timer moves only on a tick that found something; with 0.25 s between hits, a
            // target is damaged at most four times per second.
            if (DetectHit(mask) > 0)
            {
                DealDamage();
                timeOfLastDamageDealt = Time.time;
            }
        }

        // Runs every frame, attacking or not, so a stop shows visually on the next Update.
        DisplayLaser();
    }

    public void PrepareAttack(float radius, bool showWarning)
    {
        laserRadius = radius;
        if (showWarning)
        {
            ShowAttackWarning();
        }
    }

    // Prepares the attack warning reticle for a sweep attack.
    public void PrepareForSweepAttack(float radius, SpinDirection direction)
    {
        laserRadius = radius;
        ShowSweepAttackWarning(direction);
    }

    private void ShowAttackWarning()
    {
        RaycastHit hitInfo;
        float newSize = 0;
        attackWarning.gameObject.SetActive(true);

        // This ray has no range limit or layer mask: the first collider of any layer fixes the
        // warning length. With nothing hit, the length falls back to laserLength (200).
        if (Physics.Raycast(transform.position, transform.forward, out hitInfo))
        {
            newSize = hitInfo.distance;
        }
        else
        {
            newSize = laserLength;
        }
        attackWarning.gameObject.transform.position = transform.position;
        // Moving to the emitter and then half the length forward centers the sprite on the beam. A
        // hit at 10 with radius 0.5 gives a 1 by 10 sprite centered 5 units ahead.
        attackWarning.transform.Translate(transform.forward * (newSize / 2), Space.World);
        Vector2 newSpriteSize = new Vector2(laserRadius * 2, newSize);
        attackWarning.size = newSpriteSize;
    }

    private void ShowSweepAttackWarning(SpinDirection direction)
    {
        return;
    }

    public void StartAttack()
    {
        isAttacking = true;

        // The warning is hidden when firing starts; StopAttack does not touch it.
        attackWarning.gameObject.SetActive(false);
    }

    public void StopAttack()
    {
        isAttacking = false;
    }

    private void DisplayLaser()
    {
		laserLine.enabled = isAttacking;

        if (!isAttacking)
        {
			if (!mainLaserFX.isStopped)
			{
				// Stop(true) also stops child particle systems.
				mainLaserFX.Stop (true);
			}
            return;
        }

        if (!mainLaserFX.isPlaying)
        {
            mainLaserFX.Play();
        }

        this.laserLine.startWidth = this.laserLine.endWidth = (laserRadius * 2);        // Deals with line width to keep it in sync with laser radius
        var circle = circleFX.main;
        

        laserLine.SetPosition(0, transform.position);
        RaycastHit hitInfo;
        // This ray stops at the first collider of any layer, unlike the damage capsule, so the
        // drawn beam can end before the damaged area does.
        if (Physics.Raycast(transform.position, transform.forward, out hitInfo, laserLength))
        {
            laserLine.SetPosition(1, hitInfo.point);
            // set the spawn distribution over lifetime of the circle fx to max particles at the point hit by the laser
            circle.startLifetime = hitInfo.distance /5f;
        }
        else
        {
            laserLine.SetPosition(1, transform.position + transform.forward * laserLength);
            // Lifetime is the beam length over five: a hit at 10 gives 2 s, and no hit gives 40 s.
            circle.startLifetime = laserLength / 5f;
        }
    }

    private int DetectHit(LayerMask layerMask)
    {
        // The capsule always spans the full 200 units, regardless of obstacles, and OverlapCapsule
        // returns a new array on each call.
        Collider[] hitList = Physics.OverlapCapsule(transform.position, transform.position + transform.forward * laserLength, laserRadius, layerMask);
        // Squared distance gives the same order as distance without taking a square root.
        var orderedByDist = from x in hitList
                            orderby (x.transform.position - transform.position).sqrMagnitude
                            select x;
        hits = orderedByDist.ToArray();
        return hits.Length;
    }

    private void DealDamage()
    {
        RaycastHit hitInfo;
        Collider currentHitCollider;
        int hitsLength = hits.Length;
        // Only the first raycastsPerHitCheck colliders, nearest first, are handled; with the
        // default 5 and 8 overlaps, the 3 farthest take no damage this tick.
        for (int i = 0; i < raycastsPerHitCheck && i < hitsLength; i++)
        {
            currentHitCollider = hits[i];
            if (currentHitCollider == null)
            {
                continue;
            }
            // The ray aims at the collider's transform position. Damage applies whenever it hits
            // anything within laserLength; the collider it hits is not compared with the target.
            if (Physics.Raycast(transform.position, (hits[i].transform.position - transform.position), out hitInfo, laserLength))
            {
                if (HRDGameUtils.IsInGameLayer(currentHitCollider.gameObject.layer, HRDGameLayer.Player | HRDGameLayer.GoodNPC)) {
                    HRDEntityData targetEntity = currentHitCollider.gameObject.GetComponent<HRDEntityData>();
                    if (targetEntity == null)
                    {
                        continue;
                    }

                    // Only the locally controlled entity loses health directly; every other
                    // matched entity, player or NPC, is damaged through a network message.
                    if (targetEntity.ID == Singleton<HRDNetManager>.Instance.Handler.ControlID)
                    {
                        targetEntity.Health -= damageToPlayerPerHit;
                    }
                    else
                    {
                        //Now punish the player.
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
            }
        }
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

        // Draws the radius at the emitter only: red while attacking, white otherwise.
        Gizmos.DrawWireSphere(transform.position, laserRadius);
    }
    
    // Re-attaches emitter back to the parent for next pool-ful usage
    public void ReturnParent()
    {
        this.gameObject.transform.parent = this.emitterHolder;
    }
}
