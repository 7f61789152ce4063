using UnityEngine;

/// <summary>
/// The screens' access to the coin wallet. The balance itself is UserManager's (key COINS,
/// starting with the skin's STARTING_COINS); this adds the last amount received and purchases
/// with a success callback.
/// </summary>
public class CoinsManager : MonoBehaviour
{
    // Singleton Instance.
    private static CoinsManager instance;

    // Amount of the last AddCoins (shown as "+N" on the end screen, and doubled by a video).
    private int m_nLastReceivedAmmount = 0;

    public static CoinsManager GetInstance()
    {
        return instance;
    }

    public void Awake()
    {
        DebugManager.Print("CoinsManager::Awake()");

        if (instance != null)
        {
            DestroyImmediate(this);
            return;
        }

        instance = this;

        DontDestroyOnLoad(this);
    }

    /// <summary>
    /// Adds coins to the wallet and remembers the amount as the last received.
    /// </summary>
    public void AddCoins(int coins)
    {
        DebugManager.Print("CoinsManager::AddCoins()", coins);

        m_nLastReceivedAmmount = coins;
        UserManager.AddCoins(coins);
    }

    /// <summary>
    /// The amount of the last AddCoins, 0 before any.
    /// </summary>
    public int GetLastReceivedAmmount()
    {
        return m_nLastReceivedAmmount;
    }

    /// <summary>
    /// The wallet's balance.
    /// </summary>
    public int GetCoinAmmount()
    {
        return UserManager.GetCoins();
    }

    /// <summary>
    /// Pays cost from the wallet and calls onSuccess, if the wallet holds enough;
    /// otherwise does nothing.
    /// </summary>
    public void PurchaseWithCoins(int cost, Util.GenericCallback onSuccess)
    {
        DebugManager.Print("CoinsManager::PurchaseWithCoins()", cost);

        if (!UserManager.CanBuy(cost))
            return;

        UserManager.Buy(cost);

        if (onSuccess != null)
            onSuccess();
    }
}
