using UnityEngine;
using UnityEngine.UI;


public class HRDActionButton : UnityEngine.EventSystems.UIBehaviour
{
	private VirtualButton butt;
	private Button uibutt;


	protected override void Start()
	{
		butt = GetComponent<VirtualButton>();
		butt.Disabled = true;

		uibutt = GetComponent<Button>();
		uibutt.interactable = false;

		if (Input.mousePresent)
		{
			gameObject.SetActive(false);
		}
	}

	protected override void Awake()
	{
		Core.SubscribeEvent("OnPlayerInteractableEngage", OnInteractableEngage);
	}


	protected override void OnDestroy()
	{
		Core.UnsubscribeEvent("OnPlayerInteractableEngage", OnInteractableEngage);
	}

	void OnInteractableEngage(object sender, params object[] args)
	{
		butt.Disabled = !(bool) args[0];
		uibutt.interactable = !butt.Disabled;
	}

	// Update is called once per frame
	void Update ()
	{
	
	}
}
