/*
 * Holds the current and maximum health, turret power and generator power and turns them into fill
 * amounts for three bar images. It records which HRDEntityBrain sent the latest
 * "OnPlayerHealthChange" event.
 */
using UnityEngine;
using UnityEngine.UI;

public class HRDPlayerBar : MonoBehaviour {

    // connect to player component data to get individual health amounts
    public HRDEntityBrain Player;
    public int cur_health;
    public int cur_turrentPower;        // Ammo
    public int cur_GP;                  // Generator Power

    public Image HPBar;
    public Image ITPBar;
    public Image GPBar;

    public int max_health = 100;
    public int max_turrentPower = 100;
    public int max_GP = 100;
    void Start () {

        Core.SubscribeEvent("OnPlayerHealthChange", OnPlayerHealthChange);

        // Set current to max at start
        cur_health = max_health;
        cur_turrentPower = max_turrentPower;
        cur_GP = max_GP;
    }

    void OnDestroy()
    {
        Core.UnsubscribeEvent("OnPlayerHealthChange", OnPlayerHealthChange);
    }

    void Update () {
      
    }



    /// <summary>
    /// The fill is current divided by max. For example, 50 out of 100 gives 0.5.
    /// </summary>
    void SetHealth()
    {
        float Health;

        Health = (float)cur_health / (float)max_health;
        HPBar.fillAmount = Health;
    }

    void SetTurrentPower()
    {
        float TurrentPower;

        TurrentPower = (float)cur_turrentPower / (float)max_turrentPower;
        ITPBar.fillAmount = TurrentPower;
    }

    void SetGP()
    {
        float GP;

        GP = (float)cur_GP / (float)max_GP;
        GPBar.fillAmount = GP;
    }

    /// <summary>
    /// args[0] may be either the brain component itself or the GameObject that carries it. Any
    /// other type leaves Player unchanged.
    /// </summary>
    void OnPlayerHealthChange(object sender, params object[] args)
    {
        object player = args[0];
        if(player is HRDEntityBrain)
        {
            Player = player as HRDEntityBrain;

        }
        else if(player is GameObject)
        {
            Player = (player as GameObject).GetComponent<HRDEntityBrain>();
        }
    }
}
