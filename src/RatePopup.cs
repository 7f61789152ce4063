using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The rate-the-game popup's extra buttons (on PopupManager's Special2 prefab, beside its Popup);
/// PopupManager wires them when it creates the popup.
/// </summary>
public class RatePopup : MonoBehaviour
{
    public Button Later, Rate;
}
