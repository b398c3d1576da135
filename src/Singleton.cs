using UnityEngine;

/// <summary>
/// Base of the scene singletons: Instance is the object a subclass put in _instance, or else the
/// loaded scene's object of type T. None is ever created here.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {

    protected static T _instance;

    public static T Instance {
        get {
            if (_instance != null) {
                return _instance;
            }
            return FindObjectOfType<T>();
        }
    }
}
