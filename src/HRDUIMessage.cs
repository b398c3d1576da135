using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Types out Message one character at a time, every TextSpeed seconds.
/// </summary>
public class HRDUIMessage:MonoBehaviour
{
    Text MessageObj;
    [TextArea(5, 20)]
    public string Message;
    public float TextSpeed = 0.1f;

    void Start ()
    {
        MessageObj = GetComponent<Text>();
        StartCoroutine(AnimateText(Message)); // Creates a coroutine

    }

    void Update ()
    {
		
	}

    //Coroutine, it's basically a function that can be time-sliced
    protected IEnumerator AnimateText(string strComplete)
    {
        int i = 0; //Which character are we at (to make adding them easier)
        MessageObj.text = ""; //Making sure the text is blank before our animation

                             // "i < strComplete.Length" loop While a variable is smaller than the length of the string
        while (i < strComplete.Length) //Goes through until we've animated all the characters
        {
            MessageObj.text += strComplete[i++]; // Adds a new character from the original string
            yield return new WaitForSeconds(TextSpeed); // Waits for 0.05 seconds to pass if the "TextSpeed" value is 0.05
        }
            //Now we're out of the loop, we don't wanna carry on continuing our animation
  
    }
}
