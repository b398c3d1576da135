/*
 * Shows an entity's name above it. As a client, it first sends a NicknameQuery for the entity's
 * ID, then shows Data.EntityName whenever the text is still empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class HRDNicknameDisplay:MonoBehaviour
{
    Text text;
    public HRDEntityData Data;

	void Start ()
    {
        text = GetComponent<Text>();
        text.text = string.Empty;

        if (Singleton<HRDNetManager>.Instance.NetType == HRDNetType.Client)
        {
            NicknameQuery query = new NicknameQuery();
            query.ID = Data.ID;
            Singleton<HRDNetManager>.Instance.SendDirectMessage(NicknameQuery.Flag, query);
        }
    }

    void Update()
    {
        // This check runs every frame, so the label fills in as soon as EntityName is available,
        // as long as nothing else has set the text.
        if(text.text == string.Empty)
        {
            text.text = Data.EntityName;
        }
    }
}
