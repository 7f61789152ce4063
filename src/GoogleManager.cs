using UnityEngine;

/// <summary>
/// The store the hat select screen buys the golden hat through. It holds no store of its own: the
/// product id is AppleManager's and the purchase goes through AppleManager's store, so the
/// callback runs only when the store reports the product bought.
/// </summary>
public class GoogleManager : MonoBehaviour
{
    static GoogleManager instance = null;

    /// <summary>
    /// The golden hat's product id, the same one AppleManager registers with the store.
    /// </summary>
    public const string GOLDEN_HAT_ID = AppleManager.GOLDEN_HAT_ID;

    private void Awake()
    {
        DebugManager.Print("GoogleManager::Awake()");
        if(instance == null)
        {
            instance = this;
        }
        else
        {
            DestroyImmediate(this);
        }
    }

    public static GoogleManager GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// Buys a product.
    /// </summary>
    /// <param name="productId">the product id.</param>
    /// <param name="onSuccess">called once the store reports the product bought; never on failure.</param>
    public void PurchaseItem(string productId, Util.GenericCallback onSuccess)
    {
        DebugManager.Print("GoogleManager::PurchaseItem()", productId);
        AppleManager.GetInstance().PurchaseItem(productId, delegate
        {
            onSuccess();
        });
    }
}
