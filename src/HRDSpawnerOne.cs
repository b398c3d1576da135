using UnityEngine;


/// <summary>
/// Spawner component, only gets used once
/// </summary>
public class HRDSpawnerOne : MonoBehaviour {

	/// <summary>
	/// The net type this spawner will run on
	/// </summary>
	public HRDNetType Type;
	/// <summary>
	/// The target spawn id
	/// </summary>
	public HRDSpawnID SpawnID;
	
	// Use this for initialization
	void Start () {
		// Only the matching net type spawns; the marker is destroyed either way, so this spawner
		// acts at most once.
		if (Singleton<HRDNetManager>.Instance.NetType == Type)
		{
			//spawn the object
			GameObject go = Singleton<HRDNetManager>.Instance.Spawn(SpawnID,transform.position,transform.rotation);
			// Sets the position again after spawning to match this marker exactly.
			go.transform.position = transform.position;
		}
		Destroy (gameObject);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
