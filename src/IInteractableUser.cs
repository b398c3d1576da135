/*
 * Contract for a user of an interactable: it sends requirement requests with a callback, receives
 * data per requirement, and exposes an ID and GameObject.
 */
using UnityEngine;

public delegate void InteractableCallBack(InteractableRequrement req, object data);

public delegate void InteractableEvent(InteractState state, IInteractableUser user);

public interface IInteractableUser {

    void UserSend(InteractableRequrement req, InteractableCallBack callback);

    void UserReceive(InteractableRequrement req, object data);

    ulong UserID {
        get;
    }

    GameObject UserObject {
        get;
    }
}
