/*
 * Test helper that keeps the current player's HRDEntityBrain, updated by the OnSetPlayer event,
 * and turns a button index into a state request.
 */
using UnityEngine;

public class TempPlayerState : MonoBehaviour {

    public HRDEntityBrain Brain;

	// Use this for initialization
	void Start () {
        Core.SubscribeEvent("OnSetPlayer", OnSetPlayer);
    }

    private void OnDestroy() {
        Core.UnsubscribeEvent("OnSetPlayer", OnSetPlayer);
    }

    private void OnSetPlayer(object sender,params object[] args) {
        // Accepts either an HRDEntityBrain or a GameObject carrying one; any other argument leaves
        // Brain unchanged.
        var arg = args[0];
        if (arg is HRDEntityBrain) {
            Brain = arg as HRDEntityBrain;
        }else if (arg is GameObject) {
            Brain = (arg as GameObject).GetComponent<HRDEntityBrain>();
        }
    }

    public void ChangeState(int index) {

        StateType type = StateType.Navigate;

        // Indexes 0, 1 and 2 map to Navigate, Interact and AttackPrimary; any other index falls
        // back to Navigate.
        switch (index) {
            case 0:
                type = StateType.Navigate;
                break;
            case 1:
                type = StateType.Interact;
                break;
            case 2:
                type = StateType.AttackPrimary;
                break;

        }

        Brain.RequestChangeState(type);


    }

    // Update is called once per frame
    void Update () {
		
	}
}
