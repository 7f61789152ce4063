/*
 * Checks the game's services by booting either against a local game server plus a web back-end on
 * the next port, or offline. It covers remote config, analytics hits, statistics, achievements and
 * leaderboards, coins and purchases, PlayFab saves, the web purchase and notifications. Boot sets
 * GAME_WEB_HOSTS so every web host resolves to that back-end, and Dispose clears it and the
 * server. Get reads the back-end's HTTP endpoints (/hits, /grantcoins) to see what the game sent
 * or to set up data before boot. Some tests reach into private fields or constructors through
 * reflection to drive states the game offers no call for.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using Xunit;

/// <summary>The services: web back-end, remote config, tracking, achievements, wallet, PlayFab, web purchase, notifications.</summary>
public class ServiceTests : IDisposable
{
  /// <summary>
  /// Created by Boot only for online boots, or directly by GrantedCoinsAreAddedOnce; it stays null
  /// in offline tests, hence the null-conditional in Dispose.
  /// </summary>
  Engine.Server m_server;

  /// <summary>Boots as the start does, with the game server and the web back-end stand-in (every web host mapped to it), or offline.</summary>
  void Boot(bool online, bool sameData = false)
  {
    if (online && m_server == null) m_server = new Engine.Server();
    // "*=" routes every web host to the back-end; null removes the variable for offline boots.
    // Environment variables are process-wide, so Dispose clears it too.
    Environment.SetEnvironmentVariable("GAME_WEB_HOSTS", online ? "*=" + Web : null);
    UserManager.SetCoins(-1);
    // Offline boots point at loopback port 1, where nothing listens. sameData keeps the stored
    // data from the previous boot.
    Engine.Boot(1f, online ? m_server.Address : "127.0.0.1:1", sameData);
    Assert.True(Engine.RunUntil(() => NavManager.GetInstance().GetCurrentState().Id == "MainScreen"));
    Player.Run(1f);
  }

  string Web => "127.0.0.1:" + (int.Parse(m_server.Address.Split(':')[1]) + 1);
  /// <summary>
  /// Blocks on Result until the whole body has arrived.
  /// </summary>
  string Get(string path) => new HttpClient().GetStringAsync("http://" + Web + path).Result;

  public void Dispose()
  {
    Environment.SetEnvironmentVariable("GAME_WEB_HOSTS", null);
    m_server?.Dispose();
  }

  [Fact]
  public void BootLoadsTheRemoteConfigAndSendsAnalyticsHits()
  {
    Boot(online: true);
    // The config version contains "server_" only once the back-end's config has loaded.
    Assert.True(Engine.RunUntil(() => Wyvern.GetInstance().GetVersion().Contains("server_")));

    // The back-end serves one of two scenarios: "2.1 server_b" sets the video reward to 75, any
    // other to 50.
    bool b = Wyvern.GetInstance().GetVersion() == "2.1 server_b";
    Assert.Equal(b ? 75 : 50, ConstantManager.VIDEO_AD_REWARD);
    Assert.Equal(1f, Wyvern.GetInstance().GetFloat("GUI_SCALE"));
    Player.Press("Settings");
    Assert.True(Engine.RunUntil(() => Get("/hits").Contains("cd=SettingsScreen")));
    // The hit is the line for the Settings screen view; its client id must equal the stored
    // UNIQUE_ID, and its app version field starts with "1.0+server_".
    string hit = Get("/hits").Split('\n').First(h => h.Contains("cd=SettingsScreen"));
    Assert.Contains("cid=" + StorageManager.GetString("UNIQUE_ID"), hit);
    Assert.Contains("av=1.0+server_", hit);
    Assert.Contains("t=screenview", hit);
  }

  [Fact]
  public void WyvernPicksAWeightedScenarioAndCallsBackOnBothPaths()
  {
    Boot(online: false);
    Wyvern wyvern = Wyvern.GetInstance();
    bool offlineCalledBack = false;
    // Offline, Init still calls back, but no config values are set.
    wyvern.Init(() => offlineCalledBack = true);
    Assert.True(Engine.RunUntil(() => offlineCalledBack));
    Assert.Null(wyvern.Get("VIDEO_AD_REWARD"));

    wyvern.UseServerPath = false;
    // Seeding Unity's Random with 1 and drawing once predicts the scenario: a draw below 50 picks
    // A, otherwise B. The seed is reset so Init makes the same draw. calledBack is checked with no
    // frames run, so the local path calls back before Init returns.
    UnityEngine.Random.InitState(1);
    string expected = UnityEngine.Random.Range(0, 100) < 50 ? "A" : "B";
    UnityEngine.Random.InitState(1);
    bool calledBack = false;
    wyvern.Init(() => calledBack = true);

    Assert.True(calledBack);
    Assert.Equal("2.1 " + expected, wyvern.GetVersion());
    Assert.Equal(expected == "B" ? 100 : 50, wyvern.GetInt("VIDEO_AD_REWARD"));
    // SetStatics writes config values into ConstantManager's static fields.
    wyvern.SetStatics(typeof(ConstantManager));
    Assert.Equal(wyvern.GetInt("VIDEO_AD_REWARD"), ConstantManager.VIDEO_AD_REWARD);
    Assert.Equal(new[] { "VIDEO_AD_REWARD" }, wyvern.GetKeys().ToArray());

    // Another platform's block is skipped, and decimals read as written whatever the device's culture.
    FrameworkTests.Asset("config-platforms", "<scroller VER=\"1\"><scenario NAME=\"default\"><var NAME=\"GUI_SCALE\" VALUE=\"1.5\" />" +
                         "<platform NAME=\"ANDROID\" /><var NAME=\"GUI_SCALE\" VALUE=\"2\" /></scenario></scroller>");
    wyvern.LocalPath = "config-platforms";
    CultureInfo culture = CultureInfo.CurrentCulture;
    // de-DE uses a comma as decimal separator, so reading 1.5 proves the parse ignores the
    // culture, and 1.5 rather than 2 proves the ANDROID block was skipped.
    // CultureInfo.CurrentCulture is per thread, so it is restored in finally.
    CultureInfo.CurrentCulture = new CultureInfo("de-DE");
    try
    {
      wyvern.Init(null);
      Assert.Equal(1.5f, wyvern.GetFloat("GUI_SCALE"));
    }
    finally { CultureInfo.CurrentCulture = culture; }
  }

  [Fact]
  public void StatisticsAreKeptAcrossRestartsAndShownOnTheStatsScreen()
  {
    Boot(online: false);
    TrackingManager.GetInstance().TrackStatistic(TrackingManager.STAT_BATTLES_WON, 2);
    // Tracked values add up: 2 then 1 gives 3, which is still there after a reboot with the same
    // data.
    TrackingManager.GetInstance().TrackStatistic(TrackingManager.STAT_BATTLES_WON, 1);
    TrackingManager.GetInstance().TrackStatistic(TrackingManager.STAT_BATTLES_WON_CONSECUTIVE, string.Empty, 2);
    Player.Press("Stats");
    Player.Run(2f);

    Assert.Equal("StatsScreen", NavManager.GetInstance().GetCurrentState().Id);
    Assert.Equal("3", GameObject.Find("StatGamesWon").GetComponent<UnityEngine.UI.Text>().text);
    Assert.Equal("2", GameObject.Find("StatGamesWonConsecutive").GetComponent<UnityEngine.UI.Text>().text);

    Engine.Boot(1f, sameData: true);
    Assert.Equal(3, TrackingManager.GetInstance().GetStatistic(TrackingManager.STAT_BATTLES_WON));
  }

  [Fact]
  public void AchievementProgressCarriesOverAndCompletesAndLeaderboardsKeepScores()
  {
    var list = new System.Xml.XmlDocument();
    list.LoadXml(Resources.Load<TextAsset>("achievements/achievements").text);
    // The achievement id comes from the achievements resource by its tag. A carried-over progress
    // of 50 is seeded before boot and cleared in finally, so later tests start with none.
    string id = list.SelectSingleNode("//achievement[@tag='HIT_OPPONENT']").Attributes["id"].Value;
    GameCenterManager.Achievements.Add(new GK_AchievementTemplate { Id = id, Progress = 50f });
    try { Boot(online: false); }
    finally { GameCenterManager.Achievements.Clear(); }
    AchievementManager achievements = AchievementManager.GetInstance();

    // From 50, four hits reach 90, so each hit adds 10. One more reaches 100, and a further hit
    // leaves it at 100.
    achievements.TrackAchievement("HIT_OPPONENT", 4);
    Assert.Equal(90f, StorageManager.GetFloat(AchievementManager.ACHIEVEMENT_PROGRESS_TAG + id), 3);
    achievements.TrackAchievement("HIT_OPPONENT", 1);
    achievements.TrackAchievement("HIT_OPPONENT", 1);
    Assert.Equal(100f, StorageManager.GetFloat(AchievementManager.ACHIEVEMENT_PROGRESS_TAG + id), 3);

    achievements.TrackLeaderboard("WINS_VSAI", 1);
    achievements.TrackLeaderboard("WINS_VSAI", 1);
    achievements.TrackLeaderboard("TIME_ATTACK", 0, 42);
    // Leaderboard values are stored times 14: two wins give 28, and the score 42 gives 588.
    Assert.Equal(2 * 14, StorageManager.GetInt(AchievementManager.LEADERBOARD_PROGRESS_TAG + "WINS_VSAI"));
    Assert.Equal(42 * 14, StorageManager.GetInt(AchievementManager.LEADERBOARD_PROGRESS_TAG + "TIME_ATTACK"));

    // Game Center: nobody signed in.
    AppleManager apple = AppleManager.GetInstance();
    // With nobody signed in, these calls must log no errors, and the alias falls back to a Guest
    // name.
    apple.ShowAchievements();
    apple.ShowLeaderboards();
    apple.SubmitScore(42, "TIME_ATTACK");
    apple.SubmitAchievement(id, 100f, true);
    Assert.StartsWith("Guest", apple.GetPlayerAlias());
    Assert.False(apple.IsRecording());
    Assert.Empty(Player.Errors);
  }

  [Fact]
  public void InHouseAchievementsLoadFromTheBackEndAndCompleteOnCoinsAndRate()
  {
    Boot(online: true);
    var clock = System.Diagnostics.Stopwatch.StartNew();
    AchievementManagerOLD.AchievementScreenCallback();
    // The second open comes while the first download is still running.
    AchievementManagerOLD.AchievementScreenCallback(); // opened again while the first download runs
    Assert.True(Engine.RunUntil(() => AchievementManagerOLD.GetInstance().IsLoaded()));
    Engine.RunUntil(() => clock.Elapsed.TotalSeconds > 7); // past the 6 s timeout a second fetch would wait on
    // The back-end provides exactly two in-house achievements.
    Assert.Equal(new[] { "coins_1000", "rate" }, AchievementManagerOLD.GetInstance().GetAchievements().Select(a => a.Sku).OrderBy(s => s));

    UserManager.AddCoins(900);
    // Offline play starts with 100 coins. Reaching 1000 completes coins_1000, which pays 100 more:
    // 100 + 900 + 100 = 1100. One more coin gives 1101 with no second reward.
    Assert.Equal(100 + 900 + 100, UserManager.GetCoins());
    UserManager.AddCoins(1);
    Assert.Equal(1101, UserManager.GetCoins());

    UserManager.Rate();
    Player.Run(4f);
    // The rate reward of 50 arrives between 4 and 6 seconds after Rate.
    Assert.Equal(1101, UserManager.GetCoins());
    Player.Run(2f);
    Assert.Equal(1101 + 50, UserManager.GetCoins());
    Assert.True(AchievementManagerOLD.GetInstance().GetAchievements().All(a => a.Completed));
  }

  [Fact]
  public void APurchaseWithTooFewCoinsTakesNothing()
  {
    Boot(online: false);
    bool bought = false;

    // With 100 coins, a 150-coin purchase is refused: the callback never runs and nothing is
    // taken.
    CoinsManager.GetInstance().PurchaseWithCoins(150, () => bought = true);

    Assert.False(bought);
    Assert.Equal(100, CoinsManager.GetInstance().GetCoinAmmount());
    Assert.False(UserManager.CheckCanBuyWithPopup(150));
    Assert.True(UserManager.CheckCanBuyWithPopup(0));

    CoinsManager.GetInstance().AddCoins(50);
    CoinsManager.GetInstance().PurchaseWithCoins(150, () => bought = true);
    Assert.True(bought);
    // After 50 more coins the same purchase spends all 150. The last received amount is the 50
    // just added.
    Assert.Equal(0, CoinsManager.GetInstance().GetCoinAmmount());
    Assert.Equal(50, CoinsManager.GetInstance().GetLastReceivedAmmount());
  }

  [Fact]
  public void PurchaseOffersAreBuiltWithTheirCoinTexturesAndEscapeGoesBack()
  {
    Boot(online: false);
    PurchaseManager purchases = PurchaseManager.GetInstance();
    purchases.InitPurchaseOffers();

    // Offers are compared sorted, so build order does not matter.
    Assert.Equal(new[] { "scroller.adcolony", "scroller.coinpacka", "scroller.coinpackb", "scroller.coinpackc", "scroller.coinpackd" },
                 purchases.GetOffers().Select(o => o.Sku).OrderBy(s => s));
    Assert.NotNull(purchases.GetCoinTexture(CoinSize.Large));

    Player.Press("Settings");
    Player.Run(2f);
    // Escape on Settings goes back to MainScreen without quitting; a second Escape on MainScreen
    // requests quit.
    Player.Key(KeyCode.Escape);
    Player.Run(2f);
    Assert.Equal("MainScreen", NavManager.GetInstance().GetCurrentState().Id);
    Assert.False(Player.QuitRequested);
    Player.Key(KeyCode.Escape);
    Player.Run(0.5f);
    Assert.True(Player.QuitRequested);
  }

  [Fact]
  public void GrantedCoinsAreAddedOnce()
  {
    // The server is created before Boot because the grant must already be on the back-end for a
    // fresh user id. GAME_DATA_PATH points at a temporary folder named for that id, and
    // PlayerPrefs are reloaded there so the stored UNIQUE_ID is the one the grant was made for.
    m_server = new Engine.Server();
    string id = Guid.NewGuid().ToString("N");
    Get("/grantcoins?userid=" + id + "&coins=500");
    Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Path.GetTempPath(), "game-tests-" + id));
    PlayerPrefs.Reload();
    PlayerPrefs.SetString("UNIQUE_ID", id);
    PlayerPrefs.Save();

    Boot(online: true, sameData: true);
    // 600 is the 100 starting coins plus the 500 granted. Fetching again keeps 600, so a grant is
    // paid once.
    Assert.Equal(600, UserManager.GetCoins());

    bool retrieved = false;
    UserManager.RetrieveCoins(CoinsManager.GetInstance(), () => retrieved = true);
    Assert.True(Engine.RunUntil(() => retrieved));
    Assert.Equal(600, UserManager.GetCoins());
  }

  [Fact]
  public void TheUserIdFromThePageLogsInAndDataIsWrittenBackInBatches()
  {
    Boot(online: false);
    PlayFabManager playFab = PlayFabManager.GetInstance();
    // The SetUserId message carries a page user id and starts the PlayFab login.
    GameObject.Find("MiniclipManager").SendMessage("SetUserId", "page-" + Guid.NewGuid());
    Assert.True(Engine.RunUntil(() => !playFab.LoginInProgress));
    Assert.True(playFab.IsLoggedIn);

    playFab.Save("a", "1");
    playFab.Save("b", "2");
    playFab.Delete("b");
    // Saves and deletes show up locally at once.
    Assert.Equal("1", playFab.Get("a", null));
    Assert.False(playFab.HasKey("b"));

    Player.Run(10f);
    // Writes go to the server in batches: nothing after 10 s, all of it after 21 s.
    Assert.False(ServerData().ContainsKey("a"));
    Player.Run(11f);
    Dictionary<string, UserDataRecord> data = ServerData();
    Assert.Equal("1", data["a"].Value);
    Assert.False(data.ContainsKey("b"));

    // A batch that fails (here the session drops) is sent again with the next one.
    FieldInfo session = typeof(PlayFabClientAPI).GetField("s_loggedInId", BindingFlags.NonPublic | BindingFlags.Static);
    object id = session.GetValue(null);
    // Clearing the private static s_loggedInId drops the session, so the batch holding c and the
    // delete of a fails. Once the field is restored, the next batch sends them again.
    session.SetValue(null, null);
    playFab.Save("c", "3");
    playFab.Delete("a");
    Player.Run(21f);
    session.SetValue(null, id);
    Player.Run(21f);
    data = ServerData();
    Assert.Equal("3", data["c"].Value);
    Assert.False(data.ContainsKey("a"));
  }

  static Dictionary<string, UserDataRecord> ServerData()
  {
    Dictionary<string, UserDataRecord> data = null;
    // Errors are ignored; if no answer comes before RunUntil gives up, the result is null.
    PlayFabClientAPI.GetUserData(new GetUserDataRequest(), r => data = r.Data, e => { });
    Engine.RunUntil(() => data != null);
    return data;
  }

  [Fact]
  public void TheWebPurchaseEndsUnpaid()
  {
    Boot(online: true);
    GameObject.Find("MiniclipManager").SendMessage("SetUserId", "page-" + Guid.NewGuid());
    Assert.True(Engine.RunUntil(() => !PlayFabManager.GetInstance().LoginInProgress));
    bool paid = false;
    var log = new StringWriter();
    TextWriter console = Console.Out;
    // Console output is captured to see the ExternalCall lines the purchase writes, and restored
    // in finally even if an assert fails.
    Console.SetOut(log);
    try
    {
      MiniclipManager.GetInstance().PurchaseItem(MiniclipManager.GOLDEN_HAT_ID, () => paid = true);
      Assert.True(Engine.RunUntil(() => PopupManager.GetInstance().IsShowing()));
      Assert.Equal("Payment complete?", UnityEngine.Object.FindObjectOfType<Popup>().PopupTextTitle.text);
      Assert.Contains("ExternalCall initiatePayment(", log.ToString());

      UnityEngine.Object.FindObjectOfType<Popup>().OK.onClick.Invoke();
      // Confirming with OK checks the transactions, and an empty list means the purchase is not
      // paid: the callback never runs and the golden hat stays locked.
      Assert.True(Engine.RunUntil(() => log.ToString().Contains("{\"transactions\":[]}")));
    }
    finally { Console.SetOut(console); }
    Player.Run(1f);
    Assert.False(paid);
    Assert.True(HatManager.GetInstance().IsGoldenHatLocked());
  }

  [Fact]
  public void TheNotificationIconIsWrittenAndNotificationsAreScheduledAndCleared()
  {
    Boot(online: false);
    // Boot writes the notification icon into the persistent data folder.
    Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "notificationIcon.png")));

    // A player past the tutorial: the start schedules them 20 s in, and the next schedule replaces them.
    StorageManager.SetInt(MainLogic.FIRST_TIME_PLAYING_TAG, 1);
    AppleManager.GetInstance().ClearNotifications(); // what earlier tests in this process scheduled
    Player.Run(20f);
    ISN_LocalNotification hat = ISN_LocalNotificationsController.Scheduled.Single(n => n.Message == "Oops! You forgot to unlock a hat!");
    // The hat reminder is due between 9.9 and 10 minutes after now, and another notification is
    // dated tomorrow.
    Assert.InRange((hat.Date - DateTime.Now).TotalMinutes, 9.9, 10);
    Assert.Contains(ISN_LocalNotificationsController.Scheduled, n => n.Date.Date == DateTime.Today.AddDays(1));
    int count = ISN_LocalNotificationsController.Scheduled.Count;
    AppleManager.GetInstance().ScheduleAllNotifications();
    // Scheduling again leaves the count unchanged, so it replaces the earlier schedule.
    Assert.Equal(count, ISN_LocalNotificationsController.Scheduled.Count);

    AppleManager.GetInstance().ClearNotifications();
    Assert.Empty(ISN_LocalNotificationsController.Scheduled);
  }
}
