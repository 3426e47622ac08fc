/*
 * Keeps the first instance across scene loads and destroys any later duplicate in Awake; Instance
 * returns the T component on the kept object.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    protected static Singleton<T> _instance = null;
    public static T Instance
    {
        get
        {
            return _instance.GetComponent<T>();
        }
    }
    void Awake()
    {
        if (_instance != null && _instance != this)
        {
            DestroyImmediate(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);

    }
}
