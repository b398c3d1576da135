/*
 * Keeps a touch action button disabled and non-interactable until an OnPlayerInteractableEngage
 * event reports engagement, and deactivates its object entirely when a mouse is present.
 */
using UnityEngine;
using UnityEngine.UI;


public class HRDActionButton : UnityEngine.EventSystems.UIBehaviour
{
	private VirtualButton virtualButton;
	private Button uiButton;


	protected override void Start()
	{
		virtualButton = GetComponent<VirtualButton>();
		virtualButton.Disabled = true;

		uiButton = GetComponent<Button>();
		uiButton.interactable = false;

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
		// args[0] must be a bool: true enables both the virtual button and the UI button, false
		// disables both.
		virtualButton.Disabled = !(bool) args[0];
		uiButton.interactable = !virtualButton.Disabled;
	}

	// Update is called once per frame
	void Update ()
	{
	
	}
}
