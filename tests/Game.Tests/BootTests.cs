/*
 * Xunit tests of start-up, each beginning with Engine.Boot and then checking the scene, the nav
 * state, the stored install id or the server settings it reaches. The two server tests start a
 * separate game server process through Engine.Server, point Boot at its address, and use
 * Engine.RunUntil to wait for the settings, which arrive from that process. Booting with sameData
 * keeps the previous data folder, which imitates a second start on the same install.
 */
using System;
using System.Globalization;
using System.IO;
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
  public void AServerSettingListedTwiceKeepsTheLastAndTheRestLoadWithDecimalsAsWritten()
  {
    string files = Path.Combine(Path.GetTempPath(), "game-files-" + Guid.NewGuid().ToString("N"));
    Directory.CreateDirectory(files);
    File.Copy(Path.Combine(AppContext.BaseDirectory, "GameFS", "quests.xml"), Path.Combine(files, "quests.xml"));
    // COINS_AI_WIN is written twice with 12 last, so 12 is the value expected.
    File.WriteAllText(Path.Combine(files, "bgsettings.txt"), "COINS_AI_WIN=10\nCOINS_AI_WIN=12\nPOWER_SCALE=1.5\nCOINS_MP_WIN=25\n");
    CultureInfo culture = CultureInfo.CurrentCulture;
    using (var server = new Engine.Server(files))
    {
      Engine.Boot(1f, server.Address);
      Assert.True(Engine.RunUntil(() => SettingsManager.GetInstance().Get("COINS_MP_WIN", 0) == 25));
      Assert.Equal(12, SettingsManager.GetInstance().Get("COINS_AI_WIN", 0));
      // de-DE uses a comma for decimals, so reading 1.5 under it checks that the value written
      // with a point is not read through the current culture; the culture is put back in finally.
      CultureInfo.CurrentCulture = new CultureInfo("de-DE");
      try { Assert.Equal(1.5f, SettingsManager.GetInstance().Get("POWER_SCALE", 1f)); }
      finally { CultureInfo.CurrentCulture = culture; }
    }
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
