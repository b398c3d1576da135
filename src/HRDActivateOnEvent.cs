/*
 * Shows or hides its GameObject when a named Core event fires, and can start hidden. It subscribes
 * in Start before deactivating, so it keeps receiving the event while inactive until OnDestroy.
 */
using UnityEngine;

public class HRDActivateOnEvent : MonoBehaviour
{
    public bool DisableOnStart;
    public string EventNameToEnable;

    void Start()
    {
        Core.SubscribeEvent(EventNameToEnable, OnEventEnabled);

        if (DisableOnStart)
        {
            gameObject.SetActive(false);
        }
    }

    void OnDestroy()
    {
        Core.UnsubscribeEvent(EventNameToEnable, OnEventEnabled);
    }

    void OnEventEnabled(object sender, params object[] args)
    {
        // A bool argument is used as is and a string is parsed. Any other type leaves the object
        // enabled, and an unparsable string disables it because TryParse writes false.
        bool enable = true;
        object obj = args[0];
        if (obj is bool )
        {
            enable = ((bool)obj);
        }
        else if(obj is string)
        {
            bool.TryParse(obj as string, out enable);
        }

        gameObject.SetActive(enable);
    }

    void Update()
    {

    }
}
