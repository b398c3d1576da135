/*
 * Overlay shown while a client is not connected. It counts down from Delay and sends the player
 * back to the lobby when the count reaches zero. "OnDisconnect" shows it and resets the countdown,
 * "OnSetPlayer" hides it, and any game state other than Ingame sets gameover, after which it stays
 * hidden. On anything but a client, the overlay destroys itself on its first Update.
 */
using UnityEngine;
using UnityEngine.UI;

public class HRDUIConnectingToServer:MonoBehaviour
{
    public Text CountDownText;
    public float Delay = 30.0f;
    float _currentDelay;

    Image image;
    bool gameover;

    /// <summary>
    /// Subscribing in Awake and unsubscribing only in OnDestroy keeps the handlers live while the
    /// object is inactive, which OnDisconnect relies on to re-show it.
    /// </summary>
    void Awake ()
    {
        Core.SubscribeEvent("OnSetPlayer", OnSetPlayer);
        Core.SubscribeEvent("OnDisconnect", OnDisconnect);
        Core.SubscribeEvent("ChangeGameState", ChangeGameState);

        _currentDelay = Delay;
        image = GetComponent<Image>();
        image.enabled = true;
    }

    void Start()
    {

    }

    void OnDestroy()
    {
        Core.UnsubscribeEvent("OnSetPlayer", OnSetPlayer);
        Core.UnsubscribeEvent("OnDisconnect", OnDisconnect);
        Core.UnsubscribeEvent("ChangeGameState", ChangeGameState);
    }

    void ChangeGameState(object sender, params object[] args)
    {
        int state;
        if(int.TryParse(args[0] as string, out state))
        {
            // Any state other than Ingame counts as the game being over, and the overlay stays
            // hidden from then on.
            if ((HRDGameState)state != HRDGameState.Ingame)
            {
                gameover = true;
            }
        }
    }

    void OnDisconnect(object sender, params object[] args)
    {
        if (gameover)
            return;

        // The countdown is reset only when the overlay was hidden, so repeated disconnect events
        // do not extend a running countdown.
        if(!gameObject.activeInHierarchy)
        {
            gameObject.SetActive(true);
            _currentDelay = Delay;
        }
        
    }

    void OnSetPlayer(object sender, params object[] args)
    {
        gameObject.SetActive(false);
    }

    public void GoBackToLobby()
    {
        HRDGameUtils.BackToLobby(false);
    }

    void Update ()
    {
        if (gameover)
        {
            gameObject.SetActive(false);
            return;
        }

        if (Singleton<HRDNetManager>.Instance.NetType != HRDNetType.Client)
        {
            Destroy(gameObject);
            return;
        }
            

        // Once the handler reports Connected, the overlay hides itself and the countdown stops.
        if(Singleton<HRDNetManager>.Instance.Handler.Status == HRDNetStatus.Connected)
        {
            gameObject.SetActive(false);
        }
        else
        {
            // The countdown is clamped at zero. For example, with a Delay of 30 and no connection,
            // the lobby is requested after 30 seconds.
            _currentDelay -= Time.deltaTime;
            _currentDelay = Mathf.Max(0, _currentDelay);

            if (_currentDelay == 0)
                HRDGameUtils.BackToLobby(false);
            CountDownText.text = string.Format("Going back to lobby in...{0:0.00} secounds.", _currentDelay);
        }
    }
}
