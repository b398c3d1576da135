using UnityEngine;

/// <summary>
/// Mine that, on touching a target layer, damages the local player if in Range; StartAttack
/// schedules self-destruct while it has not fired.
/// </summary>
public class HRDExplodeOnImpact : MonoBehaviour, iHRDWeapon
{
  bool attack = false;

  public float Range = 5.0f;
  public float Damage = 10.0f;
  public int SelfDestructTime = 5; //To prevent unexploded mines from interfering with the map.

  [EnumFlag]
  public HRDGameLayer TargetLayers = HRDGameLayer.Player | HRDGameLayer.GoodNPC;

  private const SyncContext Context = (SyncContext.ServerSim | SyncContext.ClientSim);

	// Use this for initialization
	void Start () {
		
	}
	

  public HRDWeaponType WeaponType
  {
    get { return HRDWeaponType.ExplosiveDevice; }
  }

	// Update is called once per frame
	void Update () {
		
	}

  public void StartAttack() {
    if (!attack)
      Destroy(this.gameObject, SelfDestructTime);
  }

  public void StopAttack() {}


  public float AttackRange
  {
    get { return Range; }
  }

  public void LevelUp()
  {
    
  }

  public void LevelReset()
  {
    
  }

  void OnCollisionEnter(Collision col)
  {
    if (HRDGameUtils.IsInGameLayer(col.gameObject.layer, TargetLayers))
    {
      attack = true;
      Vector3 globalPos = this.transform.position;
      int targetLayer = HRDGameUtils.GetCombinedLayer(TargetLayers);

      // Only the local player's own entity is damaged here; the loop stops after finding it.
      HRDSyncData[] finalHit = HRDGameUtils.SphereCast<HRDSyncData>(globalPos, Range, targetLayer, false);
      int length = finalHit.Length;
      if (length > 0)
      {
        for (int i = 0; i < length; i++)
        {
          HRDEntityData entity = finalHit[i] as HRDEntityData;

          if (entity != null && entity.ID == Singleton<HRDNetManager>.Instance.Handler.ControlID)
          {
            float dist = Vector3.Distance(globalPos, entity.transform.position);

            // Damage falls with distance: at Range 5 and Damage 10 a hit at 2 units deals 6.
            short currentDamage = (short)((Damage / Range) * Mathf.Max(0f, Range - dist));
            short newHealth = (short)(entity.Health - currentDamage);
            entity.Health = (short)Mathf.Max(0, newHealth);
            break;
          }
        }
      }
    }
  }
}
