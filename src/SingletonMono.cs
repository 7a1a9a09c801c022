using UnityEngine;

/// <summary>
/// A behaviour singleton. Instance is the one in the scene, else one made on first use on its own
/// object; either way it survives scene loads, and OnSingletonInit runs once it is found or made.
/// </summary>
public class SingletonMono<T> : MonoBehaviour where T : SingletonMono<T>
{
    static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
                if (instance == null)
                {
                    instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
                DontDestroyOnLoad(instance.gameObject);
                instance.OnSingletonInit();
            }
            return instance;
        }
    }

    public virtual void OnSingletonInit()
    {
    }
}
