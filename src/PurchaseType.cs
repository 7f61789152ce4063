/// <summary>
/// What a PurchaseOffer is paid with and what PurchaseManager does with it.
/// </summary>
public enum PurchaseType
{
    IAP_PURCHASE,
    COIN_PURCHASE,
    FACEBOOK_INVITE,
    FACEBOOK_CONNECT,
    VIDEO_ADCOLONY,
    ENDLESS
}
