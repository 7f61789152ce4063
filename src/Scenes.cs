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
    Add<OverlayManager>(managers).m_arrOverlays = new BaseOverlay[] { Player.Prefab(new GameObject("PurchaseOverlay", typeof(PurchaseOverlay))).GetComponent<PurchaseOverlay>() };
    Add<PopupManager>(managers).PopupObject = new GameObject[] { PopupPrefab(false), PopupPrefab(false), PopupPrefab(true) };
    Add<TextManager>(managers).Fonts = new Font[] { new Font("Default") };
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
    Add<Wyvern>(managers);

    new GameObject("IntroScreen").AddComponent<IntroScreen>();
  }

  static T Add<T>(GameObject parent) where T : Component
  {
    GameObject go = new GameObject(typeof(T).Name);
    go.transform.SetParent(parent.transform, false);
    return go.AddComponent<T>();
  }

  /// <summary>A popup; the Special2 kind is the rate popup.</summary>
  static GameObject PopupPrefab(bool rate)
  {
    GameObject popup = new GameObject(rate ? "RatePopup" : "Popup", typeof(Popup));
    if (rate)
      popup.AddComponent<RatePopup>();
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

  /// <summary>The hats, Id = index, the golden one last.</summary>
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
    GameObject go = Anchor(owner, name, x, y);
    go.SetActive(active);
    TextMesh mesh = go.AddComponent<TextMesh>();
    mesh.text = text;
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
    challenges.LevelPrefabs = new GameObject[] { Level("Level0", 4f, 0f, false), Level("Level1", 2.5f, 0.5f, true), Level("Level2", 5f, -1f, false) };
    GameObject platform = new GameObject("PlayerPlatform");
    Box(platform, "PlatformSprite", 0.7f, -0.56f, 2f, 1f);
    challenges.PlatformPrefabs = new GameObject[] { Player.Prefab(platform) };
  }

  /// <summary>A level: its top at its origin, the hole on it, water on both sides when asked.</summary>
  static GameObject Level(string name, float width, float holeX, bool water)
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
}
