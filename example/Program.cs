// The start: plays Unity's part and no more. Sets the screen size and the data folder (settings
// GAME_SCREEN and GAME_DATA_PATH, with the engine stand-in's defaults), loads the first scene
// "Intro", runs frames at wall-clock pace and reads commands from standard input, one a line:
//   wait S       run S seconds
//   tap X Y      a touch at a screen point (origin top left)
//   click X Y    a mouse click, for GUI buttons
//   press NAME   mouse down and up on the named object, as a finger on a sprite
//   key NAME     a KeyCode pressed and released
//   scene NAME   load that scene, as the editor opens one
//   screen       print the screen
//   quit
// With no more input it quits.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

static class Program
{
  static readonly Stopwatch s_clock = Stopwatch.StartNew();
  static double s_next;

  static void Main()
  {
    Console.WriteLine("[start] screen " + Screen.width + "x" + Screen.height + ", data in " + Application.persistentDataPath);
    Player.SceneTable = Scenes.Build;
    Player.LoadFirstScene("Intro");
    Frames(1);
    string line;
    while (!Player.QuitRequested && (line = Console.ReadLine()) != null)
    {
      string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
      if (words.Length == 0) continue;
      try
      {
        if (!Command(words)) break;
      }
      catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
      {
        Console.WriteLine("[start] can't read \"" + line + "\": " + e.Message);
      }
    }
    Console.WriteLine("[start] quit");
  }

  static bool Command(string[] w)
  {
    switch (w[0])
    {
      case "wait": Frames(Mathf.RoundToInt(Number(w[1]) / Player.Step)); break;
      case "tap": Player.Tap(Number(w[1]), Number(w[2])); break;
      case "click": Player.Click(Number(w[1]), Number(w[2])); break;
      case "press": if (!Player.Press(w[1])) Console.WriteLine("[start] nothing named " + w[1] + " to press"); break;
      case "key": Player.Key((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true)); break;
      case "scene": UnityEngine.SceneManagement.SceneManager.LoadScene(w[1]); Frames(1); break;
      case "screen": Console.Write(Describe()); break;
      case "quit": return false;
      default: Console.WriteLine("[start] unknown command " + w[0]); break;
    }
    while (Player.InputPending && !Player.QuitRequested) Frames(1);
    return true;
  }

  static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

  /// <summary>Runs frames, each at its time on the wall clock.</summary>
  static void Frames(int count)
  {
    for (int i = 0; i < count && !Player.QuitRequested; i++)
    {
      double wait = s_next - s_clock.Elapsed.TotalSeconds;
      if (wait > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait));
      s_next = Math.Max(s_next, s_clock.Elapsed.TotalSeconds - 0.25) + Player.Step;
      Player.Frame();
    }
  }

  /// <summary>The screen: scene, navigation state, what GUI drew, visible texts, sprites, pressable objects, the popup.</summary>
  static string Describe()
  {
    var s = new System.Text.StringBuilder();
    s.AppendLine("== screen: scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    NavManager nav = NavManager.GetInstance();
    if (nav != null && nav.GetCurrentState() != null) s.AppendLine("navigation: " + nav.GetCurrentState().GetQualifiedName());
    foreach (ScreenItem item in Player.Drawn) s.AppendLine("gui: " + item);
    foreach (TextMesh t in UnityEngine.Object.FindObjectsOfType<TextMesh>().Where(t => !string.IsNullOrEmpty(t.text)))
      s.AppendLine("text: " + t.name + " \"" + t.text.Replace("\n", "\\n") + "\"");
    foreach (UnityEngine.UI.Text t in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>().Where(t => !string.IsNullOrEmpty(t.text)))
      s.AppendLine("text: " + t.name + " \"" + t.text.Replace("\n", "\\n") + "\"");
    foreach (SpriteRenderer r in UnityEngine.Object.FindObjectsOfType<SpriteRenderer>().Where(r => r.enabled && r.sprite != null))
      s.AppendLine("sprite: " + r.name + " [" + r.sprite.name + "]" + At(r.transform));
    foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Where(Pressable).Select(b => b.gameObject).Distinct())
      s.AppendLine("pressable: " + go.name + At(go.transform));
    PopupManager popups = PopupManager.GetInstance();
    Popup popup = popups != null && popups.IsShowing() ? UnityEngine.Object.FindObjectsOfType<Popup>().FirstOrDefault() : null;
    if (popup != null) s.AppendLine("popup: \"" + popup.PopupTextTitle.text + "\" " + popup.PopupTextMessage.text);
    return s.ToString();
  }

  static bool Pressable(MonoBehaviour b)
  {
    if (b is UnityEngine.UI.Button) return true;
    const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    return b.GetComponent<Collider2D>() != null && new[] { "OnMouseDown", "OnMouseUp", "OnMouseUpAsButton" }.Any(m => b.GetType().GetMethod(m, all) != null);
  }

  static string At(Transform t)
  {
    if (Camera.main == null) return "";
    Vector3 p = Camera.main.WorldToScreenPoint(t.position);
    return string.Format(CultureInfo.InvariantCulture, " at {0:F0},{1:F0}", p.x, Screen.height - p.y);
  }
}
