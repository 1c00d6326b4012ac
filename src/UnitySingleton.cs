using UnityEngine;

/// <summary>
/// Base of the requests and of several controllers. Instance finds the active instance in the
/// scene, else creates an object with the component and keeps it across scene loads, so a request
/// can finish and call back after the scene has changed.
/// </summary>
public class UnitySingleton<T> : MonoBehaviour where T : Component
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(T)) as T;
                if (instance == null)
                {
                    GameObject obj = new GameObject(typeof(T).Name);
                    instance = obj.AddComponent<T>();
                    DontDestroyOnLoad(obj);
                }
            }
            return instance;
        }
    }
}
