/*
 * Drives the hat select screen through the simulated engine: each test boots, stores integer
 * values, then uses presses, screen taps and game-time runs before checking navigation state,
 * shown text and storage. BootToHatSelect writes its values after Engine.Boot and before
 * Player.Run, so the menu reads them when it wakes as if an earlier session had left them. Calls
 * with sameData: true boot again on the previous run's storage; the tests use this to show that
 * hat choice, quest progress and coins carry across starts. Press and Tap advance game time after
 * each input, so every assertion sees the screen after its transition.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Hat select, golden hat, chests by coins or reward video, hat opening, daily quests.</summary>
public class HatTests
{
  /// <summary>Boots with stored values set before the menu wakes (as an earlier session left them), then opens hat select.</summary>
  static void BootToHatSelect(string server = "127.0.0.1:1", bool sameData = false, string button = "VsAi", params (string key, int value)[] stored)
  {
    Engine.Boot(0f, server, sameData);
    // Marks the tutorial as done so VsAi leads to hat select; with no flag a first play goes to
    // the Tutorial state instead, as MatchTests shows.
    StorageManager.SetInt(MainLogic.FIRST_TIME_PLAYING_TAG, 1);
    foreach (var (key, value) in stored)
      StorageManager.SetInt(key, value);
    UserManager.SetCoins(-1);
    // Five seconds let the intro reach the main menu before the button is pressed, and two more
    // let the hat select screen load.
    Player.Run(5f);
    Press(button, 2f);
  }

  static void Press(string name, float seconds = 1f)
  {
    // Player.Press returns false when no control has the name, so a missing button fails here with
    // its name rather than later on a state check.
    Assert.True(Player.Press(name), "nothing named " + name);
    Player.Run(seconds);
  }

  /// <summary>A touch on an object, as a finger on the screen.</summary>
  static void Tap(string name, float seconds = 1f)
  {
    // WorldToScreenPoint measures y up from the bottom, while Player.Tap is given y from the top,
    // hence the flip: on a 720-pixel-high screen a point at p.y 200 is tapped at 520.
    Vector3 p = Camera.main.WorldToScreenPoint(GameObject.Find(name).transform.position);
    Player.Tap(p.x, Screen.height - p.y);
    Player.Run(seconds);
  }

  /// <summary>
  /// GameObject.Find returns null for an absent object, so asking for text that is not shown fails
  /// with a NullReferenceException.
  /// </summary>
  static string Text(string name) { return GameObject.Find(name).GetComponent<TextMesh>().text; }
  static string State() { return NavManager.GetInstance().GetCurrentState().Id; }

  [Fact]
  public void HatSelectShowsTheGridAndKeepsTheChoiceAcrossStarts()
  {
    // Hat 5 is stored as unlocked and new, so the counter reads 2 and at least one background
    // shows its new banner.
    BootToHatSelect(stored: new[] { ("HAT_UNLOCKED_TAG5", 1), ("HAT_NEW_TAG5", 1) });

    Assert.Equal("HatSelectVsAI", State());
    Assert.Equal(9, UnityEngine.Object.FindObjectsOfType<Hat>().Count(h => h.GetComponent<ClickableSprite>() != null));
    Assert.Equal(6, UnityEngine.Object.FindObjectsOfType<Hat>().Count(h => h.Locked));
    Assert.Equal("2", Text("UnlockedHatsNumber"));
    Assert.Equal("/9", Text("TotalHatsNumber"));
    Assert.Equal("Cap", Text("HatName"));
    Assert.Contains("(0/", Text("QuestText0"));
    Assert.Contains(UnityEngine.Object.FindObjectsOfType<HatBackground>(), b => b.NewBanner.activeSelf);

    // Pressing hat 1 leaves Cap shown; hat 5 followed by Next selects it, shows its name and
    // rarity bullet, puts it on the model and clears its new flag.
    Press("Hat1(Clone)");
    Assert.Equal("Cap", Text("HatName"));
    Press("Hat5(Clone)");
    Press("NextButton");
    Assert.Equal("Cowboy Hat", Text("HatName"));
    Assert.Equal("bullet_Rare", GameObject.Find("RarityBullet").GetComponent<SpriteRenderer>().sprite.name);
    Assert.Equal("Cowboy Hat", UnityEngine.Object.FindObjectOfType<PlayerModel>().HatAnchor.GetComponentInChildren<Hat>().Name);
    Assert.False(HatManager.GetInstance().IsHatNew(5));

    // The reboot keeps the Cowboy Hat choice, and since hat 5 is no longer new no banner shows.
    BootToHatSelect(sameData: true);
    Assert.Equal("Cowboy Hat", Text("HatName"));
    Assert.Equal(1, PlayerManager.GetInstance().GetSelectedPlayerId());
    Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<HatBackground>(), b => b.NewBanner.activeSelf);

    // A tenth of a second is enough for Play to switch the state to Playing1p.
    Press("PlayButton", 0.1f);
    Assert.Equal("Playing1p", State());
  }

  [Fact]
  public void TheHomeButtonGoesBack()
  {
    BootToHatSelect(button: "TimeAttack");
    Assert.Equal("HatSelectTimeAttack", State());

    // The home button is the only drawn item of kind "button", so it is clicked at its rect center
    // rather than pressed by name.
    ScreenItem home = Player.Drawn.Single(d => d.Kind == "button");
    Player.Click(home.Rect.center.x, home.Rect.center.y);
    Player.Run(2f);

    Assert.Equal("MainScreen", State());
  }

  [Fact]
  public void OnlinePlaySendsInitAndGoesToTheLobby()
  {
    using (var server = new Engine.Server())
    {
      // InitTime is reset before boot so that RunUntil below only succeeds once init has really
      // been sent to the local server.
      MainLogic.InitTime = 0;
      BootToHatSelect(server.Address, button: "OnlineMultiplayer");
      Assert.Equal("PreparingOnlineMultiplayer", State());

      Press("PlayButton", 0.1f);

      Assert.Equal("LobbyScreen", State());
      Assert.True(Engine.RunUntil(() => MainLogic.InitTime != 0));
    }
  }

  [Fact]
  public void TheGoldenHatAnswersUnpaidAndStaysLocked()
  {
    BootToHatSelect();
    // Hat 8 opens the golden hat purchase popup with its title and price.
    Press("Hat8(Clone)");
    Popup popup = UnityEngine.Object.FindObjectOfType<Popup>();
    Assert.Equal("Buy golden hat, double cash and remove ads", popup.PopupTextTitle.text);
    Assert.Equal("$2.99", popup.GetComponent<GoldenHatPopupText>().Text.text);

    // OK with no purchase made closes the popup, leaves hat 8 locked, keeps the multiplier at 1
    // and keeps Cap selected; pressing the hat again reopens the popup.
    Press("OK", 2f);

    Assert.False(PopupManager.GetInstance().IsShowing());
    Assert.True(HatManager.GetInstance().IsHatLocked(8));
    Assert.Equal(1, HatManager.GetInstance().GoldenMultiplier());
    Assert.Equal("Cap", Text("HatName"));
    Press("Hat8(Clone)");
    Assert.True(PopupManager.GetInstance().IsShowing());

    // Unlocking directly is what raises the multiplier from 1 to 2.
    HatManager.GetInstance().UnlockGoldenHat();
    Assert.Equal(2, HatManager.GetInstance().GoldenMultiplier());
  }

  [Fact]
  public void TheCoinsChestIsPaidWithCoinsAndOpensOneHat()
  {
    BootToHatSelect();
    StorageManager.SetInt(MainLogic.FIRST_TIME_PLAYING_TAG, 0);

    // The chest costs coins: COINS falls to 0 and the screen changes to the opening state.
    Press("CoinsButton");

    Assert.Equal(0, StorageManager.GetInt("COINS"));
    Assert.Equal("OpeningVsAI", State());
    // The tap opens the chest, and the hat shown under it is now unlocked and marked new.
    Tap("Chest", 0.5f);
    Hat hat = GameObject.Find("Chest").GetComponentInChildren<Hat>();
    Assert.False(HatManager.GetInstance().IsHatLocked(hat.Id));
    Assert.True(HatManager.GetInstance().IsHatNew(hat.Id));
    Assert.Equal(1, StorageManager.GetInt(MainLogic.FIRST_TIME_PLAYING_TAG));
    Player.Run(4f);
    Assert.Equal("HatSelectVsAI", State());
    Assert.Equal("2", Text("UnlockedHatsNumber"));

    // With 0 coins a second press stays on hat select and leaves the stored coins at 0.
    Press("CoinsButton");
    Assert.Equal("HatSelectVsAI", State());
    Assert.Equal(0, StorageManager.GetInt("COINS"));
  }

  [Fact]
  public void TheFreeChestPlaysTheVideoThenWaitsItsHour()
  {
    // The single tuple fills the params array of stored values.
    BootToHatSelect(stored: ("PLAYED_AT_LEAST_TWO_GAMES_TAG", 2));

    // The timer button starts the reward-video chest: the state moves to opening, LAST_FREE_CHEST
    // is stored and music is not left muted.
    Press("TimerButton");

    Assert.Equal("OpeningVsAI", State());
    Assert.True(StorageManager.HasKey("LAST_FREE_CHEST"));
    Assert.False(SoundManager.GetInstance().IsMusicMuted());
    Tap("Chest", 4f);
    Assert.Equal("HatSelectVsAI", State());
    // The hour wait has only just begun, so the countdown reads 00:59 and some seconds.
    Assert.StartsWith("00:59:", Text("TimerText"));

    Press("TimerButton");
    Assert.Equal("HatSelectVsAI", State());
    Assert.False(GameObject.Find("TimerButton").GetComponent<TimerButton>().IsActive());
    // LAST_FREE_CHEST holds DateTime.ToBinary as a string; backdating it two hours makes the
    // button active again without running an hour of game time.
    StorageManager.SetString("LAST_FREE_CHEST", Convert.ToString(DateTime.Now.AddHours(-2).ToBinary()));
    Assert.True(GameObject.Find("TimerButton").GetComponent<TimerButton>().IsActive());
  }

  [Fact]
  public void CompletedQuestsPay300CoinsOnce()
  {
    BootToHatSelect();
    // Tracking 100 for each active quest completes them all; the short run lets the collect button
    // swap to its ready sprite.
    foreach (string tag in QuestManager.GetInstance().GetActiveQuests())
      QuestManager.GetInstance().TrackQuest(tag, 100);
    Player.Run(0.1f);
    Assert.Equal("ImageSprite", GameObject.Find("CollectButton").GetComponent<SpriteRenderer>().sprite.name);

    // The position is found once and tapped twice; the second tap checks that collecting pays only
    // once, so COINS must end at 400.
    Vector3 p = Camera.main.WorldToScreenPoint(GameObject.Find("CollectButton").transform.position);
    for (int i = 0; i < 2; i++)
    {
      Player.Tap(p.x, Screen.height - p.y);
      Player.Run(1f);
    }

    Assert.Equal(400, StorageManager.GetInt("COINS"));
    Assert.True(QuestManager.GetInstance().DoneToday());
    // The quests panel is removed and the counter shows a time, which contains a colon.
    Assert.Null(GameObject.Find("Quests"));
    Assert.Contains(":", Text("QuestsCounter"));

    BootToHatSelect(sameData: true);
    Assert.True(QuestManager.GetInstance().DoneToday());
    Assert.Equal(400, CoinsManager.GetInstance().GetCoinAmmount());
  }

  [Fact]
  public void QuestProgressSurvivesARestartUntilTheDayChanges()
  {
    BootToHatSelect();
    string[] tags = QuestManager.GetInstance().GetActiveQuests().ToArray();
    // reset is the first quest whose text does not end in "/1)", so one TrackQuest cannot complete
    // it; kept is the next of the three: reset 2 gives kept 0.
    int reset = Array.FindIndex(QuestManager.GetInstance().GetQuestTexts(), t => !t.EndsWith("/1)")), kept = (reset + 1) % 3;
    QuestManager.GetInstance().TrackQuest(tags[kept]);
    QuestManager.GetInstance().TrackQuest(tags[reset]);
    // ResetQuest puts the tracked quest back to 0, while kept stays at 1 across the reboot.
    QuestManager.GetInstance().ResetQuest(tags[reset]);

    BootToHatSelect(sameData: true);
    Assert.Equal(tags, QuestManager.GetInstance().GetActiveQuests());
    Assert.Contains("(1/", Text("QuestText" + kept));
    Assert.Contains("(0/", Text("QuestText" + reset));

    // A stored date from an earlier day, in yyyyMMdd form, makes the next boot write today's date
    // and zero every quest.
    StorageManager.SetString(QuestManager.DATE_TAG, "20000101");
    BootToHatSelect(sameData: true);
    Assert.Equal(DateTime.Now.ToString("yyyyMMdd"), StorageManager.GetString(QuestManager.DATE_TAG));
    Assert.All(QuestManager.GetInstance().GetQuestTexts(), t => Assert.Contains("(0/", t));
  }
}
