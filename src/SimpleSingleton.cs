using UnityEngine;

/// <summary>
/// Base of the singletons that register themselves: InitSingleton in Awake, UninitSingleton in
/// OnDestroy.
/// </summary>
public class SimpleSingleton<T> : MonoBehaviour where T : MonoBehaviour {

    public static T Instance { get; private set; }

    protected void InitSingleton() {
        Instance = this as T;
    }

    protected void UninitSingleton() {
        if (Instance == this) {
            Instance = null;
        }
    }
}
