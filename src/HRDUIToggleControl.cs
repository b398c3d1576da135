/*
 * Hides this object whenever a mouse is present.
 */
using UnityEngine;

public class HRDUIToggleControl:MonoBehaviour
{
	void Start ()
    {
        if (Input.mousePresent)
        {
            gameObject.SetActive(false);
        }
    }
	
	void Update ()
    {
		
	}
}
