/*
 * Static wrappers around Unity's PlayerPrefs that route each call through the instance set in
 * Awake, so calling any of them before that Awake dereferences a null instance. Reads and writes
 * reach PlayerPrefs only when StoreLocally is true; otherwise setters do nothing and getters
 * return the caller's default, so stored settings such as mute flags revert to their defaults.
 * DeleteKey, DeleteAll and HasKey act on PlayerPrefs whatever StoreLocally holds.
 */
using UnityEngine;

public class StorageManager : MonoBehaviour
{
    private static StorageManager instance;

    /// <summary>
    /// Inspector switch; while false, every Set does nothing and every Get returns its default
    /// argument.
    /// </summary>
    public bool StoreLocally = false;


    public static StorageManager GetInstance()
    {
        return instance;
    }


    #region UNITY_CALLS

    void Awake()
    {
        DebugManager.Print("StorageManager::Awake()");

        // A second StorageManager leaves the instance untouched and stays alive, unused by the
        // static calls.
        if (instance == null)
            instance = this;
        else
            return;
    }

    #endregion

    #region METHODS

    public static void SetInt(string key, int value)
    {
        instance.SetIntImpl(key, value);
    }

    public static void SetFloat(string key, float value)
    {
        instance.SetFloatImpl(key, value);
    }

    public static void SetString(string key, string value)
    {
        instance.SetStringImpl(key, value);
    }


    public static int GetInt(string key, int value = 0)
    {
        return instance.GetIntImpl(key, value);
    }

    public static float GetFloat(string key, float value = 0.0f)
    {
        return instance.GetFloatImpl(key, value);
    }

    public static string GetString(string key, string value = "")
    {
        return instance.GetStringImpl(key, value);
    }

    public static void DeleteKey(string key)
    {
        instance.DeleteKeyImpl(key);
    }

    public static void DeleteAll()
    {
        instance.DeleteAllImpl();
    }

    public static bool HasKey(string key)
    {
        return instance.HasKeyImpl(key);
    }


    void SetIntImpl(string key, int value)
    {
        if( StoreLocally )
        {
            PlayerPrefs.SetInt(key, value);
        }
    }

    void SetFloatImpl(string key, float value)
    {
        if (StoreLocally)
        {
            PlayerPrefs.SetFloat(key, value);
        }
    }

    void SetStringImpl(string key, string value)
    {
        if (StoreLocally)
        {
            PlayerPrefs.SetString(key, value);
        }
    }

    /// <summary>
    /// With StoreLocally off the value stored earlier is not read either, even when PlayerPrefs
    /// holds one.
    /// </summary>
    int GetIntImpl(string key, int defaultValue)
    {
        if (StoreLocally)
        {
            return PlayerPrefs.GetInt(key, defaultValue);
        }

        return defaultValue;
    }

    string GetStringImpl(string key, string defaultValue)
    {
        if (StoreLocally)
        {
            return PlayerPrefs.GetString(key, defaultValue);
        }

        return defaultValue;
    }

    float GetFloatImpl(string key, float defaultValue)
    {
        if (StoreLocally)
        {
            return PlayerPrefs.GetFloat(key, defaultValue);
        }

        return defaultValue;
    }

    /// <summary>
    /// Applies whether or not StoreLocally is set.
    /// </summary>
    void DeleteKeyImpl(string key)
    {
        PlayerPrefs.DeleteKey(key);
    }

    void DeleteAllImpl()
    {
        PlayerPrefs.DeleteAll();
    }

    bool HasKeyImpl(string key)
    {
        return PlayerPrefs.HasKey(key);
    }
    #endregion
}
