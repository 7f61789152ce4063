using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as the start does: a fresh engine and data folder, the scene table, the first scene.</summary>
static class Engine
{
  public static void Boot(float seconds = 5f, string server = "127.0.0.1:1", bool sameData = false)
  {
    Player.Reset();
    if (!sameData)
      Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
    Environment.SetEnvironmentVariable("GAME_SERVER", server);
    PlayerPrefs.Reload();
    Player.SceneTable = Scenes.Build;
    Player.LoadFirstScene("Intro");
    Player.Run(seconds);
  }

  /// <summary>Runs frames until the condition holds, for answers from another process; false after 20 s.</summary>
  public static bool RunUntil(Func<bool> condition)
  {
    Stopwatch clock = Stopwatch.StartNew();
    while (!condition())
    {
      if (clock.Elapsed.TotalSeconds > 20) return false;
      Player.Frame();
      Thread.Sleep(2);
    }
    return true;
  }

  /// <summary>The game server stand-in on a port of its own, serving the game's files (or those of a folder given); stopped on Dispose.</summary>
  public sealed class Server : IDisposable
  {
    readonly Process m_process;
    public readonly string Address;

    public Server(string files = null)
    {
      int port = 20000 + Environment.ProcessId % 20000;
      Address = "127.0.0.1:" + port;
      m_process = Process.Start(new ProcessStartInfo("dotnet")
      {
        ArgumentList = { Path.Combine(AppContext.BaseDirectory, "GameServer.dll"), "--port", port.ToString(), "--gamefs", files ?? Path.Combine(AppContext.BaseDirectory, "GameFS") },
        RedirectStandardOutput = true,
      });
      string line;
      while ((line = m_process.StandardOutput.ReadLine()) != null && !line.Contains("game server on")) { }
      new Thread(() => { while (m_process.StandardOutput.ReadLine() != null) { } }) { IsBackground = true }.Start();
    }

    public void Dispose() { m_process.Kill(); m_process.WaitForExit(); }
  }
}
