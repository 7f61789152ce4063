/*
 * The game's scene table, in place of the engine's scene files: for each scene name, the objects
 * it holds, where the engine's default (one GameObject carrying the component named like the
 * scene, plus the main camera) is not enough. The engine gives a scene's unset references blank
 * placeholders, as the inspector would have held them, so this sets only what the code needs:
 * the persistent managers, prefabs, arrays, positions and inspector values.
 */
using UnityEngine;

public static class Scenes
{
  /// <summary>Builds the named scene; false when the default is enough.</summary>
  public static bool Build(string name)
  {
    switch (name)
    {
      case "Intro": Intro(); return true;
      case "MainScreen": MainScreen(); return true;
      case "HatSelectScreen": HatSelectScreen(); return true;
      case "HatOpeningScreen": HatOpeningScreen(); return true;
      case "EndGameScreen": EndGameScreen(); return true;
      case "SettingsScreen": SettingsScreen(); return true;
      case "StatsScreen": StatsScreen(); return true;
      case "LobbyScreen": LobbyScreen(); return true;
      case "Level": Level(); return true;
      case "MainLogic": MainLogic(); return true;
      default: return false;
    }
  }

  #region Intro
  /// <summary>The first scene: every persistent manager, StorageManager waking first, then IntroScreen.</summary>
  static void Intro()
  {
    GameObject managers = new GameObject("Managers", typeof(PersistentFolder));
    Add<StorageManager>(managers).StoreLocally = true;
    Add<DebugManager>(managers);
    Add<MetaManager>(managers);
    Add<ConstantManager>(managers);
    Add<NavManager>(managers);
    Add<ScreenManager>(managers);
    Add<OverlayManager>(managers).m_arrOverlays = new BaseOverlay[] { Overlay<PurchaseOverlay>(), Overlay<SettingsOverlay>(), Overlay<CreditsOverlay>(),
                                                                      Overlay<GameplayOverlay>(), Overlay<InteractionOverlay>(), Overlay<SkillOverlay>() };
    Add<PopupManager>(managers).PopupObject = new GameObject[] { PopupPrefab(false), PopupPrefab(false, true), PopupPrefab(true) };
    Add<TextManager>(managers).Fonts = new Font[] { new Font("Default") };
    Add<TauntManager>(managers);
    Add<SoundManager>(managers);
    Add<InputManager>(managers);
    Add<SpriteManager>(managers);
    Add<ConnectionManager>(managers);
    Add<LocalizationManager>(managers);
    Add<TrackingManager>(managers);
    Add<SettingsManager>(managers);
    Add<QuestManager>(managers);
    Add<AchievementManager>(managers);
    Add<AchievementManagerOLD>(managers);
    Add<HatManager>(managers).Hats = Hats();
    Add<CoinsManager>(managers);
    Add<PlayerManager>(managers).PlayerModelTemplate = PlayerModelTemplate();
    Levels(Add<ChallengeManager>(managers));
    Add<AppleManager>(managers);
    Add<GoogleManager>(managers);
    Add<MarketingManager>(managers);
    Add<PurchaseManager>(managers);
    Add<NotificationManager>(managers);
    Add<PlayerIoManager>(managers);
    Add<Wyvern>(managers).UseServerPath = true;
    Add<PlayFabManager>(managers);
    Add<MiniclipManager>(managers);
    Add<MinigameManager>(managers);
    Add<CmaManager>(managers);
    Add<CharacterManager>(managers);

    new GameObject("IntroScreen").AddComponent<IntroScreen>();
  }

  /// <summary>An overlay prefab, named like its class as OverlayManager looks it up.</summary>
  static BaseOverlay Overlay<T>() where T : BaseOverlay
  {
    return Player.Prefab(new GameObject(typeof(T).Name, typeof(T))).GetComponent<T>();
  }

  static T Add<T>(GameObject parent) where T : Component
  {
    GameObject go = new GameObject(typeof(T).Name);
    go.transform.SetParent(parent.transform, false);
    return go.AddComponent<T>();
  }

  /// <summary>A popup; the Special1 kind offers the golden hat at its price, the Special2 kind is the rate popup.</summary>
  static GameObject PopupPrefab(bool rate, bool golden = false)
  {
    GameObject popup = new GameObject(rate ? "RatePopup" : "Popup", typeof(Popup));
    if (rate)
      popup.AddComponent<RatePopup>();
    if (golden)
      popup.AddComponent<GoldenHatPopupText>();
    return Player.Prefab(popup);
  }

  /// <summary>A character: its sprite, a trigger head, a hat position for each of its 8 sprites, the stun stars.</summary>
  static PlayerModel PlayerModelTemplate()
  {
    GameObject go = new GameObject("PlayerModel", typeof(SpriteRenderer), typeof(PolygonCollider2D));
    go.GetComponent<PolygonCollider2D>().isTrigger = true;
    PlayerModel model = go.AddComponent<PlayerModel>();
    model.Renderer = go.GetComponent<SpriteRenderer>();
    model.HatPosition = new Vector3[8];
    for (int i = 0; i < model.HatPosition.Length; i++)
      model.HatPosition[i] = new Vector3(0, 0.6f, 0);
    model.HatStunPosition = new Vector3(0, 0.5f, 0);
    model.StunStarsPrefab = Player.Prefab(new GameObject("StunStars", typeof(SpriteRenderer)));
    Player.Prefab(go);
    return model;
  }

  /// <summary>The hats, Id = index, the golden one last, each drawn by a sprite named after it.</summary>
  static Hat[] Hats()
  {
    string[] names = { "Cap", "Beanie", "Bucket Hat", "Visor", "Top Hat", "Cowboy Hat", "Viking Helmet", "Crown", "Golden Hat" };
    HatManager.HatRarity[] rarities = { HatManager.HatRarity.Common, HatManager.HatRarity.Common, HatManager.HatRarity.Common,
                                        HatManager.HatRarity.Common, HatManager.HatRarity.Rare, HatManager.HatRarity.Rare,
                                        HatManager.HatRarity.Epic, HatManager.HatRarity.Legendary, HatManager.HatRarity.Goldenhat };
    Hat[] hats = new Hat[names.Length];
    for (int i = 0; i < names.Length; i++)
    {
      GameObject go = new GameObject("Hat" + i);
      hats[i] = go.AddComponent<Hat>();
      hats[i].Id = i;
      hats[i].Name = names[i];
      hats[i].Rarity = rarities[i];
      hats[i].Renderer = new GameObject(names[i], typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
      hats[i].Renderer.transform.SetParent(go.transform, false);
      hats[i].Renderer.sprite = Resources.Load<Sprite>("hats/" + names[i]);
      Player.Prefab(go);
    }
    return hats;
  }
  #endregion

  #region MainScreen
  /// <summary>The main menu: its buttons in a column, the two Android anchors at the bottom corners.</summary>
  static void MainScreen()
  {
    MainScreen screen = new GameObject("MainScreen").AddComponent<MainScreen>();
    screen.VsAi = Button(screen, "VsAi", 0, 3);
    screen.LocalMultiplayer = Button(screen, "LocalMultiplayer", 0, 1);
    screen.OnlineMultiplayer = Button(screen, "OnlineMultiplayer", 0, -1);
    screen.TimeAttack = Button(screen, "TimeAttack", 0, -3);
    screen.Achievements = Button(screen, "Achievements", -6, -3);
    screen.Leaderboards = Button(screen, "Leaderboards", 6, -3);
    screen.RecordButton = Button(screen, "RecordButton", 6, 3);
    screen.Settings = Button(screen, "Settings", 0, 0);
    screen.Stats = Button(screen, "Stats", 0, 0);
    screen.AndroidB1PositionAnchor = Anchor(screen, "AndroidB1PositionAnchor", -7, -4);
    screen.AndroidB2PositionAnchor = Anchor(screen, "AndroidB2PositionAnchor", 7, -4);
    screen.CloudTemplate = Player.Prefab(new GameObject("Cloud", typeof(SpriteRenderer), typeof(Cloud))).GetComponent<Cloud>();
    screen.CloudTemplate.Sprites = Resources.LoadAll<Sprite>("clouds");
  }

  /// <summary>A sprite button, 3 x 1.5 units, at a world position.</summary>
  static ClickableSprite Button(Component owner, string name, float x, float y)
  {
    GameObject go = new GameObject(name);
    go.transform.SetParent(owner.transform, false);
    go.transform.position = new Vector3(x, y, 0);
    ClickableSprite button = go.AddComponent<ClickableSprite>();
    go.GetComponent<BoxCollider2D>().size = new Vector2(3f, 1.5f);
    return button;
  }

  static GameObject Anchor(Component owner, string name, float x, float y)
  {
    GameObject go = new GameObject(name);
    go.transform.SetParent(owner.transform, false);
    go.transform.position = new Vector3(x, y, 0);
    return go;
  }
  #endregion

  #region HatSelectScreen
  /// <summary>Hat select: the hat grid from its anchor, the character on its platform between Previous and Next,
  /// the hat's name and rarity, the counters, the quests panel (texts, checkmarks, reward button named CollectButton),
  /// the reward coins, the chest buttons and Play.</summary>
  static void HatSelectScreen()
  {
    HatSelectScreen screen = new GameObject("HatSelectScreen").AddComponent<HatSelectScreen>();
    screen.Columns = 3;
    screen.CellSize = 1f;
    screen.HatSize = 1f;
    screen.HatListAnchor = Anchor(screen, "HatListAnchor", -2, 3.5f);
    screen.Platform = Anchor(screen, "Platform", -6.5f, -0.5f);
    screen.TutorialHighlight = Anchor(screen, "TutorialHighlight", -1, -4);
    screen.TutorialHighlight.SetActive(false);
    screen.PreviousButton = Button(screen, "PreviousButton", -8.2f, -3f);
    screen.NextButton = Button(screen, "NextButton", -4.8f, -3f);
    screen.CoinsButton = Button(screen, "CoinsButton", -1, -4);
    screen.CoinsButton.gameObject.AddComponent<CoinsButton>();
    screen.TimerButton = Button(screen, "TimerButton", 2.5f, -4);
    screen.TimerButton.gameObject.AddComponent<TimerButton>().TimerText = Text(screen.TimerButton, "TimerText", 2.5f, -4);
    screen.PlayButton = Button(screen, "PlayButton", 6.5f, -4);
    screen.HatName = Text(screen, "HatName", -6.5f, 3.5f);
    screen.RarityBullet = Anchor(screen, "RarityBullet", -8.5f, 3.5f).AddComponent<SpriteRenderer>();
    screen.UnlockedHatsNumber = Text(screen, "UnlockedHatsNumber", -7f, 4.5f);
    screen.TotalHatsNumber = Text(screen, "TotalHatsNumber", -6f, 4.5f);
    screen.QuestsCounter = Text(screen, "QuestsCounter", 6.5f, 2.5f);
    screen.QuestsCounter.gameObject.SetActive(false);

    GameObject background = new GameObject("HatBackground", typeof(SpriteRenderer));
    screen.HatBackground = background.AddComponent<HatBackground>();
    screen.HatBackground.NewBanner = Anchor(screen.HatBackground, "NewBanner", 0.7f, 0.7f);
    screen.HatBackground.NewBanner.AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("ui/new_banner");
    Player.Prefab(background);

    screen.Quests = Anchor(screen, "Quests", 6.5f, 2.5f).AddComponent<QuestHolder>();
    screen.Quests.QuestTexts = new TextMesh[3];
    screen.Quests.Checkmarks = new GameObject[3];
    for (int i = 0; i < 3; i++)
    {
      screen.Quests.QuestTexts[i] = Text(screen.Quests, "QuestText" + i, 6.5f, 3.5f - i);
      screen.Quests.Checkmarks[i] = Anchor(screen.Quests, "Checkmark" + i, 9f, 3.5f - i);
      screen.Quests.Checkmarks[i].AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("ui/checkmark");
      screen.Quests.Checkmarks[i].SetActive(false);
    }
    GameObject collect = Anchor(screen.Quests, "CollectButton", 6.5f, 0.3f);
    collect.AddComponent<BoxCollider2D>().size = new Vector2(3f, 1f);
    screen.Quests.Button = collect.AddComponent<QuestButton>();
    screen.Quests.Button.Renderer = collect.AddComponent<SpriteRenderer>();

    screen.DissapearingCoins = new DissapearingCoin[3];
    for (int i = 0; i < 3; i++)
    {
      GameObject coin = Anchor(screen, "DissapearingCoin" + i, 5.5f + i, 0.3f);
      coin.AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("ui/coin");
      screen.DissapearingCoins[i] = coin.AddComponent<DissapearingCoin>();
      coin.SetActive(false);
    }
  }

  static TextMesh Text(Component owner, string name, float x, float y)
  {
    return Anchor(owner, name, x, y).AddComponent<TextMesh>();
  }
  #endregion

  #region HatOpeningScreen
  /// <summary>Hat opening: the chest in the middle, touched to open.</summary>
  static void HatOpeningScreen()
  {
    HatOpeningScreen screen = new GameObject("HatOpeningScreen").AddComponent<HatOpeningScreen>();
    screen.Chest = Anchor(screen, "Chest", 0, -1).AddComponent<Chest>();
    screen.Chest.Renderer = screen.Chest.gameObject.AddComponent<SpriteRenderer>();
    screen.Chest.Renderer.sprite = Resources.Load<Sprite>("ui/chest_closed");
    screen.Chest.OpenSprite = Resources.Load<Sprite>("ui/chest_open");
    screen.Chest.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(3f, 3f);
  }
  #endregion

  #region EndGameScreen
  /// <summary>The end of a match: the winner's platform, the banner, the coins won (with the double-coins
  /// button), the time-attack scores, the online statistics and Continue; the containers start hidden.</summary>
  static void EndGameScreen()
  {
    EndGameScreen screen = new GameObject("EndGameScreen").AddComponent<EndGameScreen>();
    screen.Platform = Anchor(screen, "Platform", 0, -1);
    screen.Banner = Anchor(screen, "Banner", 0, 4).AddComponent<SpriteRenderer>();
    screen.Confetti = Hidden(Anchor(screen, "Confetti", 0, 3));
    screen.CoinContainer = Hidden(Anchor(screen, "CoinContainer", 5, 1));
    screen.GainedCoins = Text(screen.CoinContainer.transform, "GainedCoins", 5, 1);
    screen.DoubleCoinsLabel = Text(screen.CoinContainer.transform, "DoubleCoinsLabel", "x2", 5, 0, false).gameObject;
    screen.StatisticsContainer = Hidden(Anchor(screen, "StatisticsContainer", -5, 1));
    screen.StatOnlineWins = Text(screen.StatisticsContainer.transform, "StatOnlineWins", -5, 1);
    screen.StatOnlineLosses = Text(screen.StatisticsContainer.transform, "StatOnlineLosses", -5, 0);
    screen.TimeAttackStuffContainer = Hidden(Anchor(screen, "TimeAttackStuffContainer", 0, 3));
    screen.Score = Text(screen.TimeAttackStuffContainer.transform, "Score", -2, 3);
    screen.HighScore = Text(screen.TimeAttackStuffContainer.transform, "HighScore", 2, 3);
    screen.NewHighScoreFlag = Text(screen.TimeAttackStuffContainer.transform, "NewHighScoreFlag", "New high score!", 2, 4, false).gameObject;
    screen.DoubleButton = Button(screen, "DoubleButton", 0, -4);
    screen.ContinueButton = Button(screen, "ContinueButton", 5, -4);
  }

  static GameObject Hidden(GameObject go)
  {
    go.SetActive(false);
    return go;
  }
  #endregion

  #region SettingsScreen
  /// <summary>Settings: the music and sound buttons, each with its icon, and Restore purchases below.</summary>
  static void SettingsScreen()
  {
    SettingsScreen screen = new GameObject("SettingsScreen").AddComponent<SettingsScreen>();
    screen.Background = new GameObject("Background").AddComponent<SpriteRenderer>();
    screen.MusicButton = Button(screen, "MusicButton", -3, 1);
    screen.MusicRenderer = Anchor(screen.MusicButton, "MusicRenderer", -3, 1).AddComponent<SpriteRenderer>();
    screen.SoundButton = Button(screen, "SoundButton", 3, 1);
    screen.SoundRenderer = Anchor(screen.SoundButton, "SoundRenderer", 3, 1).AddComponent<SpriteRenderer>();
    screen.RestorePurchasesButton = Button(screen, "RestorePurchasesButton", 0, -2.5f);
  }
  #endregion

  #region StatsScreen
  /// <summary>Stats: the platform the character stands on at the left, the eight numbers in a column at the right,
  /// in TextManager's default font.</summary>
  static void StatsScreen()
  {
    StatsScreen screen = new GameObject("StatsScreen").AddComponent<StatsScreen>();
    screen.Background = new GameObject("Background").AddComponent<SpriteRenderer>();
    screen.Platform = Anchor(screen, "Platform", -4.5f, -1.5f);
    screen.StatGamesPlayed = Label(screen, "StatGamesPlayed", 0);
    screen.StatGamesWon = Label(screen, "StatGamesWon", 1);
    screen.StatGamesWonConsecutive = Label(screen, "StatGamesWonConsecutive", 2);
    screen.StatGamesLost = Label(screen, "StatGamesLost", 3);
    screen.StatPerfectGames = Label(screen, "StatPerfectGames", 4);
    screen.StatPerfectShots = Label(screen, "StatPerfectShots", 5);
    screen.StatOpponentHits = Label(screen, "StatOpponentHits", 6);
    screen.StatTotalTimesScored = Label(screen, "StatTotalTimesScored", 7);
  }

  static UnityEngine.UI.Text Label(Component owner, string name, int row)
  {
    UnityEngine.UI.Text text = Anchor(owner, name, 4, 3.5f - row).AddComponent<UnityEngine.UI.Text>();
    text.font = TextManager.GetInstance().GetFont("Default");
    text.fontSize = TextManager.ResizeText(40);
    return text;
  }
  #endregion

  #region Level
  /// <summary>A level, the root one: the player character with its joystick, the camera that follows it, a coin to pick up.</summary>
  static void Level()
  {
    global::Level.CurrentLevelId = "root";
    new GameObject("Level").AddComponent<Level>();
    Camera camera = new GameObject("Main Camera", typeof(AudioListener), typeof(CameraControl)) { tag = "MainCamera" }.AddComponent<Camera>();
    camera.orthographic = true;
    camera.transform.position = new Vector3(0, 0, -10);
    GameObject player = new GameObject("Player", typeof(SpriteRenderer), typeof(BoxCollider));
    player.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Characters/Golfer1/01");
    player.AddComponent<PlayerCharacter>().Joystick = Anchor(player.GetComponent<PlayerCharacter>(), "Joystick", 0, 0).AddComponent<MyJoystick>();
    player.GetComponent<PlayerCharacter>().m_strMessage = "welcome";
    GameObject coin = new GameObject("Coin");
    coin.transform.position = new Vector3(3, 0, 0);
    coin.AddComponent<BoxCollider>().isTrigger = true;
  }
  #endregion

  #region MainLogic
  /// <summary>The match: the countdown, the tutorial's instructions, the time attack's texts, and the prefabs of a ball, a power bar, a cloud and the seconds a score adds.</summary>
  static void MainLogic()
  {
    MainLogic logic = new GameObject("MainLogic").AddComponent<MainLogic>();
    logic.ShootPowerMultiplier = 350f;
    logic.CountdownTimer = Text(logic, "CountdownTimer", "", 0, 2, true);
    logic.FirstTo5Wins = Text(logic, "FirstTo5Wins", "First to " + ChallengeManager.WIN_SCORE + " wins!", 0, 3.5f, false).gameObject;
    logic.Instructions = new GameObject[] { Text(logic, "Instruction0", "Tap to stop the aim", 0, 3, false).gameObject,
                                            Text(logic, "Instruction1", "Tap again to set the power and throw", 0, 3, false).gameObject };

    logic.TimeAttackStuffContainer = new GameObject("TimeAttackStuffContainer");
    logic.TimeAttackStuffContainer.transform.SetParent(logic.transform, false);
    logic.TimeAttackStuffContainer.SetActive(false);
    logic.TimeAttackTimer = UiText(logic.TimeAttackStuffContainer, "TimeAttackTimer");
    logic.TimeAttackScore = UiText(logic.TimeAttackStuffContainer, "TimeAttackScore");
    logic.TimeAttackBestScore = UiText(logic.TimeAttackStuffContainer, "TimeAttackBestScore");
    GameObject plus = new GameObject("PlusSeconds", typeof(TextMesh));
    plus.GetComponent<TextMesh>().text = "+5";
    plus.AddComponent<MoveUpBehaviour>().Speed = 0.02f;
    logic.PlusSecondsPrefab = Player.Prefab(plus);

    GameObject ball = new GameObject("Ball", typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(TrailRenderer));
    ball.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("ball");
    ball.GetComponent<CircleCollider2D>().radius = 0.15f;
    ball.AddComponent<Ball>();
    logic.BallTemplate = Player.Prefab(ball);

    GameObject bar = new GameObject("PowerBar", typeof(SpriteRenderer));
    bar.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("ui/power_bar");
    PowerBar powerBar = bar.AddComponent<PowerBar>();
    powerBar.Arrows = new GameObject("Arrows", typeof(SpriteRenderer));
    powerBar.Arrows.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("ui/power_arrows");
    powerBar.Arrows.transform.SetParent(bar.transform, false);
    logic.PowerBarTemplate = Player.Prefab(bar).GetComponent<PowerBar>();

    logic.CloudTemplate = Player.Prefab(new GameObject("Cloud", typeof(SpriteRenderer), typeof(Cloud))).GetComponent<Cloud>();
    logic.CloudTemplate.Sprites = Resources.LoadAll<Sprite>("clouds");
  }

  static TextMesh Text(Component owner, string name, string text, float x, float y, bool active)
  {
    TextMesh mesh = Text(owner, name, x, y);
    mesh.text = text;
    mesh.gameObject.SetActive(active);
    return mesh;
  }

  static UnityEngine.UI.Text UiText(GameObject parent, string name)
  {
    GameObject go = new GameObject(name);
    go.transform.SetParent(parent.transform, false);
    return go.AddComponent<UnityEngine.UI.Text>();
  }

  /// <summary>ChallengeManager's prefabs: the middle levels, which rise and sink on their kinematic body, and the players' platform, its pad under the player.</summary>
  static void Levels(ChallengeManager challenges)
  {
    challenges.LevelPrefabs = new GameObject[] { LevelPrefab("Level0", 4f, 0f, false), LevelPrefab("Level1", 2.5f, 0.5f, true), LevelPrefab("Level2", 5f, -1f, false) };
    GameObject platform = new GameObject("PlayerPlatform");
    Box(platform, "PlatformSprite", 0.7f, -0.56f, 2f, 1f);
    challenges.PlatformPrefabs = new GameObject[] { Player.Prefab(platform) };
  }

  /// <summary>A level: its top at its origin, the hole on it, water on both sides when asked.</summary>
  static GameObject LevelPrefab(string name, float width, float holeX, bool water)
  {
    GameObject level = new GameObject(name);
    level.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
    Box(level, "Platform", 0, -0.25f, width, 0.5f);
    Box(level, "Hole", holeX, 0.05f, 0.6f, 0.1f).AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("hole");
    if (water)
    {
      Box(level, "Water", -width / 2 - 1f, -0.6f, 2f, 0.3f);
      Box(level, "Water", width / 2 + 1f, -0.6f, 2f, 0.3f);
    }
    return Player.Prefab(level);
  }

  static GameObject Box(GameObject parent, string name, float x, float y, float width, float height)
  {
    GameObject go = new GameObject(name, typeof(BoxCollider2D));
    go.transform.SetParent(parent.transform, false);
    go.transform.localPosition = new Vector3(x, y, 0);
    go.GetComponent<BoxCollider2D>().size = new Vector2(width, height);
    return go;
  }
  #endregion

  #region LobbyScreen
  /// <summary>The lobby: the two platforms off screen at the sides (each slides in when its character arrives),
  /// the spinning ball and the searching text between them, the home button as Cancel; a minute's search at most.</summary>
  static void LobbyScreen()
  {
    LobbyScreen screen = new GameObject("LobbyScreen").AddComponent<LobbyScreen>();
    screen.LeftPlatform = Anchor(screen, "LeftPlatform", -12, -1);
    screen.RightPlatform = Anchor(screen, "RightPlatform", 12, -1);
    screen.SpinningBall = Anchor(screen, "SpinningBall", 0, 0);
    screen.SearchingText = Text(screen, "SearchingText", "Searching for an opponent...", 0, 2, true);
    screen.CancelButton = Button(screen, "CancelButton", 8.5f, 4.5f);
    screen.Timeout = 60;
  }
  #endregion
}
