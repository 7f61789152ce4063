/*
 * Runs the hat selection screen: a scrollable grid of every hat, a preview of the current player
 * model wearing the selected hat, daily quests, and buttons for playing, buying chests and
 * watching a reward video. Awake does all setup in one pass: it parents each hat under
 * HatListAnchor, gives it a background, sorts the list, places it in a grid and wires click
 * handlers that call UpdateHat and HatManager.SelectHat. Update then turns single-finger drags
 * into a vertical offset for HatListAnchor and drives the quest reward and countdown display.
 * m_bIsScrolling is shared between Update and the hat release handlers, so a drag ending on a hat
 * does not also select it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class HatSelectScreen : BaseScreen
{

  // Constants
  public float OrthographicSize = 9.5f;
  /// <summary>
  /// Scroll positions are stored in these units per world unit: m_vecScrollPos.y of 50 moves the
  /// anchor 0.5 world units.
  /// </summary>
  private float m_fScrollSpeed = 100;
  /// <summary>
  /// Storage key holding a count; the timer button only appears once it is greater than 1.
  /// </summary>
  public static string PLAYED_AT_LEAST_TWO_GAMES_TAG = "PLAYED_AT_LEAST_TWO_GAMES_TAG";

  // Editor
  public int Columns;
  public GameObject TutorialHighlight;
  public GameObject HatListAnchor, Platform;
  public QuestHolder Quests;
  public DissapearingCoin[] DissapearingCoins;
  public HatBackground HatBackground;
  public TextMesh QuestsCounter, HatName, UnlockedHatsNumber, TotalHatsNumber;
  public SpriteRenderer RarityBullet;
  public ClickableSprite PreviousButton, NextButton, PlayButton, CoinsButton, TimerButton;
  public float CellSize, HatSize;

  // Variables
  private Rect m_recHome;
  private Texture2D m_texHome;
  public GUIStyle StlHome;
  private float m_fAnchorOrigin;
  private List<int> m_arrActiveTouches = new List<int> ();
  private List<float> m_arrScrollingBuffer = new List<float> ();
  private Vector2 m_vecScrollPos;
  /// <summary>
  /// Largest scroll distance in world units, taken from the lowest hat row in Awake.
  /// </summary>
  private float m_fScrollMax;
  private List<Hat> m_arrAllHats;
  /// <summary>
  /// Backgrounds keyed by hat Id, not by position in the sorted list.
  /// </summary>
  private Dictionary<int, HatBackground> m_arrAllHatBackgrounds;
  private PlayerModel m_objPlayerModel;
  private bool m_bAllQuestsCompleted;
  private int m_nHatId, m_nPlayerId, m_nMovingFingerId;
  /// <summary>
  /// Set by a hat release after a drag so that release is ignored; Update clears it when the finger
  /// lifts or no touch remains.
  /// </summary>
  private bool m_bTouchEnded;
  private bool m_bIsScrolling = false;
  private bool m_bIsTutorial = false;
  /// <summary>
  /// Blocks a second chest or reward video request while one is pending; reset when the video fails
  /// or is unavailable.
  /// </summary>
  private bool m_bGoingToHatOpen = false;
  /// <summary>
  /// Keeps a drag going after the first move past the 2 pixel threshold, even if later moves are
  /// smaller.
  /// </summary>
  private bool m_bScrolledInThePast = false;

  #region Init

  public override void Awake()
  {
    base.Awake();

    // A stored value of 0 (or none) means the first game has not been played; tutorial mode hides
    // the home, play, timer and quest controls.
    m_bIsTutorial = StorageManager.GetInt(MainLogic.FIRST_TIME_PLAYING_TAG, 0) == 0;

    // Create class vars
    m_arrAllHats = new List<Hat>();
    m_arrAllHatBackgrounds = new Dictionary<int, HatBackground>();

    // Init dimmer
    Dimmer objDimmer = gameObject.AddComponent<Dimmer>();
    objDimmer.Init(true, true, true);

    // Store variables
    float fWidth = 0;
    float fHeight = 0;
    // Square home button 0.4 screen units wide, 0.6 units in from the right edge and 0.1 down from
    // the top, in GUI coordinates whose origin is top-left.
    m_recHome = new Rect(Screen.width - ScreenManager.ScreenUnit * .6f, ScreenManager.ScreenUnit * .1f, ScreenManager.ScreenUnit * .4f, ScreenManager.ScreenUnit * .4f);
    m_texHome = new Texture2D(1, 1);
    m_nPlayerId = PlayerManager.GetInstance().GetSelectedPlayerId();

    // Set up player model
    SetPlayerModel(m_nPlayerId);

    // Move all hats under the anchor
    for (int i = 0; i < HatManager.GetInstance().Hats.Length; i++)
    {
      // Each hat is re-parented and rescaled in place, and its background is created here, before
      // any sorting.
      Hat objHat = HatManager.GetInstance().GetHat(i);
      objHat.transform.parent = HatListAnchor.transform;
      objHat.Renderer.transform.localPosition = Vector3.up * .3f;
      objHat.Renderer.transform.localRotation = Quaternion.Euler(0, 0, 0);
      objHat.Renderer.transform.localScale = Vector3.one * HatSize;

      // Golden hats use a fixed 0.85 scale instead of HatSize.
      if (objHat.Rarity == HatManager.HatRarity.Goldenhat)
      {
        objHat.Renderer.transform.localScale = Vector3.one * 0.85f;
      }
      Vector3 sizeV3 = objHat.Renderer.bounds.size;
      if (sizeV3.x > fWidth)
      {
        fWidth = sizeV3.x;
      }
      if (sizeV3.y > fHeight)
      {
        fHeight = sizeV3.y;
      }
      m_arrAllHats.Add(objHat);
      m_arrAllHatBackgrounds.Add(objHat.Id, Instantiate<HatBackground>(HatBackground));
      m_arrAllHatBackgrounds[objHat.Id].NewBanner.SetActive(HatManager.GetInstance().IsHatNew(objHat.Id));

      // Each pass ends by setting both sizes to 2.05, so after the loop every cell and collider is
      // 2.05 by 2.05 before CellSize is applied.
      fWidth = 2.05f;
      fHeight = 2.05f;
    }

    // Sort hats by rarity and lock, and add collider
    m_arrAllHats.Sort(delegate (Hat a, Hat b)
    {
      // Unlocked hats come first, ordered by descending rarity; locked hats follow in ascending
      // rarity, e.g. unlocked rarities 1 and 3 with a locked 2 give 3, 1, then 2.
      if (a.Locked && b.Locked)
      {
        return a.Rarity.CompareTo(b.Rarity);
      }
      else if (a.Locked)
      {
        return 1;
      }
      else if (b.Locked)
      {
        return -1;
      }
      else
      {
        return b.Rarity.CompareTo(a.Rarity);
      }
    });

    foreach (Hat currentHat in m_arrAllHats)
    {
      BoxCollider2D objCollider = currentHat.gameObject.AddComponent<BoxCollider2D>();
      // The collider is what lets ClickableSprite receive the touch release on the hat.
      objCollider.size = new Vector2(fWidth, fHeight);

      ClickableSprite objClick = currentHat.gameObject.AddComponent<ClickableSprite>();
      objClick.Id = currentHat.Id;
      objClick.OnRelease += delegate (int id)
      {
        // A release that ends a drag only clears the flag, so scrolling over a hat does not select
        // it.
        if (m_bIsScrolling)
        {
          m_bIsScrolling = false;
          return;
        }

        if (PopupManager.GetInstance().IsShowing())
        {
          return;
        }

        // A locked golden hat opens the purchase popup instead of being selected; unlocking
        // happens in the purchase callback.
        if (currentHat.Rarity == HatManager.HatRarity.Goldenhat && HatManager.GetInstance().IsGoldenHatLocked())
        {
          if (!PopupManager.GetInstance().IsShowing())
          {
            Popup objPopup = PopupManager.GetInstance().CreatePopup(PopupManager.PopupType.Special1);
            objPopup.SetTitle("Buy golden hat, double cash and remove ads");
            objPopup.OKCallback += delegate
            {
              TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Purchase, new string[] { "GoldenHat", "Buy" });

              GoogleManager.GetInstance().PurchaseItem(GoogleManager.GOLDEN_HAT_ID, delegate
              {
                HatManager.GetInstance().UnlockGoldenHat();
              });

              m_arrAllHatBackgrounds[currentHat.Id].NewBanner.SetActive(HatManager.GetInstance().IsHatNew(currentHat.Id));
            };
            PopupManager.GetInstance().Show(objPopup);
            TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Purchase, new string[] { "GoldenHat", "Open" });
          }
        }
        else
        {
          // Selecting the already selected hat or a locked one does nothing, not even the click
          // sound.
          if (m_nHatId != id && !HatManager.GetInstance().IsHatLocked(id))
          {
            SoundManager.GetInstance().PlaySound("snd_buttonclick", false, 0.4f);
            UpdateHat(id);
            HatManager.GetInstance().SelectHat(id);
          }
        }
      };
    }

    m_nHatId = HatManager.GetInstance().GetSelectedHatIndex();

    // Cell size becomes 2.05 times CellSize, used as the grid step below.
    fWidth *= CellSize;
    fHeight *= CellSize;

    for (int i = 0; i < m_arrAllHats.Count; i++)
    {
      m_arrAllHats[i].transform.localScale *= CellSize;
      m_arrAllHatBackgrounds[i].transform.localScale *= CellSize;
      m_arrAllHatBackgrounds[m_arrAllHats[i].Id].SetRarity(m_arrAllHats[i].Rarity);
    }

    // Place all hats
    m_fAnchorOrigin = HatListAnchor.transform.position.y;
    // Hats are placed row by row: with Columns 3, index 4 goes to column 1, row 1, at anchor x
    // plus one cell width and anchor y minus 0.95 of a cell height.
    for (int i = 0; i < m_arrAllHats.Count; i++)
    {
      Hat objHat = m_arrAllHats[i];

      Vector3 vecPosition = new Vector3(HatListAnchor.transform.position.x + fWidth * (i % Columns),
                                        HatListAnchor.transform.position.y - fHeight * (i / Columns) * .95f,
                                        HatListAnchor.transform.position.z);
      objHat.transform.position = vecPosition;
      // The background sits 0.1 behind and 0.3 above the hat, then becomes its child so it moves
      // and scales with it.
      m_arrAllHatBackgrounds[objHat.Id].transform.position = vecPosition + Vector3.forward * .1f + Vector3.up * .3f;
      m_arrAllHatBackgrounds[objHat.Id].transform.parent = objHat.transform;
      // Overwritten every pass, so it ends as the negated y of the last, lowest hat.
      m_fScrollMax = -vecPosition.y;
    }

    // Register buttons
    PreviousButton.OnClick += delegate
    {
      SoundManager.GetInstance().PlaySound("snd_buttonclick", false, 0.4f);
      // Switching player waits until the current model has loaded, then reapplies the selected hat
      // to the new model.
      if (m_objPlayerModel.IsLoaded())
      {
        SetPlayerModel(m_nPlayerId - 1);
        UpdateHat(m_nHatId);
      }
    };
    NextButton.OnClick += delegate
    {
      SoundManager.GetInstance().PlaySound("snd_buttonclick", false, 0.4f);
      if (m_objPlayerModel.IsLoaded())
      {
        SetPlayerModel(m_nPlayerId + 1);
        UpdateHat(m_nHatId);
      }
    };
    PlayButton.OnClick += delegate
    {
      SoundManager.GetInstance().PlaySound("snd_buttonclick", false, 0.4f);
      // Online states need a connection; the no-internet popup is only shown when no other popup
      // is open.
      if (NavManager.GetInstance().GetCurrentState().Id.Contains("Online") && !ConnectionManager.HasConnection())
      {
        Popup objPopupNoInternet = PopupManager.GetInstance().CreatePopup(PopupManager.PopupType.Default);
        objPopupNoInternet.SetTitle("No internet connection, please try again.");
        if (!PopupManager.GetInstance().IsShowing())
        {
          PopupManager.GetInstance().Show(objPopupNoInternet);
        }
      }
      else if (HatManager.GetInstance().IsHatLocked(m_nHatId))
      {
        Popup objPopupHatLocked = PopupManager.GetInstance().CreatePopup(PopupManager.PopupType.Default);
        objPopupHatLocked.SetTitle("Hat is locked!");
        PopupManager.GetInstance().Show(objPopupHatLocked);
      }
      else
      {
        // For online play the room is joined after the state event, and the Init message carries
        // the hat, player, start time in ticks, a fixed string and the player alias.
        if (NavManager.GetInstance().GetCurrentState().Id == "PreparingOnlineMultiplayer")
        {
          NavManager.GetInstance().SendEvent("to_play");
          PlayerIoManager.GetInstance().JoinRoom(delegate
          {
            MainLogic.InitTime = System.DateTime.UtcNow.Ticks;
            PlayerIoManager.GetInstance().Send("Init", m_nHatId, m_nPlayerId, MainLogic.InitTime, "rc2", AppleManager.GetInstance().GetPlayerAlias());
          });
          // Disabled so a second press cannot join again while the join is in progress.
          PlayButton.IsEnabled = false;
        }
        else
        {
          NavManager.GetInstance().SendEvent("to_level");
        }
      }
    };
    CoinsButton.OnClick += delegate
    {
      // The cost is read from the CoinsButton component; navigation to hat opening only happens
      // inside the purchase callback.
      if (CoinsButton.GetComponent<CoinsButton>().IsActive() && !m_bGoingToHatOpen)
      {
        m_bGoingToHatOpen = true;
        SoundManager.GetInstance().PlaySound("snd_buttonclick", false, 0.4f);
        int nCost = CoinsButton.GetComponent<CoinsButton>().Cost;
        CoinsManager.GetInstance().PurchaseWithCoins(nCost, delegate
        {
          if (!m_bIsTutorial)
          {
            AppleManager.GetInstance().ScheduleAllNotifications();
          }
          NavManager.GetInstance().SendEvent("to_hatopening");
        });
      }
    };
    TimerButton.OnClick += delegate
    {
      if (TimerButton.GetComponent<TimerButton>().IsActive() && !m_bGoingToHatOpen)
      {
        SoundManager.GetInstance().PlaySound("snd_buttonclick", false, 0.4f);
        TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Button, new string[] { "Press", "FreeHat" });

        m_bGoingToHatOpen = true;

        // Music is muted for the video and restored to its earlier state on both the reward and
        // the failure path.
        if (MarketingManager.GetInstance().IsRewardVideoAvailable ())
        {
          bool bMusicWasMuted = SoundManager.GetInstance().IsMusicMuted();
          SoundManager.GetInstance().SetMusicMuted(true);

          MarketingManager.GetInstance().ShowRewardVideo(delegate
          {
            SoundManager.GetInstance().SetMusicMuted(bMusicWasMuted);

            TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Adverts, new string[] { "RewardVideoFreeHat", "End" });
            
            // Stores the time of this free chest as a DateTime binary value converted to a string.
            StorageManager.SetString("LAST_FREE_CHEST", System.Convert.ToString(System.DateTime.Now.ToBinary()));
            
            NavManager.GetInstance().SendEvent("to_hatopening");
            
          }, delegate
          {
            // Closed or failed without its reward: the music and the chest buttons are as before.
            SoundManager.GetInstance().SetMusicMuted(bMusicWasMuted);
            m_bGoingToHatOpen = false;
          });

          TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Adverts, new string[] { "RewardVideoFreeHat", "Start" });
        }else{
          // The guard is released so the button can be pressed again after the popup.
          m_bGoingToHatOpen = false;
          Popup objPopup = PopupManager.GetInstance().CreatePopup(PopupManager.PopupType.Default);
          objPopup.SetTitle("Not available!");
          objPopup.SetMessage("Please try again later.");
          PopupManager.GetInstance().Show(objPopup);
        }
      }
    };

    // Update quests and purchase tokens
    TotalHatsNumber.text = "/" + HatManager.GetInstance().GetTotalHatsNumber();
    UnlockedHatsNumber.color = ConstantManager.GetInstance().QuestsGreen;
    UnlockedHatsNumber.text = string.Empty + HatManager.GetInstance().GetUnlockedHatsNumber();
    UpdateQuests();

    // The timer button needs a stored count of at least 2.
    TimerButton.gameObject.SetActive(StorageManager.GetInt(PLAYED_AT_LEAST_TWO_GAMES_TAG, 0) > 1);


    // Tutorial mode overrides the line above, leaving only the coins button and a highlight.
    if (m_bIsTutorial)
    {
      CoinsButton.gameObject.SetActive(true);
      TimerButton.gameObject.SetActive(false);
      PlayButton.gameObject.SetActive(false);
      Quests.gameObject.SetActive(false);

      TutorialHighlight.SetActive(true);
    }

    // Leaving any online session on entry, so a later online play starts from a fresh JoinRoom.
    PlayerIoManager.GetInstance().Disconnect();
  }

  public override void AnimateOut(ButtonCallback cbAnimateOut)
  {
    // A second Dimmer is added for the exit; the screen transition continues only when it calls
    // back.
    Dimmer objDimmer = gameObject.AddComponent<Dimmer>();
    objDimmer.Init(false, true, true);
    objDimmer.Callback = delegate
    {
      cbAnimateOut.Invoke();
    };
  }

  public override void OnDestroy()
  {
    base.OnDestroy();
  }

  public void Start()
  {
    // The orthographic size scales with the height-to-width ratio, e.g. 9.5 on a 1080×1920 screen
    // gives about 16.9.
    Camera.main.orthographicSize = OrthographicSize * ((float)Screen.height / Screen.width);
    UpdateHat(m_nHatId);
  }

  #endregion

  #region Hat management

  // Updates hat index
  private void UpdateHat(int id)
  {
    // The old selection's background loses its highlight before the new one gets it; m_nHatId must
    // already be a key in the backgrounds dictionary.
    m_arrAllHatBackgrounds[m_nHatId].SetSprite(false);
    m_nHatId = id;
    m_arrAllHatBackgrounds[m_nHatId].SetSprite(true);
    Hat objHat = HatManager.GetInstance().GetHat(m_nHatId);
    m_objPlayerModel.SetHat(objHat);
    HatName.text = objHat.Name;
    RarityBullet.sprite = Resources.Load<Sprite>("ui/bullet_" + objHat.Rarity);

    // Viewing a new hat clears its banner and stores 0 under its HAT_NEW_TAG key.
    if (HatManager.GetInstance().IsHatNew(objHat.Id))
    {
      m_arrAllHatBackgrounds[objHat.Id].NewBanner.SetActive(false);
      StorageManager.SetInt("HAT_NEW_TAG" + objHat.Id, 0);
    }
  }

  #endregion

  #region UI events

  public void UpdateTexts()
  {
    // Quest texts and the collect button sprite are refreshed only while today's quests are not
    // done; it runs every frame from Update.
    if (!QuestManager.GetInstance().DoneToday())
    {
      for (int i = 0; i < Quests.QuestTexts.Length; i++)
      {
        Quests.QuestTexts[i].text = QuestManager.GetInstance().GetQuestTexts()[i];
      }
      m_bAllQuestsCompleted = QuestManager.GetInstance().QuestsCompleted();
      Quests.Button.Renderer.sprite = m_bAllQuestsCompleted ? Quests.Button.ImageSprite : Quests.Button.ImageSpriteGray;
    }
  }

  ///<summary>
  /// Sets the model of the player.
  ///</summary>
  private void SetPlayerModel(int id)
  {
    // Ids wrap around: with 4 players, -1 becomes 3 and 4 becomes 0.
    m_nPlayerId = id < 0 ? PlayerManager.GetInstance().GetPlayerCount() - 1 : id >= PlayerManager.GetInstance().GetPlayerCount() ? 0 : id;
    if (m_objPlayerModel != null)
    {
      Destroy(m_objPlayerModel.gameObject);
    }
    m_objPlayerModel = PlayerManager.GetInstance().GetPlayerModel(m_nPlayerId, true);
    PlayerManager.GetInstance().SelectPlayer(m_nPlayerId);
    m_objPlayerModel.transform.position = Platform.transform.position;
    m_objPlayerModel.transform.localScale = Vector3.one * .7f;
  }

  private void UpdateQuests()
  {
    if (!QuestManager.GetInstance().DoneToday())
    {
      m_bAllQuestsCompleted = QuestManager.GetInstance().QuestsCompleted();
      for (int i = 0; i < QuestManager.QUESTS_NUMBER; i++)
      {
        bool bQuestCompleted = QuestManager.GetInstance().QuestCompleted(i);
        Quests.Checkmarks[i].SetActive(bQuestCompleted);
        if (bQuestCompleted)
        {
          Quests.QuestTexts[i].color = ConstantManager.GetInstance().QuestsGreen;
        }
      }
    }
  }

  private void Update()
  {
    if (Input.touchCount != 0)
    {
      Touch touch = Input.touches[0];
      // Scroll manually
      if (touch.phase == TouchPhase.Moved)
      {
        // A drag starts once a move exceeds 2 pixels; only the first touch is read.
        if (touch.deltaPosition.magnitude > 2 || m_bScrolledInThePast)
        {
          m_bScrolledInThePast = true;
          m_nMovingFingerId = touch.fingerId;
          // Scales the touch delta by the ratio of frame time to touch time, falling back to 1
          // when that ratio is 0, NaN or infinite.
          float frames = Time.deltaTime / touch.deltaTime;
          if (frames == 0 || float.IsNaN(frames) || float.IsInfinity(frames))
          {
            frames = 1;
          }
          Vector2 vecTouch = touch.deltaPosition * frames;
          // Only drags within the middle 60% of the screen on both axes move the list, though any
          // qualifying move still marks scrolling.
          if ((touch.position.x > Screen.width * .2) && (touch.position.x < Screen.width * .8) && (touch.position.y > Screen.height * .2) && (touch.position.y < Screen.height * .8))
          {
            // The offset stays between 0 and m_fScrollMax times the scroll speed, so the list
            // cannot pass its top or last row.
            m_vecScrollPos.y = Mathf.Clamp(m_vecScrollPos.y + vecTouch.y, 0, m_fScrollMax * m_fScrollSpeed);
          }
          m_bIsScrolling = true;
        }
      }
      // Lifting the finger after a drag ends it; a hat release handler may already have cleared
      // m_bIsScrolling first.
      if (touch.phase == TouchPhase.Ended && m_bIsScrolling)
      {
        m_bIsScrolling = false;
        m_bScrolledInThePast = false;
      }
    }
    else
    {
      m_bIsScrolling = false;
      m_bScrolledInThePast = false;
    }
    // The anchor is repositioned every frame from the stored offset, e.g. offset 250 puts it 2.5
    // units above its starting y.
    HatListAnchor.transform.position = new Vector3(HatListAnchor.transform.position.x,
                                                  m_vecScrollPos.y / m_fScrollSpeed + m_fAnchorOrigin,
                                                  HatListAnchor.transform.position.z);

    // With all quests completed, any touch is raycast downward from its world point to find the
    // collect button.
    if (m_bAllQuestsCompleted)
    {
      bool bGotInteraction = false;
      Vector3 vecInputPoint = Vector3.zero;
      bGotInteraction = (Input.touchCount > 0);
      if (bGotInteraction)
      {
        vecInputPoint = Input.GetTouch(0).position;
      }

      if (bGotInteraction)
      {
        RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(vecInputPoint), Vector2.down);
        if ((null != hit.collider) && (hit.collider.name == "CollectButton"))
        {
          TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Button, new string[] { "Press", "CollectDailyReward" });

          // Collecting grants 300 coins, empties the quests, marks them completed, then plays the
          // coin animations with 0.5 second steps between coins.
          CoinsManager.GetInstance().AddCoins(300);
          QuestManager.GetInstance().EmptyQuests();
          QuestManager.GetInstance().SetQuestsState((int)QuestManager.QuestsState.Completed);
          SoundManager.GetInstance().PlaySound("snd_buttonclick", false, 0.4f);
          UpdateQuests();
          for (int i = 0; i < DissapearingCoins.Length; i++)
          {
            DissapearingCoins[i].gameObject.SetActive(true);
            DissapearingCoins[i].Animate(i * .5f);
          }
        }
      }
    }

    UpdateTexts();
    if (QuestManager.GetInstance().DoneToday())
    {
      Quests.gameObject.SetActive(false);
      // Time left until local midnight, shown zero-padded, e.g. 5 h 3 min 9 s becomes "05:03:09".
      System.TimeSpan objTimeSpan = System.DateTime.Now.AddDays(1).Date - System.DateTime.Now;
      QuestsCounter.gameObject.SetActive(true);
      QuestsCounter.text = (objTimeSpan.Hours < 10 ? "0" : string.Empty) + objTimeSpan.Hours + ":" + (objTimeSpan.Minutes < 10 ? "0" : string.Empty) + objTimeSpan.Minutes + ":" + (objTimeSpan.Seconds < 10 ? "0" : string.Empty) + objTimeSpan.Seconds;
    }
  }

  public void OnGUI()
  {
    // The home button is drawn and handled only outside the tutorial.
    if (!m_bIsTutorial)
    {
      if (GUI.Button(m_recHome, m_texHome, StlHome))
      {
        SoundManager.GetInstance().PlaySound("snd_buttonclick", false, 0.4f);
        NavManager.GetInstance().SendEvent("back");
      }
    }
  }
  #endregion
}
