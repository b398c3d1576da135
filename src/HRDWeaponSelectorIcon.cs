/*
 * Shows the name of the weapon type carried by each ChangeWeapon event in Label; the first
 * argument must be an HRDWeaponType or the cast throws.
 */
using UnityEngine;
using UnityEngine.UI;

public class HRDWeaponSelectorIcon : MonoBehaviour
{
    public Text Label;
    void Awake()
    {
      Core.SubscribeEvent("ChangeWeapon", OnChangeWeapon);
    }

    void OnDestroy()
    {
      Core.UnsubscribeEvent("ChangeWeapon", OnChangeWeapon);
    }
    void OnChangeWeapon(object sender, params object[] args)
    {
        Label.text = ((HRDWeaponType)args[0]).ToString();
    }
	// Update is called once per frame
	void Update () {
	
	}
}
