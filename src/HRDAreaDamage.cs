/*
 * Deals radius damage when the object is destroyed: each entity on the target layers within Radius
 * takes damage that falls linearly from MaximumDamage at the center to zero at the edge. The
 * locally controlled entity has its Health lowered directly, while every other entity gets a
 * damage message sent through the network manager.
 */
using UnityEngine;

public class HRDAreaDamage : MonoBehaviour, iHRDWeapon
{
  public float Radius = 1.0f;
  public int MaximumDamage = 20; // Max damage dealt at the center.
  [EnumFlag]
  public HRDGameLayer TargetLayers = HRDGameLayer.EnemyNPC;

  public float AttackRange
  {
    get { return Radius; }
  }

  public HRDWeaponType WeaponType
  {
    get { return HRDWeaponType.ExplosiveDevice; }
  }

  public void LevelReset()
  {
    
  }

  public void LevelUp()
  {
   
  }

  public void StartAttack()
  { 
    if (Singleton<HRDNetManager>.Instance == null)
        return;

    Vector3 globalPos = transform.position;
    int targetLayer = HRDGameUtils.GetCombinedLayer(TargetLayers);

    HRDEntityData[] finalHit = HRDGameUtils.SphereCast<HRDEntityData>(globalPos, Radius, targetLayer, false);
    HRDEntityData attackerData = GetComponent<HRDEntityData>();
    ulong attacker = 0;

    if(attackerData != null)
      attacker = attackerData.ID;

    ulong playerEntityID = Singleton<HRDNetManager>.Instance.Handler.ControlID;

    float normalizedRange;
    foreach (HRDEntityData entity in finalHit)
    {
      Vector3 dist = entity.transform.position - globalPos;
      float magnitute = dist.magnitude;
      // Example: Radius 1, MaximumDamage 20 and an entity 0.25 away give 0.75, so 15 damage; at or
      // beyond Radius the value is zero or less and the entity is skipped.
      normalizedRange = 1.0f - (magnitute / Radius);

      if (normalizedRange <= 0)
        continue;

      //Detect player in the vicinity
      if (entity.ID == playerEntityID)
      {
        short finalDamage = (short)(MaximumDamage * normalizedRange);
        // Health is clamped so it never goes below zero.
        entity.Health = (short)Mathf.Max(0, entity.Health - finalDamage);
      }
      else // Everything else
      {
        DamageSyncData hurt = new DamageSyncData()
        {
          ID = entity.ID,
          Attacker = attacker,
          OwnerID = 0,
          Damage = (short)(MaximumDamage * normalizedRange),
          DamageContext = (int)DamageType.AreaDamage
        };
        hurt.Context = (byte)(SyncContext.ServerSim| SyncContext.ClientSim);
        Singleton<HRDNetManager>.Instance.SendCompactMessage(hurt);
      }

    }
  }

  /// <summary>
  /// Destroying the object is what triggers the blast.
  /// </summary>
  void OnDestroy()
  {
    StartAttack();
  }

  public void StopAttack()
  {
    
  }

  // Use this for initialization
  void Start()
  {
    
  }

  void OnDrawGizmos()
  {
    Gizmos.DrawWireSphere(this.transform.position, Radius);
  }

  // Update is called once per frame
  void Update()
  {
    
  }
}
