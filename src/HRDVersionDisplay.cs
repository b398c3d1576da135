using UnityEngine;
using UnityEngine.UI;

public class HRDVersionDisplay:MonoBehaviour
{
    Text text;

    // Use this for initialization
    void Start()
    {
        text = GetComponent<Text>();

        // The version is stored as one integer with two digits for the minor part: 328 becomes
        // major 3 and minor 28, shown as "v 3.28"; 305 would be "v 3.05".
        int master = 328;
        int minor = master % 100;
        int major = (master - minor) / 100;

        text.text = string.Format("v {0}.{1:00}", major, minor);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
