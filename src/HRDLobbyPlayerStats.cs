/*
 * Fills one lobby row from a PlayerRegister: nickname, status name, player color and an icon for
 * the chosen weapon.
 */
using UnityEngine;
using UnityEngine.UI;

public class HRDLobbyPlayerStats:MonoBehaviour
{
    public Text Nickname;
    public Text Status;
    public Image Color;
    public Image Icon;
    public Sprite Assault;
    public Sprite Shotgun;
    public Sprite Sniper;
    
    public void SetPlayerStat(PlayerRegister rg)
    {
        Nickname.text = rg.Nickname;
        // The numeric status is cast to HRDGameStatus and shown by its enum name.
        Status.text = ((HRDGameStatus)rg.Status).ToString();
        Color.color = HRDGameUtils.GetColor((HRDColorID)rg.ColorID);

        // A weapon type not listed below leaves whatever sprite Icon already had.
        switch((HRDWeaponType)rg.WeaponType)
        {
            case HRDWeaponType.AssaultRifle:
                Icon.sprite = Assault;
                break;
            case HRDWeaponType.Shotgun:
                Icon.sprite = Shotgun;
                break;
            case HRDWeaponType.SniperRifle:
                Icon.sprite = Sniper;
                break;
        }
    }

    void Start()
    {

    }

    void Update()
    {

    }
}
