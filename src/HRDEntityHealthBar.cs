/*
 * Fills a UI Image each frame in proportion to an entity's current health over its current
 * maximum. The entity can be set directly or, when ListenToActiveEntity and an event name are both
 * set, replaced by whatever entity or GameObject the named event passes first.
 */
using UnityEngine;
using UnityEngine.UI;

public class HRDEntityHealthBar : MonoBehaviour
{

    public HRDEntityData data;
    private Image healthbar;

    public string EventNameListenTo = string.Empty;
    public bool  ListenToActiveEntity;

    void Awake()
    {
        healthbar = GetComponent<Image>();

        if (ListenToActiveEntity && !string.IsNullOrEmpty(EventNameListenTo))
        {
            Core.SubscribeEvent(EventNameListenTo, EntityListenTo);
        }
    }

    void OnDestroy()
    {
        if(!string.IsNullOrEmpty(EventNameListenTo))
            Core.UnsubscribeEvent(EventNameListenTo, EntityListenTo);
    }

    void EntityListenTo(object sender, params object[] args)
    {
        var p = args[0];
        HRDEntityData d = null;
        if (p is HRDEntityData)
        {
            d = p as HRDEntityData;
        }
        else if (p is GameObject)
        {
            d = (p as GameObject).GetComponent<HRDEntityData>();
        }
        
        data = d.gameObject.GetComponent<HRDEntityData>();
    }

    void Update()
    {

        if (healthbar == null || data == null)
            return;


        short h = data.Health;
        short max = data.CurrentMaxHealth;

        // Example: Health 30 of a maximum 120 gives a fill of 0.25.
        float val = (float)h / (float)max;
        healthbar.fillAmount = val;
    }
}
