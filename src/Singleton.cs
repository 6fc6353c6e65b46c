using UnityEngine;

/// <summary>
/// Base of the game's managers: one component of type T for the whole game.
/// Instance returns the object found in the scene, or creates it on first access on a new
/// GameObject (so its Awake runs at once), kept across scene loads with DontDestroyOnLoad.
/// Once the application quits, or the instance is destroyed, Instance returns null, so that
/// nothing creates a manager again while the game shuts down.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    private static object _lock = new object();

    private static bool applicationIsQuitting = false;

    public static T Instance
    {
        get
        {
            if (applicationIsQuitting)
            {
                Debug.LogWarning("[Singleton] Instance '" + typeof(T) + "' already destroyed on application quit. Won't create again - returning null.");
                return null;
            }

            lock (_lock)
            {
                if (_instance == null)
                {
                    _instance = (T)FindObjectOfType(typeof(T));

                    if (FindObjectsOfType(typeof(T)).Length > 1)
                    {
                        Debug.LogError("[Singleton] Something went really wrong - there should never be more than 1 singleton!");
                        return _instance;
                    }

                    if (_instance == null)
                    {
                        GameObject singleton = new GameObject();
                        _instance = singleton.AddComponent<T>();
                        singleton.name = "(singleton) " + typeof(T).ToString();

                        DontDestroyOnLoad(singleton);
                    }
                }

                return _instance;
            }
        }
    }

    /// <summary>
    /// The engine destroys the remaining objects in no set order when the game quits; a manager
    /// reached from another object's OnDestroy must not be created again then.
    /// </summary>
    public void OnDestroy()
    {
        applicationIsQuitting = true;
    }
}
