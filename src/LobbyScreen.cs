/*
 * Shows the online matchmaking lobby: the local player and hat stand on the left platform while a
 * PlayerIO match is searched for. Awake registers the screen as a PlayerIO listener and starts a
 * stopwatch; a "Match" message fills the right platform with the opponent's player and hat. Cancel
 * leaves the session and goes back, and when the stopwatch passes Timeout seconds a popup offers
 * to retry or go back. OnDestroy unregisters the listener.
 */
using PlayerIOClient;
using UnityEngine;

public class LobbyScreen : BaseScreen, IPlayerIoListener
{
  // Constants
  public float OrthographicSize = 9.5f;

  // Variables
  private PlayerModel m_objLeftModel, m_objRightModel;
  /// <summary>
  /// Started in Awake, reset when the timeout popup opens and restarted only if the player chooses
  /// to keep searching.
  /// </summary>
  private System.Diagnostics.Stopwatch m_swTimeoutTimer = new System.Diagnostics.Stopwatch();

  // Editor
  public GameObject LeftPlatform, RightPlatform, SpinningBall;
  public ClickableSprite CancelButton;
  public TextMesh SearchingText;
  public float Timeout;

  #region Init

  public override void Awake()
  {
    // Base
    base.Awake();

    // Camera setup
    Camera.main.orthographicSize = OrthographicSize * ((float)Screen.height / Screen.width);

    // Register playerio messages
    PlayerIoManager.GetInstance().RegisterListener(this);

    // Start timer
    m_swTimeoutTimer.Start();

    // Set up left player model
    SetPlayerModel(ref m_objLeftModel, LeftPlatform, -1, -1);

    // Cancelling leaves the match search without automatic reconnection and returns to the
    // previous state.
    CancelButton.OnClick += delegate (int id)
    {
      SoundManager.GetInstance().PlaySound("snd_buttonclick", false, 0.4f);
      PlayerIoManager.GetInstance().WantsToReconnectImmediately(false);
      PlayerIoManager.GetInstance().Disconnect();
      PlayerIoManager.GetInstance().SetMatchStatus(false);
      NavManager.GetInstance().SendEvent("back");
      // Clearing the handler makes later presses do nothing.
      CancelButton.OnClick = null;
    };
  }


  public override void OnDestroy()
  {
    base.OnDestroy();
    // Unregistering here stops messages reaching this destroyed screen.
    PlayerIoManager.GetInstance().UnregisterListener(this);
  }

  public override void AnimateOut(ButtonCallback cbAnimateOut)
  {
    Dimmer objDimmer = gameObject.AddComponent<Dimmer>();
    objDimmer.Init(false, true, true);
    objDimmer.Callback = delegate
    {
      cbAnimateOut.Invoke();
    };
  }

  #endregion

  private void SetPlayerModel(ref PlayerModel model, GameObject platform, int playerId = -1, int hatId = -1)
  {
    if (model != null)
    {
      Destroy(model.gameObject);
    }
    // A negative playerId or hatId uses the locally selected player or hat; otherwise the ids from
    // the opponent's message are used.
    model = playerId < 0 ? PlayerManager.GetInstance().GetSelectedPlayerModel() : PlayerManager.GetInstance().GetPlayerModel(playerId, false);
    model.transform.parent = platform.transform;
    model.transform.position = platform.transform.position;
    model.transform.localScale = Vector3.one * .7f;
    model.SetInPosition(2);

    Hat objHat = hatId < 0 ? HatManager.GetInstance().GetSelectedHat() : HatManager.GetInstance().GetHat(hatId);
    objHat.HideLock();
    model.SetHat(objHat);

    // The platform is animated to x = ±7 over 1, keeping the sign of its current x, so the left
    // platform goes to -7 and the right to 7.
    AnimationManager.GetInstance().StartAnimation(platform, new Vector3(System.Math.Sign(platform.transform.position.x) * 7f, platform.transform.position.y, platform.transform.position.z), 1f);
  }

  #region PlayerIO events

  public void GotMessage(Message message)
  {
    if (message.Type == "Match")
    {
      // Once matched, cancelling is no longer offered and the searching indicators are hidden.
      CancelButton.gameObject.SetActive(false);
      int hatId = message.GetInt(0);
      int playerId = message.GetInt(1);
      SetPlayerModel(ref m_objRightModel, RightPlatform, playerId, hatId);
      SpinningBall.SetActive(false);
      SearchingText.gameObject.SetActive(false);
    }
  }

  #endregion

  private void Update()
  {
    // Searching timeout!
    if (m_swTimeoutTimer.Elapsed.TotalSeconds > Timeout)
    {
      // Reset stops the stopwatch, so the popup appears only once until OK restarts it.
      m_swTimeoutTimer.Reset();
      Popup objPopup = PopupManager.GetInstance().CreatePopup(PopupManager.PopupType.Default);
      objPopup.SetTitle("No opponents found. Keep trying?");

      objPopup.CancelCallback = delegate
      {
        NavManager.GetInstance().SendEvent("back");
      };
      // Closing the popup behaves like cancelling and goes back.
      objPopup.CloseCallback = objPopup.CancelCallback;
      objPopup.OKCallback = delegate
      {
        SpinningBall.SetActive(true);
        // Keep trying rejoins if not in a room, otherwise asks the manager to reconnect
        // immediately.
        if (!PlayerIoManager.GetInstance().IsInRoom())
        {
          PlayerIoManager.GetInstance().JoinRoom(null);
        }
        else
        {
          PlayerIoManager.GetInstance().WantsToReconnectImmediately(true);
        }
        m_swTimeoutTimer.Start();
      };

      // The search connection is dropped while the popup is waiting for an answer.
      PlayerIoManager.GetInstance().Disconnect();
      SpinningBall.SetActive(false);
      PopupManager.GetInstance().Show(objPopup);
    }
  }
}
