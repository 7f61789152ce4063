/*
 * Runs one golf match scene. It builds two player platforms whose controllers depend on the
 * navigation state id: vs AI, local two-player, online, tutorial or time attack. It also moves a
 * shared middle level platform, which rises to a target position, stays until it is told to sink,
 * then drops, reloads a level and rises again. Play is held back by two flags: m_bWaitingForSync
 * clears when a countdown reaches zero, and m_bWaitingForIntro clears in the dimmer callback. The
 * countdown runs either from a local coroutine or from server "Countdown" messages. Online, the
 * level order and positions come from static arrays filled by SetPlatformData and consumed in
 * order through m_nOnlinePlatformIndex, and the server side mirrors the X axis. Each frame, Update
 * runs the time attack clock, the score colours and CheckWinCondition, which grants rewards and
 * sends the end-of-match navigation event.
 */
#define DEBUGMODE

using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using PlayerIOClient;
using System;

using System.Diagnostics;
using Stopwatch = System.Diagnostics.Stopwatch;

/// <summary>
/// Awake sets the singleton returned by GetInstance. The class is registered as a network listener
/// in Start and unregistered in OnDestroy, and GotMessage receives those messages.
/// </summary>
public class MainLogic : BaseScreen, IPlayerIoListener
{
    /// <summary>
    /// Remembers which side currently leads, so Update recolours the scores only when the lead
    /// changes.
    /// </summary>
    public enum GameState
    {
        Equal,
        LeftWinning,
        RightWinning,
    };

    /// <summary>
    /// The middle platform cycles GoUp → Stay (FixedUpdate, when the target Y is reached) → GoDown
    /// (SinkLevelPlatform) → GoUp (FixedUpdate, after a reload).
    /// </summary>
    public enum PlatformStatus
    {
        Stay,
        GoUp,
        GoDown,
        Done,
    };

    /// <summary>
    /// None builds a hidden platform, used for the empty right side in tutorial and time attack.
    /// </summary>
    public enum ControllerType
    {
        Manual,
        Auto,
        Local,
        Remote,
        None,
    };

    /// <summary>
    /// Per-level width of the random Y range, indexed by CurrentLevelIndex in GetLevelXYPosition.
    /// Levels past the end of the list use 1.5.
    /// </summary>
    public static List< float > PLATFORM_RANDOM = new List< float >() {
        1.5f ,
        1.5f ,
        1.5f ,
        1.5f ,
        0.25f ,
        1.5f,
        0.25f,
        1.5f,
        0.0f ,
        5 ,
        0.0f ,
        1.5f,
        1.5f,
        1.5f
    };

    /// <summary>
    /// Per-level lower bound of the random Y range, paired with PLATFORM_RANDOM. Levels past the
    /// end of the list use -3.0.
    /// </summary>
    public static List< float > PLATFORM_OFFSET = new List< float >() {
        -3.0f ,
        -3.0f ,
        -3.0f ,
        -3.0f,
        -3.0f,
        -3.0f,
        -3.0f,
        -3.0f,
        -1f ,
        -5 ,
        -0.5f,
        -3.0f,
        -3.0f,
        -3.0f
    };

    /// <summary>
    /// Start scales this by height/width. The visible half-width is therefore always this many
    /// world units, whatever the screen aspect.
    /// </summary>
    public float OrthographicSize = 9.5f;
    public float CameraShakingFactor = 0.05f;
    public PowerBar PowerBarTemplate;
    public GameObject BallTemplate;
    public Cloud CloudTemplate;
    public GameObject FirstTo5Wins;
    public GameObject[] Instructions;
    public TextMesh CountdownTimer;

    public float ShootPowerMultiplier;

    public GUIStyle StlLeftName;
    public GUIStyle StlRightName;
    public GUIStyle StlHome;

    public UnityEngine.UI.Text TimeAttackTimer;
    public UnityEngine.UI.Text TimeAttackScore;
    public UnityEngine.UI.Text TimeAttackBestScore;

    public GameObject TimeAttackStuffContainer;
    public GameObject PlusSecondsPrefab;

    /// <summary>
    /// Assigned in Awake, so it is null until the scene object has woken.
    /// </summary>
    private static MainLogic instance;
    private PlatformStatus m_leftStatus;
    private PlatformStatus m_rightStatus;
    private PlatformStatus m_middleStatus;
    private GameState m_gameState;
    /// <summary>
    /// While true, FixedUpdate does not move the level platform. UpdateCountdown clears it only
    /// when the count reaches zero.
    /// </summary>
    private bool m_bWaitingForSync;

    private int m_nLastCountReceived = -1;
    /// <summary>
    /// Seconds left before play. UpdateCountdown clamps it to 0–3, so a server value of 5 shows as
    /// 3.
    /// </summary>
    private int m_nCountdown = 3;

    private Rect m_recHome;
    private Texture2D m_texHome;
    private Texture2D m_texEmpty;
    private GUIStyle m_stlTutorial;
    private Texture m_texVignette;

    private GameObject m_objLeftPlatform;
    private GameObject m_objRightPlatform;
    private PlayerController m_leftPlayerController;
    private PlayerController m_rightPlayerController;

    private UnityTimer m_timeAttackTimer;
    /// <summary>
    /// Time attack seconds left. Each Elapsed event of the timer subtracts one, and
    /// AddTimeAttackSeconds caps it at 60.
    /// </summary>
    private int m_nTimeAttackTimer = 60;

    /// <summary>
    /// Target Y the middle platform rises to. It comes from GetLevelXYPosition offline, or from
    /// LevelYPositions or a "Platform" message online.
    /// </summary>
    private float m_fLevelYPosition;
    private bool m_bIsOnlineGame;
    private float m_fLevelXPosition = 0;
    private float m_fHeartBeatTimer;
    private float m_fLastHeartBeat;
    private int m_nHeartBeatId;
    private bool m_bShowedDisconnectPopup;
    /// <summary>
    /// Cleared by the dimmer callback set in Start. Until then, Update skips the score colours and
    /// FixedUpdate keeps the platform still.
    /// </summary>
    private bool m_bWaitingForIntro = true;
    /// <summary>
    /// Set when the UpdateTimer coroutine starts. After that, incoming Countdown messages only
    /// update the number and no longer call UpdateCountdown.
    /// </summary>
    private bool m_bIsCountingDownManually;
    private bool m_bFirstTimePlaying;

    private bool m_bIsTutorial;
    private bool m_bIsTimeAttack;
    private bool m_bGoingForNext;
    /// <summary>
    /// Latches the first match result, so rewards and navigation events in CheckWinCondition and
    /// the time attack end fire once.
    /// </summary>
    private bool m_bMatchOver;

    private string m_sLeftPlayerName;
    private string m_sRightPlayerName;
    /// <summary>
    /// Seconds since the last Countdown message. Update grows it only while the forced-start branch
    /// is not taken.
    /// </summary>
    private float m_fTimeSinceLastMessage = 0.0f;
    /// <summary>
    /// Once set, the local coroutine owns the countdown, and later server Countdown messages return
    /// early.
    /// </summary>
    private bool m_bForcedOnlineStart = false;

    /// <summary>
    /// Started in Start and stopped by CheckWinQuests or CheckLoseQuests. Its elapsed time decides
    /// the timed quests.
    /// </summary>
    private System.Diagnostics.Stopwatch m_stopWatch = new System.Diagnostics.Stopwatch();

    // Score positions
    private Rect m_recLeftName;
    private Rect m_recRightName;
    private Rect m_recScoreLeft;
    private Rect m_recScoreRight;

    public static string FIRST_TIME_PLAYING_TAG = "FIRST_TIME_PLAYING_TAG";
    public static string LEFT_RANDOM_MODEL_INDEX = "LEFT_RANDOM_MODEL_INDEX";
    public static string RIGHT_RANDOM_MODEL_INDEX = "RIGHT_RANDOM_MODEL_INDEX";
    public static string LEFT_RANDOM_HAT_INDEX = "LEFT_RANDOM_HAT_INDEX";
    public static string RIGHT_RANDOM_HAT_INDEX = "RIGHT_RANDOM_HAT_INDEX";
    public static string WHO_WON_KEY = "WHO_WON_KEY";
    public static string WAS_AGAINST_AI_KEY = "WAS_AGAINST_AI_KEY";

    // This is the index of the level in the IO table, 
    // not the level index since both could be different
    public static int CurrentLevelIndex = -1;
    public static int OnlineOpponentType = 0;
    public static int OnlineOpponentHatType = 0;

    public static long InitTime = 0;
    public static long DiffTime = 0;

    public static long NetworkMessageDelay = 1199999;

    private Dimmer m_dimmer;
    private float m_fCameraAngle;
    /// <summary>
    /// Set whenever a level is loaded, so the first rising step of that platform plays the move
    /// sound once.
    /// </summary>
    private bool m_bNewPlatform;

    /// <summary>
    /// Scratch field that LoadController writes on each call. After LoadControllers it holds the
    /// right-side controller.
    /// </summary>
    private PlayerController m_controller;


    public static MainLogic GetInstance()
    {
        return instance;
    }

    public override void Awake()
    {
        DebugManager.Print("MainLogic::Awake()");

        // Set before base.Awake, so code that runs during the base call can already reach
        // GetInstance.
        instance = this;
        base.Awake();

        // The mode flags are read from the navigation state id once, here. Start and the GUI
        // re-read the id for the Playing1p/Playing2p/Online checks.
        m_bIsTutorial = (NavManager.GetInstance().GetCurrentState().Id == "Tutorial");
        m_bIsTimeAttack = (NavManager.GetInstance().GetCurrentState().Id == "PlayingTimeAttack");
        m_stlTutorial = new GUIStyle();

        if (m_bIsTutorial)
        {
            // The tutorial counts down from 1, so UpdateTimer reaches zero after a single second.
            m_nCountdown = 1;
        }

        // Each score rect is 0.5 screen units square and sits at the top centre: the left-named
        // rect starts 0.03 units right of centre, and the right-named rect ends 0.03 units left of
        // it. With width 1000 and unit 200, the left one is at x 506 and the right one spans
        // 394–494.
        m_recScoreLeft = new Rect((UnityEngine.Screen.width * 0.5f) + (ScreenManager.ScreenUnit * 0.03f), 0.0f, ScreenManager.ScreenUnit * 0.5f, ScreenManager.ScreenUnit * 0.5f);
        m_recScoreRight = new Rect((UnityEngine.Screen.width * 0.5f) - (ScreenManager.ScreenUnit * 0.53f), 0.0f, ScreenManager.ScreenUnit * 0.5f, ScreenManager.ScreenUnit * 0.5f);
        // Name rects reach from a screen edge to 1.5 score widths short of the score rect. With
        // width 1000 and unit 200, the left name is 506 − 150 = 356 px wide, and the right name
        // starts at 494 + 150 = 644 with width 356.
        m_recLeftName = new Rect(
            0.0f,
            0.0f, 
            m_recScoreLeft.xMin - (m_recScoreLeft.width * 1.5f),
            m_recScoreLeft.yMax);

        m_recRightName = new Rect(
            m_recScoreRight.xMax + (m_recScoreRight.width * 1.5f),
            0.0f,
            UnityEngine.Screen.width - (m_recScoreRight.xMax + (m_recScoreRight.width * 1.5f)),
            m_recScoreRight.yMax);

        m_recHome = new Rect(UnityEngine.Screen.width - (ScreenManager.ScreenUnit * 0.6f), ScreenManager.ScreenUnit * 0.1f, ScreenManager.ScreenUnit * 0.4f, ScreenManager.ScreenUnit * 0.4f);
        m_texHome = new Texture2D(1, 1);

        m_bFirstTimePlaying = (StorageManager.GetInt(FIRST_TIME_PLAYING_TAG, 0) == 0);
        m_bShowedDisconnectPopup = false;

        m_bIsOnlineGame = NavManager.GetInstance().GetCurrentState().Id == "PlayingOnline";

        if (!m_bIsOnlineGame)
        {
            // Offline matches pick a random first level. Online, the index is left as already set,
            // and Start uses it for LoadLevel.
            CurrentLevelIndex = UnityEngine.Random.Range(0, ChallengeManager.GetInstance().LevelPrefabs.Length);
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        DebugManager.Print("MainLogic::OnDestroy()");

        // The platform move sound is stopped only by FixedUpdate when the platform arrives, so
        // leaving mid-move would otherwise leave it playing.
        SoundManager.GetInstance().StopSound("snd_platform_move");

        // Disconnects even in offline modes.
        PlayerIoManager.GetInstance().Disconnect();
        PlayerIoManager.GetInstance().UnregisterListener(this);
    }

    public void Start()
    {
        DebugManager.Print("MainLogic::Start()");

        // orthographicSize is half the visible height. Multiplying by height/width fixes the
        // half-width at OrthographicSize: 9.5 × 1080/1920 ≈ 5.34 tall still shows ±9.5 across,
        // which covers the platforms at x ±9.
        UnityEngine.Camera.main.orthographicSize = OrthographicSize * ((float)UnityEngine.Screen.height / UnityEngine.Screen.width);

        PopupManager.GetInstance().Hide();

        m_stopWatch.Start();

        DebugManager.GetInstance().PrintMessage("First level: " + CurrentLevelIndex);

        // The same -15 is the depth FixedUpdate uses to detect that a sunken platform should be
        // replaced.
        ChallengeManager.GetInstance().LoadLevel(CurrentLevelIndex, -15f);
        m_bNewPlatform = true;

        m_middleStatus = PlatformStatus.GoUp;

        // Always computes a random position. Online games overwrite it next with the first entry
        // of the shared arrays.
        GetLevelXYPosition();

        if (m_bIsOnlineGame)
        {
            m_fLevelXPosition = LevelXPositions[0];
            m_fLevelYPosition = LevelYPositions[0];
            // After this increment, FixedUpdate's index − 1 lookups and PickNewLevel's reads stay
            // in step with the shared level list.
            m_nOnlinePlatformIndex++;
        }

        // The server sees the layout mirrored: its X target is negated and the level is flipped,
        // so both peers play from the left.
        if (m_bIsOnlineGame && PlayerIoManager.GetInstance().IsServer())
        {
            m_fLevelXPosition = -m_fLevelXPosition;
            MirrorMiddlePlatform();
        }

        m_dimmer = gameObject.AddComponent<Dimmer>();
        m_dimmer.SetTexture("gears");
        m_dimmer.Init(true);
        // This callback is what unblocks play. Versus modes also show the "first to 5" banner and
        // play the countdown sound here.
        m_dimmer.Callback = () =>
        {
            if (!m_bIsTutorial && !m_bIsTimeAttack)
            {
                SoundManager.GetInstance().PlaySound("snd_countdown_3", false, 0.4f, false);
                FirstTo5Wins.SetActive(true);
            }

            m_bWaitingForIntro = false;
        };

        // Create clouds if between 7 AM and 8 PM
        if (System.DateTime.Now.TimeOfDay.TotalHours >= 7 && System.DateTime.Now.TimeOfDay.TotalHours <= 20)
        {
            Cloud cloud1 = GameObject.Instantiate(CloudTemplate) as Cloud;
            Cloud cloud2 = GameObject.Instantiate(CloudTemplate) as Cloud;
            cloud1.transform.position = new Vector3(UnityEngine.Random.Range(-8.0f, -1.0f), UnityEngine.Random.Range(3.0f, 5.0f), 5f);
            cloud2.transform.position = new Vector3(UnityEngine.Random.Range(1.0f, 8.0f),  UnityEngine.Random.Range(3.0f, 5.0f), 5f);
            cloud1.StartMoving(0.005f);
            cloud2.StartMoving(0.007f);
        }

        m_texVignette = Resources.Load<Texture2D>("vignette");

        PlayerIoManager.GetInstance().RegisterListener(this);

        m_gameState = GameState.Equal;

        // Both branches start blocked. Online waits for server Countdown messages after sending
        // Ready; offline counts down locally.
        if (m_bIsOnlineGame)
        {
            m_bWaitingForSync = true;
            PlayerIoManager.GetInstance().Send("Ready", new object[] {});
        }
        else
        {
            m_bWaitingForSync = true;
            StartCoroutine(UpdateTimer());
        }

        CountdownTimer.text = "" + m_nCountdown;

        if (m_bIsTutorial)
        {
            Instructions[0].SetActive(true);
            CountdownTimer.gameObject.SetActive(false);
            FirstTo5Wins.SetActive(false);
        }
        if (m_bIsTimeAttack)
        {
            // The timer is created here, but StartTimer is called only when UpdateCountdown
            // reaches zero. AutoReset makes every interval decrement the clock.
            m_timeAttackTimer = UnityTimer.NewTimer(this.gameObject, 1000.0f);
            m_timeAttackTimer.Elapsed += () => {
                m_nTimeAttackTimer--;
            };
            m_timeAttackTimer.AutoReset = true;

            TimeAttackBestScore.text = "" + StorageManager.GetInt("TimeAttackHighScore", 0);

            FirstTo5Wins.SetActive(false);
        }

        if (NavManager.GetInstance().GetCurrentState().Id == "Playing1p")
        {
            StorageManager.SetInt(WAS_AGAINST_AI_KEY, 1);

            TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Screen, "GameVsAi");
            TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Gameplay, "VersusAI", "MatchStart");

            // Left is always the local human. The right side depends on the mode: AI, second
            // human, remote peer or none.
            LoadControllers(ControllerType.Manual, ControllerType.Auto);
        }

        if (NavManager.GetInstance().GetCurrentState().Id == "Playing2p")
        {
            TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Screen, "GameLocalMultiplayer");
            TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Gameplay, "LocalMultiplayer", "MatchStart");

            LoadControllers(ControllerType.Manual, ControllerType.Manual);

            m_sLeftPlayerName = "Player 1";
            m_sRightPlayerName = "Player 2";
        }

        if (m_bIsOnlineGame)
        {
            TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Screen, "GameOnline");
            TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Gameplay, "Multiplayer", "MatchStart");

            LoadControllers(ControllerType.Local, ControllerType.Remote);

            m_sRightPlayerName = PlayerIoManager.GetInstance().GetOtherPlayerName();
            m_sLeftPlayerName = AppleManager.GetInstance().GetPlayerAlias();

            // Opponent names containing "Guest" are replaced with a random number between 20000
            // and 29999.
            if (m_sRightPlayerName.Contains("Guest"))
            {
                m_sRightPlayerName = "Guest" + UnityEngine.Random.Range(20000, 30000);
            }
        }

        if (m_bIsTutorial)
        {
            TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Screen, "GameTutorial");
            TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Gameplay, "Tutorial", "TutorialStart");

            LoadControllers(ControllerType.Manual, ControllerType.None);
        }

        if (m_bIsTimeAttack)
        {
            TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Screen, "GameTimeAttack");
            TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Gameplay, "TimeAttack", "TimeAttackStart");

            LoadControllers(ControllerType.Manual, ControllerType.None);
        }
    }

    /// <summary>
    /// The left platform uses Space and the right uses Return with a mirrored layout. Only the
    /// Playing2p branch of LoadController actually assigns these keys to both sides.
    /// </summary>
    public void LoadControllers(ControllerType leftType, ControllerType rightType)
    {
        m_objLeftPlatform = LoadController(leftType, KeyCode.Space);
        m_objRightPlatform = LoadController(rightType, KeyCode.Return, true);
    }

    /// <summary>
    /// Builds one platform, a child player object and its controller, then stores the controller as
    /// left or right by the sign of the platform's X.
    /// </summary>
    public GameObject LoadController(ControllerType type, KeyCode key = KeyCode.Space, bool mirror = false)
    {
        // Mirrored (right) platforms sit at x 9 with negative X scale, and the others at x −9.
        Vector3 position = (mirror) ? new Vector3(9, -2, 0.5f) : new Vector3(-9, -2, 0.5f);
        GameObject platform = GameObject.Instantiate(ChallengeManager.GetInstance().PlatformPrefabs[0]) as GameObject;
        platform.transform.position = position;
        platform.transform.localScale = mirror ? new Vector3(-1, 1, 1) : Vector3.one;
        platform.transform.parent = this.transform;

        GameObject player = new GameObject("Player " + position.x);
        // The player sits 0.7 units in from the platform, toward the centre on each side.
        player.transform.position = platform.transform.position + new Vector3(mirror ? -0.7f : 0.7f, 0, 0);
        player.transform.parent = platform.transform;

        PlayerModel model = null;
        Hat hat = null;

        // Local two-player ignores the requested type: both sides get a manual controller, a
        // random model and a random unlocked hat.
        if (NavManager.GetInstance().GetCurrentState().Id == "Playing2p")
        {
            m_controller = player.AddComponent<ManualController>();

            int randomModelId = PlayerManager.GetInstance().GetRandomPlayerId();

            model = PlayerManager.GetInstance().GetPlayerModel(randomModelId);
            hat = HatManager.GetInstance().GetRandomUnlockedHat();

            m_controller.Key = key;

            // The chosen model and hat ids are stored per side under the LEFT_/RIGHT_ keys.
            if (mirror)
            {
                StorageManager.SetInt(RIGHT_RANDOM_MODEL_INDEX, randomModelId);
                StorageManager.SetInt(RIGHT_RANDOM_HAT_INDEX, hat.Id);
            }
            else
            {
                StorageManager.SetInt(LEFT_RANDOM_MODEL_INDEX, randomModelId);
                StorageManager.SetInt(LEFT_RANDOM_HAT_INDEX, hat.Id);
            }
        }
        else
        {
            // Manual and Local use the selected model and hat, Auto and None use random ones, and
            // Remote uses the opponent type ids received for the online match.
            switch (type)
            {
                case ControllerType.Manual:
                {
                    m_controller = player.AddComponent<ManualController>();
                    model = PlayerManager.GetInstance().GetSelectedPlayerModel();
                    hat = HatManager.GetInstance().GetSelectedHat();

                    m_controller.Key = key;

                    break;
                }

                case ControllerType.Auto:
                {
                    m_controller = player.AddComponent<AiController>();
                    model = PlayerManager.GetInstance().GetRandomPlayerModel();
                    hat = HatManager.GetInstance().GetRandomHat();
                    hat.HideLock();

                    break;
                }

                case ControllerType.Local:
                {
                    m_controller = player.AddComponent<LocalController>();
                    model = PlayerManager.GetInstance().GetSelectedPlayerModel();
                    hat = HatManager.GetInstance().GetSelectedHat();

                    break;
                }
            
                case ControllerType.Remote:
                {
                    m_controller = player.AddComponent<RemoteController>();
                    model = PlayerManager.GetInstance().GetPlayerModel(OnlineOpponentType);
                    hat = HatManager.GetInstance().GetHat(OnlineOpponentHatType);
                    hat.HideLock();

                    break;
                }

                case ControllerType.None:
                {
                    m_controller = player.AddComponent<LocalController>();
                    model = PlayerManager.GetInstance().GetRandomPlayerModel();
                    hat = HatManager.GetInstance().GetRandomUnlockedHat();
                    hat.HideLock();

                    break;
                }
            }
        }

        // Each model is scaled to 40 % of its size before the controller is initialised.
        model.transform.localScale *= 0.4f;

        DebugManager.Assert(null != model && null != m_controller, "Object(s) not instantiated!", "ASSERT");
        m_controller.Init(BallTemplate, model, PowerBarTemplate, hat);

        // X of exactly 0 would fill neither slot, but the only positions built are ±9.
        if (position.x < 0)
        {
            m_leftPlayerController = m_controller;
        }

        if (position.x > 0)
        {
            m_rightPlayerController = m_controller;
        }

        // A None side still gets a controller so the right-side references are set, but its
        // platform is hidden.
        if (type == ControllerType.None)
        {
            platform.SetActive(false);
        }

        return platform;
    }

    /// <summary>
    /// cbAnimateOut is handed to the dimmer's Callback, so the screen transition continues from the
    /// dimmer rather than right away.
    /// </summary>
    public override void AnimateOut(ButtonCallback cbAnimateOut)
    {
        if (null != m_dimmer)
        {
            m_dimmer.SetTexture("gears");
            m_dimmer.Init(false);
            m_dimmer.Callback = () =>
            {
                cbAnimateOut();
            };
        }
    }

    /// <summary>
    /// Makes the left player win at once by handing its score to the normal win check.
    /// </summary>
    public void WinGame()
    {
        DebugManager.Print("MainLogic::WinGame()");
        // The left player reaches the winning score; CheckWinCondition ends the match as a win.
        m_leftPlayerController.SetScore(ChallengeManager.WIN_SCORE);
    }

    /// <summary>
    /// Tutorial frames only check the tutorial win. Time attack then runs its end-of-clock check
    /// before the shared online, reactivation, win and colour steps.
    /// </summary>
    public void Update()
    {
        if (m_bIsTutorial)
        {
            CheckWinCondition();
            return;
        }

        if (m_bIsTimeAttack)
        {
            // When the clock hits zero, the score is saved, a new high score is flagged, and
            // "to_end" is sent once thanks to m_bMatchOver.
            if (m_nTimeAttackTimer == 0 && !m_bMatchOver)
            {
                m_bMatchOver = true;
                m_timeAttackTimer.Stop();
                StorageManager.SetInt("TimeAttackScore", m_leftPlayerController.GetScore());

                if (m_leftPlayerController.GetScore() > StorageManager.GetInt("TimeAttackHighScore", 0))
                {
                    StorageManager.SetInt("TimeAttackHighScore", m_leftPlayerController.GetScore());
                    StorageManager.SetInt("TimeAttackWasNewHighScore", 1);
                }

                NavManager.GetInstance().SendEvent("to_end");
            }

            TimeAttackTimer.text = "" + m_nTimeAttackTimer;
            TimeAttackScore.text = "" + m_leftPlayerController.GetScore();
        }

        // If an online game hears no Countdown for over 10 seconds while still waiting, the local
        // countdown is started once and server countdowns are ignored after that.
        if (m_bIsOnlineGame && m_fTimeSinceLastMessage > 10 && m_bWaitingForSync && !m_bForcedOnlineStart)
        {
            StartCoroutine(UpdateTimer());
            m_bForcedOnlineStart = true;
            UnityEngine.Debug.Log("Countdown - kickstarted!");
        }
        else
        {
            m_fTimeSinceLastMessage += UnityEngine.Time.deltaTime;
        }

        // Once the countdown ends, any inactive player object is re-enabled, and that frame skips
        // the win and colour checks.
        if (!m_bWaitingForSync && (!m_leftPlayerController.gameObject.activeInHierarchy || !m_rightPlayerController.gameObject.activeInHierarchy))
        {
            m_leftPlayerController.gameObject.SetActive(true);
            m_rightPlayerController.gameObject.SetActive(true);
            return;
        }

        CheckWinCondition();

        if (m_bWaitingForIntro)
        {
            return;
        }

        // Each branch also requires a state change, so colours are set only on the frame the lead
        // changes, e.g. from 2–2 to 3–2.
        if (m_leftPlayerController.GetScore() > m_rightPlayerController.GetScore() && m_gameState != GameState.LeftWinning)
        {
            m_leftPlayerController.SetScoreColor(ConstantManager.GetInstance().ScoreGreen);
            m_rightPlayerController.SetScoreColor(ConstantManager.GetInstance().ScoreRed);
            m_gameState = GameState.LeftWinning;
        }
        else if (m_leftPlayerController.GetScore() < m_rightPlayerController.GetScore() && m_gameState != GameState.RightWinning)
        {
            m_leftPlayerController.SetScoreColor(ConstantManager.GetInstance().ScoreRed);
            m_rightPlayerController.SetScoreColor(ConstantManager.GetInstance().ScoreGreen);
            m_gameState = GameState.RightWinning;
        }
        else if (m_leftPlayerController.GetScore() == m_rightPlayerController.GetScore() && m_gameState != GameState.Equal)
        {
            m_leftPlayerController.SetScoreColor(Color.gray);
            m_rightPlayerController.SetScoreColor(Color.gray);
            m_gameState = GameState.Equal;
        }
    }

    /// <summary>
    /// Moves the level platform by a fixed force each physics step once both gates are open: +0.25
    /// while rising below the target, −0.15 while sinking above −15.1. Going from −15 to a target
    /// of −3.0 takes 48 rising steps.
    /// </summary>
    private void FixedUpdate()
    {
        GameObject level = ChallengeManager.GetInstance().GetCurrentLevel();

        if (null != level && !m_bWaitingForSync && !m_bWaitingForIntro)
        {
            float force = 0.0f;

            // Each rising step shakes the camera by a random offset of up to CameraShakingFactor
            // around z −20.
            if (level.transform.position.y < m_fLevelYPosition && m_middleStatus == PlatformStatus.GoUp)
            {
                if (m_bNewPlatform)
                {
                    SoundManager.GetInstance().PlaySound("snd_platform_move", false, 0.4f, false);
                    m_bNewPlatform = false;
                }

                force += 0.25f;
                UnityEngine.Camera.main.GetComponent<Camera>().transform.localPosition = UnityEngine.Random.insideUnitSphere * CameraShakingFactor - Vector3.forward * 20;
            }

            // Reaching or passing the target stops the platform, stops the move sound and puts the
            // camera back at z −20.
            if (level.transform.position.y >= m_fLevelYPosition && m_middleStatus == PlatformStatus.GoUp)
            {
                m_middleStatus = PlatformStatus.Stay;
                SoundManager.GetInstance().StopSound("snd_platform_move");
                UnityEngine.Camera.main.GetComponent<Camera>().transform.localPosition = Vector3.forward * -20;
            }

            if (level.transform.position.y > -15.1f && m_middleStatus == PlatformStatus.GoDown)
            {
                force -= 0.15f;
                UnityEngine.Camera.main.GetComponent<Camera>().transform.localPosition = UnityEngine.Random.insideUnitSphere * CameraShakingFactor - Vector3.forward * 20;
            }

            // A platform that has sunk below −15 is replaced. Offline picks a random level; online
            // reloads CurrentLevelIndex, which PickNewLevel is expected to have advanced.
            if (level.transform.position.y < -15.0f)
            {
                if (!m_bIsOnlineGame)
                {
                    CurrentLevelIndex = UnityEngine.Random.Range(0, ChallengeManager.GetInstance().LevelPrefabs.Length);
                }
                else
                {
                    DebugManager.GetInstance().PrintMessage("Loading level " + CurrentLevelIndex);
                }

                ChallengeManager.GetInstance().LoadLevel(CurrentLevelIndex, -15f);
                level = ChallengeManager.GetInstance().GetCurrentLevel();
                m_bNewPlatform = true;

                // Online targets come from the shared arrays at index − 1, which is the entry
                // PickNewLevel last consumed. The server again negates X and mirrors the new
                // level.
                if (!m_bIsOnlineGame)
                {
                    GetLevelXYPosition();
                }
                else
                {
                    m_fLevelYPosition = LevelYPositions[m_nOnlinePlatformIndex - 1];
                    m_fLevelXPosition = LevelXPositions[m_nOnlinePlatformIndex - 1];
                    UnityEngine.Debug.LogWarning("NEXT LEVEL IS " + LevelIndices[m_nOnlinePlatformIndex - 1] + " at " + LevelYPositions[m_nOnlinePlatformIndex - 1]);

                    if (m_bIsOnlineGame && PlayerIoManager.GetInstance().IsServer())
                    {
                        m_fLevelXPosition = -m_fLevelXPosition;
                        MirrorMiddlePlatform();
                    }
                }

                // A fresh platform gives each player a new ball. The tutorial has no right player,
                // so only the left one gets a ball.
                m_leftPlayerController.SpawnBall();

                if (!m_bIsTutorial)
                {
                    m_rightPlayerController.SpawnBall();
                }

                m_middleStatus = PlatformStatus.GoUp;
            }

		    // These settings are reapplied every step: no gravity, X frozen, rotation reset. Any
		    // collision push is therefore undone each frame.
		    Rigidbody2D rigidbody = level.GetComponentInChildren< Rigidbody2D >();

		    rigidbody.isKinematic = false;
		    rigidbody.gravityScale = 0;
		    rigidbody.constraints = RigidbodyConstraints2D.FreezePositionX;
            level.transform.rotation = Quaternion.identity;

            // Rising snaps X to the target, while sinking keeps the current X. A resting platform
            // becomes Static, so balls cannot move it.
            if (m_middleStatus == PlatformStatus.GoUp)
            {
                rigidbody.bodyType = RigidbodyType2D.Kinematic;
                rigidbody.MovePosition(new Vector3(m_fLevelXPosition, rigidbody.transform.position.y + force, rigidbody.transform.position.z));
            }
            else if (m_middleStatus == PlatformStatus.GoDown)
            {
                rigidbody.bodyType = RigidbodyType2D.Kinematic;
                rigidbody.MovePosition(new Vector3(rigidbody.transform.position.x, rigidbody.transform.position.y + force, rigidbody.transform.position.z));
            }
            else
            {
                rigidbody.bodyType = RigidbodyType2D.Static;
            }
        }
    }

    /// <summary>
    /// X is uniform in [−1.5, 1.5], and Y is uniform in [from, from + max] from the per-level
    /// tables. For example, level 9 gives Y in [−5, 0], and level 8 (max 0) gives exactly −1.
    /// </summary>
    private void GetLevelXYPosition()
    {
        m_fLevelXPosition = UnityEngine.Random.Range(-1.5f, 1.5f);
        float max = 1.5f;
        float from = -3.0f;

        if (PLATFORM_RANDOM.Count > CurrentLevelIndex)
        {
            max = PLATFORM_RANDOM[CurrentLevelIndex];
        }
        if (PLATFORM_OFFSET.Count > CurrentLevelIndex)
        {
            from = PLATFORM_OFFSET[CurrentLevelIndex];
        }

        m_fLevelYPosition = UnityEngine.Random.Range(from, max + from);
    }

	/// <summary>
	/// Shows the current count, and at zero starts play: it shows "GOLF!", fades it out, starts the
	/// time attack clock and clears m_bWaitingForSync.
	/// </summary>
	private void UpdateCountdown()
	{
        // Once both gates are open the match is running, so late countdown calls do nothing.
        if (!m_bWaitingForSync && !m_bWaitingForIntro)
        {
            return;
        }

        m_nCountdown = Mathf.Clamp(m_nCountdown, 0, 3);
        CountdownTimer.text = "" + m_nCountdown;

        if (m_nCountdown == 0)
        {
            m_fHeartBeatTimer = 0;
            m_fLastHeartBeat = UnityEngine.Time.time;
            m_nHeartBeatId = 0;

            FirstTo5Wins.SetActive(false);

            CountdownTimer.text = "GOLF!";
            CountdownTimer.color = Color.white;

            if (!m_bIsTutorial)
            {
                SoundManager.GetInstance().PlaySound("snd_countdown_Golf", false, 0.4f, false);
            }

            StartCoroutine(AnimationManager.GetInstance().FadeTextMesh(CountdownTimer, 1, 0));

            if (m_bIsTimeAttack)
            {
                TimeAttackStuffContainer.SetActive(true);
                m_timeAttackTimer.StartTimer();
            }

            DebugManager.GetInstance().PrintMessage("Heartbeat init");

            // Clearing this last releases FixedUpdate and the player reactivation in Update.
            m_bWaitingForSync = false;
        }
        else
        {
            if (!m_bIsTutorial)
            {
                SoundManager.GetInstance().PlaySound("snd_countdown_" + m_nCountdown, false, 0.4f, false);
            }
        }
	}

    /// <summary>
    /// Switches the middle platform to sinking. FixedUpdate then lowers it and reloads a level once
    /// it passes −15.
    /// </summary>
    public void SinkLevelPlatform()
    {
        DebugManager.Print("MainLogic::SinkLevelPlatform()");
        m_middleStatus = PlatformStatus.GoDown;
    }

    /// <summary>
    /// Counts down one step per second and calls UpdateCountdown after each decrement. If
    /// m_nCountdown is already 0, the loop body never runs.
    /// </summary>
    private IEnumerator UpdateTimer()
	{
        m_bIsCountingDownManually = true;

		while (m_nCountdown > 0)
		{
			yield return new WaitForSeconds(1);

			--m_nCountdown;
			if (m_nCountdown > 0)
			{
				CountdownTimer.text = "" + m_nCountdown;
			}

			UpdateCountdown();
		}
    }

    /// <summary>
    /// Left is checked before right, so if both reach WIN_SCORE in the same frame, m_bMatchOver
    /// makes the left side win. Only the three versus state ids end a match here.
    /// </summary>
    private void CheckWinCondition()
    {
        // The first tutorial point schedules NextTutorialScene two seconds later. m_bGoingForNext
        // keeps it from being scheduled again.
        if (m_bIsTutorial && null != m_leftPlayerController && m_leftPlayerController.GetScore() >= 1 && !m_bGoingForNext)
        {
            m_bGoingForNext = true;
            Invoke("NextTutorialScene", 2);
        }

        if (null != m_leftPlayerController && m_leftPlayerController.GetScore() >= ChallengeManager.WIN_SCORE && !m_bMatchOver)
        {
            switch(NavManager.GetInstance().GetCurrentState().Id)
            {
                case "Playing1p":
                {
                    m_bMatchOver = true;
                    CheckWinQuests();
                    // The coin reward is the hat's golden multiplier times a setting with a
                    // default, e.g. a multiplier of 2 with the default of 10 gives 20 coins.
                    CoinsManager.GetInstance().AddCoins(HatManager.GetInstance().GoldenMultiplier() * SettingsManager.GetInstance().Get("COINS_AI_WIN", 10));
                    AchievementManager.GetInstance().TrackLeaderboard("WINS_VSAI", 1);

                    NavManager.GetInstance().SendEvent("to_win");

    				break;
    			}

    			case "Playing2p":
    			{
                    m_bMatchOver = true;
                    // Local two-player stores −1 for a left win and 1 for a right win under
                    // WHO_WON_KEY.
                    StorageManager.SetInt(WHO_WON_KEY, -1);
    				NavManager.GetInstance().SendEvent("to_p1win");

    				break;
    			}

    			case "PlayingOnline":
    			{
                    m_bMatchOver = true;
                    CheckWinQuests();
                    CoinsManager.GetInstance().AddCoins(HatManager.GetInstance().GoldenMultiplier() * SettingsManager.GetInstance().Get("COINS_MP_WIN", 25));
                    AchievementManager.GetInstance().TrackLeaderboard("WINS_MULTIPLAYER", 1);
    				NavManager.GetInstance().SendEvent("to_winOnline");

    				DebugManager.GetInstance().PrintMessage("I WIN!");
    				// Only the winning online peer sends "Disconnect" after the win event.
    				PlayerIoManager.GetInstance().Send("Disconnect", new object[] {});

    				break;
    			}
    		}
        }

        if (null != m_rightPlayerController && m_rightPlayerController.GetScore() >= ChallengeManager.WIN_SCORE && !m_bMatchOver)
        {
            switch(NavManager.GetInstance().GetCurrentState().Id)
            {
                case "Playing1p":
                {
                    m_bMatchOver = true;
                    CoinsManager.GetInstance().AddCoins(HatManager.GetInstance().GoldenMultiplier() * SettingsManager.GetInstance().Get("COINS_AI_LOSE", 5));
                    CheckLoseQuests();
                    
                    NavManager.GetInstance().SendEvent("to_lose");

                    break;
                }

                case "Playing2p":
                {
                    m_bMatchOver = true;
                    StorageManager.SetInt(WHO_WON_KEY, 1);
                    NavManager.GetInstance().SendEvent("to_p2win");

                    break;
                }

                case "PlayingOnline":
                {
                    m_bMatchOver = true;
                    CoinsManager.GetInstance().AddCoins(HatManager.GetInstance().GoldenMultiplier() * SettingsManager.GetInstance().Get("COINS_MP_LOSE", 10));
                    CheckLoseQuests();
                    
        			NavManager.GetInstance().SendEvent("to_loseOnline");

                    DebugManager.GetInstance().PrintMessage("I LOSE!");

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Reports the stored tutorial shot count, then moves on to the hats screen.
    /// </summary>
    private void NextTutorialScene()
    {
        TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Gameplay, "Tutorial", "TutorialEnd_WithNumberOfShots", "" + StorageManager.GetInt("TUTORIAL_SHOTS_FIRED", 0));
        NavManager.GetInstance().SendEvent("to_hats");
    }

    /// <summary>
    /// Adds bonus seconds with a cap of 60, e.g. 55 + 10 gives 60. It also spawns the bonus effect
    /// at the object named "Hole".
    /// </summary>
    public void AddTimeAttackSeconds(int value)
    {
        m_nTimeAttackTimer += value;

        if (m_nTimeAttackTimer > 60)
        {
            m_nTimeAttackTimer = 60;
        }

        GameObject plus = GameObject.Instantiate(PlusSecondsPrefab) as GameObject;
        plus.transform.position = GameObject.Find("Hole").transform.position;
    }

    /// <summary>
    /// Records the win for the quests and achievements; an opponent score of 0 counts as a perfect
    /// game.
    /// </summary>
    private void CheckWinQuests()
    {
        // The games-played counter goes 0→1, 1→2 and then stays at 2.
        StorageManager.SetInt(HatSelectScreen.PLAYED_AT_LEAST_TWO_GAMES_TAG, StorageManager.GetInt(HatSelectScreen.PLAYED_AT_LEAST_TWO_GAMES_TAG, 0) >= 2 ? 2 : StorageManager.GetInt(HatSelectScreen.PLAYED_AT_LEAST_TWO_GAMES_TAG, 0) + 1);

        QuestManager.GetInstance().TrackQuest("BATTLES_WON");
        QuestManager.GetInstance().TrackQuest("BATTLES_WON_CONSECUTIVELY");
        
        if (NavManager.GetInstance().GetCurrentState().Id.Contains("Playing1p"))
        {
            AchievementManager.GetInstance().TrackAchievement("WIN_AI");
        }

        if (m_bIsOnlineGame)
        {
            AchievementManager.GetInstance().TrackAchievement("WIN_MULTIPLAYER");
        }

        if (m_rightPlayerController.GetScore() == 0)
        {
            AchievementManager.GetInstance().TrackAchievement("WIN_PERFECT_GAME");
            TrackingManager.GetInstance().TrackStatistic(TrackingManager.STAT_PERFECT_GAME, 1);
            QuestManager.GetInstance().TrackQuest("PERFECT_GAME");

            if (m_bIsOnlineGame)
            {
                AchievementManager.GetInstance().TrackAchievement("WIN_PERFECT_GAME");
            }
        }

        // Elapsed.Minutes is the minutes part of the TimeSpan, not TotalMinutes, e.g. 2 for 2:59.
        if (m_stopWatch.Elapsed.Minutes < 3)
        {
            QuestManager.GetInstance().TrackQuest("BATTLES_WON_TIMED");
            QuestManager.GetInstance().TrackQuest("BATTLES_PLAYED_TIMED");
        }

        m_stopWatch.Stop();
    }

    private void CheckLoseQuests()
    {
        StorageManager.SetInt(HatSelectScreen.PLAYED_AT_LEAST_TWO_GAMES_TAG, StorageManager.GetInt(HatSelectScreen.PLAYED_AT_LEAST_TWO_GAMES_TAG, 0) >= 2 ? 2 : StorageManager.GetInt(HatSelectScreen.PLAYED_AT_LEAST_TWO_GAMES_TAG, 0) + 1);

        // A loss breaks the consecutive-wins streak. A quick loss still counts toward the
        // played-timed quest.
        QuestManager.GetInstance().ResetQuest("BATTLES_WON_CONSECUTIVELY");

        if (m_stopWatch.Elapsed.Minutes < 3)
        {
            QuestManager.GetInstance().TrackQuest("BATTLES_PLAYED_TIMED");
        }

        m_stopWatch.Stop();
    }

    /// <summary>
    /// Online level plan shared by both peers: level index, X and Y for each platform in play
    /// order. SetPlatformData fills it.
    /// </summary>
    public static int[] LevelIndices;
    public static float[] LevelXPositions;
    public static float[] LevelYPositions;
    /// <summary>
    /// Static, so it outlives the scene. SetPlatformData resets it, while Start and PickNewLevel
    /// advance it.
    /// </summary>
    private static int m_nOnlinePlatformIndex = 0;

    /// <summary>
    /// Online games take the next planned index and advance the cursor, so FixedUpdate's index − 1
    /// reads match this level. Offline games pick a random level.
    /// </summary>
    public void PickNewLevel()
    {
        int newLevel = 0;
        DebugManager.GetInstance().PrintMessage("Pick new level " + CurrentLevelIndex);

        if (NavManager.GetInstance().GetCurrentState().Id.Contains("Online"))
        {
            newLevel = LevelIndices[m_nOnlinePlatformIndex];
            m_nOnlinePlatformIndex++;
        }
        else
        {
            newLevel = UnityEngine.Random.Range(0, ChallengeManager.GetInstance().LevelPrefabs.Length);
        }

        CurrentLevelIndex = newLevel;
    }

    /// <summary>
    /// Splits a flat buffer into three arrays of levelCount 4-byte values: ints, then X floats,
    /// then Y floats. With levelCount 3 that is bytes 0–11, 12–23 and 24–35, and at least 36 bytes
    /// are needed.
    /// </summary>
    public static void SetPlatformData(int levelCount, byte[] platformData)
    {
        m_nOnlinePlatformIndex = 0;

        int levelIndexSizeInBytes = levelCount * 4;
        int levelXPositionSizeInBytes = levelCount * 4;
        int levelYPositionSizeInBytes = levelCount * 4;

        LevelIndices = new int[levelCount];
        LevelXPositions = new float[levelCount];
        LevelYPositions = new float[levelCount];

        Buffer.BlockCopy(platformData, 0,                                                               LevelIndices,   0, levelIndexSizeInBytes);
        Buffer.BlockCopy(platformData, levelIndexSizeInBytes,                                           LevelXPositions, 0, levelXPositionSizeInBytes);
        Buffer.BlockCopy(platformData, levelIndexSizeInBytes + levelXPositionSizeInBytes,               LevelYPositions, 0, levelYPositionSizeInBytes);
    }

    /// <summary>
    /// Sends the current target as two floats. The "Platform" handler in GotMessage negates X on
    /// arrival, so the receiver sees the mirrored side.
    /// </summary>
    private void SendPlatformPosition()
    {
        DebugManager.GetInstance().PrintMessage("Send platform position " + m_fLevelXPosition + ", " + m_fLevelYPosition);
        PlayerIoManager.GetInstance().Send("Platform", new object[] { m_fLevelXPosition, m_fLevelYPosition });
    }

    /// <summary>
    /// True only while the platform rests at its target, not while it rises or sinks.
    /// </summary>
    public bool IsPlatformReady()
    {
        return (m_middleStatus == PlatformStatus.Stay);
    }

    /// <summary>
    /// Negates the X scale of the current level, so calling it twice restores the original
    /// orientation.
    /// </summary>
    public void MirrorMiddlePlatform()
    {
        GameObject level = ChallengeManager.GetInstance().GetCurrentLevel();
        DebugManager.GetInstance().PrintMessage("Mirror level platform on client " + CurrentLevelIndex);

        Vector3 oldScale = level.transform.localScale;
        Vector3 newScale = new Vector3(-oldScale.x, oldScale.y, oldScale.z);
        level.transform.localScale = newScale;
    }

    /// <summary>
    /// Handles three message types: the opponent leaving, a platform target, and server countdown
    /// ticks.
    /// </summary>
    public void GotMessage(PlayerIOClient.Message message)
    {
        switch (message.Type)
        {
            case "PlayerLeft":
            {
                // Only a remote opponent is replaced. It becomes an AI, the match is marked as no
                // longer online, and the local countdown is started in case play has not begun.
                if (m_rightPlayerController as RemoteController)
                {
                    (m_rightPlayerController as RemoteController).SwitchToAI();
                    StorageManager.SetInt(WAS_AGAINST_AI_KEY, 1);
                    PlayerIoManager.GetInstance().IsOnlineButPlayingWithAI = true;
                    PlayerIoManager.GetInstance().SetMatchStatus(false);
                    StartCoroutine(UpdateTimer());
                }

                break;
            }

            case "Platform":
            {
                // X arrives from the other side's point of view and is negated into local
                // coordinates, while Y is taken as is.
                m_fLevelXPosition = -message.GetFloat(0);
                m_fLevelYPosition = message.GetFloat(1);

                break;
            }

            case "Countdown":
            {
                // Any Countdown message resets the idle timer that Update uses to force a local
                // start.
                m_fTimeSinceLastMessage = 0;

                if (m_bForcedOnlineStart)
                {
                    return;
                }

                UnityEngine.Debug.Log("COUNTDOWN " + m_nCountdown);

                // The server's count replaces the local one. It is displayed only while no local
                // coroutine is running; otherwise the coroutine keeps decrementing from this
                // value.
                m_nCountdown = message.GetInt(0);

                long initTime = message.GetLong(1);

                long timeNow = DateTime.UtcNow.Ticks;

                if (!m_bIsCountingDownManually)
                {
                    UpdateCountdown();
                }

                // Every Countdown message gets a "CountdownReceived" reply, even one whose count
                // is not displayed.
                PlayerIoManager.GetInstance().Send("CountdownReceived", new object[] {});

                break;
            }
        }
    }

    /// <summary>
    /// Draws the leave-match button, the tutorial tap-through and the player names in the rects
    /// laid out in Awake.
    /// </summary>
    private void OnGUI()
    {
        // The home button is shown only outside online games and the tutorial, and while no popup
        // is open. Confirming sends "back".
        if (!NavManager.GetInstance().GetCurrentState().Id.Contains("Online") && !m_bIsTutorial && !PopupManager.GetInstance().IsShowing())
        {
            if (GUI.Button(m_recHome, m_texHome, StlHome))
            {
                SoundManager.GetInstance().PlaySound("snd_buttonclick", false, 0.4f, false);

                Popup popup = PopupManager.GetInstance().CreatePopup(PopupManager.PopupType.Default);
                popup.SetTitle("Leave match?");
                popup.OKCallback = () =>
                {
                    NavManager.GetInstance().SendEvent("back");
                    PopupManager.GetInstance().Hide();
                };
                
                PopupManager.GetInstance().Show(popup);
            }
        }

        // In the tutorial, an invisible full-screen button steps through the instructions: the
        // first tap swaps panel 0 for panel 1, and the second hides panel 1.
        if (m_bIsTutorial && GUI.Button(new Rect(0, 0, UnityEngine.Screen.width, UnityEngine.Screen.height), m_texEmpty, m_stlTutorial))
        {
            if (m_bIsTutorial && Instructions[0].gameObject.activeInHierarchy)
            {
                Instructions[0].gameObject.SetActive(false);
                Instructions[1].gameObject.SetActive(true);
            }
            else if (m_bIsTutorial && Instructions[1].gameObject.activeInHierarchy)
            {
                Instructions[1].gameObject.SetActive(false);
            }
        }

        // Names are set only for local two-player and online games, so the other modes draw no
        // labels.
        if (null != m_sLeftPlayerName)
        {
            GUI.Label(m_recLeftName, m_sLeftPlayerName, StlLeftName);
        }

        if (null != m_sRightPlayerName)
        {
            GUI.Label(m_recRightName, m_sRightPlayerName, StlRightName);
        }
    }
}
