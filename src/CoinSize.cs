/// <summary>
/// Coin picture sizes; the value indexes PurchaseManager's small, medium and large coin textures.
/// </summary>
public enum CoinSize
{
    Small = 0,
    Medium = 1,
    Large = 2
}
