/*
 * Tests of the end-of-match screen that move through a match with the nav events and scene loads
 * the game uses, without playing it. The helpers build on each other: Go sends a nav event and
 * waits through Enter for the scene it loads, Win walks into MainLogic and ends the match with the
 * W key, and Press clicks a named button and runs half a second. Each test boots with a fresh data
 * folder, then reads the end screen through Screen() and the keys stored by MainLogic and the
 * managers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The end of a match, reached as a finished match leaves it: the nav events the game sends,
/// the debug W key, and the coins and keys MainLogic stores.</summary>
public class EndGameTests
{
  static void Go(string navEvent, string scene)
  {
    NavManager.GetInstance().SendEvent(navEvent);
    Enter(scene);
  }

  static void Enter(string scene)
  {
    // Enter fails the test if the scene is not active within the 20 seconds RunUntil allows.
    Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == scene));
  }

  /// <summary>A won match vs AI, from the main menu or after Continue: hat select, the match screen,
  /// the coins MainLogic pays, then the debug W key ends it.</summary>
  static void Win(int coins = 10)
  {
    // The event is sent only from the main menu; after Continue the nav is already in
    // HatSelectVsAI, so Win only waits for the scene.
    if (State() == "MainScreen")
      NavManager.GetInstance().SendEvent("to_hatselect_VsAI");
    Enter("HatSelectScreen");
    Go("to_level", "MainLogic");
    // Coins added during the match are the ones the end screen reports, so the default 10 shows as
    // +10.
    CoinsManager.GetInstance().AddCoins(coins);
    Player.Key(KeyCode.W);
    Enter("EndGameScreen");
    Player.Run(1f);
  }

  static void Press(string name)
  {
    // Player.Press has to report a press, so a button that cannot be pressed fails the test here.
    Assert.True(Player.Press(name));
    Player.Run(0.5f);
  }

  static string State() { return NavManager.GetInstance().GetCurrentState().Id; }

  static EndGameScreen Screen() { return Object.FindObjectOfType<EndGameScreen>(); }

  [Fact]
  public void WinAndLoseShowTitleCoinsAndStreakThenContinueOrGoHome()
  {
    Engine.Boot();
    Win();

    Assert.Equal("Win", State());
    Assert.Equal("Win", Screen().Banner.sprite.name);
    Assert.Equal("+10", Screen().GainedCoins.text);
    Assert.NotNull(Object.FindObjectOfType<PlayerModel>().GetComponentInChildren<Hat>());
    Assert.Equal(1, StorageManager.GetInt("CURRENT_CONSECUTIVE_WINSTREAK"));
    Assert.Equal(1, StorageManager.GetInt("AI_MATCHES_WON"));
    Assert.Equal(1, TrackingManager.GetInstance().GetStatistic(TrackingManager.STAT_BATTLES_WON_CONSECUTIVE));
    Press("ContinueButton");
    Assert.Equal("HatSelectVsAI", State());

    Enter("HatSelectScreen");
    Go("to_level", "MainLogic");
    CoinsManager.GetInstance().AddCoins(5);
    // to_lose ends this match as a loss with 5 coins gained. The streak drops to 0, and the
    // consecutive-wins statistic keeps its 1.
    Go("to_lose", "EndGameScreen");

    Assert.Equal("Lose", Screen().Banner.sprite.name);
    Assert.Equal("+5", Screen().GainedCoins.text);
    Assert.False(Screen().DoubleButton.gameObject.activeSelf);
    Assert.Equal(0, StorageManager.GetInt("CURRENT_CONSECUTIVE_WINSTREAK"));
    Assert.Equal(1, TrackingManager.GetInstance().GetStatistic(TrackingManager.STAT_BATTLES_WON_CONSECUTIVE));
    // Escape leaves the lose screen for the main menu.
    Player.Key(KeyCode.Escape);
    Assert.True(Engine.RunUntil(() => State() == "MainScreen"));
  }

  [Fact]
  public void TheLocalWinnerShowsWithTheModelAndHatMainLogicStored()
  {
    Engine.Boot();
    Go("to_localMultiplayer", "MainLogic");
    Player.Run(1f);
    // Local multiplayer skips hat select. After a second in MainLogic, the random model and hat
    // chosen for the right player are in storage.
    int model = StorageManager.GetInt(MainLogic.RIGHT_RANDOM_MODEL_INDEX), hat = StorageManager.GetInt(MainLogic.RIGHT_RANDOM_HAT_INDEX);
    // WHO_WON_KEY is set by hand before to_p2win; the HasKey check below shows that the end screen
    // removes it.
    StorageManager.SetInt(MainLogic.WHO_WON_KEY, 1);
    Go("to_p2win", "EndGameScreen");

    PlayerModel winner = Object.FindObjectOfType<PlayerModel>();
    Assert.Equal("Player2Win", Screen().Banner.sprite.name);
    // The stored model index counts from 0 and the sprite folders from 1: index 0 gives
    // Characters/Golfer1/Win.
    Assert.Equal("Characters/Golfer" + (model + 1) + "/Win", winner.Renderer.sprite.name);
    Assert.Equal(hat, winner.GetComponentInChildren<Hat>().Id);
    Assert.False(StorageManager.HasKey(MainLogic.WHO_WON_KEY));
    Press("ContinueButton");
    Assert.Equal("MainScreen", State());
  }

  [Fact]
  public void TheRewardVideoDoublesTheCoinsOnce()
  {
    Engine.Boot();
    Win();
    int coins = CoinsManager.GetInstance().GetCoinAmmount();

    Press("DoubleButton");

    // The video pays the 10 won coins again. The total rises by 10, the label goes from +10 to
    // +20, and a second press of DoubleButton finds nothing to press.
    Assert.Equal(coins + 10, CoinsManager.GetInstance().GetCoinAmmount());
    Assert.Equal("+20", Screen().GainedCoins.text);
    Assert.False(SoundManager.GetInstance().IsMusicMuted());
    Assert.False(Player.Press("DoubleButton"));
  }

  [Fact]
  public void AnInterstitialShowsOnceTheCounterHasReachedAdsFrequency()
  {
    var shown = new List<int>();
    int screen = 0;
    // screen is read when the message is logged, so each entry names the loop round that showed
    // the interstitial.
    Application.LogCallback log = (message, stack, type) => { if (message == "Heyzap: showing interstitial") shown.Add(screen); };
    Engine.Boot();
    SoundManager.GetInstance().SetMusicMuted(true);
    Application.logMessageReceived += log;
    try
    {
      for (screen = 1; screen <= 3; screen++)
      {
        Win();
        Press("ContinueButton");
      }
    }
    finally { Application.logMessageReceived -= log; }

    // Of three wins, only the third brings an interstitial, and the ads counter is back at 0
    // afterwards.
    Assert.Equal(new[] { 3 }, shown);
    Assert.Equal(0, StorageManager.GetInt(MarketingManager.ADS_COUNTER_TAG));
    // Music muted before the rounds is still muted after the ad.
    Assert.True(SoundManager.GetInstance().IsMusicMuted());
  }

  [Fact]
  public void TheWinAfterTheCounterPassesNineOffersTheRatePopupUntilRated()
  {
    Engine.Boot();
    // Starting from 9, the first win shows no popup and the second does, and showing it resets the
    // counter to 0.
    StorageManager.SetInt("RATE_POPUP_COUNTER_KEY", 9);
    Win();
    Assert.False(PopupManager.GetInstance().IsShowing());
    Press("ContinueButton");

    Win();
    Assert.True(PopupManager.GetInstance().IsShowing());
    Assert.Equal("Rate game?", Object.FindObjectOfType<Popup>().PopupTextTitle.text);
    Assert.Equal(0, StorageManager.GetInt("RATE_POPUP_COUNTER_KEY"));
    Press("Rate");
    Assert.Equal(1, StorageManager.GetInt("RATE_POPUP_NEVER_SHOW_AGAIN"));
    Assert.False(PopupManager.GetInstance().IsShowing());

    Press("ContinueButton");
    // After Rate has set RATE_POPUP_NEVER_SHOW_AGAIN, even a counter of 10 brings no popup.
    StorageManager.SetInt("RATE_POPUP_COUNTER_KEY", 10);
    Win();
    Assert.False(PopupManager.GetInstance().IsShowing());
  }

  [Fact]
  public void TimeAttackShowsTheScoresAndSetsTheNewHighScoreOnItsLeaderboard()
  {
    Engine.Boot();
    NavManager.GetInstance().SendEvent("to_hatselect_timeattack");
    Enter("HatSelectScreen");
    Go("to_level", "MainLogic");
    StorageManager.SetInt("TimeAttackScore", 9);
    StorageManager.SetInt("TimeAttackHighScore", 9);
    StorageManager.SetInt("TimeAttackWasNewHighScore", 1);
    // The scores are put into storage before to_end, and the end screen clears
    // TimeAttackWasNewHighScore once it has shown the flag.
    Go("to_end", "EndGameScreen");

    Assert.Equal("9", Screen().Score.text);
    Assert.Equal("9", Screen().HighScore.text);
    Assert.True(Screen().NewHighScoreFlag.activeInHierarchy);
    Assert.Equal(0, StorageManager.GetInt("TimeAttackWasNewHighScore"));
    Press("ContinueButton");
    Assert.Equal("HatSelectTimeAttack", State());
    Assert.Equal(9 * 14, StorageManager.GetInt(AchievementManager.LEADERBOARD_PROGRESS_TAG + "TIME_ATTACK"));
  }
}
