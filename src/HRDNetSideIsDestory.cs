using UnityEngine;

/// <summary>
/// Simple scripts that destroy element based on the network type at the start
/// </summary>
public class HRDNetSideIsDestory : MonoBehaviour
{
    public HRDNetType NetSide;
    
	// Use this for initialization
	private void Start () {
	    // Removes the whole object on every network side except NetSide.
	    if (Singleton<HRDNetManager>.Instance.NetType != NetSide)
	    {
	        Destroy(gameObject);
	    }
	}
	
	// Update is called once per frame
	private void Update () {
	
	}
}
