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
      case "EndGameScreen": EndGameScreen(); return true;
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
    Add<ChallengeManager>(managers);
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
    screen.GainedCoins = Label(screen.CoinContainer.transform, "GainedCoins", 5, 1, "");
    screen.DoubleCoinsLabel = Hidden(Label(screen.CoinContainer.transform, "DoubleCoinsLabel", 5, 0, "x2").gameObject);
    screen.StatisticsContainer = Hidden(Anchor(screen, "StatisticsContainer", -5, 1));
    screen.StatOnlineWins = Label(screen.StatisticsContainer.transform, "StatOnlineWins", -5, 1, "");
    screen.StatOnlineLosses = Label(screen.StatisticsContainer.transform, "StatOnlineLosses", -5, 0, "");
    screen.TimeAttackStuffContainer = Hidden(Anchor(screen, "TimeAttackStuffContainer", 0, 3));
    screen.Score = Label(screen.TimeAttackStuffContainer.transform, "Score", -2, 3, "");
    screen.HighScore = Label(screen.TimeAttackStuffContainer.transform, "HighScore", 2, 3, "");
    screen.NewHighScoreFlag = Hidden(Label(screen.TimeAttackStuffContainer.transform, "NewHighScoreFlag", 2, 4, "New high score!").gameObject);
    screen.DoubleButton = Button(screen, "DoubleButton", 0, -4);
    screen.ContinueButton = Button(screen, "ContinueButton", 5, -4);
  }

  static GameObject Hidden(GameObject go)
  {
    go.SetActive(false);
    return go;
  }

  static TextMesh Label(Component owner, string name, float x, float y, string text)
  {
    TextMesh label = Anchor(owner, name, x, y).AddComponent<TextMesh>();
    label.text = text;
    return label;
  }
  #endregion
}
