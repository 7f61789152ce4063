using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns the hats: hands out fresh hat instances, and keeps which hats are unlocked, which one is
/// selected, which are new, and whether the golden hat was bought (all through StorageManager).
/// </summary>
public class HatManager : MonoBehaviour
{
    // Singleton Instance.
    private static HatManager instance;

    /// <summary>
    /// Rarity of a hat. The names are part of sprite paths (ui/bullet_&lt;rarity&gt;,
    /// ui/hat_background_(un)selected_&lt;rarity&gt;) and the order drives the hat grid's sort.
    /// </summary>
    public enum HatRarity
    {
        Common,
        Rare,
        Epic,
        Legendary,
        Goldenhat
    }

    // Storage Tags
    public const string SELECTED_HAT_TAG = "SELECTED_HAT_TAG";
    public const string HAT_UNLOCKED_TAG = "HAT_UNLOCKED_TAG";              // + hat id
    public const string HAT_NEW_TAG = "HAT_NEW_TAG";                        // + hat id
    public const string GOLDEN_HAT_UNLOCKED_TAG = "GOLDEN_HAT_UNLOCKED_TAG";

    // The hat every player owns from the start, and selected by default.
    public const int DEFAULT_HAT_ID = 0;

    // Hat prefabs, set by the scene; a hat's Id is its index here.
    public Hat[] Hats;

    public static HatManager GetInstance()
    {
        return instance;
    }

    public void Awake()
    {
        DebugManager.Print("HatManager::Awake()");

        if (instance != null)
        {
            DestroyImmediate(this);
            return;
        }

        instance = this;

        DontDestroyOnLoad(this);
    }

    #region Getting hats

    /// <summary>
    /// A new instance of the hat with this id (= index in Hats), its Locked flag set.
    /// The caller owns it.
    /// </summary>
    public Hat GetHat(int id)
    {
        DebugManager.Print("HatManager::GetHat()", id);

        Hat objHat = Instantiate(Hats[id]);
        objHat.Locked = IsHatLocked(id);
        return objHat;
    }

    /// <summary>
    /// A new instance of the selected hat.
    /// </summary>
    public Hat GetSelectedHat()
    {
        return GetHat(GetSelectedHatIndex());
    }

    /// <summary>
    /// A new instance of any hat, locked or not.
    /// </summary>
    public Hat GetRandomHat()
    {
        return GetHat(Random.Range(0, Hats.Length));
    }

    /// <summary>
    /// A new instance of one of the unlocked hats (the default hat is always one).
    /// </summary>
    public Hat GetRandomUnlockedHat()
    {
        List<int> arrUnlocked = new List<int>();
        for (int i = 0; i < Hats.Length; i++)
        {
            if (!IsHatLocked(i))
                arrUnlocked.Add(i);
        }

        return GetHat(arrUnlocked[Random.Range(0, arrUnlocked.Count)]);
    }

    #endregion

    #region Selection

    /// <summary>
    /// Id of the selected hat.
    /// </summary>
    public int GetSelectedHatIndex()
    {
        return StorageManager.GetInt(SELECTED_HAT_TAG, DEFAULT_HAT_ID);
    }

    public void SelectHat(int id)
    {
        DebugManager.Print("HatManager::SelectHat()", id);

        StorageManager.SetInt(SELECTED_HAT_TAG, id);
    }

    #endregion

    #region Locks

    /// <summary>
    /// Is this hat still locked? The golden hat is locked until bought.
    /// </summary>
    public bool IsHatLocked(int id)
    {
        if (id == GetGoldenHatId())
            return IsGoldenHatLocked();

        return StorageManager.GetInt(HAT_UNLOCKED_TAG + id, id == DEFAULT_HAT_ID ? 1 : 0) == 0;
    }

    /// <summary>
    /// Is the hat flagged new (unlocked and not looked at yet)?
    /// </summary>
    public bool IsHatNew(int id)
    {
        return StorageManager.GetInt(HAT_NEW_TAG + id, 0) == 1;
    }

    public bool IsGoldenHatLocked()
    {
        return StorageManager.GetInt(GOLDEN_HAT_UNLOCKED_TAG, 0) == 0;
    }

    /// <summary>
    /// Unlocks the golden hat (bought or restored) and flags it new the first time.
    /// </summary>
    public void UnlockGoldenHat()
    {
        DebugManager.Print("HatManager::UnlockGoldenHat()");

        if (!IsGoldenHatLocked())
            return;

        StorageManager.SetInt(GOLDEN_HAT_UNLOCKED_TAG, 1);

        int nGoldenId = GetGoldenHatId();
        if (nGoldenId >= 0)
            StorageManager.SetInt(HAT_NEW_TAG + nGoldenId, 1);
    }

    /// <summary>
    /// Unlocks one random locked hat (never the golden one, which is bought), flags it new and
    /// returns a new instance of it. Returns null when every such hat is already unlocked.
    /// This is what opening a chest does.
    /// </summary>
    public Hat UnlockRandomHat()
    {
        DebugManager.Print("HatManager::UnlockRandomHat()");

        List<int> arrLocked = GetLockedHatIds();
        if (arrLocked.Count == 0)
            return null;

        int id = arrLocked[Random.Range(0, arrLocked.Count)];

        StorageManager.SetInt(HAT_UNLOCKED_TAG + id, 1);
        StorageManager.SetInt(HAT_NEW_TAG + id, 1);

        return GetHat(id);
    }

    /// <summary>
    /// Are all the hats that chests give (every hat but the golden one) unlocked?
    /// </summary>
    public bool AllHatsUnlocked()
    {
        return GetLockedHatIds().Count == 0;
    }

    public int GetTotalHatsNumber()
    {
        return Hats.Length;
    }

    public int GetUnlockedHatsNumber()
    {
        int nCount = 0;
        for (int i = 0; i < Hats.Length; i++)
        {
            if (!IsHatLocked(i))
                nCount++;
        }
        return nCount;
    }

    /// <summary>
    /// Coins multiplier: the golden hat doubles the cash.
    /// </summary>
    public int GoldenMultiplier()
    {
        return IsGoldenHatLocked() ? 1 : 2;
    }

    #endregion

    #region Helpers

    // Id of the golden hat (the hat of rarity Goldenhat), or -1 if there is none.
    private int GetGoldenHatId()
    {
        for (int i = 0; i < Hats.Length; i++)
        {
            if (Hats[i].Rarity == HatRarity.Goldenhat)
                return i;
        }
        return -1;
    }

    // Ids of the locked hats, apart from the golden one.
    private List<int> GetLockedHatIds()
    {
        List<int> arrLocked = new List<int>();
        int nGoldenId = GetGoldenHatId();

        for (int i = 0; i < Hats.Length; i++)
        {
            if (i != nGoldenId && IsHatLocked(i))
                arrLocked.Add(i);
        }
        return arrLocked;
    }

    #endregion
}
