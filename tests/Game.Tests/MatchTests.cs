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
    Player.Tap(x, 360); Player.Run(aim); Player.Tap(x, 360); Player.Run(3f);
  }

  [Fact]
  public void AMatchAgainstTheAiEndsOnceWithItsCoins()
  {
    StartMatch("to_hatselect_VsAI");
    int coins = CoinsManager.GetInstance().GetCoinAmmount();

    for (int i = 0; i < 60 && State() == "Playing1p"; i++)
      Throw(640, 0.1f + i % 7 * 0.13f);
    Player.Run(2f);

    int earned = CoinsManager.GetInstance().GetCoinAmmount() - coins;
    Assert.True(State() == "Win" ? earned == 10 : State() == "Lose" && earned == 5, State() + " " + earned);
    Assert.Equal(1, StorageManager.GetInt(HatSelectScreen.PLAYED_AT_LEAST_TWO_GAMES_TAG, 0));
  }
}
