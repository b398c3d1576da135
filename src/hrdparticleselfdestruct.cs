using UnityEngine;

public class HRDParticleSelfDestruct : MonoBehaviour
{
    public ParticleSystem Particles;
    
	// Use this for initialization
	private void Start ()
	{
        // Uses the main module duration only, so particles still alive at that moment are cut off.
        Destroy(gameObject, Particles.main.duration);
    }
	
	// Update is called once per frame
	private void Update () {
	
	}
}
