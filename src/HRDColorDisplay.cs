using UnityEngine;
using UnityEngine.UI;

public class HRDColorDisplay : MonoBehaviour 
{
	Image display;

	// Use this for initialization
	void Awake () 
	{
		display = GetComponent<Image>();
		Core.SubscribeEvent("ChangeColor", OnChangeColor);
	}


	void OnDestroy()
	{
		Core.UnsubscribeEvent("ChangeColor", OnChangeColor);      
	}


    void OnChangeColor(object sender, params object[] args)
    {
        // args[0] is unboxed as HRDColorID, matching what HRDChangeColor broadcasts.
        display.color = HRDGameUtils.GetColor((HRDColorID)args[0]);
    }


	// Update is called once per frame
	void Update () 
	{
	
	}
}
