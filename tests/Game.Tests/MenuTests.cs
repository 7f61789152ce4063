/*
 * Checks the main menu and the screens it reaches: settings, stats, back and quit, popups, input
 * handling and localized text. BootToMenu seeds storage before the menu wakes; unlike the hat
 * tests it does not mark the tutorial done, so tests pass s_tutorialDone when they need the full
 * menu. Log subscribes to the game's log and returns a list that fills as matching lines arrive,
 * so a test can count how often a logged step ran. Some tests call ScreenManager, PopupManager or
 * the touch table directly, to reach cases such as a double Go or a running finger that presses
 * alone cannot produce.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Main menu, settings, stats, back and quit, popups, localized text.</summary>
public class MenuTests
{
  /// <summary>Boots to the main menu, with stored values set before it wakes (as an earlier session left them).</summary>
  static void BootToMenu(bool sameData = false, params (string key, int value)[] stored)
  {
    Engine.Boot(0f, sameData: sameData);
    foreach (var (key, value) in stored)
      StorageManager.SetInt(key, value);
    Player.Run(5f);
  }

  /// <summary>
  /// The stored pair that marks the tutorial as done, passed to BootToMenu by the tests that need
  /// it.
  /// </summary>
  static readonly (string, int) s_tutorialDone = (MainLogic.FIRST_TIME_PLAYING_TAG, 1);

  static void Press(string name, float seconds = 2f)
  {
    Assert.True(Player.Press(name), "nothing named " + name);
    Player.Run(seconds);
  }

  static string State() { return NavManager.GetInstance().GetCurrentState().Id; }

  /// <summary>The game's log lines that contain the text, from now on.</summary>
  static List<string> Log(string text)
  {
    var lines = new List<string>();
    // Only lines logged after this call are captured; the list grows as the game logs.
    Application.logMessageReceived += (line, trace, type) => { if (line.Contains(text)) lines.Add(line); };
    return lines;
  }

  [Fact]
  public void MainMenuButtonsLeadToTheirScreens()
  {
    BootToMenu(stored: s_tutorialDone);
    // Clouds drift right, so the first one's x must grow over one second.
    Transform cloud = Object.FindObjectsOfType<Cloud>().First().transform;
    float x = cloud.position.x;
    Player.Run(1f);

    Assert.True(cloud.position.x > x);
    Assert.True(GameObject.Find("TimeAttack").activeInHierarchy);
    Assert.All(new[] { "Achievements", "Leaderboards", "RecordButton" }, b => Assert.Null(GameObject.Find(b)));
    // Each button must reach its state, and a back event must return to the MainScreen scene
    // before the next button is tried.
    foreach (var (button, state) in new[] { ("VsAi", "HatSelectVsAI"), ("OnlineMultiplayer", "PreparingOnlineMultiplayer"),
                                            ("TimeAttack", "HatSelectTimeAttack"), ("Settings", "SettingsScreen"), ("Stats", "StatsScreen") })
    {
      Press(button);
      Assert.Equal(state, State());
      NavManager.GetInstance().SendEvent("back");
      Player.Run(2f);
      Assert.Equal("MainScreen", SceneManager.GetActiveScene().name);
    }
  }

  [Fact]
  public void ABlankIndentedLineInANavEventIsSkipped()
  {
    // The resources are copied into a fresh temporary folder so the change to the nav script
    // leaves the shared copy alone.
    string resources = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources");
    string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests-" + System.Guid.NewGuid().ToString("N"));
    foreach (string file in System.IO.Directory.GetFiles(resources, "*", System.IO.SearchOption.AllDirectories))
    {
      string copy = System.IO.Path.Combine(dir, System.IO.Path.GetRelativePath(resources, file));
      System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(copy));
      System.IO.File.Copy(file, copy);
    }
    string nav = System.IO.Path.Combine(dir, "nav", "main.txt");
    // A line of six spaces is inserted before the indented ChangeScreen(HatSelectScreen) step of
    // the main nav script.
    System.IO.File.WriteAllText(nav, System.IO.File.ReadAllText(nav).Replace("      ChangeScreen(HatSelectScreen);", "      \n      ChangeScreen(HatSelectScreen);"));
    System.Environment.SetEnvironmentVariable("GAME_RESOURCES", dir);
    // The variable is cleared in finally so later boots load the normal resources even if this
    // boot throws.
    try { BootToMenu(stored: s_tutorialDone); }
    finally { System.Environment.SetEnvironmentVariable("GAME_RESOURCES", null); }

    Press("VsAi");
    // VsAi still reaches the HatSelectScreen scene, showing the blank indented line was skipped.
    Assert.Equal("HatSelectScreen", SceneManager.GetActiveScene().name);
  }

  [Fact]
  public void ReloadingTheIntroKeepsTheNavigationAndMakesNoSecondManagers()
  {
    BootToMenu();
    Press("Settings");
    // Loading Intro again while on settings must keep the navigation state and leave a single
    // SkinManager.
    SceneManager.LoadScene("Intro");
    Player.Run(1f);

    Assert.Equal("SettingsScreen", State());
    Assert.Single(Object.FindObjectsOfType<SkinManager>());
  }

  [Fact]
  public void ANewPlayersOnlineButtonGoesToTheTutorial()
  {
    BootToMenu();
    // A new player sees no TimeAttack button, and Online leads to the Tutorial.
    Assert.Null(GameObject.Find("TimeAttack"));
    Press("OnlineMultiplayer", 0.5f);
    Assert.Equal("Tutorial", State());
  }

  [Fact]
  public void LocalMultiplayerWarnsTheFirstTimeOnly()
  {
    BootToMenu(stored: s_tutorialDone);

    // The first time, a popup warns that local play pays no coins; OK starts Playing2p and stores
    // the tag as 1, so after a reboot on the same data the button starts the match at once.
    Press("LocalMultiplayer");
    Assert.True(PopupManager.GetInstance().IsShowing());
    Assert.StartsWith("Playing local multiplayer will award no coins", Object.FindObjectOfType<Popup>().PopupTextTitle.text);
    Press("OK", 0.5f);
    Assert.Equal("Playing2p", State());
    Assert.Equal(1, StorageManager.GetInt(MainScreen.FIRST_TIME_LOCAL_MULTIPLAYER_TAG));

    BootToMenu(sameData: true);
    Press("LocalMultiplayer", 0.5f);
    Assert.Equal("Playing2p", State());
  }

  [Fact]
  public void SettingsMuteSurvivesARestartAndRestoreFindsNothing()
  {
    BootToMenu();
    Press("Settings");
    // Music and sound are both turned off, then restore is pressed while the popup log is
    // captured.
    Press("MusicButton", 0.5f);
    Press("SoundButton", 0.5f);
    List<string> told = Log("[iOS popup]");
    Press("RestorePurchasesButton", 0.5f);

    Assert.True(SoundManager.GetInstance().IsMusicMuted());
    // With sound muted PlaySound returns null; restore reports success yet the golden hat stays
    // locked.
    Assert.Null(SoundManager.GetInstance().PlaySound("snd_buttonclick"));
    Assert.Equal("MusicOff", GameObject.Find("MusicRenderer").GetComponent<SpriteRenderer>().sprite.name);
    Assert.Equal(new[] { "[iOS popup] Success: Restore Completed" }, told);
    Assert.True(HatManager.GetInstance().IsGoldenHatLocked());

    BootToMenu(sameData: true);
    Press("Settings");
    Assert.True(SoundManager.GetInstance().IsMusicMuted());
    Assert.Equal("SoundOff", GameObject.Find("SoundRenderer").GetComponent<SpriteRenderer>().sprite.name);
    Press("MusicButton", 0.5f);
    // Turning music back on stores 0 in its tag.
    Assert.Equal(0, StorageManager.GetInt(SoundManager.MUSIC_MUTED_TAG));

    // A click near the top right corner of settings goes back to MainScreen.
    Player.Click(1220, 40);
    Player.Run(2f);
    Assert.Equal("MainScreen", SceneManager.GetActiveScene().name);
  }

  [Fact]
  public void StatsShowTheCharacterWithItsHatAndTheEightNumbers()
  {
    string[] stats = { TrackingManager.STAT_BATTLES_PLAYED, TrackingManager.STAT_BATTLES_WON, TrackingManager.STAT_BATTLES_WON_CONSECUTIVE,
                       TrackingManager.STAT_BATTLES_LOST, TrackingManager.STAT_PERFECT_GAME, TrackingManager.STAT_PERFECT_SHOTS,
                       TrackingManager.STAT_HIT_OPPONENT, TrackingManager.STAT_TOTAL_SCORES };
    // The eight stats are stored as 1 to 8 in list order, and the screen must show them in that
    // order in the default font.
    BootToMenu(stored: stats.Select((s, i) => (s, i + 1)).ToArray());
    Press("Stats");

    var texts = Object.FindObjectsOfType<UnityEngine.UI.Text>();
    Assert.Equal(new[] { "1", "2", "3", "4", "5", "6", "7", "8" }, texts.Select(t => t.text));
    Assert.All(texts, t => Assert.Same(TextManager.GetInstance().GetFont("Default"), t.font));
    PlayerModel model = Object.FindObjectOfType<PlayerModel>();
    // The model stands on the platform wearing a hat, and nothing is logged as an error.
    Assert.Equal(GameObject.Find("Platform").transform.position, model.transform.position);
    Assert.NotNull(model.HatAnchor.GetComponentInChildren<Hat>());
    Assert.Empty(Player.Errors);
  }

  [Fact]
  public void OneEscapeGoesBackOnceAndQuitsFromTheMainMenu()
  {
    BootToMenu();
    Press("Settings");
    // One Escape on settings must send a single back event and reach MainScreen without asking to
    // quit.
    List<string> backs = Log("NAVEVENT(back");

    Player.Key(KeyCode.Escape);
    Player.Run(2f);
    Assert.Single(backs);
    Assert.Equal("MainScreen", State());
    Assert.False(Player.QuitRequested);

    // From MainScreen a second Escape passes through the purchase overlay's back handler once and
    // requests quit.
    List<string> quits = Log("PurchaseOverlay::BackButton()");
    Player.Key(KeyCode.Escape);
    Player.Run(0.5f);
    Assert.Single(quits);
    Assert.True(Player.QuitRequested);
  }

  [Fact]
  public void GoingTwiceWhileTheScreenFadesOutLoadsOnce()
  {
    BootToMenu();
    List<string> loads = Log("ScreenManager::LoadLevel()");
    // Two Go calls in a row, while the screen fades out, must load the level only once.
    ScreenManager.GetInstance().Go("StatsScreen");
    ScreenManager.GetInstance().Go("StatsScreen");
    Player.Run(2f);

    Assert.Single(loads);
    Assert.Equal("StatsScreen", SceneManager.GetActiveScene().name);
  }

  [Fact]
  public void AFingerMovingOnAfterItsSwipeSwipesOnce()
  {
    BootToMenu();
    List<string> swipes = Log("BaseScreen::HandleSwipe()");
    // The finger starts at x 400 and moves to 800, a swipe; kept in the touch table under id 1
    // over several frames, it must still swipe just once.
    var finger = new ScreenManager.TouchInformation(new Touch { position = new Vector2(400, 300), phase = TouchPhase.Began });
    finger.Update(new Touch { position = new Vector2(800, 300), phase = TouchPhase.Moved });
    ScreenManager.GetInstance().GetTouches().Add(1, finger);
    Player.Run(0.5f);

    Assert.Single(swipes);
  }

  [Fact]
  public void BackStackOnTheMainMenuOpensTheLocalizedQuitScreen()
  {
    BootToMenu();
    // GoBack on the main menu opens the QuitScreen scene with its label Quit.
    ScreenManager.GetInstance().GoBack();
    Player.Run(1f);

    Assert.Equal("QuitScreen", SceneManager.GetActiveScene().name);
    Assert.Equal("Quit", ScreenManager.GetInstance().GetScreenLabel());
    // L on an unknown key returns the key wrapped as ?[key]; a leading $ returns the rest of the
    // text as is.
    Assert.Equal("?[TXT_NO_SUCH_TEXT]", "TXT_NO_SUCH_TEXT".L());
    Assert.Equal("TXT_AS_IS", "$TXT_AS_IS".L());
  }

  [Fact]
  public void PopupsShowOneAtATimeAndRunTheirCallbacks()
  {
    BootToMenu();
    PopupManager popups = PopupManager.GetInstance();
    var pressed = new List<string>();
    // Two popups are queued, each with cancel and close callbacks that record their title.
    foreach (string title in new[] { "first", "second" })
    {
      Popup popup = popups.CreatePopup();
      popup.SetTitle(title);
      popup.CancelCallback += () => pressed.Add(title + " cancel");
      popup.CloseCallback += () => pressed.Add(title + " close");
      popups.Show(popup);
    }
    Player.Run(1f);

    // Only the first popup shows; Cancel runs its cancel callback and brings up the second, whose
    // Close runs only its close callback.
    Assert.Equal(new[] { "first" }, Object.FindObjectsOfType<Popup>().Select(p => p.PopupTextTitle.text));
    Press("Cancel", 1f);
    Assert.Equal(new[] { "second" }, Object.FindObjectsOfType<Popup>().Select(p => p.PopupTextTitle.text));
    Press("Close", 1f);
    Assert.False(popups.IsShowing());
    Assert.Equal(new[] { "first cancel", "second close" }, pressed);

    // The Special2 popup's Rate button stores the never-show-again flag as 1 and closes it.
    popups.Show(popups.CreatePopup(PopupManager.PopupType.Special2));
    Player.Run(1f);
    Press("Rate", 1f);
    Assert.Equal(1, StorageManager.GetInt("RATE_POPUP_NEVER_SHOW_AGAIN"));
    Assert.False(popups.IsShowing());
  }
}
