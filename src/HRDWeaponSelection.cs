/*
 * Button handlers for a weapon picker: each one broadcasts a ChangeWeapon event with the chosen
 * weapon type, then closes this panel through the UI manager.
 */
using UnityEngine;

public class HRDWeaponSelection : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void SelectAssault()
    {
        Core.BroadcastEvent("ChangeWeapon", this, HRDWeaponType.AssaultRifle);
        Cancel();
    }

    public void SelectShotgun()
    {
        Core.BroadcastEvent("ChangeWeapon", this, HRDWeaponType.Shotgun);
        Cancel();
    }

    public void SelectSniper()
    {
        Core.BroadcastEvent("ChangeWeapon", this, HRDWeaponType.SniperRifle);
        Cancel();
    }

    /// <summary>
    /// Also usable alone to dismiss the panel without a choice.
    /// </summary>
    public void Cancel()
    {
        SimpleSingleton<HRDUIManagers>.Instance.Close(gameObject, 0.4f);
    }
}
