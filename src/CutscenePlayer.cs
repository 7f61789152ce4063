/*
 * Plays a text cutscene from a Resources text asset, drawn with IMGUI over a dimmed screen.
 * LoadCutscene wraps the parsed "[speaker]text" lines between a Start entry and a Stop entry, and
 * Play begins at index 1, the first real line. Advance, triggered by input or the on-screen next
 * button, steps through the list. A change of speaker kind also slides both portraits out and in
 * through m_fPositionReference, while every step slides the text out and back in with the new
 * line. Reaching the Stop entry or pressing skip calls Stop, which restores key mappings, sends
 * "unpause" and removes the component.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class CutscenePlayer : MonoBehaviour
{
  /// <summary>
  /// Set by Play and cleared by Stop or OnDestroy only when it still points at this instance.
  /// IsPlaying reads it.
  /// </summary>
  private static CutscenePlayer m_Instance = null;

  public Font CutsceneFont;

  public string CutsceneName;

  public enum CutsceneState { Start, Stop, Billy, Suzie, Item };

  private List<ScriptLine> m_arrScript = new List<ScriptLine>();
  /// <summary>
  /// The layout rects are static, so every instance's Start rebuilds them for all instances.
  /// </summary>
  private static Rect m_billyRect;
  private static Rect m_suzieRect;
  private static Rect m_textRect;
  private static Rect m_itemRect;
  private static Rect m_sketchRect;
  private static Rect m_nextRect;
  private static Rect m_skipRect;
  /// <summary>
  /// Index into m_arrScript: entry 0 is Start and the last entry is Stop.
  /// </summary>
  private int m_nStateIndex;
  /// <summary>
  /// Measured in 60ths of a second, so 20 is about a third of a second.
  /// </summary>
  private float m_fDuration = 20.0f;
  private float m_fTextDuration = 20.0f;
  private static Texture2D m_texBilly;
  private static Texture2D m_texSuzie;
  private static Texture2D m_texDimmer;
  private static Texture2D m_texNextButton;
  private static Texture2D m_texSkipButton;

  /// <summary>
  /// Slide distance, set to two screen units in Start.
  /// </summary>
  private float m_fPositionDelta;
  /// <summary>
  /// Horizontal offset added to both portrait rects, so both portraits always move together.
  /// </summary>
  private float m_fPositionReference;
  private float m_fStartingPosition;
  /// <summary>
  /// True when the incoming line is Billy or Item.
  /// </summary>
  private bool m_bLeftToRight = true;

  private static GUIStyle m_cutsceneStyle;

  private float m_fButtonAlpha;
  private float m_fButtonAlphaSpeed = 0.02f;

  private float m_fTime;

  private bool m_bFinished;

  private bool m_bTransitionIn;
  private bool m_bTransitionOut;
  private bool m_bPlaying;

  /// <summary>
  /// Text offset from -1 to 1: 0 is centred and opaque, and ±1 is shifted by a full
  /// m_fPositionDelta and transparent, because alpha is 1 − |offset|.
  /// </summary>
  private float m_fTextPositionReference;
  private bool m_bTextTransitionIn;
  private bool m_bTextTransitionOut;
  private string m_strText = string.Empty;

  private float m_fTextTime;
  private Texture m_texSketch;

  public void Awake()
  {
  }

  public void OnDestroy()
  {
    if (m_Instance == this)
    {
      m_Instance = null;
    }
  }

  // Use this for initialization
  public void Start()
  {
    m_fPositionDelta = ScreenManager.ScreenUnit * 2;

    m_cutsceneStyle = new GUIStyle();
    m_cutsceneStyle.imagePosition = ImagePosition.ImageLeft;
    m_cutsceneStyle.normal.textColor = Color.white;
    m_cutsceneStyle.font = CutsceneFont;
    m_cutsceneStyle.fontSize = TextManager.ResizeText(ScreenManager.Landscape ? 40 : 30);
    m_cutsceneStyle.alignment = TextAnchor.MiddleCenter;
    m_cutsceneStyle.wordWrap = true;

    m_texBilly = Resources.Load<Texture2D>("ui/cutscene_billy_wonder");
    m_texSuzie = Resources.Load<Texture2D>("ui/cutscene_suzy_shy");
    m_texDimmer = Resources.Load<Texture2D>("ui/dimmer");
    m_texNextButton = Resources.Load<Texture2D>("ui/next_button");
    m_texSkipButton = Resources.Load<Texture2D>("ui/skip_button");

    // Billy starts a portrait width past the left edge and Suzie just past the right. A positive
    // offset brings Billy in while pushing Suzie further out.
    float unit = 2.0f * ScreenManager.ScreenUnit;

    m_billyRect = new Rect(-unit * 1.3f, unit, unit * 1.3f, unit * 1.3f);
    m_suzieRect = new Rect(Screen.width, unit, unit * 1.3f, unit * 1.3f);
    m_textRect = new Rect(Screen.width / 2 - unit * 2, m_billyRect.y - unit / 3, unit * 4, unit / 3);
    m_itemRect = new Rect(m_textRect.center.x - 0.8f * unit, m_textRect.y, 1.6f * unit, 0.8f * unit);
    m_sketchRect = new Rect(Screen.width - unit * 1.5f, unit, unit * 1.2f, unit * 1.2f);
    m_nextRect = new Rect(Screen.width / 2 - unit / 4, Screen.height - unit * 0.8f, unit / 2, unit / 2);
    m_skipRect = new Rect(Screen.width - unit / 3, unit / 16.0f, unit / 4, unit / 4);
  }

  // Update is called once per frame
  public void Update()
  {
    // Input is ignored during any portrait or text slide, so a press mid-slide cannot skip a step.
    if (m_bPlaying && !m_bTransitionIn && !m_bTransitionOut && !m_bTextTransitionIn && !m_bTextTransitionOut)
    {
      if (InputManager.GetInstance().Get(InputManager.ActionType.Advance, true))
      {
        DebugManager.Print("CutscenePlayer::ADVANCE");

        Advance();
      }

      if (InputManager.GetInstance().Get(InputManager.ActionType.X, true))
      {
        Stop();
      }
    }

    if (m_bTransitionIn || m_bTransitionOut)
    {
      // At 60 fps this adds about 1 per frame.
      m_fTime += Time.smoothDeltaTime * 60.0f;

      m_fPositionReference = AnimationManager.Tween(m_fTime, m_fStartingPosition, (m_bLeftToRight ? 1 : -1) * m_fPositionDelta, m_fDuration, AnimationManager.AnimationType.EaseIO);

      if (m_fTime >= m_fDuration)
      {
        m_bTransitionIn = false;
        if (m_bTransitionOut)
        {
          // Uses the same pair of lines that Advance compared, then steps the index and starts the
          // in-slide from wherever the out-slide stopped.
          m_bTransitionIn = (m_arrScript[m_nStateIndex].state != m_arrScript[m_nStateIndex + 1].state);
          m_bLeftToRight = (m_arrScript[m_nStateIndex + 1].state == CutsceneState.Billy || m_arrScript[m_nStateIndex + 1].state == CutsceneState.Item);
          m_fTime = 0;
          m_fStartingPosition = m_fPositionReference;
          ++m_nStateIndex;
        }
        m_bTransitionOut = false;
      }
    }

    if(m_bTextTransitionIn)
    {
      m_fTextTime += Time.smoothDeltaTime * 60.0f;

      m_fTextPositionReference = AnimationManager.Tween(m_fTextTime, 1, -1, m_fTextDuration, AnimationManager.AnimationType.EaseIO);
      m_fTextPositionReference *= m_bLeftToRight ? 1 : -1;

      if(m_fTextTime >= m_fTextDuration)
      {
        m_bTextTransitionIn = false;
      }
    }

    // The text read below relies on the portrait block above running first. With equal durations
    // and the same increments, both timers finish on the same frame, so the index has already
    // moved on.
    if(m_bTextTransitionOut)
    {
      m_fTextTime += Time.smoothDeltaTime * 60.0f;

      m_fTextPositionReference = AnimationManager.Tween(m_fTextTime, 0, 1, m_fTextDuration, AnimationManager.AnimationType.EaseIO);
      m_fTextPositionReference *= m_bLeftToRight ? 1 : -1;

      if(m_fTextTime >= m_fTextDuration)
      {
        m_bTextTransitionIn = true;
        m_fTextTime = 0;
        m_bTextTransitionOut = false;
        m_strText = m_arrScript[m_nStateIndex].text;
        m_texSketch = m_arrScript[m_nStateIndex].sketchTexture;
      }
    }
  }

  public void OnGUI()
  {
    // Index 0 is never drawn. The Stop entry is drawn, which routes through the switch to Stop().
    if (m_nStateIndex > 0 && m_nStateIndex < m_arrScript.Count)
    {
      GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), m_texDimmer);

      CutsceneState state = m_arrScript[m_nStateIndex].state;

      // Pressing skip overrides the state for this call only, which is enough to reach Stop.
      if (GUI.Button(m_skipRect, m_texSkipButton, m_cutsceneStyle))
      {
        state = CutsceneState.Stop;
      }

      switch (state)
      {
        case CutsceneState.Start: break;
        case CutsceneState.Suzie:
        case CutsceneState.Billy:
          {
            GUI.DrawTexture(new Rect(m_suzieRect.x + m_fPositionReference, m_suzieRect.y, m_suzieRect.width, m_suzieRect.height), m_texSuzie);
            GUI.DrawTexture(new Rect(m_billyRect.x + m_fPositionReference, m_billyRect.y, m_billyRect.width, m_billyRect.height), m_texBilly);

            bool showNext = (SkinManager.Platform != SkinManager.PlatformType.Console && !m_bTransitionIn && !m_bTransitionOut);

            // Changes by 0.02 per OnGUI call and is clamped to 0–1.
            m_fButtonAlpha += (showNext ? 1 : -1) * m_fButtonAlphaSpeed;
            m_fButtonAlpha = Mathf.Clamp01(m_fButtonAlpha);
            GUI.color = new Color(1.0f, 1.0f, 1.0f, m_fButtonAlpha);
            GUI.DrawTexture(m_nextRect, m_texNextButton, ScaleMode.StretchToFill);
            // The button only responds when showNext is true. On consoles it never appears, so
            // input is the only way to advance.
            if (showNext && GUI.Button(m_nextRect, string.Empty, m_cutsceneStyle))
            {
              Advance();
            }

            // Example: an offset of 0.25 gives alpha 0.75.
            float a = 1 - Mathf.Abs(m_fTextPositionReference);
            Color c = (state == CutsceneState.Billy) ? ConstantManager.BILLY_COLOR : (state == CutsceneState.Suzie) ? ConstantManager.AMBER_COLOR : Color.white;
            GUI.color = new Color(c.r, c.g, c.b, a);
            GuiManager.ShadowLabel(new Rect(m_textRect.x - m_fTextPositionReference * m_fPositionDelta, m_textRect.y, m_textRect.width, m_textRect.height), new GUIContent(m_strText), m_cutsceneStyle, GuiManager.ShadowType.Small);

            GUI.color = Color.white;

          } break;
        // Shows the item image, the text 1.6 screen units lower and a continue button under the
        // text. An optional sketch is also shown, and all of them slide with the text offset.
        case CutsceneState.Item:
          {
            bool showNext = (SkinManager.Platform != SkinManager.PlatformType.Console && !m_bTransitionIn && !m_bTransitionOut);

            m_fButtonAlpha += (showNext ? 1 : -1) * m_fButtonAlphaSpeed;
            m_fButtonAlpha = Mathf.Clamp01(m_fButtonAlpha);
            GUI.color = new Color(1.0f, 1.0f, 1.0f, m_fButtonAlpha);

            float a = 1 - Mathf.Abs(m_fTextPositionReference);
            Color c = Color.white;
            GUI.color = new Color(c.r, c.g, c.b, a);

            GUI.DrawTexture(new Rect(m_itemRect.x - m_fTextPositionReference * m_fPositionDelta, m_itemRect.y, m_itemRect.width, m_itemRect.height), m_arrScript[m_nStateIndex].itemTexture);

            Rect textPosition = new Rect(m_textRect.x - m_fTextPositionReference * m_fPositionDelta, m_textRect.y + 1.6f * ScreenManager.ScreenUnit, m_textRect.width, m_textRect.height);
            GuiManager.ShadowLabel(textPosition, new GUIContent(m_strText), m_cutsceneStyle, GuiManager.ShadowType.Small);

            Rect continueButtonRect = new Rect(textPosition.center.x - m_nextRect.width * 0.5f, textPosition.yMax, m_nextRect.width, m_nextRect.height);

            GUI.DrawTexture(continueButtonRect, m_texNextButton, ScaleMode.StretchToFill);
            if (showNext && GUI.Button(continueButtonRect, string.Empty, m_cutsceneStyle))
            {
              Advance();
            }

            if (m_texSketch != null)
            {
              GuiManager.ShadowLabel(new Rect(m_sketchRect.x - m_fTextPositionReference * m_fPositionDelta, m_sketchRect.y, m_sketchRect.width, m_sketchRect.height), new GUIContent(m_texSketch), m_cutsceneStyle, GuiManager.ShadowType.Small);
            }

            GUI.color = Color.white;

          } break;
        case CutsceneState.Stop:
          {
            Stop();
          } break;
      }
    }
  }

  /// <summary>
  /// Compares the current line's speaker with the next one. If they differ, starts a portrait
  /// out-slide with the direction flipped and leaves the index step to Update. If they match, steps
  /// at once. For Billy, Billy, Suzie, the first Advance steps straight to the second Billy line.
  /// The text out-slide always starts.
  /// </summary>
  private void Advance()
  {
    m_bTransitionOut = (m_arrScript[m_nStateIndex].state != m_arrScript[m_nStateIndex + 1].state);
    m_bLeftToRight = m_bTransitionOut ? (!m_bLeftToRight) : m_bLeftToRight;
    if (!m_bTransitionOut)
    {
      ++m_nStateIndex;
    }

    m_fTime = 0;
    m_fStartingPosition = m_fPositionReference;
    m_bTextTransitionOut = true;
    m_fTextTime = 0;
  }

  /// <summary>
  /// The m_bFinished guard makes repeat calls do nothing, which matters because OnGUI can reach
  /// Stop several times before the component is gone. Destroy(this) removes only this component.
  /// </summary>
  private void Stop()
  {
    if (m_bFinished)
    {
      return;
    }

    if (m_Instance == this)
    {
      m_Instance = null;
    }

    m_bFinished = true;
    m_bPlaying = false;

    ScreenManager.GetInstance().SetKeyMappings(null, false);
    NavManager.GetInstance().SendEvent("unpause");

    Destroy(this);
  }

  public void Play(string cutsceneName)
  {
    if (m_bFinished)
    {
      return;
    }
    m_bPlaying = true;
    m_Instance = this;
    LoadCutscene(cutsceneName);
    // With an empty script, index 1 is the Stop entry, so the first OnGUI call stops the cutscene.
    m_nStateIndex = 1;
    m_bTransitionIn = true;
    m_bTextTransitionIn = true;
    m_fTextTime = 0.0f;
    m_bLeftToRight = (m_arrScript[m_nStateIndex].state == CutsceneState.Billy || m_arrScript[m_nStateIndex].state == CutsceneState.Item);
    m_fTextPositionReference = 1;
    m_strText = m_arrScript[m_nStateIndex].text;
    m_texSketch = m_arrScript[m_nStateIndex].sketchTexture;

    TextManager.GetInstance().ClearMessages();

    Ticker.ItemList keyMappings = new Ticker.ItemList();
    keyMappings.Add("CONTINUE", InputManager.ActionType.Advance);
    // Count includes the Start and Stop entries, so SKIP is only offered when there are at least
    // two lines.
    if (m_arrScript.Count > 3)
    {
      keyMappings.Add("SKIP", InputManager.ActionType.X);
    }

    ScreenManager.GetInstance().SetKeyMappings(keyMappings, true);

    ScreenManager.GetInstance().ShowKeyMappings(true, false);
  }

  public bool Finished()
  {
    return m_bFinished;
  }

  private ScriptLine ParseLine(string line)
  {
    ScriptLine newLine = new ScriptLine();

    MatchCollection matches = Regex.Matches(line, @"\[\w+\]");
    // The first [word] gives the type with its brackets removed, so "[Billy]Hello" gives "Billy".
    string type = matches[0].ToString().Substring(1, matches[0].ToString().Length - 2);

    matches = Regex.Matches(line, @"\](\w+|\W+|.+)$");
    // Takes everything after the first ']' that has text following it, so "[Billy]Hello" gives
    // "Hello".
    string content = matches[0].ToString().Substring(1);

    // A type matching none of these cases keeps the default Start state, so that line shows only
    // the dimmer.
    if (type.Equals("suzie", System.StringComparison.InvariantCultureIgnoreCase))
    {
      newLine.state = CutsceneState.Suzie;
    }

    if (type.Equals("billy", System.StringComparison.InvariantCultureIgnoreCase))
    {
      newLine.state = CutsceneState.Billy;
    }

    if (type.Equals("item", System.StringComparison.InvariantCultureIgnoreCase))
    {
      newLine.state = CutsceneState.Item;
      // For "key|You found a key|key_sketch", the image loads from cutscenes/key, the text becomes
      // "You found a key" and the sketch loads from messages/key_sketch.
      string[] itemData = content.Split('|');

      // First element is item image name.
      newLine.itemTexture = Resources.Load<Texture2D>("cutscenes/" + itemData[0]);

      // Second element, if given, replaces the text part of the line.
      if (itemData.Length > 1)
      {
        content = itemData[1];
      }

      // Third element, if given, overrides the defined sketch in player data.
      if (itemData.Length > 2)
      {
        newLine.sketchTexture = Resources.Load<Texture2D>("messages/" + itemData[2]);
      }
    }

    newLine.text = content;

    return newLine;
  }

  private void LoadCutscene(string path)
  {
    ScriptLine start_line, stop_line;
    start_line = new CutscenePlayer.ScriptLine();
    start_line.state = CutsceneState.Start;
    start_line.text = string.Empty;

    m_arrScript.Add(start_line);

    string fullText = Resources.Load<TextAsset>("cutscenes/" + path).text;

    // Turning '\r' into '\n' makes CRLF files produce empty lines, which the pattern below
    // discards.
    string[] lines = fullText.Replace('\r', '\n').Split('\n');

    foreach (string line in lines)
    {
      // Keeps only lines with a bracketed word followed by at least one more character.
      if (Regex.IsMatch(line, @"\[\w+\]."))
      {
        m_arrScript.Add(ParseLine(line));
      }
    }

    stop_line = new CutscenePlayer.ScriptLine();
    stop_line.state = CutsceneState.Stop;
    stop_line.text = string.Empty;

    m_arrScript.Add(stop_line);
  }

  public struct ScriptLine
  {
    public CutsceneState state;
    public string text;
    public Texture2D itemTexture;
    public Texture2D sketchTexture;
  }

  public static bool IsPlaying()
  {
    // Returns false when no cutscene has called Play or the last one has stopped.
    if(null != m_Instance)
    {
      return m_Instance.m_bPlaying;
    }
    return false;
  }
}
