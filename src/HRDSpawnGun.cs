/*
 * Weapon that spawns networked entities in rounds instead of firing. Each round spawns
 * SpawnsPerRound copies of one ID picked at random from SpawnIDs, Interval seconds apart, at
 * Offset from the transform. RoundsInterval after a round's last spawn, the next round begins with
 * a fresh pick. StartAttack and StopAttack only set flags that Update reads, and a stop asked for
 * during a round waits for that round to end. Each spawned entity is marked as not included in a
 * wave.
 */
using UnityEngine;

public class HRDSpawnGun : MonoBehaviour, iHRDWeapon {

    public HRDSpawnID[] SpawnIDs;

    public float Interval = 0.5f;
    public int SpawnsPerRound = 5;
    public float RoundsInterval = 2f;

    public float Range = 10f;

    public Vector3 Offset;

    bool _attacking;
    float _nextspawn;
    float _nextround;
    int _tospawn;
    HRDSpawnID _bullet; 
    bool _stillattacking;
    bool _stopafterround;

    public float AttackRange {
        get {
            return Range;
        }
    }

    public HRDWeaponType WeaponType {
        get {
            return HRDWeaponType.Special;
        }
    }

    /// <summary>
    /// Empty, as are LevelUp's body: this weapon has no levels.
    /// </summary>
    public void LevelReset() {
        
    }

    public void LevelUp() {

    }

    public void StartAttack() {

        _attacking = true;
        _stopafterround = false;

        // While a round is in progress, a new StartAttack does not restart it, and StopAttack
        // waits for the round to end.
        if (!_stillattacking) {

            _tospawn = SpawnsPerRound;
            // The first spawn of an attack waits RoundsInterval, not Interval.
            _nextspawn = RoundsInterval;
            _bullet = GetRandomBullet();

            _stillattacking = true;
        }

       

    }

    HRDSpawnID GetRandomBullet() {
        // The integer Random.Range excludes its upper bound, so any entry can be drawn.
        int index = Random.Range(0, SpawnIDs.Length);
        return SpawnIDs[index];
    }

    public void StopAttack() {

        if (!_stillattacking) {
            _attacking = false;
        } else {
            _stopafterround = true;
        }
        
    }

	void Start () {
		
	}
	
	void Update ()
    {

        if (_attacking) {

            // With defaults: five spawns 0.5 s apart, then 2 s for _nextround to run out; the
            // round then resets, and its first spawn comes 0.5 s later because _nextspawn still
            // holds Interval.
            bool toresetround = _tospawn <= 0;
            bool tospawn = _nextspawn <= 0;

           



            if (toresetround) {

                


                // A round ends RoundsInterval after its last spawn; a stop asked for during it
                // applies then.
                if (_nextround > 0f) {
                    _nextround -= Time.deltaTime;
                } else if (_stopafterround) {

                    _stillattacking = false;
                    _attacking = false;
                } else {

                    _stillattacking = false;
                    _tospawn = SpawnsPerRound;
                    _bullet = GetRandomBullet();
                }


                
            }


            if (_tospawn > 0) {

                

                if (_nextspawn <= 0f) {


                    
                    _nextspawn = Interval;
                    _tospawn--;
                    _nextround = RoundsInterval;




                    Vector3 spawnPos = transform.position + Offset;


                    GameObject spawned = HRDNetManager.Instance.Spawn(_bullet, spawnPos, transform.rotation);
                    HRDEntityData data = spawned.GetComponent<HRDEntityData>();

                    if (data != null) {
                        data.IncludedInWave = false;
                    }
                } else {
                    _nextspawn -= Time.deltaTime;
                }
            }
        }



	}

    /// <summary>
    /// Marks the spawn point in the editor with a small wire sphere.
    /// </summary>
    void OnDrawGizmos() {
        Gizmos.DrawWireSphere(transform.position + Offset, 0.1f);
    }
}
