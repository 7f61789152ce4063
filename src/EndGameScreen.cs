/*
 * Configures the results screen shown after a match, in Awake, from the current navigation state
 * id: local two-player wins, wins and losses against the AI or online, and time attack. Awake
 * picks the player model to show, updates stored counters such as the rate-prompt counter and win
 * streak, sends tracking events, fills the banner, coin and statistic labels, and wires both
 * buttons. Start runs after Awake, fits the camera and fades in, then plays the sound chosen in
 * Awake, which OnDestroy stops. Continue sends a navigation event chosen by the same state id.
 */
using UnityEngine;
using UnityEngine.Purchasing.Security;
using UnityEngine.SceneManagement;

public class EndGameScreen : BaseScreen
{
    public GameObject Platform;

    public GameObject Confetti;

    public GameObject CoinContainer;

    public GameObject DoubleCoinsLabel;

    public GameObject TimeAttackStuffContainer;

    public GameObject NewHighScoreFlag;

    public GameObject StatisticsContainer;

    public TextMesh GainedCoins;

    public TextMesh Score;

    public TextMesh HighScore;

    public TextMesh StatOnlineWins;

    public TextMesh StatOnlineLosses;

    public Sprite Win;

    public Sprite Lose;

    public Sprite Player1Win;

    public Sprite Player2Win;

    public ClickableSprite ContinueButton;

    public ClickableSprite DoubleButton;

    public SpriteRenderer Banner;

    public GUIStyle StlRecordingStop;

    /// <summary>
    /// Base camera size, multiplied in Start by the screen's height-to-width ratio.
    /// </summary>
    public float OrthographicSize = 9.5f;
    /// <summary>
    /// Selected player id, set only when no local two-player result is stored.
    /// </summary>
    private int m_nPlayerId;
    /// <summary>
    /// Coins shown as gained. It starts from the coin manager's last received amount, is set to
    /// zero for local two-player results and doubles after a completed reward video.
    /// </summary>
    private int m_nGainedCoins;
    /// <summary>
    /// Model displayed on the platform, taken from the local two-player winner or from the selected
    /// player.
    /// </summary>
    private PlayerModel m_objPlayerModel;	
    /// <summary>
    /// Sound name chosen in Awake, played when the fade-in ends and stopped in OnDestroy; it stays
    /// null if the state id matches no case.
    /// </summary>
    private string m_sSound;
	private bool m_bIsRecordingButton = true;
	
	private Rect m_recText;
	private Texture2D m_texText;
	private GUIStyle m_stlText;
	
	private Rect m_recRecordingStop;
	private Texture2D m_texMask;

    public override void Awake()
    {
        base.Awake();

        // The rate request is true once the counter is above 9 and the never-show flag is not 1.
        // It is read here, before the win cases below reset the counter, and while it is true the
        // ad count is skipped for this screen.
        bool request = StorageManager.GetInt("RATE_POPUP_COUNTER_KEY", 0) > 9 && StorageManager.GetInt("RATE_POPUP_NEVER_SHOW_AGAIN", 0) != 1;
        if (HatManager.GetInstance().IsGoldenHatLocked() && !request)
        {
            MarketingManager.GetInstance().CountAndShowAds();
        }

        // One-pixel texture released in OnDestroy, since Unity textures are not freed by garbage
        // collection.
        this.m_texMask = new Texture2D(1, 1);

        this.m_recText = new Rect(Screen.width * 0.5f - ScreenManager.ScreenUnit * 2, Screen.height * 0.1f, ScreenManager.ScreenUnit * 4, ScreenManager.ScreenUnit * 2);

        this.m_recRecordingStop = new Rect(ScreenManager.ScreenUnit * 0.2f, ScreenManager.ScreenUnit * 0.1f, ScreenManager.ScreenUnit * 0.4f, ScreenManager.ScreenUnit * 0.4f);

        this.m_stlText = new GUIStyle();

        // A stored winner key marks a local two-player result: a value above 0 selects the right
        // side's model and hat, and 0 or less selects the left side's.
        if (StorageManager.HasKey(MainLogic.WHO_WON_KEY))
        {
            bool isP2Winner = StorageManager.GetInt(MainLogic.WHO_WON_KEY, 0) > 0;

            if (isP2Winner)
            {
                this.m_objPlayerModel = PlayerManager.GetInstance().GetPlayerModel(StorageManager.GetInt(MainLogic.RIGHT_RANDOM_MODEL_INDEX, 0));
                this.m_objPlayerModel.SetHat(HatManager.GetInstance().GetHat(StorageManager.GetInt(MainLogic.RIGHT_RANDOM_HAT_INDEX, 0)));
            }
            else
            {
                this.m_objPlayerModel = PlayerManager.GetInstance().GetPlayerModel(StorageManager.GetInt(MainLogic.LEFT_RANDOM_MODEL_INDEX, 0));
                this.m_objPlayerModel.SetHat(HatManager.GetInstance().GetHat(StorageManager.GetInt(MainLogic.LEFT_RANDOM_HAT_INDEX, 0)));
            }

            // Removing the keys lets later end screens fall through to the selected-player branch.
            this.DeleteLocalMultiplayerKeys();
        }
        else
        {
            this.m_nPlayerId = PlayerManager.GetInstance().GetSelectedPlayerId();
            this.m_objPlayerModel = PlayerManager.GetInstance().GetPlayerModel(this.m_nPlayerId);
            this.m_objPlayerModel.SetHat(HatManager.GetInstance().GetSelectedHat());
        }

        // Places the chosen model on the platform at a uniform scale of 0.9.
        this.m_objPlayerModel.transform.position = this.Platform.transform.position;
        this.m_objPlayerModel.transform.localScale = Vector3.one * 0.9f;

        this.m_nGainedCoins = CoinsManager.GetInstance().GetLastReceivedAmmount();

        // Each state id sets the banner, sound, confetti and which containers and buttons show; an
        // id matching no case leaves them as the scene has them.
        switch (NavManager.GetInstance().GetCurrentState().Id)
        {
            case "Player1win":
                TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Gameplay, new string[] { "LocalMultiplayer", "MatchEnd" });
                m_sSound = "snd_victory";
                // Local two-player results award no coins, so the label reads +0 and the
                // double-coins label stays hidden.
                m_nGainedCoins = 0;
                this.Confetti.SetActive(true);
                this.Banner.sprite = this.Player1Win;
                this.m_objPlayerModel.WinGame(true);
                this.DoubleButton.gameObject.SetActive(false);
                break;
            case "Player2win":
                TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Gameplay, new string[] { "LocalMultiplayer", "MatchEnd" });
                m_sSound = "snd_victory";
                m_nGainedCoins = 0;
                this.Confetti.SetActive(true);
                this.Banner.sprite = this.Player2Win;
                this.m_objPlayerModel.WinGame(true);
                this.DoubleButton.gameObject.SetActive(false);
                break;
            case "Win":
                TrackingManager.GetInstance().TrackStatistic(TrackingManager.STAT_BATTLES_PLAYED, 1);
                TrackingManager.GetInstance().TrackStatistic(TrackingManager.STAT_BATTLES_WON, 1);
                // Rate prompt cycle: the counter grows by one per win until it passes 9. On the
                // next win (counter 10) the popup shows unless the never-show flag is 1, and the
                // counter goes back to 0.
                if (StorageManager.GetInt("RATE_POPUP_COUNTER_KEY", 0) > 9)
                {
                    if (StorageManager.GetInt("RATE_POPUP_NEVER_SHOW_AGAIN", 0) != 1)
                    {
                        Popup objPopUp = PopupManager.GetInstance().CreatePopup(PopupManager.PopupType.Special2);
                        objPopUp.SetTitle("Rate game?");
                        PopupManager.GetInstance().Show(objPopUp);
                    }
                    StorageManager.SetInt("RATE_POPUP_COUNTER_KEY", 0);
                }
                else
                {
                    StorageManager.SetInt("RATE_POPUP_COUNTER_KEY", StorageManager.GetInt("RATE_POPUP_COUNTER_KEY", 0) + 1);
                }
                // Wins extend the stored streak, and both lose cases reset it to 0; the best value
                // is compared after the switch.
                StorageManager.SetInt("CURRENT_CONSECUTIVE_WINSTREAK", StorageManager.GetInt("CURRENT_CONSECUTIVE_WINSTREAK") + 1);
                TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Gameplay, new string[] { "VersusAI", "MatchEnd" });
                TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Gameplay, new string[] { "VersusAI", "Win" });
                m_sSound = "snd_victory";
                this.CoinContainer.SetActive(true);
                this.Confetti.SetActive(true);
                this.Banner.sprite = this.Win;
                this.m_objPlayerModel.WinGame(true);
                StorageManager.SetInt("AI_MATCHES_WON", StorageManager.GetInt("AI_MATCHES_WON") + 1);

                break;
            case "WinOnline":
                this.StatisticsContainer.SetActive(true);
                TrackingManager.GetInstance().TrackStatistic(TrackingManager.STAT_BATTLES_PLAYED, 1);
                TrackingManager.GetInstance().TrackStatistic(TrackingManager.STAT_BATTLES_WON, 1);
                if (StorageManager.GetInt("RATE_POPUP_COUNTER_KEY", 0) > 9)
                {
                    if (StorageManager.GetInt("RATE_POPUP_NEVER_SHOW_AGAIN", 0) != 1)
                    {
                        Popup objPopUp = PopupManager.GetInstance().CreatePopup(PopupManager.PopupType.Special2);
                        objPopUp.SetTitle("Rate game?");
                        PopupManager.GetInstance().Show(objPopUp);
                    }
                    StorageManager.SetInt("RATE_POPUP_COUNTER_KEY", 0);
                }
                else
                {
                    StorageManager.SetInt("RATE_POPUP_COUNTER_KEY", StorageManager.GetInt("RATE_POPUP_COUNTER_KEY", 0) + 1);
                }
                StorageManager.SetInt("CURRENT_CONSECUTIVE_WINSTREAK", StorageManager.GetInt("CURRENT_CONSECUTIVE_WINSTREAK") + 1);
                // The against-AI flag only picks the tracking label here; it is cleared to 0 at
                // the end of Awake.
                if (StorageManager.GetInt(MainLogic.WAS_AGAINST_AI_KEY, 0) == 1)
                {
                    TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Gameplay, new string[] { "MultiplayerAI", "Win" });
                }
                else
                {
                    TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Gameplay, new string[] { "Multiplayer", "Win" });
                }
                TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Gameplay, new string[] { "Multiplayer", "MatchEnd" });
                TrackingManager.GetInstance().TrackStatistic(TrackingManager.STAT_ONLINE_WINS, 1);
                this.CoinContainer.SetActive(true);
                this.Confetti.SetActive(true);
                this.m_sSound = "snd_victory";
                this.Banner.sprite = this.Win;
                this.m_objPlayerModel.WinGame(true);
                break;
            case "Lose":
                TrackingManager.GetInstance().TrackStatistic(TrackingManager.STAT_BATTLES_PLAYED, 1);
                TrackingManager.GetInstance().TrackStatistic(TrackingManager.STAT_BATTLES_LOST, 1);
                TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Gameplay, new string[] { "VersusAI", "Lose" });
                TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Gameplay, new string[] { "VersusAI", "MatchEnd" });
                StorageManager.SetInt("CURRENT_CONSECUTIVE_WINSTREAK", 0);
                this.CoinContainer.SetActive(true);
                m_sSound = "snd_defeat";
                this.Banner.sprite = this.Lose;
                this.m_objPlayerModel.WinGame(false);
                this.DoubleButton.gameObject.SetActive(false);

                break;
            case "LoseOnline":
                TrackingManager.GetInstance().TrackStatistic(TrackingManager.STAT_BATTLES_PLAYED, 1);
                this.StatisticsContainer.SetActive(true);
                TrackingManager.GetInstance().TrackStatistic(TrackingManager.STAT_BATTLES_LOST, 1);

                if (StorageManager.GetInt(MainLogic.WAS_AGAINST_AI_KEY, 0) == 1)
                {
                    TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Gameplay, new string[] { "MultiplayerAI", "Lose" });
                }
                else
                {
                    TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Gameplay, new string[] { "Multiplayer", "Lose" });
                }
                TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Gameplay, new string[] { "Multiplayer", "MatchEnd" });
                StorageManager.SetInt("CURRENT_CONSECUTIVE_WINSTREAK", 0);
                TrackingManager.GetInstance().TrackStatistic(TrackingManager.STAT_ONLINE_LOSSES, 1);
                this.CoinContainer.SetActive(true);
                this.m_sSound = "snd_defeat";
                this.Banner.sprite = this.Lose;
                this.m_objPlayerModel.WinGame(false);
                this.DoubleButton.gameObject.SetActive(false);

                break;
            case "TimeAttack":
                TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Gameplay, new string[] { "TimeAttack", "Ended" });
                this.TimeAttackStuffContainer.SetActive(true);
                this.Score.text = string.Empty + StorageManager.GetInt("TimeAttackScore", 0);
                this.HighScore.text = string.Empty + StorageManager.GetInt("TimeAttackHighScore", 0);
                // The new-high-score flag is consumed here by setting it back to 0, so the flag,
                // moved confetti, leaderboard report and winning pose happen only on the first end
                // screen after the record.
                if (StorageManager.GetInt("TimeAttackWasNewHighScore", 0) == 1)
                {
                    NewHighScoreFlag.SetActive(true);
                    Confetti.transform.position = NewHighScoreFlag.transform.position;
                    this.Confetti.SetActive(true);
                    StorageManager.SetInt("TimeAttackWasNewHighScore", 0);
                    TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Gameplay, new string[] { "TimeAttackHighScore", string.Empty + StorageManager.GetInt("TimeAttackHighScore", 0) });
                    AchievementManager.GetInstance().TrackLeaderboard("TIME_ATTACK", 0, StorageManager.GetInt("TimeAttackHighScore", 0));
                    this.m_objPlayerModel.WinGame(true);
                }
                m_sSound = "snd_victory";
                // Time attack shows no banner. The continue button takes the double button's
                // place, and the double button is then hidden.
                this.Banner.gameObject.SetActive(false);
                this.ContinueButton.gameObject.transform.position = this.DoubleButton.gameObject.transform.position;
                this.DoubleButton.gameObject.SetActive(false);
                break;
        }

        // Records the stored streak as the consecutive-wins statistic only when it beats the
        // tracked value; for example, a streak of 5 against a stored 4 writes 5.
        if (StorageManager.GetInt("CURRENT_CONSECUTIVE_WINSTREAK", 0) > TrackingManager.GetInstance().GetStatistic(TrackingManager.STAT_BATTLES_WON_CONSECUTIVE))
        {
            TrackingManager.GetInstance().TrackStatistic(TrackingManager.STAT_BATTLES_WON_CONSECUTIVE, string.Empty, StorageManager.GetInt("CURRENT_CONSECUTIVE_WINSTREAK", 0));
        }


        this.StatOnlineLosses.text = string.Empty + TrackingManager.GetInstance().GetStatistic(TrackingManager.STAT_ONLINE_LOSSES);
        this.StatOnlineWins.text = string.Empty + TrackingManager.GetInstance().GetStatistic(TrackingManager.STAT_ONLINE_WINS);
        this.GainedCoins.text = "+" + this.m_nGainedCoins;
        // Gains above 99, that is three or more digits, switch the label to font size 50.
        if (this.m_nGainedCoins > 99)
        {
            this.GainedCoins.fontSize = 50;
        }
        // The double-coins label shows only for a nonzero gain while the golden hat is unlocked.
        if (this.m_nGainedCoins != 0 && !HatManager.GetInstance().IsGoldenHatLocked())
        {
            this.DoubleCoinsLabel.SetActive(true);
        }
        // A button the switch did not hide, as in Win and WinOnline, stays visible only when a
        // reward video is available and a connection exists.
        if (this.DoubleButton.gameObject.activeInHierarchy)
        {
            this.DoubleButton.gameObject.SetActive(MarketingManager.GetInstance().IsRewardVideoAvailable() && ConnectionManager.HasConnection());
        }

        this.DoubleButton.OnClick += (int id) =>
        {
            SoundManager.GetInstance().PlaySound("snd_buttonclick", false, 0.4f);
            TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Button, new string[] { "Press", "DoubleCoins" });
            // The music mute state is saved, muted for the video and restored in both reward-video
            // callbacks, so the player's setting comes back whether or not the video completes.
            bool previousMusicState = SoundManager.GetInstance().IsMusicMuted();
            SoundManager.GetInstance().SetMusicMuted(true);
            TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Adverts, new string[] { "RewardVideoDoubleCoins", "Start" });
            MarketingManager.GetInstance().ShowRewardVideo(() => {
                SoundManager.GetInstance().SetMusicMuted(previousMusicState);
                TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Adverts, new string[] { "RewardVideoDoubleCoins", "End" });
                // On a completed video the last received amount is credited again and the shown
                // gain doubles, for example +40 becomes +80. The button then hides, so doubling
                // happens once per screen.
                CoinsManager.GetInstance().AddCoins(CoinsManager.GetInstance().GetLastReceivedAmmount());
                this.m_nGainedCoins = this.m_nGainedCoins + this.m_nGainedCoins;
                this.GainedCoins.text = "+" + this.m_nGainedCoins;
                if (this.m_nGainedCoins > 99)
                {
                    this.GainedCoins.fontSize = 50;
                }
                this.DoubleButton.gameObject.SetActive(false);
            }, () => {
                SoundManager.GetInstance().SetMusicMuted(previousMusicState);
            });
        };
        // The state id is checked after the click sound: local two-player results send back, while
        // AI, online and time attack results send their own hat-select event.
        this.ContinueButton.OnClick += (int id) =>
        {
            SoundManager.GetInstance().PlaySound("snd_buttonclick", false, 0.4f);
            if (NavManager.GetInstance().GetCurrentState().Id == "Player1win" || NavManager.GetInstance().GetCurrentState().Id == "Player2win")
            {
                NavManager.GetInstance().SendEvent("back");
            }

            if (NavManager.GetInstance().GetCurrentState().Id == "Win" || NavManager.GetInstance().GetCurrentState().Id == "Lose")
            {
                NavManager.GetInstance().SendEvent("to_hatselect_VsAI");
            }

            if (NavManager.GetInstance().GetCurrentState().Id == "WinOnline" || NavManager.GetInstance().GetCurrentState().Id == "LoseOnline")
            {
                NavManager.GetInstance().SendEvent("to_hatselect_online");
            }

            if (NavManager.GetInstance().GetCurrentState().Id == "TimeAttack")
            {
                NavManager.GetInstance().SendEvent("to_hatselect_timeattack");
            }

        };
		this.m_bIsRecordingButton = false;
        // Clears the against-AI flag after the online cases have read it, so the next result
        // starts with it at 0.
        StorageManager.SetInt(MainLogic.WAS_AGAINST_AI_KEY, 0);
    }

    /// <summary>
    /// Adds a Dimmer for the exit and runs the caller's callback only when the dimmer invokes its
    /// Callback.
    /// </summary>
    public override void AnimateOut(ButtonCallback cbAnimateOut)
    {
        var dimmer = this.gameObject.AddComponent<Dimmer>();
        dimmer.Init(false, true, true);
        dimmer.Callback = () =>
        {
            cbAnimateOut();
        };
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        // Stops the result sound by the name chosen in Awake, so it does not carry into the next
        // screen.
        SoundManager.GetInstance().StopSound(this.m_sSound);
        Destroy(this.m_texMask);
    }


    // Use this for initialization
    private void Start()
    {
        // Scaling by height over width keeps the visible width at 19 world units (twice 9.5) on
        // any aspect ratio; for example, 1080x1920 gives a size of about 16.9.
        Camera.main.orthographicSize = this.OrthographicSize * ((float)Screen.height / Screen.width);

        var dimmer = this.gameObject.AddComponent<Dimmer>();
        dimmer.Init(true, true, true);
        dimmer.Callback = () =>
        {
            // The sound waits for the fade-in to finish. m_sSound is already set because Unity
            // runs Awake before Start.
            SoundManager.GetInstance().PlaySound(this.m_sSound, false, 0.4f);
        };

    }

    private void OnGUI()
    {
		
    }
	
	/// <summary>
	/// Deletes the winner key and both sides' model and hat indexes, so a stored local result is
	/// used by one end screen only.
	/// </summary>
	private void DeleteLocalMultiplayerKeys()
	{
		StorageManager.DeleteKey(MainLogic.WHO_WON_KEY);
		StorageManager.DeleteKey(MainLogic.RIGHT_RANDOM_HAT_INDEX);
		StorageManager.DeleteKey(MainLogic.RIGHT_RANDOM_MODEL_INDEX);
		StorageManager.DeleteKey(MainLogic.LEFT_RANDOM_HAT_INDEX);
		StorageManager.DeleteKey(MainLogic.LEFT_RANDOM_MODEL_INDEX);
	}
}
