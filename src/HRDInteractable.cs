using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An object players and drones use (turret, generator, charge port, pickup, a dead player to
/// revive). A user entering the trigger engages it; StartInteracting keeps it InUse for Duration,
/// then makes the exchange its ItemType implies. Every change of ItemState is raised through
/// OnChangeState with the current user and, on a synced object, sent to the other side.
/// </summary>
public class HRDInteractable : MonoBehaviour {

    public InteractType ItemType;
    public InteractableRequrement Requirement;
    public float Duration;

    public event InteractableEvent OnChangeState;

    [SerializeField]
    private InteractState _itemState;
    private IInteractableUser _user;
    private Coroutine _use;
    private InteractableData _data;

    /// <summary>
    /// The objects of the users that engaged it and have not left yet.
    /// </summary>
    private List<GameObject> _engaged = new List<GameObject>();

    /// <summary>
    /// A state set from elsewhere (the other side's copy) leaves a use running here InUse and the
    /// users still inside engaged; this object's own changes go through SetState.
    /// </summary>
    public InteractState ItemState {
        get { return _itemState; }
        set {
            if (value == InteractState.Engaged || value == InteractState.Enabled) {
                if (_use != null) {
                    value = InteractState.InUse;
                } else if (_engaged.Count > 0) {
                    value = InteractState.Engaged;
                }
            }
            SetState(value);
        }
    }

    void SetState(InteractState value) {
        _itemState = value;
        // Leaving InUse by any road ends the use without an exchange.
        if (value != InteractState.InUse && _use != null) {
            StopCoroutine(_use);
            _use = null;
        }
        if (OnChangeState != null) {
            OnChangeState(_itemState, _user);
        }
        // Once neither engaged nor in use, the users inside are no longer engaged.
        if (value != InteractState.Engaged && value != InteractState.InUse) {
            foreach (GameObject userObject in _engaged) {
                Core.BroadcastEvent("OnInteractableEngage", this, false, userObject, Requirement);
            }
            _engaged.Clear();
        }
        SendState();
    }

    /// <summary>
    /// requirement is what the user holds; it must meet Requirement unless that is None.
    /// </summary>
    public bool StartInteracting(InteractableRequrement requirement, IInteractableUser user) {
        if (_itemState != InteractState.Engaged ||
            (Requirement != InteractableRequrement.None && (requirement & Requirement) == 0)) {
            return false;
        }
        _user = user;
        SetState(InteractState.InUse);
        _use = StartCoroutine(Use());
        return true;
    }

    /// <summary>
    /// Cancels a use before its end; the users inside stay engaged.
    /// </summary>
    public void StopInteracting() {
        if (_itemState == InteractState.InUse) {
            SetState(InteractState.Engaged);
        }
    }

    IEnumerator Use() {
        yield return new WaitForSeconds(Duration);
        _use = null;

        InteractState next = InteractState.Used;
        switch (ItemType) {
            case InteractType.ChargePort:
                _user.UserReceive(InteractableRequrement.Charge, gameObject);
                next = InteractState.Enabled;
                break;
            case InteractType.Pickup:
            case InteractType.TurretPart:
                _user.UserReceive(InteractableRequrement.Parts, gameObject);
                break;
            case InteractType.Generator:
            case InteractType.Turret:
            case InteractType.Wall:
                // The user's item is taken only when it holds one; what takes it is revived (a
                // generator refilled, a turret or wall built). A generator takes charge again.
                bool taken = false;
                _user.UserSend(Requirement, (req, data) => taken = true);
                if (taken) {
                    Revive();
                }
                if (!taken || ItemType == InteractType.Generator) {
                    next = InteractState.Enabled;
                }
                break;
            case InteractType.Deadplayer:
                Revive();
                break;
        }
        SetState(next);
    }

    /// <summary>
    /// Revives this entity here and, when it is synced, on the other side through EntityRevive.
    /// </summary>
    void Revive() {
        HRDEntityBrain brain = GetComponent<HRDEntityBrain>();
        if (brain != null) {
            brain.RequestChangeState(StateType.Revive);
        }

        HRDSyncData sync = GetComponent<HRDSyncData>();
        if (sync != null && sync.ID != 0) {
            EntityRevive revive = new EntityRevive();
            revive.ID = sync.ID;
            revive.OwnerID = Singleton<HRDNetManager>.Instance.Handler.ControlID;
            revive.Context = (byte)(SyncContext.ServerSync | SyncContext.ClientSync);
            Singleton<HRDNetManager>.Instance.SendCompactMessage(revive);
        }
    }

    /// <summary>
    /// One message is kept and refilled, so a change made before the pending one is sent replaces
    /// its state rather than being dropped by the compacting bucket.
    /// </summary>
    void SendState() {
        HRDSyncData sync = GetComponent<HRDSyncData>();
        if (sync == null || sync.ID == 0) {
            return;
        }
        if (_data == null) {
            _data = new InteractableData();
        }
        _data.ID = sync.ID;
        _data.OwnerID = Singleton<HRDNetManager>.Instance.Handler.ControlID;
        _data.Context = (byte)sync.Context;
        _data.State = (byte)_itemState;
        Singleton<HRDNetManager>.Instance.SendCompactMessage(_data);
    }

    /// <summary>
    /// A user is an IInteractableUser (a drone) or a player; it engages only an Enabled or Engaged
    /// object. Trigger colliders (sensors, other interactables) never engage.
    /// </summary>
    void OnTriggerEnter(Collider other) {
        GameObject userObject = other.gameObject;
        IInteractableUser user = userObject.GetComponent<IInteractableUser>();
        if (other.isTrigger || (user == null && !HRDGameUtils.IsInGameLayer(userObject.layer, HRDGameLayer.Player)) ||
            (_itemState != InteractState.Enabled && _itemState != InteractState.Engaged)) {
            return;
        }
        _engaged.Add(userObject);
        if (_itemState == InteractState.Enabled) {
            _user = user;
            SetState(InteractState.Engaged);
        }
        Core.BroadcastEvent("OnInteractableEngage", this, true, userObject, Requirement);
    }

    /// <summary>
    /// The last engaged user to leave returns it to Enabled, cancelling a use still running.
    /// </summary>
    void OnTriggerExit(Collider other) {
        if (!_engaged.Remove(other.gameObject)) {
            return;
        }
        Core.BroadcastEvent("OnInteractableEngage", this, false, other.gameObject, Requirement);
        if (_engaged.Count == 0) {
            SetState(InteractState.Enabled);
        }
    }
}
