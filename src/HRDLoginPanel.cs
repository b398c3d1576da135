/*
 * Runs the login screen. It pre-fills the saved nickname and broadcasts a "Login" event with the
 * nickname and a rejoin flag. It shows "InvalidLogin" feedback for three seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class HRDLoginPanel:MonoBehaviour
{
    public InputField tbNickname;
    public Text feedback;

    public Button Rejoin;

    // Use this for initialization
    void Start ()
    {
        HRDGameUtils.LoadSettings();
        tbNickname.text = HRDGameUtils.Settings.Nickname;

        Core.SubscribeEvent("InvalidLogin", OnFeedbackUsername);
        // Rejoin is clickable only when the saved LastMatchID differs from Guid.Empty.
        Rejoin.interactable = HRDGameUtils.Settings.LastMatchID != System.Guid.Empty;
    }

    void OnDestroy()
    {
        Core.UnsubscribeEvent("InvalidLogin", OnFeedbackUsername);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return))
        {
            // Pressing Return always tries to log in with rejoin set to true.
            TryLogin(true);
        }
    }

    public void TryLogin(bool rejoin)
    {
        string nickname = tbNickname.text;
        // Only nicknames of at least three characters are sent. Shorter input is silently ignored.
        if(nickname.Length > 2 && !(string.IsNullOrEmpty(nickname)))
            Core.BroadcastEvent("Login", this, nickname, rejoin);
    }

    public void ShowCredits()
    {
        SimpleSingleton<HRDUIManagers>.Instance.Open(HRDGameUI.Credits, 1.0f);
    }

    private void OnFeedbackUsername(object sender, params object[] args)
    {
        string feedback_msg = args[0] as string;

        feedback.text = feedback_msg;
        feedback.gameObject.SetActive(true);
        // TurnOff hides the message after 3 seconds.
        Invoke("TurnOff", 3.0f);
    }

    void TurnOff()
    {
        feedback.gameObject.SetActive(false);
    }
}
