/*
 * When a collider in one of the selected layers enters this trigger, broadcasts the named event
 * with its argument string over the network or locally, then can deactivate itself.
 */
using UnityEngine;

public class HRDTriggerFireEvent : MonoBehaviour {

	[EnumFlag]
	public HRDGameLayer TriggerLayer;
	public string EventName;
	public string Arguments;

	public bool NetworkBroadcast;
	public bool DisableUponTrigger;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnTriggerEnter(Collider other)
	{
		if (HRDGameUtils.IsInGameLayer(other.gameObject.layer,TriggerLayer))
		{
			if (NetworkBroadcast)
			{
				Singleton<HRDNetManager>.Instance.BroadcastEvent(EventName,Arguments);
			}
			else
			{
				Core.BroadcastEvent(EventName,this,Arguments);
			}
			if (DisableUponTrigger)
			{
				gameObject.SetActive(false);
			}
		}
	}
}
