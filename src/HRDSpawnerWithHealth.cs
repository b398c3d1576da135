using UnityEngine;


/// <summary>
/// Spawner component, only gets used once
/// </summary>
public class HRDSpawnerWithHealth : MonoBehaviour {
	
	/// <summary>
	/// The net type this spawner will run on
	/// </summary>
	public HRDNetType Type;
	/// <summary>
	/// The target spawn id
	/// </summary>
	public HRDSpawnID SpawnID;

	public short InitialHealth;
	
	// Use this for initialization
	void Start () {
		// Spawns only on the matching net type; the marker is always destroyed afterwards.
		if (Singleton<HRDNetManager>.Instance.NetType == Type)
		{
			//spawn the object
			GameObject go = Singleton<HRDNetManager>.Instance.Spawn(SpawnID,transform.position,transform.rotation);
			go.transform.position = transform.position;
			HRDEntityData entity = go.GetComponent<HRDEntityData>();
			// Expects the spawned prefab to carry HRDEntityData for this override of its starting
			// health.
			entity.Health = InitialHealth;
		}
		Destroy (gameObject);
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
