using UnityEngine;

/// <summary>
/// An object players and drones use (turret, generator, charge port, pickup, a dead player to
/// revive). Every change of ItemState is raised through OnChangeState with the current user.
/// </summary>
public class HRDInteractable : MonoBehaviour {

    public InteractType ItemType;
    public InteractableRequrement Requirement;
    public float Duration;

    public event InteractableEvent OnChangeState;

    private InteractState _itemState;
    private IInteractableUser _user;

    public InteractState ItemState {
        get { return _itemState; }
        set {
            _itemState = value;
            if (OnChangeState != null) {
                OnChangeState(_itemState, _user);
            }
        }
    }

    public bool StartInteracting(InteractableRequrement requirement, IInteractableUser user) {
        return false;
    }

    public void StopInteracting() {
    }
}
