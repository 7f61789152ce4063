/*
 * Plays matches through the menu's navigation events and simulated taps, then checks end states,
 * coin rewards, stored scores, the home popup and stun timing. StartMatch sends events straight to
 * NavManager rather than pressing buttons, and Sink moves a player's resting ball over the hole so
 * a point scores without aiming. Side picks a player by IsReverse: false is the one started by a
 * tap on the left half of the screen.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MatchTests
{
  /// <summary>Boots with the tutorial done and goes by the menu's events to the match; vs AI and time attack pass the hat select's Play (to_level).</summary>
  static void StartMatch(string menuEvent)
  {
    Engine.Boot();
    StorageManager.SetInt(MainLogic.FIRST_TIME_PLAYING_TAG, 1);
    NavManager.GetInstance().SendEvent(menuEvent);
    Player.Run(1f);
    // Local multiplayer has no hat select, so only the other modes need to_level before the extra
    // four seconds in which the level starts.
    if (menuEvent != "to_localMultiplayer")
    {
      NavManager.GetInstance().SendEvent("to_level");
      Player.Run(1f);
    }
    Player.Run(4f);
  }

  static string State() { return NavManager.GetInstance().GetCurrentState().Id; }

  /// <summary>A tap stops the aim, the next one the power and throws.</summary>
  static void Throw(float x, float aim)
  {
    // The wait between the two taps decides where the aim stops; the three seconds after let the
    // ball land.
    Player.Tap(x, 360); Player.Run(aim); Player.Tap(x, 360); Player.Run(3f);
  }

  [Fact]
  public void AMatchAgainstTheAiEndsOnceWithItsCoins()
  {
    StartMatch("to_hatselect_VsAI");
    int coins = CoinsManager.GetInstance().GetCoinAmmount();

    // Throws stop after 60 or as soon as the match leaves Playing1p; the aim wait cycles every
    // seven throws, from 0.1 s at i 0 to 0.88 s at i 6.
    for (int i = 0; i < 60 && State() == "Playing1p"; i++)
      Throw(640, 0.1f + i % 7 * 0.13f);
    Player.Run(2f);

    int earned = CoinsManager.GetInstance().GetCoinAmmount() - coins;
    // A win must pay 10 coins and a loss 5; any other end state fails, with the state and amount
    // in the message.
    Assert.True(State() == "Win" ? earned == 10 : State() == "Lose" && earned == 5, State() + " " + earned);
    // One finished game counts 1 in the played-games tag.
    Assert.Equal(1, StorageManager.GetInt(HatSelectScreen.PLAYED_AT_LEAST_TWO_GAMES_TAG, 0));
  }

  [Fact]
  public void FirstTo5WinsShowsOnceTheFadeInHasEnded()
  {
    Engine.Boot();
    StorageManager.SetInt(MainLogic.FIRST_TIME_PLAYING_TAG, 1);
    NavManager.GetInstance().SendEvent("to_localMultiplayer");
    // The banner is still hidden one frame after MainLogic appears and shown a second later, once
    // the fade-in has ended.
    Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<MainLogic>() != null));
    Player.Frame();
    Assert.False(Object.FindObjectOfType<MainLogic>().FirstTo5Wins.activeSelf);
    Player.Run(1f);
    Assert.True(Object.FindObjectOfType<MainLogic>().FirstTo5Wins.activeSelf);
  }

  /// <summary>Drops the player's resting ball onto the hole once the level has risen.</summary>
  static void Sink(PlayerController player)
  {
    Player.Run(4f);
    // Only a ball parented to this player and not yet shot is moved; half a unit above the hole it
    // drops in during the next second.
    Ball ball = Object.FindObjectsOfType<Ball>().First(b => b.transform.parent == player.transform && !b.IsShot());
    ball.transform.position = GameObject.Find("Hole").transform.position + Vector3.up * 0.5f;
    Player.Run(1f);
  }

  static PlayerController Side(bool right) { return Object.FindObjectsOfType<PlayerController>().First(p => p.IsReverse() == right); }

  [Fact]
  public void ALocalMatchGoesToTheWinnerWithNoCoins()
  {
    StartMatch("to_localMultiplayer");
    int coins = CoinsManager.GetInstance().GetCoinAmmount();

    Player.Tap(300, 360);
    Player.Run(0.2f);
    Assert.True(Side(false).GetComponentInChildren<PowerBar>() != null, "a tap on the left half starts the left player's power");
    Assert.Null(Side(true).GetComponentInChildren<PowerBar>());
    // Both score labels read 0 at the start.
    Assert.Equal(2, Player.Drawn.Count(d => d.Text == "0"));

    // WIN_SCORE sinks by the right player end on Player2win, and local play pays no coins.
    for (int i = 0; i < ChallengeManager.WIN_SCORE; i++)
      Sink(Side(true));
    Player.Run(2f);

    Assert.Equal("Player2win", State());
    Assert.Equal(coins, CoinsManager.GetInstance().GetCoinAmmount());
  }

  [Fact]
  public void TimeAttackEndsByItsTimerWithItsScoresStored()
  {
    StartMatch("to_hatselect_timeattack");
    UnityEngine.UI.Text timer = Object.FindObjectsOfType<UnityEngine.UI.Text>().First(t => t.name == "TimeAttackTimer");
    // Twenty seconds in, the remaining time is read so the end can be timed from it.
    Player.Run(20f);
    int left = int.Parse(timer.text);

    Sink(Side(false));
    // Across Sink the clock moves by at most one second.
    Assert.InRange(int.Parse(timer.text), left - 1, left);
    // Two seconds before the end the match is still running; four more pass the end and reach the
    // TimeAttack state with the single point stored as score and high score.
    Player.Run(left - 2);
    Assert.Equal("PlayingTimeAttack", State());
    Player.Run(4f);

    Assert.Equal("TimeAttack", State());
    Assert.Equal(1, StorageManager.GetInt("TimeAttackScore", 0));
    Assert.Equal(1, StorageManager.GetInt("TimeAttackHighScore", 0));
  }

  [Fact]
  public void TheHomeButtonLeavesOnOkOnly()
  {
    StartMatch("to_hatselect_VsAI");
    // The home button sits near the top right corner, placed in screen units, so it is clicked at
    // width minus 0.4 units and 0.3 units down.
    float unit = ScreenManager.ScreenUnit;

    Player.Click(Screen.width - unit * 0.4f, unit * 0.3f);
    Player.Run(0.5f);
    // Cancel closes the popup and the match goes on; only OK returns to MainScreen.
    Assert.True(Player.Press("Cancel"));
    Player.Run(1f);
    Assert.False(PopupManager.GetInstance().IsShowing());
    Assert.Equal("Playing1p", State());

    Player.Click(Screen.width - unit * 0.4f, unit * 0.3f);
    Player.Run(0.5f);
    Assert.True(Player.Press("OK"));
    Player.Run(3f);
    Assert.Equal("MainScreen", State());
  }

  [Fact]
  public void AHeadHitStunsAndAStunnedAiDoesNotThrow()
  {
    StartMatch("to_hatselect_VsAI");
    Player.Run(4f);
    PlayerController ai = Side(true);
    PlayerModel model = ai.GetComponentInChildren<PlayerModel>();

    Ball ball = Object.FindObjectsOfType<Ball>().First(b => b.transform.parent == Side(false).transform && !b.IsShot());
    // Placing a ball 0.3 units above the AI model hits its head and stuns it.
    ball.transform.position = model.transform.position + Vector3.up * 0.3f;
    Player.Run(0.1f);
    Assert.True(model.IsStunned());

    // The stun lasts 2.5 s on PlayerModel's wall-clock stopwatch: up to 4 game seconds (past any AI
    // throw delay) run inside 2 s of it.
    var wall = System.Diagnostics.Stopwatch.StartNew();
    for (float t = 0; t < 4f && wall.Elapsed.TotalSeconds < 2; t += Player.Step) Player.Frame();
    Assert.True(model.IsStunned());
    // While stunned the AI has no shot ball of its own.
    Assert.DoesNotContain(Object.FindObjectsOfType<Ball>(), b => b.transform.parent == ai.transform && b.IsShot());
  }

  [Fact]
  public void TheFirstPlayIsTheTutorialWhichCountsItsShotsAndLeadsToTheHats()
  {
    // With no tutorial flag stored, VsAi leads into the Tutorial state.
    Engine.Boot();
    Assert.True(Player.Press("VsAi"));
    Player.Run(5f);
    Assert.Equal("Tutorial", State());

    // Two taps half a second apart make one throw, counted in TUTORIAL_SHOTS_FIRED.
    Player.Tap(640, 360); Player.Run(0.5f); Player.Tap(640, 360); Player.Run(2f);
    Assert.Equal(1, StorageManager.GetInt("TUTORIAL_SHOTS_FIRED", 0));
    Sink(Side(false));
    // Scoring in the tutorial logs no exception before it moves on to hat select.
    Assert.DoesNotContain(Player.Errors, e => e.Contains("Exception"));
    Player.Run(3f);
    Assert.Equal("HatSelectVsAI", State());
  }
}
