/*
 * Scrolling credits: Start resets the scrollbar to the top and pads the text with newLines blank
 * lines, Update moves the scrollbar down at ScrollSpeed per second, and CheckSliderPosition raises
 * OnDialogClose once the bottom is reached.
 */
using UnityEngine;
using UnityEngine.UI;

public class PLCredit : MonoBehaviour {

    public Text ContentText;
    public Scrollbar scroller;
    public float ScrollSpeed = 0.2f;
    public bool exitOnEnd = true;

    [Range(0, 99)]
    public int newLines = 5;
	// Use this for initialization
	void Start () {
        Reset();
        ContentText.text = CreateContent();
    }
	
	// Update is called once per frame
	void Update () {
        // At 0.2 per second a full scroll from 1 to 0 takes about five seconds.
        scroller.value -= (ScrollSpeed * Time.deltaTime);
	}

    void Reset()
    {
        Canvas.ForceUpdateCanvases();
        scroller.value = 1;
        Canvas.ForceUpdateCanvases();
    }

    string CreateContent()
    {
        string previous = ContentText.text;
        string newLine = string.Empty;
        for (int i = 0; i < newLines; i++)
            newLine += "\n";

        return previous + newLine;
    }

    public void CheckSliderPosition(float pos)
    {
        if (pos <= 0 && exitOnEnd)
            Core.BroadcastEvent("OnDialogClose", this, null);
    }

    public void Close()
    {
        SimpleSingleton<HRDUIManagers>.Instance.Close(gameObject, 0.4f);
    }
}
