using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared helpers: the event bus by name, the virtual input fed by the touch joystick and buttons,
/// hierarchy lookups, command-line arguments and the geo-IP lookup.
/// </summary>
public static class Core {

    public delegate void GameEvent(object sender, params object[] args);

    private struct VirtualButtonState {
        public ButtonState State;
        public int Frame;
    }

    private static Dictionary<string, GameEvent> _events = new Dictionary<string, GameEvent>();
    private static Dictionary<string, float> _axes = new Dictionary<string, float>();
    private static Dictionary<string, VirtualButtonState> _buttons = new Dictionary<string, VirtualButtonState>();

    /// <summary>
    /// Base URL of the geo-IP service, from the lobby's -geoip setting; while empty, GetGeoData
    /// makes no lookup.
    /// </summary>
    public static string GeoServiceURL;

    #region Events

    public static void SubscribeEvent(string eventName, GameEvent handler) {
        GameEvent handlers;
        _events.TryGetValue(eventName, out handlers);
        _events[eventName] = handlers + handler;
    }

    public static void UnsubscribeEvent(string eventName, GameEvent handler) {
        GameEvent handlers;
        if (!_events.TryGetValue(eventName, out handlers)) {
            return;
        }

        handlers -= handler;
        if (handlers == null) {
            _events.Remove(eventName);
        }
        else {
            _events[eventName] = handlers;
        }
    }

    /// <summary>
    /// Calls the handlers subscribed when the broadcast starts, so a handler may unsubscribe
    /// (itself or another) while it runs.
    /// </summary>
    public static void BroadcastEvent(string eventName, object sender, params object[] args) {
        GameEvent handlers;
        if (_events.TryGetValue(eventName, out handlers)) {
            handlers(sender, args);
        }
    }

    #endregion Events

    #region Virtual Input

    public static void SetAxis(string axisName, float value) {
        _axes[axisName] = value;
    }

    /// <summary>
    /// The virtual axis while it is off zero, else the engine's axis of that name.
    /// </summary>
    public static float GetAxis(string axisName) {
        float value;
        if (_axes.TryGetValue(axisName, out value) && value != 0f) {
            return value;
        }
        return Input.GetAxis(axisName);
    }

    /// <summary>
    /// Down and Up hold for the frame they are set in; the button is held from Down until Up.
    /// </summary>
    public static void SetButton(string buttonName, ButtonState state) {
        VirtualButtonState button;
        button.State = state;
        button.Frame = Time.frameCount;
        _buttons[buttonName] = button;
    }

    public static bool GetButtonDown(string buttonName) {
        return IsSetThisFrame(buttonName, ButtonState.Down) || Input.GetButtonDown(buttonName);
    }

    public static bool GetButtonPressed(string buttonName) {
        VirtualButtonState button;
        bool held = _buttons.TryGetValue(buttonName, out button) && (button.State == ButtonState.Down || button.State == ButtonState.Pressed);
        return held || Input.GetButton(buttonName);
    }

    public static bool GetButtonUp(string buttonName) {
        return IsSetThisFrame(buttonName, ButtonState.Up) || Input.GetButtonUp(buttonName);
    }

    private static bool IsSetThisFrame(string buttonName, ButtonState state) {
        VirtualButtonState button;
        return _buttons.TryGetValue(buttonName, out button) && button.State == state && button.Frame == Time.frameCount;
    }

    #endregion Virtual Input

    #region Hierarchy

    /// <summary>
    /// The first descendant of parent (not parent itself) called name, depth first.
    /// </summary>
    public static Transform FindChildByName(string name, Transform parent) {
        for (int i = 0; i < parent.childCount; i++) {
            Transform child = parent.GetChild(i);
            if (child.name == name) {
                return child;
            }

            Transform found = FindChildByName(name, child);
            if (found != null) {
                return found;
            }
        }
        return null;
    }

    public static T GetComponentInChildrenRecursive<T>(Transform parent) where T : class {
        T found = parent.GetComponent<T>();
        if (found != null) {
            return found;
        }

        for (int i = 0; i < parent.childCount; i++) {
            found = GetComponentInChildrenRecursive<T>(parent.GetChild(i));
            if (found != null) {
                return found;
            }
        }
        return null;
    }

    public static void GetComponentsInChildrenRecursive<T>(Component parent, List<T> results) {
        results.AddRange(parent.GetComponents<T>());

        Transform transform = parent.transform;
        for (int i = 0; i < transform.childCount; i++) {
            GetComponentsInChildrenRecursive<T>(transform.GetChild(i), results);
        }
    }

    /// <summary>
    /// The first T found walking up from the parent of component to the root, or null.
    /// </summary>
    public static T GetTraverseParentComponent<T>(Component component) where T : class {
        Transform parent = component.transform.parent;
        while (parent != null) {
            T found = parent.GetComponent<T>();
            if (found != null) {
                return found;
            }
            parent = parent.parent;
        }
        return null;
    }

    public static void DeleteChildren(GameObject parent) {
        Transform transform = parent.transform;
        for (int i = transform.childCount - 1; i >= 0; i--) {
            GameObject.Destroy(transform.GetChild(i).gameObject);
        }
    }

    #endregion Hierarchy

    public static bool HasParameter(Animator animator, string parameterName) {
        foreach (AnimatorControllerParameter parameter in animator.parameters) {
            if (parameter.name == parameterName) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The argument following name, e.g. ("-port", {"-port", "8080"}) gives "8080"; null when name
    /// is absent or last.
    /// </summary>
    public static string GetArgumentValue(string name, string[] args) {
        for (int i = 0; i < args.Length - 1; i++) {
            if (args[i] == name) {
                return args[i + 1];
            }
        }
        return null;
    }

    /// <summary>
    /// Coroutine asking the geo-IP service about ip; callback runs only on a good answer.
    /// </summary>
    public static IEnumerator GetGeoData(string ip, Action<GeoData> callback) {
        if (string.IsNullOrEmpty(GeoServiceURL)) {
            yield break;
        }

        WWW www = new WWW(GeoServiceURL + "/" + ip);
        yield return www;

        if (string.IsNullOrEmpty(www.error)) {
            callback(JsonUtility.FromJson<GeoData>(www.text));
        }
    }
}
