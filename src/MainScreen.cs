/*
 * Builds the main menu screen. Awake wires each menu sprite's release to a navigation event or
 * platform call and its press to a click sound, spawns two drifting clouds, and picks the record
 * button's sprites from the replay kit's availability and recording state. While the stored
 * first-time-playing value is zero, the vs-AI, local and online modes send the player to the
 * tutorial instead, and time attack is hidden. A static flag skips the fade-in dimmer only on the
 * first Awake in the process. AnimateOut fades out through another dimmer and passes control back
 * through the caller's callback.
 */
using UnityEngine;
using SA.Common.Pattern;

public class MainScreen : BaseScreen {
    /// <summary>
    /// Storage key that is set to 1 once the player accepts the local multiplayer warning popup, so
    /// the warning keeps appearing until it is accepted.
    /// </summary>
    public static string FIRST_TIME_LOCAL_MULTIPLAYER_TAG = "FIRST_TIME_LOCAL_MULTIPLAYER_TAG";

    public ClickableSprite VsAi;
    public ClickableSprite LocalMultiplayer;
    public ClickableSprite OnlineMultiplayer;
    public ClickableSprite TimeAttack;
    public ClickableSprite Settings;
    public ClickableSprite Achievements;
    public ClickableSprite Leaderboards;
    public ClickableSprite RecordButton;
    public ClickableSprite Stats;
    public GameObject AndroidB1PositionAnchor;
    public GameObject AndroidB2PositionAnchor;

    public Sprite Record;
    public Sprite RecordPressed;
    public Sprite StopRecording;
    public Sprite StopRecordingPressed;
    public Sprite RecordGrayed;
    public Sprite RecordGrayedPressed;

    public Cloud CloudTemplate;

    public float OrthographicSize = 9.5f;

    private string m_strTestResult = string.Empty;

    /// <summary>
    /// Read once in Awake. The handlers below use this cached value, so a tutorial finished
    /// elsewhere is only seen when a new MainScreen awakes.
    /// </summary>
    private bool m_bIsTutorial = false;
    /// <summary>
    /// Static, so it outlives screen instances: the first MainScreen to awake clears it, and every
    /// later one fades in through a Dimmer.
    /// </summary>
    private static bool FirstTime = true;

    public override void Awake() {
        base.Awake();
        // True when nothing is stored yet, because the default is 0, or when 0 was stored.
        m_bIsTutorial = 0 == StorageManager.GetInt(MainLogic.FIRST_TIME_PLAYING_TAG, 0);

        if (!FirstTime)
        {
            Dimmer newDimmer = gameObject.AddComponent<Dimmer>();
            newDimmer.Init(true, true, true);
        }
        else
        {
            FirstTime = false;
        }

        // Two copies of the template are placed one on each side of centre. For example, left x
        // falls in -8 to -1, right x in 1 to 8, y in 3 to 5 for both, and z is fixed at -1.
        Cloud leftCloud = Instantiate(CloudTemplate);
        Cloud rightCloud = Instantiate(CloudTemplate);

        leftCloud.transform.position = new Vector3(Random.Range(-8f, -1f),
                                                   Random.Range(3f, 5f),
                                                   -1);
        rightCloud.transform.position = new Vector3(Random.Range(1f, 8f),
                                                    Random.Range(3f, 5f),
                                                    -1);

        // Different speeds keep the two clouds from moving in lockstep.
        leftCloud.StartMoving(0.005f);
        rightCloud.StartMoving(0.007f);

        // At startup the sprite is written straight to the SpriteRenderer. The release handler
        // later swaps Normal and Pressed and calls Refresh instead.
        if (!ISN_ReplayKit.Instance.IsAvailable) {
            RecordButton.Normal = RecordGrayed;
            RecordButton.Pressed = RecordGrayedPressed;

            RecordButton.gameObject.GetComponent<SpriteRenderer>().sprite = RecordGrayed;
        } else {
            if (ISN_ReplayKit.Instance.IsRecording) {
                RecordButton.Normal = StopRecording;
                RecordButton.Pressed = StopRecordingPressed;

                RecordButton.gameObject.GetComponent<SpriteRenderer>().sprite = StopRecording;
            } else {
                RecordButton.Normal = Record;
                RecordButton.Pressed = RecordPressed;

                RecordButton.gameObject.GetComponent<SpriteRenderer>().sprite = Record;
            }
        }

        // In tutorial mode the tutorial event replaces the normal hat-select event.
        VsAi.OnRelease += delegate {
            if (m_bIsTutorial) {
                NavManager.GetInstance().SendEvent("to_tutorial");
                return;
            }

            NavManager.GetInstance().SendEvent("to_hatselect_VsAI");
        };

        TimeAttack.OnRelease += delegate {
            NavManager.GetInstance().SendEvent("to_hatselect_timeattack");
        };

        Stats.OnRelease += delegate {
            NavManager.GetInstance().SendEvent("to_stats");
        };

        LocalMultiplayer.OnRelease += delegate {
            if (m_bIsTutorial) {
                NavManager.GetInstance().SendEvent("to_tutorial");
                return;
            }

            // Any positive stored value counts as the warning having been accepted.
            if (StorageManager.GetInt(FIRST_TIME_LOCAL_MULTIPLAYER_TAG, 0) > 0)
            {
                NavManager.GetInstance().SendEvent("to_localMultiplayer");
            }
            else
            {
                // Ignores the tap while another popup is up, so repeated taps don't stack
                // warnings.
                if (PopupManager.GetInstance().IsShowing())
                    return;

                Popup popup = PopupManager.GetInstance().CreatePopup(PopupManager.PopupType.Default);
                popup.SetTitle("Playing local multiplayer will award no coins, as well as not count towards progress for daily quests, achievements and leaderboards.");
                popup.SetTitleSize(15);
                // The flag is stored only on OK. Any other way out of the popup leaves it at 0, so
                // the warning shows again on the next tap.
                popup.OKCallback += () => { 
                    StorageManager.SetInt(FIRST_TIME_LOCAL_MULTIPLAYER_TAG, 1);
                    NavManager.GetInstance().SendEvent("to_localMultiplayer");
                };

                PopupManager.GetInstance().Show(popup);
            }
        };

        OnlineMultiplayer.OnRelease += delegate {
            if (m_bIsTutorial) {
                NavManager.GetInstance().SendEvent("to_tutorial");
                return;
            }

            NavManager.GetInstance().SendEvent("to_hatselect_OnlineMultiplayer");
        };

        Settings.OnRelease += delegate {
            NavManager.GetInstance().SendEvent("to_settings");
        };

        Achievements.OnRelease += delegate {
            AppleManager.GetInstance().ShowAchievements();
        };

        Leaderboards.OnRelease += delegate {
            AppleManager.GetInstance().ShowLeaderboards();
        };

        // Toggles on the live IsRecording state. The button's sprites are swapped before
        // StartRecording or StopRecording is called.
        RecordButton.OnRelease += delegate {
            if (ISN_ReplayKit.Instance.IsAvailable) {
                if (!ISN_ReplayKit.Instance.IsRecording) {
                    ISN_Logger.Log("Start Recording");

                    RecordButton.Normal = StopRecording;
                    RecordButton.Pressed = StopRecordingPressed;
                    RecordButton.Refresh();

                    ISN_ReplayKit.Instance.StartRecording(true);
                } else {
                    ISN_Logger.Log("Stop Recording");

                    RecordButton.Normal = Record;
                    RecordButton.Pressed = RecordPressed;
                    RecordButton.Refresh();

                    ISN_ReplayKit.Instance.StopRecording();
                }
            } else {
                // Unsupported devices get a native message instead of a state change.
                IOSNativePopUpManager.showMessage("Sorry", "The Record Gameplay function is not supported by your device.");
            }
        };

        // OnClick only plays the click sound, and the matching OnRelease handler performs the
        // action.
        VsAi.OnClick += delegate {
            SoundManager.GetInstance().PlaySound("snd_buttonclick");
        };

        LocalMultiplayer.OnClick += delegate {
            SoundManager.GetInstance().PlaySound("snd_buttonclick");
        };

        OnlineMultiplayer.OnClick += delegate {
            SoundManager.GetInstance().PlaySound("snd_buttonclick");
        };

        TimeAttack.OnClick += delegate {
            SoundManager.GetInstance().PlaySound("snd_buttonclick");
        };

        Settings.OnClick += delegate {
            SoundManager.GetInstance().PlaySound("snd_buttonclick");
        };

        Achievements.OnClick += delegate {
            SoundManager.GetInstance().PlaySound("snd_buttonclick");
        };

        Leaderboards.OnClick += delegate {
            SoundManager.GetInstance().PlaySound("snd_buttonclick");
        };

        RecordButton.OnClick += delegate {
            SoundManager.GetInstance().PlaySound("snd_buttonclick");
        };

        Stats.OnClick += delegate {
            SoundManager.GetInstance().PlaySound("snd_buttonclick");
        };

        SoundManager.GetInstance().PlayMusic("music_MainTheme", 0.1f);
        
        SpriteManager.GetInstance().LoadSprite("background_night", null);

        // Re-applies time attack visibility when the setting changes, with a default of 1 meaning
        // shown. Tutorial mode hides it anyway. The null check skips the update when TimeAttack
        // compares equal to null.
        SettingsManager.GetInstance().Subscribe("IncludeTimeAttackGameMode", delegate {
            if (null != TimeAttack) {
                TimeAttack.gameObject.SetActive(1 == SettingsManager.GetInstance().Get("IncludeTimeAttackGameMode", 1));

                if (m_bIsTutorial) {
                    TimeAttack.gameObject.SetActive(false);
                }
            }
        });

        // Hides time attack at startup as well, without waiting for the setting subscription.
        if (m_bIsTutorial) {
           TimeAttack.gameObject.SetActive(false);
        }
        
        // These three buttons are always hidden, so their handlers above can't be reached by a
        // tap. Settings and Stats are then moved onto the two anchor positions.
        Leaderboards.gameObject.SetActive(false);
        Achievements.gameObject.SetActive(false);
        RecordButton.gameObject.SetActive(false);

        Settings.gameObject.transform.position = AndroidB1PositionAnchor.transform.position;
        Stats.gameObject.transform.position = AndroidB2PositionAnchor.transform.position;
    }

    /// <summary>
    /// Adds a new Dimmer with false as the first Init argument, unlike the fade-in in Awake. It
    /// runs cbAnimateOut only when the dimmer invokes its Callback, so the caller should wait for
    /// that before leaving the screen.
    /// </summary>
    public override void AnimateOut(BaseScreen.ButtonCallback cbAnimateOut)
    {
        Dimmer newDimmer = gameObject.AddComponent<Dimmer>();
        newDimmer.Init(false, true, true);

        newDimmer.Callback = delegate
        {
            cbAnimateOut();
        };
    }
}
