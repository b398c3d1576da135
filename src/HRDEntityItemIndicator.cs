/*
 * Shows or hides inventory icons for an entity each frame by testing its InventoryContent flags.
 * The watched entity is set directly or, when ListenToActiveEntity is set, taken from the first
 * argument of the named event, either an HRDEntityData or a GameObject carrying one.
 */
using UnityEngine;
using UnityEngine.UI;

public class HRDEntityItemIndicator : MonoBehaviour
{
    public bool ListenToActiveEntity;
    public HRDEntityData data;

    public Image chargeindicator;
    public Image partindicator;

    // for indicator with array, index zero = the left
    public Image[] HealthLevels;
    public Image[] WeaponLevels;

    public string EventNameListenTo = string.Empty;

    void Awake()
    {
        if (ListenToActiveEntity)
        {
            Core.SubscribeEvent(EventNameListenTo, EntityListenTo);
        }
    }

    void OnDestroy()
    {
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

        // Resolves back through the component's GameObject, so data ends up as that object's
        // HRDEntityData.
        data = d.gameObject.GetComponent<HRDEntityData>();
    }

    void Update()
    {
        if (data == null)
            return;


        // Each icon is active exactly when its flag bit is set in InventoryContent; any other bits
        // are ignored.
        chargeindicator.gameObject.SetActive(
            (data.InventoryContent & InteractableRequrement.Charge) != 0);

        partindicator.gameObject.SetActive(
            (data.InventoryContent & InteractableRequrement.Parts) != 0);

        // The arrays are read at indices 0 to 2, matching the level one, two and three flags from
        // left to right.
        if (HealthLevels != null && HealthLevels.Length > 0)
        {
            HealthLevels[0].gameObject.SetActive((data.InventoryContent & InteractableRequrement.HealthOne) != 0);
            HealthLevels[1].gameObject.SetActive((data.InventoryContent & InteractableRequrement.HealthTwo) != 0);
            HealthLevels[2].gameObject.SetActive((data.InventoryContent & InteractableRequrement.HealthThree) != 0);
        }

        if (WeaponLevels != null && WeaponLevels.Length > 0)
        {
            WeaponLevels[0].gameObject.SetActive((data.InventoryContent & InteractableRequrement.WeaponOne) != 0);
            WeaponLevels[1].gameObject.SetActive((data.InventoryContent & InteractableRequrement.WeaponTwo) != 0);
            WeaponLevels[2].gameObject.SetActive((data.InventoryContent & InteractableRequrement.WeaponThree) != 0);
        }
    }
}
