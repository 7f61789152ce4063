/*
 * Holds player-wide state in statics: coin and distance totals cached in fields that start at -1
 * and load lazily from StorageManager, plus the results of the last game. Balance changes call
 * GetCoins first so the cache is loaded, then write COINS back and highlight the purchase overlay.
 * CanBuy and CheckCanBuyWithPopup gate spending before Buy. RetrieveCoins fetches pending server
 * coins and credits them in a coroutine run on the caller's MonoBehaviour.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class UserManager : MonoBehaviour
{
    // MEMBERS

    public static bool NewGame = false;
    public static bool CoinsToAdd = false;
    public static bool DistanceToAdd = false;
    public static string EncryptedMessage;
    public static int LastScore = 0;
    public static int LastDistance = 0;
    public static int LastReward = 0;
    public static string LastOpponent = string.Empty;
    public static bool LastWin = false;
    public static Texture2D Avatar;
    public static bool ColorblindMode = false;
    public static TauntManager.Taunt LastTaunt;

    // PRIVATE MEMBERS
    private static int s_nCoins = -1;
    /// <summary>
    /// -1 marks the total as not yet loaded; GetDistance fills it from TOTALDISTANCE.
    /// </summary>
    private static int s_nTotalDistance = -1;

    private static Util.GenericCallback eu;

    public static void SetCoins(int coins)
    {
        DebugManager.Print("UserManager::SetCoins()", coins);
        // Sets only the cache; nothing is written to storage here, so the value persists only once
        // Buy or AddCoins saves COINS.
        s_nCoins = coins;
    }

    public static int GetCoins()
    {
        if (s_nCoins < 0)
        {
            // The skin's STARTING_COINS, or 10000 when it is absent, is passed as the default to
            // StorageManager.GetInt; a non-numeric skin value makes int.Parse throw.
            s_nCoins = StorageManager.GetInt("COINS", int.Parse(SkinManager.GetVar("STARTING_COINS") ?? "10000"));
        }
        return s_nCoins;
    }

    public static void SetDistance(int distance)
    {
        DebugManager.Print("UserManager::SetDistance()", distance);
        s_nTotalDistance = distance;
    }

    public static int GetDistance()
    {
        if (s_nTotalDistance < 0)
        {
            s_nTotalDistance = StorageManager.GetInt("TOTALDISTANCE", 0);
        }
        return s_nTotalDistance;
    }

    public static bool CanBuy(int coins)
    {
        DebugManager.Print("UserManager::CanBuy()", coins, s_nCoins);
        // Called for its side effect of loading the cache; the comparison reads s_nCoins, so 500
        // coins and a price of 500 returns true.
        GetCoins();
        return coins <= s_nCoins;
    }

    public static bool CheckCanBuyWithPopup(int coins)
    {
        // The default yes-action opens the CoinCarousel screen, and there is no no-action.
        return CheckCanBuyWithPopup(coins, null, () => { ScreenManager.GetInstance().Go("CoinCarousel"); });
    }

    public static bool CheckCanBuyWithPopup(int coins, Util.GenericCallback cbNo, Util.GenericCallback cbYes)
    {
        return CheckCanBuyWithPopup(coins, cbNo, cbYes, false);
    }

    public static bool CheckCanBuyWithPopup(int coins, Util.GenericCallback cbNo, Util.GenericCallback cbYes, bool attemptDirectPurchase)
    {
        DebugManager.Print("UserManager::CheckCanBuyWithPopup()", coins, s_nCoins, cbNo, cbYes, attemptDirectPurchase);

        // This is the only place that returns true, for a zero price or an affordable one; every
        // later path returns false.
        if (coins == 0 || CanBuy(coins))
            return true;

        if (!ConnectionManager.HasConnection())
            return false;

        if (attemptDirectPurchase && ConnectionManager.HasConnection())
        {
            DebugManager.Print("UserManager::CheckCanBuyWithPopup()", "Attempt direct purchase");
            try
            {
                // Takes the first offer whose Sku matches; an exception during the lookup is
                // swallowed and falls through to the final return.
                PurchaseOffer[] offers = PurchaseManager.GetInstance().GetOffers();
                PurchaseOffer best = null;

                foreach (PurchaseOffer offer in offers)
                {
                    if (offer.Sku == "scroller.coinpacka")
                    {
                        best = offer;
                        break;
                    }
                }

                DebugManager.Print("UserManager::CheckCanBuyWithPopup()", "Best Offer", best);

                if (best != null)
                    return false;

            }
            catch
            {

            }
        }

        DebugManager.Print("UserManager::CheckCanBuyWithPopup()", "Last Resort");
        return false;
    }

    public static void Buy(int coins)
    {
        DebugManager.Print("UserManager::Buy()", coins, s_nCoins);
        // Zero and negative amounts are ignored, so Buy cannot add coins.
        if (coins <= 0)
            return;

        // The cache is loaded first so the -1 marker is never decremented; a stored 1200 and
        // Buy(300) save 900.
        GetCoins();
        // No balance check happens here; CanBuy is the check.
        s_nCoins -= coins;
        StorageManager.SetInt("COINS", s_nCoins);
        // DontRequireReceiver keeps SendMessage from raising an error when nothing on the overlay
        // has a Highlight method.
        OverlayManager.GetInstance().GetOverlay("PurchaseOverlay").GetComponent<PurchaseOverlay>().SendMessage("Highlight", SendMessageOptions.DontRequireReceiver);
    }

    public static void AddCoins(int coins)
    {
        DebugManager.Print("UserManager::AddCoins()", coins, s_nCoins);
        if (coins <= 0)
            return;

        GetCoins();
        s_nCoins += coins;
        StorageManager.SetInt("COINS", s_nCoins);
        OverlayManager.GetInstance().GetOverlay("PurchaseOverlay").GetComponent<PurchaseOverlay>().SendMessage("Highlight", SendMessageOptions.DontRequireReceiver);

        // Passes the new total balance, not the amount added.
        AchievementManagerOLD.GetInstance().Track("COINS_MAX", s_nCoins, AchievementManagerOLD.TargetType.IfLarger);
    }

    public static void AddDistance(int distance)
    {
        DebugManager.Print("UserManager::AddDistance()", distance, s_nTotalDistance);
        // Non-positive distances are ignored.
        if (distance <= 0)
            return;

        GetDistance();
        s_nTotalDistance += distance;
        StorageManager.SetInt("TOTALDISTANCE", s_nTotalDistance);
    }

    public static void SwitchColorblind()
    {
        DebugManager.Print("UserManager::SwitchColorblind()", ColorblindMode);
        ColorblindMode = !ColorblindMode;
        // Persisted as 1 or 0 under COLORBLIND.
        StorageManager.SetInt("COLORBLIND", ColorblindMode ? 1 : 0);
    }

    public static void Rate()
    {
        DebugManager.Print("UserManager::Rate()");
        // The RATE achievement is queued before the store page for the skin's BundleIdentifier
        // opens.
        AchievementManagerOLD.GetInstance().DelayedTrack("RATE");
        Application.OpenURL("market://details?id=" + SkinManager.GetVar("BundleIdentifier"));
    }

    public static void PublishUser(MonoBehaviour parent, string userName, string facebookId)
    {
        DebugManager.Print("UserManager::PublishUser()", userName, facebookId);
        // The stored UNIQUE_ID and the name are escaped; facebookId is appended as given.
        string url = "https://game-config.example/config/pathfinder/publishuser.php?id=" + WWW.EscapeURL(StorageManager.GetString("UNIQUE_ID", string.Empty))
                    + "&name=" + WWW.EscapeURL(userName)
                    + "&fbid=" + facebookId;
        ConnectionManager.GetInstance().GetFile(url, null);
    }

    public static void PublishChallenge(string id, MonoBehaviour parent, bool completed)
    {
        DebugManager.Print("UserManager::PublishChallenge()", id, completed);
    }

    public static void PublishTheme(string id, MonoBehaviour parent)
    {
        DebugManager.Print("UserManager::PublishTheme()", id);
    }

    public static void PublishCoins(MonoBehaviour parent)
    {
        DebugManager.Print("UserManager::PublishCoins()");
    }

    public static void RetrieveCoins(MonoBehaviour parent, Util.GenericCallback callback)
    {
        DebugManager.Print("UserManager::RetrieveCoins()", callback);
        GetCoins();
        // The user id is appended without escaping.
        string request = "https://game-config.example/config/pathfinder/getcoins.php?userid=" + StorageManager.GetString("UNIQUE_ID", string.Empty);

        ConnectionManager.GetInstance().GetFile(request, delegate(WWW webRequest)
            {
                DebugManager.Print("UserManager::RetrieveCoins()", "RETURN", request);

                // Parsing runs as a coroutine on parent, so parent must be an active MonoBehaviour
                // when the request returns.
                parent.StartCoroutine(RetrieveCoinsCallback(webRequest, callback));
            });
    }

    static IEnumerator RetrieveCoinsCallback(WWW webRequest, Util.GenericCallback callback)
    {
        DebugManager.Print("UserManager::RetrieveCoinsCallback()", webRequest, callback);

        // With no request or no text the callback still runs, and nothing is credited.
        if (webRequest == null || webRequest.text == null)
        {
            if (callback != null) callback();
            yield break;
        }

        JSONNode root = JSON.Parse(webRequest.text);
        try
        {
            if (root != null)
            {
                // Only a positive pending_coins is credited, through AddCoins, which saves the
                // balance and highlights the overlay.
                int receiveCoins = root["pending_coins"].AsInt;
                DebugManager.Print("UserManager::RetrieveCoinsCallback()", "RECEIVED", receiveCoins);
                if (receiveCoins > 0)
                    AddCoins(receiveCoins);
            }

            // Leaving through yield break still runs the finally block.
            yield break;
        }
        catch (System.Exception globalE)
        {
            DebugManager.Assert(false, "RETRIEVE COINS " + globalE.Message, "ASSERT UM");
            yield break;
        }
        finally
        {
            // Runs after the parsed path, whether coins were added or an exception was logged.
            if (callback != null) callback();
        }
    }

    private static string GenerateEncryptedMessage()
    {

        DebugManager.Print("UserManager::GenerateEncryptedMessage()");

        string encryptedMsg = string.Empty;

        // let's make the score string and encrypt it to make it easy for
        // the server to decrypt
        string msg = string.Empty + LastScore.ToString().Length + LastScore + Util.ToHex(ConstantManager.COLORS[0]) + Util.ToHex(ConstantManager.BK_COLORS[0]) + LastTaunt.Text;

        foreach (char c in msg)
            encryptedMsg += (char)(c + (char)1);

        // Escaped so the result can sit in a query string.
        encryptedMsg = WWW.EscapeURL(encryptedMsg);

        return encryptedMsg;
    }

    public static void Share(string name = "")
    {
        DebugManager.Print("UserManager::Share()");
        string shareText = SkinManager.GetVar("ShareDescription") ?? "No description";
        string shareHashTag = SkinManager.GetVar("ShareLink") ?? "www.game.com";
        string shareImageUrl = "https://game-config.example/config/pathfinder/generator/swipeycircle.php?id=" + GenerateEncryptedMessage();

        // Sends a Social event with action Share.
        TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Social, "Share");
    }

    public static void LeaderboardScreenCallback()
    {
        DebugManager.Print("UserManager::LeaderboardScreenCallback()");

        // Returns early when the connection check fails.
        if (!ConnectionManager.CheckConnectionWithPopup())
            return;
    }
}
