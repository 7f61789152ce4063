/*
 * Drives online play against a local game server, with a second Player.IO client scripted as the
 * opponent. Each test boots the engine into the lobby through BootToLobby, then joins opponents,
 * injects messages or shuts the server down, and checks lobby widgets, navigation state, popups
 * and coins. Every opponent is kept in m_opponents so Dispose can disconnect them before disposing
 * the server this test instance owns. StartOnlineMatch and Sink build on BootToLobby for the
 * in-match tests, and Run adds a short sleep to each frame so the opponent's replies can come in
 * between frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PlayerIOClient;
using UnityEngine;
using Xunit;

/// <summary>Online play: the lobby and matchmaking, the online match, the opponent leaving, reject, no server.</summary>
public class OnlineTests : IDisposable
{
  /// <summary>
  /// xUnit builds a new instance for each fact, so each test gets its own server, whose Address
  /// goes to Engine.Boot. Some tests dispose it early to cut the connection, and Dispose disposes
  /// it again.
  /// </summary>
  readonly Engine.Server m_server = new Engine.Server();
  /// <summary>
  /// Join adds every opponent here so Dispose can disconnect it; the null-conditional in Dispose
  /// covers an opponent whose Connection is null.
  /// </summary>
  readonly List<Opponent> m_opponents = new List<Opponent>();

  public void Dispose()
  {
    // Opponents are disconnected before the server goes away.
    m_opponents.ForEach(o => o.Connection?.Disconnect());
    m_server.Dispose();
  }

  /// <summary>Boots with the tutorial done, opens hat select (online) and presses Play.</summary>
  void BootToLobby(string server = null)
  {
    // An explicit address replaces the fixture's server; the no-server test passes one where
    // nothing listens.
    Engine.Boot(0f, server ?? m_server.Address);
    StorageManager.SetInt(MainLogic.FIRST_TIME_PLAYING_TAG, 1);
    Player.Run(5f);
    // Play once the start's sign-in is done, as a player reaches it
    Assert.True(server != null || Engine.RunUntil(() => SettingsManager.GetInstance().Get("COINS_MP_WIN", 0) == 25));
    Press("OnlineMultiplayer", 2f);
    Press("PlayButton", 0.1f);
    // The navigation state changes at once, but the LobbyScreen component can appear frames later,
    // hence the wait that follows.
    Assert.Equal("LobbyScreen", State());
    Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<LobbyScreen>() != null));
  }

  /// <summary>
  /// Fails with the missing name in the message when nothing was pressed, then runs frames so the
  /// press takes effect.
  /// </summary>
  static void Press(string name, float seconds = 1f)
  {
    Assert.True(Player.Press(name), "nothing named " + name);
    Player.Run(seconds);
  }

  static string State() { return NavManager.GetInstance().GetCurrentState().Id; }
  /// <summary>
  /// Yields null while no popup shows, so RunUntil predicates can compare titles without a null
  /// check on the popup.
  /// </summary>
  static string PopupTitle() { return PopupManager.GetInstance().IsShowing() ? UnityEngine.Object.FindObjectOfType<Popup>().PopupTextTitle.text : null; }

  /// <summary>A second player: a plain Player.IO client of the stand-in that joins the room and sends what the game sends.</summary>
  sealed class Opponent
  {
    /// <summary>
    /// Set only inside the join callback, after Init is sent; the constructor polls it, so an
    /// Opponent is returned only once it is in the room.
    /// </summary>
    public Connection Connection;
    /// <summary>
    /// Messages are appended in arrival order; Get reads the newest of a type and All reads every
    /// one of them.
    /// </summary>
    public readonly List<Message> Received = new List<Message>();

    public Opponent(int hat, int character)
    {
      // Sign-in and room join are chained callbacks: Authenticate's success callback calls
      // CreateJoinRoom, whose success callback hooks up message handling, sends Init and only then
      // publishes the connection. Both error callbacks are null.
      PlayerIO.Authenticate("game", "public", new Dictionary<string, string> { { "userId", "Opponent" } }, null,
        client => client.Multiplayer.CreateJoinRoom("$service-room$", "Battlegolf", true, null, null, connection =>
        {
          connection.OnMessage += (sender, m) =>
          {
            Received.Add(m);
            // Each Heartbeat from the game is answered with a Heartbeat, as the game itself sends
            // them.
            if (m.Type == "Heartbeat") connection.Send("Heartbeat", "nothing ");
          };
          // Init carries hat, character, the client clock in ticks, the version "rc2" and the
          // display name. The lobby test reads hat 3 and character 1 back from the right platform,
          // and the version test sends "rc1" to be rejected.
          connection.Send("Init", hat, character, DateTime.UtcNow.Ticks, "rc2", "Opponent");
          Connection = connection;
        }, null), null);
      // RunUntil pumps engine frames while it waits, so the join callbacks can run; a join that
      // never completes fails here.
      Assert.True(Engine.RunUntil(() => Connection != null));
    }

    /// <summary>
    /// LastOrDefault yields null until a message of that type arrives, which the polling predicates
    /// rely on.
    /// </summary>
    public Message Get(string type) { return Received.LastOrDefault(m => m.Type == type); }
    public IEnumerable<Message> All(string type) { return Received.Where(m => m.Type == type); }
  }

  Opponent Join(int hat = 3, int character = 1)
  {
    Opponent opponent = new Opponent(hat, character);
    m_opponents.Add(opponent);
    return opponent;
  }

  [Fact]
  public void TheLobbySearchesThenShowsTheOpponentAndPlays()
  {
    // DiffTime is set to long.MinValue so the test can wait until the game has worked it out, then
    // require it to lie within one second either side of zero.
    MainLogic.DiffTime = long.MinValue;
    BootToLobby();
    LobbyScreen lobby = UnityEngine.Object.FindObjectOfType<LobbyScreen>();
    Assert.True(Engine.RunUntil(() => MainLogic.DiffTime != long.MinValue));
    Assert.InRange(MainLogic.DiffTime, -TimeSpan.TicksPerSecond, TimeSpan.TicksPerSecond);
    Assert.True(lobby.SearchingText.gameObject.activeInHierarchy);
    Assert.True(lobby.CancelButton.gameObject.activeInHierarchy);

    // The opponent's Init ends the search: its model appears on the right platform, and the
    // searching text and Cancel button hide.
    Opponent opponent = Join(hat: 3, character: 1);
    Assert.True(Engine.RunUntil(() => lobby.RightPlatform.GetComponentInChildren<PlayerModel>() != null));
    Assert.Equal(3, lobby.RightPlatform.GetComponentInChildren<Hat>().Id);
    // Character 1 is expected to draw a sprite whose name contains "Golfer2".
    Assert.Contains("Golfer2", lobby.RightPlatform.GetComponentInChildren<SpriteRenderer>().sprite.name);
    Assert.False(lobby.SearchingText.gameObject.activeInHierarchy);
    Assert.False(lobby.CancelButton.gameObject.activeInHierarchy);
    Assert.Equal("Opponent", PlayerIoManager.GetInstance().GetOtherPlayerName());
    // The game joined the room first, so it acts as server and sends the level list to the
    // opponent in Match.
    Assert.True(PlayerIoManager.GetInstance().IsServer());

    // The level data as the opponent got it: indices, then x, then y.
    Assert.True(Engine.RunUntil(() => opponent.Get("Match") != null));
    Message match = opponent.Get("Match");
    // The Match fields follow the order shown in the next test: hat, character, server flag, level
    // count, level data, name. The opponent receives false for the server flag and a name starting
    // with "Guest".
    Assert.StartsWith("Guest", match.GetString(5));
    Assert.False(match.GetBoolean(2));
    int count = match.GetInt(3);
    byte[] data = match.GetByteArray(4);
    // The data holds three blocks of count four-byte values: indices as ints at i*4, x floats at
    // (count+i)*4, y floats at (2*count+i)*4. With 9 levels the array is 108 bytes and the first y
    // starts at byte 72. BitConverter reads in machine byte order.
    Assert.Equal(Enumerable.Range(0, count).Select(i => BitConverter.ToInt32(data, i * 4)), MainLogic.LevelIndices);
    Assert.Equal(Enumerable.Range(0, count).Select(i => BitConverter.ToSingle(data, (count + i) * 4)), MainLogic.LevelXPositions);
    Assert.Equal(Enumerable.Range(0, count).Select(i => BitConverter.ToSingle(data, (2 * count + i) * 4)), MainLogic.LevelYPositions);
    // The match starts on the first level in the list.
    Assert.Equal(MainLogic.LevelIndices[0], MainLogic.CurrentLevelIndex);

    Player.Run(2.5f);
    Assert.Equal("PlayingOnline", State());
  }

  [Fact]
  public void AMatchWithoutANameStillPlays()
  {
    BootToLobby();
    // The Match is injected only once the game is in a room.
    Assert.True(Engine.RunUntil(() => PlayerIoManager.GetInstance().IsInRoom()));
    // Hat, character, server flag, level count and level data (nine levels 0 at x 0, y 0): no name.
    object[] values = { 3, 1, true, 9, new byte[9 * 12] };
    // Message is built through a non-public constructor that takes the type and an object array,
    // then passed straight to the manager's handler with a null sender.
    Message match = (Message)Activator.CreateInstance(typeof(Message), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { "Match", values }, null);
    PlayerIoManager.GetInstance().HandleMessage(null, match);
    Player.Run(2.5f);

    Assert.DoesNotContain(Player.Errors, e => e.Contains("Exception"));
    // A Match without a name shows the opponent as "N/A".
    Assert.Equal("N/A", PlayerIoManager.GetInstance().GetOtherPlayerName());
    Assert.Equal("PlayingOnline", State());
  }

  [Fact]
  public void CancelAndTheSearchTimeoutLeaveTheRoom()
  {
    BootToLobby();
    Assert.True(Engine.RunUntil(() => PlayerIoManager.GetInstance().IsInRoom()));
    // The state changes at once, while leaving the room finishes later.
    Press("CancelButton");
    Assert.Equal("PreparingOnlineMultiplayer", State());
    Assert.True(Engine.RunUntil(() => !PlayerIoManager.GetInstance().IsInRoom()));

    // Leaving dropped the client, so the rejoin signs in first: once.
    int signIns = 0;
    // Counts "Connected to Player.IO" log lines during the rejoin. The handler is removed in
    // finally so it cannot outlive the test when the wait fails.
    Application.LogCallback log = (message, stack, type) => { if (message.Contains("Connected to Player.IO")) signIns++; };
    Application.logMessageReceived += log;
    try
    {
      Press("PlayButton", 0.5f);
      Assert.True(Engine.RunUntil(() => PlayerIoManager.GetInstance().IsInRoom()));
    }
    finally { Application.logMessageReceived -= log; }
    Assert.Equal(1, signIns);

    LobbyScreen lobby = UnityEngine.Object.FindObjectOfType<LobbyScreen>();
    // The search timeout defaults to 60; setting it to 1 lets the timeout popup appear quickly.
    Assert.Equal(60, lobby.Timeout);
    lobby.Timeout = 1;
    Assert.True(Engine.RunUntil(() => PopupTitle() == "No opponents found. Keep trying?"));
    Assert.True(Engine.RunUntil(() => !PlayerIoManager.GetInstance().IsInRoom()));

    // InitTime changes on each join, so comparing it with the value from before OK tells a fresh
    // join apart from the earlier one.
    long firstInit = MainLogic.InitTime;
    Press("OK");
    Assert.True(Engine.RunUntil(() => PlayerIoManager.GetInstance().IsInRoom() && MainLogic.InitTime != firstInit));
    Assert.Equal("LobbyScreen", State());
    Assert.True(lobby.SpinningBall.activeSelf);

    // The lowered timeout still applies, so the popup comes back; Cancel on it returns to
    // PreparingOnlineMultiplayer.
    Assert.True(Engine.RunUntil(() => PopupTitle() != null));
    Press("Cancel");
    Assert.Equal("PreparingOnlineMultiplayer", State());
  }

  [Fact]
  public void WithoutTheServerPlayEndsInThePopupAndBack()
  {
    // Port 1 on loopback has no listener, so Play ends in the unavailable-server popup.
    BootToLobby("127.0.0.1:1");
    Assert.True(Engine.RunUntil(() => PopupTitle() == "Server is unavailable, try again later."));
    Press("OK");
    Assert.Equal("PreparingOnlineMultiplayer", State());
    Assert.DoesNotContain(Player.Errors, e => e.Contains("Exception"));
  }

  [Fact]
  public void AWrongVersionIsRejectedWithTheServersReason()
  {
    BootToLobby();
    Assert.True(Engine.RunUntil(() => PlayerIoManager.GetInstance().IsInRoom()));
    // The game sends an Init with version "rc1"; the server's rejection reason becomes the popup
    // title and the game leaves the room.
    PlayerIoManager.GetInstance().Send("Init", 0, 0, DateTime.UtcNow.Ticks, "rc1", "Old");
    Assert.True(Engine.RunUntil(() => PopupTitle() != null));
    Assert.StartsWith("Please update the game", PopupTitle());
    Player.Run(1f);
    Assert.Equal("PreparingOnlineMultiplayer", State());
    Assert.False(PlayerIoManager.GetInstance().IsInRoom());
  }

  [Fact]
  public void ALostServerConnectionEndsInThePopupAndBack()
  {
    BootToLobby();
    Assert.True(Engine.RunUntil(() => PlayerIoManager.GetInstance().IsInRoom()));
    // Losing the server is reported with the same popup as an opponent leaving.
    m_server.Dispose();
    Assert.True(Engine.RunUntil(() => PopupTitle() == "Your opponent has left the match."));
    Player.Run(1f);
    Assert.Equal("PreparingOnlineMultiplayer", State());
    Assert.False(PlayerIoManager.GetInstance().IsInRoom());
  }

  /// <summary>The lobby pairs the game with an opponent, both say Ready and the server counts down to the start.</summary>
  Opponent StartOnlineMatch()
  {
    BootToLobby();
    Opponent opponent = Join();
    Assert.True(Engine.RunUntil(() => State() == "PlayingOnline" && MainLogic.GetInstance() != null));
    // Only the opponent's Ready is sent here; the wait ends when the countdown text reads "GOLF!".
    opponent.Connection.Send("Ready", "nothing ");
    Assert.True(Engine.RunUntil(() => MainLogic.GetInstance().CountdownTimer.text == "GOLF!"));
    return opponent;
  }

  /// <summary>Runs frames a little slower than the engine can, so that the opponent's answers keep up.</summary>
  static void Run(float seconds)
  {
    // Each pass advances one Player.Step and sleeps 1 ms, so 1 s of game time takes at least
    // 1/Step real milliseconds.
    for (float t = 0; t < seconds; t += Player.Step)
    {
      Player.Frame();
      System.Threading.Thread.Sleep(1);
    }
  }

  /// <summary>
  /// IsReverse false picks the game's own player and true the opponent's; First throws if no player
  /// matches.
  /// </summary>
  static PlayerController Side(bool right) { return UnityEngine.Object.FindObjectsOfType<PlayerController>().First(p => p.IsReverse() == right); }
  /// <summary>
  /// The last Ball child is the newest ball, or null when the player has none.
  /// </summary>
  static Ball BallOf(PlayerController player) { return player.GetComponentsInChildren<Ball>().LastOrDefault(); }

  /// <summary>Drops the player's resting ball onto the hole once the level has risen.</summary>
  static void Sink(PlayerController player)
  {
    // Four seconds let the ball come to rest and the level rise. The ball is then placed 0.5 units
    // above the hole, and one more second lets it drop in.
    Run(4f);
    BallOf(player).transform.position = GameObject.Find("Hole").transform.position + Vector3.up * 0.5f;
    Run(1f);
  }

  [Fact]
  public void TheOnlineMatchCountsDownThrowsAndEndsInStepWithTheOpponent()
  {
    Opponent opponent = StartOnlineMatch();
    // Every step of the countdown (3, 2, 1, 0) reaches the opponent, and the opponent sends back
    // four CountdownReceived acknowledgements.
    Assert.True(Engine.RunUntil(() => opponent.All("Countdown").Count() == 4));
    Assert.Equal(new[] { 3, 2, 1, 0 }, opponent.All("Countdown").Select(m => m.GetInt(0)));
    Assert.True(Engine.RunUntil(() => opponent.All("CountdownReceived").Count() == 4));
    int coins = CoinsManager.GetInstance().GetCoinAmmount();

    // Two taps half a second apart make the game's ball fire, and Fire is sent to the opponent.
    Player.Tap(640, 360);
    Run(0.5f);
    Player.Tap(640, 360);
    Assert.True(Engine.RunUntil(() => opponent.Get("Fire") != null && BallOf(Side(false)).IsShot()));
    Assert.False(opponent.Get("Fire").GetBoolean(2));

    // The game acts as server, so it answers the opponent's InitFire with a Fire whose first float
    // is the 0.6 sent here.
    opponent.Connection.Send("InitFire", 0.6f, 500f);
    Assert.True(Engine.RunUntil(() => BallOf(Side(true)).IsShot()));
    Assert.Equal(0.6f, opponent.Get("Fire").GetFloat(0));

    // SendMessage calls OnApplicationFocus directly to fake losing and regaining focus; the
    // opponent should receive both notices.
    PlayerIoManager.GetInstance().SendMessage("OnApplicationFocus", false);
    PlayerIoManager.GetInstance().SendMessage("OnApplicationFocus", true);
    Assert.True(Engine.RunUntil(() => opponent.Get("RegainedFocus") != null && opponent.Get("LostFocus") != null));

    // At most WIN_SCORE sinks, stopping early once the state leaves PlayingOnline.
    for (int i = 0; i < ChallengeManager.WIN_SCORE && State() == "PlayingOnline"; i++)
      Sink(Side(false));
    Assert.True(Engine.RunUntil(() => State() == "WinOnline"));
    // An online win pays 25 coins, the value BootToLobby waits for in COINS_MP_WIN.
    Assert.Equal(coins + 25, CoinsManager.GetInstance().GetCoinAmmount());
    Assert.True(Engine.RunUntil(() => opponent.Get("Disconnect") != null));
    Assert.NotNull(opponent.Get("Heartbeat"));
    // A match that ends with a real opponent records WAS_AGAINST_AI_KEY as 0.
    Assert.Equal(0, StorageManager.GetInt(MainLogic.WAS_AGAINST_AI_KEY));
  }

  [Fact]
  public void AnOpponentLeavingMidMatchHandsItsSideToTheAi()
  {
    Opponent opponent = StartOnlineMatch();
    int coins = CoinsManager.GetInstance().GetCoinAmmount();
    // Once the opponent disconnects, the game records WAS_AGAINST_AI_KEY as 1 and the AI plays the
    // right side and throws.
    opponent.Connection.Disconnect();

    Assert.True(Engine.RunUntil(() => StorageManager.GetInt(MainLogic.WAS_AGAINST_AI_KEY) == 1));
    Assert.True(PlayerIoManager.GetInstance().IsOnlineButPlayingWithAI);
    Assert.True(Engine.RunUntil(() => BallOf(Side(true)) != null && BallOf(Side(true)).IsShot()));

    // The remaining player's tap still throws: the server answers its InitFire with its own Fire.
    Assert.False(BallOf(Side(false)).IsShot());
    Player.Tap(640, 360);
    Run(0.5f);
    Player.Tap(640, 360);
    Assert.True(Engine.RunUntil(() => BallOf(Side(false)).IsShot()));

    // This run ends in LoseOnline, which pays 10 coins, and no popup stays up.
    Assert.True(Engine.RunUntil(() => State() == "LoseOnline"));
    Assert.Equal(coins + 10, CoinsManager.GetInstance().GetCoinAmmount());
    Assert.False(PopupManager.GetInstance().IsShowing());
  }
}
