/*
 * Splash page that replaces itself with GameUI after Delay seconds or on the first pointer press,
 * whichever comes first; the transitioned flag limits it to one OpenReplace call, and
 * TransitionEnabled set to false blocks both paths.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PLTransitionPage : MonoBehaviour, IPointerDownHandler {

    public HRDGameUI GameUI;
    public bool ShowCursor;
    bool transitioned = false;
    public bool TransitionEnabled = true;
    public float Delay = 3;
	// Use this for initialization
	void Start () {
        Invoke("StartTransition", Delay);
        Cursor.visible = ShowCursor;
    }

    public void StartTransition()
    {
        if (!TransitionEnabled)
            return;

        if (!transitioned)
            SimpleSingleton<HRDUIManagers>.Instance.OpenReplace(GameUI, 2f);
        transitioned = true;
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        StartTransition();
    }
}
