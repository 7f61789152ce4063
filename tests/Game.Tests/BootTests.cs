using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests
{
  [Fact]
  public void BootReachesTheMainMenu()
  {
    Engine.Boot();

    Assert.Equal("MainScreen", SceneManager.GetActiveScene().name);
    Assert.Equal("MainScreen", NavManager.GetInstance().GetCurrentState().Id);
    Assert.NotNull(GameObject.Find("VsAi"));
    Assert.Empty(Player.Errors);
  }

  [Fact]
  public void TheInstallIdIsKeptAcrossStarts()
  {
    Engine.Boot(1f);
    string id = StorageManager.GetString("UNIQUE_ID");

    Engine.Boot(1f, sameData: true);

    Assert.False(string.IsNullOrEmpty(id));
    Assert.Equal(id, StorageManager.GetString("UNIQUE_ID"));
  }

  [Fact]
  public void BootSignsInAndLoadsTheServerSettings()
  {
    using (var server = new Engine.Server())
    {
      Engine.Boot(1f, server.Address);

      Assert.True(Engine.RunUntil(() => SettingsManager.GetInstance().Get("COINS_MP_WIN", 0) == 25));
      Assert.Equal("MainScreen", NavManager.GetInstance().GetCurrentState().Id);
    }
  }
}
