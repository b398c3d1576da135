/*
 * Shows Icon only while Data.Health is exactly zero and hides it otherwise. The check runs every
 * frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class HRDLifeIndicator:MonoBehaviour
{
    public Image Icon;
    public HRDEntityData Data;
    
    void Start()
    {
        Icon.gameObject.SetActive(false);
    }

    void Update()
    {
        if(Data.Health == 0)
        {
            // The active state is changed only when it differs, which avoids calling SetActive
            // every frame.
            if(!Icon.gameObject.activeInHierarchy)
                Icon.gameObject.SetActive(true);
        }   
        else
        {
            if (Icon.gameObject.activeInHierarchy)
                Icon.gameObject.SetActive(false);
        }
    }
}
