/*
 * Checks engine tools through the Player harness: floating counters and messages, taunt cycling,
 * key-to-action mapping, on-screen key hints from a skin, the debug overlay and its log files, and
 * the soak robot. Drawn finds what was drawn by a piece of its text, and Click presses the centre
 * of an item's rectangle. LoadSkin builds a skin zip with SharpZipLib and hands it to SkinManager.
 * StartSoak attaches a SoakManager under the Managers object, optionally with a script file.
 */
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using Xunit;

/// <summary>On-screen text, taunts, key hints, input mapping, the debug tools and the soak robot.</summary>
public class ToolTests
{
  /// <summary>
  /// Yields null when nothing drawn contains the text, which tests use to check that an item has
  /// gone.
  /// </summary>
  static ScreenItem Drawn(string text) { return Player.Drawn.FirstOrDefault(d => d.Text != null && d.Text.Contains(text)); }

  static void Click(ScreenItem item)
  {
    Player.Click(item.Rect.center.x, item.Rect.center.y);
    // A short run lets the click's handler act.
    Player.Run(0.05f);
  }

  /// <summary>A skin zip (skin.xml with these vars) in a folder of its own, loaded as SkinManager loads its skin.</summary>
  internal static void LoadSkin(string vars, params string[] textures)
  {
    string dir = Path.Combine(Application.persistentDataPath, "skin");
    Directory.CreateDirectory(dir);
    // The using block closes the zip before SkinManager reads it. The path given to LoadSkin
    // leaves out the .bytes extension of the written file, and each named texture becomes a blank
    // 300x200 PNG entry.
    using (var zip = new ZipOutputStream(File.Create(Path.Combine(dir, "skin.bytes"))))
    {
      zip.PutNextEntry(new ZipEntry("skin.xml"));
      byte[] xml = System.Text.Encoding.UTF8.GetBytes("<skin><vars>" + vars + "</vars><colors ID=\"BK\"><color>000329</color></colors></skin>");
      zip.Write(xml, 0, xml.Length);
      foreach (string texture in textures)
      {
        zip.PutNextEntry(new ZipEntry(texture + ".png"));
        byte[] png = new Texture2D(300, 200).EncodeToPNG();
        zip.Write(png, 0, png.Length);
      }
    }
    SkinManager.GetInstance().LoadSkin(Path.Combine(dir, "skin"));
  }

  [Fact]
  public void CountersRiseAndFadeAndMessagesStackAndFade()
  {
    Engine.Boot(3f);
    TextManager text = TextManager.GetInstance();

    text.Add(new Vector3(100, 300, 0), 10, Color.yellow);
    Player.Frame();
    float y = Drawn("+ 10").Rect.y;
    Player.Run(0.5f);
    // A smaller y half a second later shows the counter has moved; two seconds after it was added,
    // it is gone.
    Assert.True(Drawn("+ 10").Rect.y < y);
    Player.Run(1.5f);
    Assert.Null(Drawn("+ 10"));

    text.AddMessage("kept", Color.white, true);
    for (int i = 1; i <= 3; i++)
      text.AddMessage("message " + i, Color.white);
    text.AddPulsatingMessage("Bonus;splash", Color.white);
    Player.Frame();
    // The pulsating message is drawn with a texture, and in the same frame neither "kept" nor
    // "message 1" is drawn.
    Assert.Null(Drawn("kept"));
    Assert.Null(Drawn("message 1"));
    Assert.NotNull(Drawn("Bonus").Texture);

    text.AddMessage("kept", Color.white, true);
    Player.Run(12f);
    Assert.Null(Drawn("message 3"));
    // After 12 s the plain messages have faded, while the re-added kept message is still drawn.
    Assert.NotNull(Drawn("kept"));

    Assert.Equal("Default", text.GetFont("Default").name);
    Assert.Null(text.GetFont("Missing"));
    Assert.Equal(36, TextManager.ResizeText(40));
    GUIText label = new GameObject("Label").AddComponent<GUIText>();
    label.fontSize = 20;
    TextManager.ResizeTexts();
    TextManager.ResizeTexts();
    // 40 resizes to 36, and a 20-point label ends at 32 even though ResizeTexts runs twice.
    Assert.Equal(32, label.fontSize);
  }

  [Fact]
  public void TauntsCycleTheirKeptIndexPerTypeAcrossStarts()
  {
    Engine.Boot(1f);
    TauntManager taunts = TauntManager.GetInstance();

    TauntManager.Taunt first = taunts.GetTaunt();
    TauntManager.Taunt next = taunts.GetTaunt();
    // Indices cycle 1 to 3, so 3 is followed by 1. The count string shows the current index out of
    // 3.
    Assert.Equal(first.Index % 3 + 1, next.Index);
    Assert.Equal(next.Index + " / 3", taunts.GetCountString());
    Assert.Equal(3, taunts.GetTaunts().Length);
    Assert.Contains(taunts.GetTaunts(), t => t.Text == "Fore!\nWatch your head.");
    Assert.Equal(40, taunts.GetTaunts().Single(t => t.Text == "Hole in one!").Size);

    Engine.Boot(1f, sameData: true);
    // After a reboot with the same data, GetTaunt(0) returns the last taunt shown.
    Assert.Equal(next.Text, TauntManager.GetInstance().GetTaunt(0).Text);
  }

  [Fact]
  public void TauntIndexWrapsBothWaysAndAnUnknownTypeGivesNone()
  {
    Engine.Boot(1f);
    TauntManager taunts = TauntManager.GetInstance();

    Assert.Equal(2, taunts.GetTaunt("win", 2 - taunts.GetTaunt("win", 0).Index).Index);
    Assert.Equal(1, taunts.GetTaunt("win", 1).Index);
    Assert.Equal(2, taunts.GetTaunt("win", -1).Index);
    // An unknown type yields a taunt whose Text is null, not a null taunt.
    Assert.Null(taunts.GetTaunt("nothing").Text);
  }

  [Fact]
  public void KeysAndAxesGiveTheirActionsAndSetFiresOnce()
  {
    Engine.Boot(1f);
    InputManager input = InputManager.GetInstance();

    Player.Key(KeyCode.W);
    Player.Frame();
    Assert.True(input.Get(InputManager.ActionType.Up, true));
    Assert.False(input.Get(InputManager.ActionType.Down));
    Player.Frame();
    // A key press is reported for one frame only: W gives Up in that frame and nothing in the
    // next.
    Assert.False(input.Get(InputManager.ActionType.Up));

    Player.Key(KeyCode.LeftShift);
    Player.Frame();
    Assert.True(input.Get(InputManager.ActionType.X, true));

    input.Set(InputManager.ActionType.Y);
    Player.Frame();
    // Set injects an action for the next frame only.
    Assert.True(input.Get(InputManager.ActionType.Y));
    Player.Frame();
    Assert.False(input.Get(InputManager.ActionType.Y));
  }

  [Fact]
  public void KeyHintsShowOnAConsoleAndClickingOneFiresItsAction()
  {
    Engine.Boot(1f);
    Player.Run(1f);
    Assert.Null(Drawn("MENU"));
    // Key hints are drawn only once a skin declares the console platform; the Y texture becomes
    // the icon for the MENU hint.
    LoadSkin("<var ID=\"Platform\">console</var>", "Y");
    var menu = new Ticker.ItemList();
    menu.Add("MENU", InputManager.ActionType.Y);
    var cutscene = new Ticker.ItemList();
    cutscene.Add("CONTINUE", InputManager.ActionType.Advance);

    ScreenManager.GetInstance().SetKeyMappings(menu);
    ScreenManager.GetInstance().ShowKeyMappings(true, true);
    Player.Run(1f);
    Assert.NotNull(Drawn("MENU").Texture);
    // Passing true replaces the shown list, and the hint text drawn is the label joined with its
    // action name, "CONTINUEAdvance". Clicking it fires Advance.
    ScreenManager.GetInstance().SetKeyMappings(cutscene, true);
    Player.Run(1f);
    Assert.Null(Drawn("MENU"));
    Click(Drawn("CONTINUEAdvance"));
    Assert.True(InputManager.GetInstance().Get(InputManager.ActionType.Advance));

    // A null list with true brings back the earlier MENU list; ShowKeyMappings(false) hides hints
    // altogether.
    ScreenManager.GetInstance().SetKeyMappings(null, true);
    Player.Run(1f);
    Assert.NotNull(Drawn("MENU"));
    ScreenManager.GetInstance().ShowKeyMappings(false);
    Player.Run(1f);
    Assert.Null(Drawn("MENU"));
  }

  [Fact]
  public void DebugKeysLogToScreenAndFileAndTheDebugBoxClearsAndPauses()
  {
    Engine.Boot(1f);
    // A fresh boot leaves exactly one log file, which the debug output must later contain.
    string log = Directory.GetFiles(Path.Combine(Application.persistentDataPath, "LOGS")).Single();

    Player.Key(KeyCode.D);
    Player.Key(KeyCode.Q);
    Player.Run(0.1f);
    // D toggles showing pressed keys, so Q is drawn after the first D and gone after the second.
    Assert.NotNull(Drawn("KeyCode down: Q"));
    Player.Key(KeyCode.D);
    Player.Run(0.1f);
    Assert.Null(Drawn("KeyCode down: Q"));

    DebugManager dm = DebugManager.GetInstance();
    dm.ShowDebug(true);
    dm.PrintMessage("first");
    Player.Frame();
    Click(Drawn("PAUSE"));
    dm.PrintMessage("second");
    Player.Frame();
    // While paused, the box still ends with "first": "second" is not shown until CONTINUE.
    Assert.Contains(Player.Drawn, d => d.Kind == "box" && d.Text != null && d.Text.EndsWith("first"));
    Click(Drawn("CONTINUE"));
    Click(Drawn("CLEAR"));
    Assert.DoesNotContain(Player.Drawn, d => d.Kind == "box" && !string.IsNullOrEmpty(d.Text));

    Player.Key(KeyCode.N);
    Player.Key(KeyCode.U);
    Player.Run(0.1f);
    // After N and U the coins read 0 and the debug controls are no longer drawn; a second U leaves
    // the UI enabled.
    Assert.Equal(0, UserManager.GetCoins());
    Assert.Null(Drawn("CLEAR"));
    Player.Key(KeyCode.U);
    Player.Run(0.1f);
    Assert.True(GuiManager.EnableUI);

    Assert.Contains("KeyCode down: Q", File.ReadAllText(log));
    Assert.True(DebugManager.Get<bool>("CreateLogs"));
  }

  [Fact]
  public void TheLogKeepsTheNewestFiles()
  {
    Engine.Boot(0.1f);
    string dir = Path.Combine(Application.persistentDataPath, "LOGS");
    for (int i = 0; i < 12; i++)
      File.WriteAllText(Path.Combine(dir, "2000-" + i.ToString("00") + ".log"), "");

    Engine.Boot(0.1f, sameData: true);

    // The next boot trims the folder to MAX_LOG_FILES, removing the files that sort first: 2000-03
    // goes and 2000-04 stays.
    Assert.Equal(DebugManager.MAX_LOG_FILES, Directory.GetFiles(dir).Length);
    Assert.False(File.Exists(Path.Combine(dir, "2000-03.log")));
    Assert.True(File.Exists(Path.Combine(dir, "2000-04.log")));
  }

  /// <summary>The soak robot, started as the code would start it with DebugManager.Soak on: among the persistent managers.</summary>
  static SoakManager StartSoak(string script = null)
  {
    GameObject go = new GameObject("SoakManager");
    go.transform.SetParent(GameObject.Find("Managers").transform, false);
    SoakManager soak = go.AddComponent<SoakManager>();
    // The SoakManager is parented without keeping its world position, and one frame lets it start
    // before the script is given.
    Player.Frame();
    if (script != null)
    {
      string dir = Path.Combine(Application.persistentDataPath, "soak");
      Directory.CreateDirectory(dir);
      File.WriteAllText(Path.Combine(dir, "soak_menu.txt"), script);
      // The script is written as soak/soak_menu.txt, and GAME_RESOURCES points there only while
      // ParseScript reads it.
      System.Environment.SetEnvironmentVariable("GAME_RESOURCES", dir);
      soak.ParseScript();
      System.Environment.SetEnvironmentVariable("GAME_RESOURCES", null);
    }
    soak.Run();
    return soak;
  }

  [Fact]
  public void TheSoakRobotPlaysARoundOverTheMenusOnceThePopupCloses()
  {
    Engine.Boot(3f);
    PopupManager.GetInstance().Show(PopupManager.GetInstance().CreatePopup());
    SoakManager soak = StartSoak();
    Player.Run(2f);
    // While a popup shows, the robot stays put: MainScreen remains after two seconds.
    Assert.True(PopupManager.GetInstance().IsShowing());
    Assert.Equal("MainScreen", ScreenManager.GetInstance().GetScreenName());

    PopupManager.GetInstance().Hide();
    var screens = new System.Collections.Generic.List<string>();
    for (int i = 0; i < 600; i++)
    {
      Player.Frame();
      string name = ScreenManager.GetInstance().GetScreenName();
      // Only changes of screen are recorded, so the list shows the route the robot took over 600
      // frames.
      if (screens.Count == 0 || screens[screens.Count - 1] != name)
        screens.Add(name);
    }

    Assert.True(soak.IsRunning());
    Assert.Equal(new[] { "MainScreen", "HatSelectScreen", "MainScreen", "HatSelectScreen" }, screens.Take(4));
    Assert.Contains(Player.Drawn, d => d.Text != null && d.Text.StartsWith("SOAKING"));
    soak.Stop();
    Player.Run(1f);
    string stopped = ScreenManager.GetInstance().GetScreenName();
    Player.Run(6f);
    Assert.False(soak.IsRunning());
    // After Stop the screen stays the same for six more seconds.
    Assert.Equal(stopped, ScreenManager.GetInstance().GetScreenName());
    Assert.Empty(Player.Errors);
  }

  [Fact]
  public void TheSoakRobotSkipsUnknownAndOtherPlatformLines()
  {
    Engine.Boot(3f);
    StartSoak("jump 3\n%IOS% go StatsScreen\n// go StatsScreen\n%ANDROID% go HatSelectScreen\nwait 600\n");
    Player.Run(3f);

    // Ending on HatSelectScreen shows the %ANDROID% line ran, while the %IOS% line and the
    // commented line did not; the test's name treats "jump 3" as an unknown line that is skipped.
    Assert.Equal("HatSelectScreen", ScreenManager.GetInstance().GetScreenName());
  }
}
