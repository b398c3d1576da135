/*
 * Colour picker panel: each Select method broadcasts a ChangeColor event whose first argument is
 * one HRDColorID, then closes the panel through the UI manager. Listeners such as a colour display
 * read that argument to retint themselves.
 */
using UnityEngine;

public class HRDChangeColor : MonoBehaviour {

	// Use this for initialization
	void Start () 
	{

	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}

	public void SelectRed()
	{
        Core.BroadcastEvent("ChangeColor", this, HRDColorID.Red);
		Cancel();
	}

	public void SelectBlue()
	{
        Core.BroadcastEvent("ChangeColor", this, HRDColorID.Blue);
        Cancel();
	}

	public void SelectWhite()
	{
        Core.BroadcastEvent("ChangeColor", this, HRDColorID.White);
        Cancel();
	}

	public void SelectGreen()
	{
		Core.BroadcastEvent("ChangeColor", this, HRDColorID.Green);
		Cancel();
	}

	public void SelectYellow()
	{
		Core.BroadcastEvent("ChangeColor", this, HRDColorID.Yellow);
		Cancel();
	}

	public void SelectOrange()
	{
		Core.BroadcastEvent("ChangeColor", this, HRDColorID.Orange);
		Cancel();
	}

	public void SelectPink()
	{
		Core.BroadcastEvent("ChangeColor", this, HRDColorID.Pink);
		Cancel();
	}

	public void SelectPurple()
	{
		Core.BroadcastEvent("ChangeColor", this, HRDColorID.Purple);
		Cancel();
	}

	public void SelectLightBlue()
	{
		Core.BroadcastEvent("ChangeColor", this, HRDColorID.LightBlue);
		Cancel();
	}

	/// <summary>
	/// Also usable on its own to dismiss the panel without choosing; it closes this panel's own
	/// game object, passing 0.4 to the UI manager.
	/// </summary>
	public void Cancel()
	{
		SimpleSingleton<HRDUIManagers>.Instance.Close(gameObject, 0.4f);
	}
}
