using UnityEngine;

/// <summary>
/// The hat select screen's button that buys a chest with coins. HatSelectScreen reads Cost and
/// asks IsActive before it takes the coins.
/// </summary>
public class CoinsButton : MonoBehaviour
{
    /// <summary>
    /// Coins a chest costs.
    /// </summary>
    public int Cost = 100;

    /// <summary>
    /// Determines whether a chest can be bought: the coins cover Cost and a hat is still locked.
    /// </summary>
    /// <returns><c>true</c> if active; otherwise, <c>false</c>.</returns>
    public bool IsActive()
    {
        return CoinsManager.GetInstance().GetCoinAmmount() >= Cost && !HatManager.GetInstance().AllHatsUnlocked();
    }
}
