/*
 * Shows a single end-of-session panel on the attached Text and a Submessage label, driven by the
 * "ChangeGameState" and "ExitGame" events it subscribes to in Awake. Both handlers share the done
 * flag: once a death, generator or win state is shown, done is set and every later event is
 * ignored, so the final message stays. ExitGame flips between showing a leave prompt with the
 * cancel button and hiding the panel again. CancelExit resets that toggle, so the next exit
 * request shows the prompt again.
 */
using UnityEngine;
using UnityEngine.UI;

public class HRDGameOverScreen:MonoBehaviour
{
    public Text Submessage;
    public Button CancelButton;

    Text MainMessage;
    bool done;
    bool exittoggle;

    private void Awake()
    {
        MainMessage = GetComponent<Text>();
        Core.SubscribeEvent("ChangeGameState", ChangeGameState);
        Core.SubscribeEvent("ExitGame", ExitGame);

        // The object starts hidden. The subscriptions above are removed only in OnDestroy, so the
        // handlers can still re-show it.
        gameObject.SetActive(false);
    }

    void ExitGame(object sender, params object[] args)
    {
        if (done)
            return;

        if (!exittoggle)
        {
            MainMessage.text = "Leaving so soon?";
            Submessage.text = "But...why?";
            gameObject.SetActive(true);
            CancelButton.gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
            CancelButton.gameObject.SetActive(false);
        }

        // Each call flips the toggle, so calls alternate show, hide, show.
        exittoggle = !exittoggle;
    }

    void ChangeGameState(object sender, params object[] args)
    {
        if (done)
            return;

        int state;
        // A state that is not over (play starts or resumes) leaves the panel as it is.
        if (int.TryParse(args[0] as string, out state) && (HRDGameState)state == HRDGameState.Ingame)
            return;

        MainMessage.text = "Game Over";
        CancelButton.gameObject.SetActive(false);
        gameObject.SetActive(true);

        // If args[0] does not parse, the early return above is skipped, so "Game Over" still shows
        // and the submessage is left as it was.
        if (int.TryParse(args[0] as string, out state))
        {
            // A parsed state that is none of the three cases below clears the submessage and
            // leaves done false, so later events can still change the panel.
            string msg = string.Empty;
            switch ((HRDGameState)state)
            {
                case HRDGameState.GameOverByDeath:
                    msg = "Sad...all your team mates are dead, too.";
                    done = true;
                    break;

                case HRDGameState.GameOverByGeneratorDeplete:
                    msg = "Why did you let the generator die...why?";
                    done = true;
                    break;

                case HRDGameState.WinGame:
                    msg = "You've beaten the game!";
                    MainMessage.text = "Congratulations!";
                    done = true;
                    break;

            }

            this.Submessage.text = msg;
        }
    }

    public void BackToLobby()
    {
        HRDGameUtils.BackToLobby(true);
    }

    public void CancelExit()
    {
        exittoggle = false;
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        Core.UnsubscribeEvent("ChangeGameState", ChangeGameState);
        Core.UnsubscribeEvent("ExitGame", ExitGame);
    }
    void Update()
    {

    }
}
