using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;

/// <summary>
/// Shows the next-wave countdown driven by the "NextWave" event; args[0] is the seconds as a
/// string, args[1] an optional title shown once the count ends.
/// </summary>
public class HRDWaveCountDown : MonoBehaviour {
    float _currentCountDown;
    Text text;
    Coroutine hidetext;
	public float FadeOutDelay = 3;
    string title = string.Empty;

    bool finishedCountdown = true;
	// Use this for initialization
	void Awake () {
        text = GetComponent<Text>();
        text.enabled = false;
        Core.SubscribeEvent("NextWave", OnNextWave);
    }

    void OnDestroy() 
    {
        Core.UnsubscribeEvent("NextWave", OnNextWave);
    }
    /// <summary>
    /// Events arriving while a countdown runs are dropped, not queued.
    /// </summary>
    void OnNextWave(object sender, params object[] args)
    {
        // Do not process countdowns while we are counting down.
        if (!finishedCountdown)
            return;

        string countdownString = args[0] as string;
        // A non-numeric countdown string leaves the text and the state unchanged.
        if (Single.TryParse(countdownString, out _currentCountDown))
        {
            if (hidetext != null)
                StopCoroutine(hidetext);

            text.enabled = true;
            finishedCountdown = false;
            // Dismiss text once we reach 0, add some delay beyond that
            hidetext = StartCoroutine(DisableText(_currentCountDown));

            // Do we have a written version for a countdown
            if (args[1] is string)
                title = (string)args[1];
            else
                title = string.Empty;
        }

    }


    /// <summary>
    /// Uses realtime so the hide still fires when Time.timeScale is zero; e.g. countdown 5 and
    /// delay 3 hides after 8 seconds.
    /// </summary>
    IEnumerator DisableText(float countdown)
    {
        yield return new WaitForSecondsRealtime(FadeOutDelay + countdown);
        text.enabled = false;
        hidetext = null;
    }
	
	// Update is called once per frame
	void Update () {
        // Once the count reaches zero the title, if any, replaces the number and stays until
        // hidden.
        if (!finishedCountdown && _currentCountDown > 0.0f)
        {
            _currentCountDown -= Time.deltaTime;
            text.text = string.Format("NEXT WAVE: {0:0.00}", _currentCountDown);
        }
        else
        {
            if (!string.IsNullOrEmpty(title))
                text.text = title;
            _currentCountDown = 0.0f;
            finishedCountdown = true;
        }
	}
}
