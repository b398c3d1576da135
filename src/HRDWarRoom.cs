/*
 * Runs the pre-match room. It rebuilds the player list on "UpdatePlayers" events and shows a start
 * countdown on "GameStartCountdown" events. It also broadcasts ready or standby status changes and
 * opens the weapon and color pickers. On start, it loads the saved settings and rebroadcasts the
 * last weapon and color, so the saved choices are applied again on entering the room.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class HRDWarRoom : MonoBehaviour
{
    public RectTransform PlayerStats;
    public GameObject PlayerStatsPrefab;
    
    public Text Countdown;
    public Text JoinButtonText;
    public Text StatusButtonText;

    /// <summary>
    /// Seconds left in the start countdown. It is set by OnGameStartCountdown and decreased in
    /// Update while the label is visible.
    /// </summary>
    float countDownTime;
    /// <summary>
    /// Starts false, so the first SubmitReady sends Ready.
    /// </summary>
    bool ready;
    
    void Start ()
    {
        Core.SubscribeEvent("UpdatePlayers", OnUpdatePlayers);
        Core.SubscribeEvent("GameStartCountdown", OnGameStartCountdown);

        // The countdown label also acts as the on/off switch for the countdown in Update.
        Countdown.gameObject.SetActive(false);

        // Give the weapon and color a boost
        HRDGameUtils.LoadSettings();
        Core.BroadcastEvent("ChangeWeapon", this, HRDGameUtils.Settings.LastWeapon);
        Core.BroadcastEvent("ChangeColor", this, HRDGameUtils.Settings.LastColor);
    }

    void OnDestroy()
    {
        Core.UnsubscribeEvent("UpdatePlayers", OnUpdatePlayers);
        Core.UnsubscribeEvent("GameStartCountdown", OnGameStartCountdown);
    }

    void UpdateCountDownText()
    {
        // The time is shown with one decimal. For example, 4.96 is shown as "Starting in 5.0".
        string msg = string.Format("Starting in {0:0.0}", countDownTime);
        Countdown.text = msg;
    }

    void OnGameStartCountdown(object sender, params object[] args)
    {
        bool countDown;
        // Both arguments arrive as strings. If args[0] is not a bool string, the event is ignored.
        if(bool.TryParse(args[0] as string, out countDown))
        {
            if (countDown)
            {
                // If args[1] does not parse, float.TryParse sets the time to 0, so the label shows
                // "Starting in 0.0".
                float.TryParse(args[1] as string, out countDownTime);
                Countdown.gameObject.SetActive(true);
            }
            else
            {
                Countdown.gameObject.SetActive(false);
            }
        }
    }

    void OnUpdatePlayers(object sender, params object[] args)
    {
        // The list is cleared first, so it shows only the players in the latest event. Arguments
        // that are not PlayerRegister are skipped.
        Core.DeleteChildren(PlayerStats.gameObject);

        foreach(object o in args)
        {
            if(o is PlayerRegister)
            {
                // Create player stat prefab and
                GameObject newPlayer = GameObject.Instantiate(PlayerStatsPrefab);
                newPlayer.transform.SetParent(PlayerStats, false);

                // grab the stat component and
                // initialize it with of this player register
                HRDLobbyPlayerStats playerstats = newPlayer.GetComponent<HRDLobbyPlayerStats>();
                playerstats.SetPlayerStat(o as PlayerRegister);
            }
        }
    }
    
    void Update ()
    {
        if(Countdown.IsActive())
        {
            countDownTime -= Time.deltaTime;
            // The countdown is clamped at zero and keeps showing 0.0 until the label is hidden.
            countDownTime = Mathf.Max(0, countDownTime);
            UpdateCountDownText();
        }
    }

    public void SubmitReady()
    {
        // Each click flips between Ready and Standby. The button labels and the broadcast status
        // always follow the new value.
        ready = !ready;

        if (ready)
        {
            JoinButtonText.text = "UN-JOIN";
            StatusButtonText.text = "(Ready)";
            Core.BroadcastEvent("ChangeGameStatus", this, HRDGameStatus.Ready);
        }
        else
        {
            StatusButtonText.text = "(Standby)";
            JoinButtonText.text = "JOIN";
            Core.BroadcastEvent("ChangeGameStatus", this, HRDGameStatus.Standby);
        }
    }

    public void SelectWeapon()
    {
        SimpleSingleton<HRDUIManagers>.Instance.Open(HRDGameUI.WeaponSelection, 0.4f);
    }

    public void SelectColor()
    {
        SimpleSingleton<HRDUIManagers>.Instance.Open(HRDGameUI.ColorSelection, 0.4f);
    }
}
