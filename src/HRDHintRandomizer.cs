/*
 * Shows one of the Hints strings, prefixed "HINT: ", and moves on to the next one every Delay
 * seconds, wrapping at the end.
 */
using UnityEngine;
using UnityEngine.UI;

public class HRDHintRandomizer:MonoBehaviour
{
    Text text;
    [TextArea(5, 20)]
    public string[] Hints;
    int _index;
    public float Delay = 3.0f;

    void Start()
    {
        text = GetComponent<Text>();
        _index = Random.Range(0, Hints.Length);
        ChangeText();
    }

    void ChangeText()
    {
        // The index is advanced before use, so the first hint shown is the one after the random
        // pick in Start.
        _index++;
        if (_index >= Hints.Length)
            _index = 0;

        string hint = Hints[_index];
        text.text = "HINT: " + hint;

        // The method reschedules itself, which keeps the rotation going without Update.
        Invoke("ChangeText", Delay);
    }

    void Update()
    {

    }
}
