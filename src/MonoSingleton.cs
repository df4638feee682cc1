/*
 * Keeps one shared instance per subclass T, claimed in Awake or found in the scene on first access
 * to I; later copies log an error and are destroyed.
 */
using UnityEngine;

public class MonoSingleton<T> : MonoBehaviour
    where T : MonoSingleton<T>

{

    static T instance;
    static object syncRoot = new object();

    public static T I
    {
        get
        {
            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null)
                        instance = FindObjectOfType<T>();
                }
            }
            return instance;
        }
    }


    protected virtual void Awake()
    {
        if (instance == null)
        {
            lock (syncRoot)
            {
                if (instance == null)
                {
                    instance = this as T;
                }
            }
        }
        else if (instance != this)
        {
            Debug.LogError("Second instance of type: " + typeof(T));
            // Removes the duplicate's entire GameObject, not just this component.
            Destroy(this.gameObject);
        }
    }
}
