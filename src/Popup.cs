using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A popup message box (on each of PopupManager's popup prefabs). PopupManager creates, queues,
/// animates and destroys it; each button runs its callback, then asks PopupManager to hide the
/// popup.
/// </summary>
public class Popup : MonoBehaviour
{
    // Scale of the popup when it starts to appear and when it is fully shown.
    public static float MIN_SIZE = 0.1f;
    public static float MAX_SIZE = 1f;

    // Screen dimmer behind the popup; PopupManager fades its alpha.
    public Image PopupDimmer;

    // The popup's panel; PopupManager scales it in and out.
    public GameObject PopupShadow;

    // The popup's canvas; PopupManager gives it the scene's camera.
    public Canvas PopupCanvas;

    public Text PopupTextTitle;
    public Text PopupTextMessage;

    public Button OK, Cancel, Close;

    // Run when the matching button is pressed, before the popup hides.
    public Util.GenericCallback OKCallback;
    public Util.GenericCallback CancelCallback;
    public Util.GenericCallback CloseCallback;

    public void Awake()
    {
        DebugManager.Print("Popup::Awake()");

        if (OK != null)
            OK.onClick.AddListener(OnOK);
        if (Cancel != null)
            Cancel.onClick.AddListener(OnCancel);
        if (Close != null)
            Close.onClick.AddListener(OnClose);
    }

    public void SetTitle(string title)
    {
        DebugManager.Print("Popup::SetTitle()", title);
        PopupTextTitle.text = title;
    }

    public void SetMessage(string message)
    {
        DebugManager.Print("Popup::SetMessage()", message);
        PopupTextMessage.text = message;
    }

    public void SetTitleSize(int size)
    {
        DebugManager.Print("Popup::SetTitleSize()", size);
        PopupTextTitle.fontSize = size;
    }

    #region Buttons

    private void OnOK()
    {
        DebugManager.Print("Popup::OnOK()");
        Press(OKCallback);
    }

    private void OnCancel()
    {
        DebugManager.Print("Popup::OnCancel()");
        Press(CancelCallback);
    }

    private void OnClose()
    {
        DebugManager.Print("Popup::OnClose()");
        Press(CloseCallback);
    }

    // Runs the button's callback, then hides the popup.
    private void Press(Util.GenericCallback callback)
    {
        if (callback != null)
            callback();

        PopupManager.GetInstance().Hide();
    }

    #endregion
}
