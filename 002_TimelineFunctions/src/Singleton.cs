using UnityEngine;

/// <summary>
/// Base of every manager: Instance is the scene's object, else a new GameObject kept across scene
/// loads.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
                if (_instance == null)
                {
                    var go = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<T>();
                }
            }
            return _instance;
        }
    }

    public void Log(string message)
    {
        Debug.Log("[" + typeof(T).Name + "] " + message);
    }
}
