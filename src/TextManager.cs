/*
 * Draws three kinds of transient text with immediate-mode GUI in OnGUI: floating counters that
 * rise and fade a little on each GUI call, a queue of at most three messages that fade and slide
 * into place as older ones leave, and one animated blip. The Add methods only queue state; OnGUI
 * draws and ages it, and the blip's rectangle and opacity come from an AnimationManager animation
 * whose completion callback hides it. Static helpers scale GUIText font sizes against an 800-pixel
 * reference.
 */
using Name = Util.Id;
using UnityEngine;
using System;
using System.Collections.Generic;

public class TextManager : MonoBehaviour
{
    private static TextManager instance;

    private Vector3 m_vecShadow = ConstantManager.SHADOW_OFFSET;
    private float m_fShadow = ConstantManager.SHADOW_SCALE;

    #region INNER_CLASSES

    private class TextCounter
    {
        public TextCounter(Vector3 _position, string _text, Color _color, float _speed)
        {
            m_vecPosition = _position;
            Text = _text;
            Color = _color;
            Speed = _speed;

            // The position's x and y become the GUI rectangle's corner, with a box sized from
            // ScreenUnit.
            Rect = new Rect(_position.x, _position.y, ScreenManager.ScreenUnit * 0.4f, ScreenManager.ScreenUnit * 0.3f);
        }

        private Vector3 m_vecPosition;
        public string Text;
        public Color Color;
        public float Speed;

        public Rect Rect = new Rect();
    }

    private class TextMessage
    {
        public TextMessage(string _text, Color _color, float _alpha)
        {
            Text = _text;
            Color = _color;
            Alpha = _alpha;
        }

        public string Text;
        /// <summary>
        /// Starts at 10, 6 or 1000, above full opacity, so the excess acts as a hold time: at 0.03
        /// per 60 fps frame, 10 spends 300 frames before dropping under 1.
        /// </summary>
        public float Alpha;
        public Color Color;

        public Texture2D Texture;

        public bool Pulsating;
    }

    #endregion

    #region PUBLIC_ATTRIBUTES

    public TextMesh TextTemplate;
    public Font MessageFont;
    public Font[] Fonts;

    #endregion

    #region PRIVATE_ATTRIBUTES

    /// <summary>
    /// Floating counters, drawn and aged in OnGUI and dropped once their alpha reaches 0.
    /// </summary>
    private List<TextCounter> m_arrTextCounters;
    private Dictionary<string, Font> m_arrFonts;

    private float m_fBlipDuration = 0;
    /// <summary>
    /// True from AddBlip until the blip animation's completion callback runs.
    /// </summary>
    private bool m_bBlipOn = false;

    private AnimationManager.AnimationData m_blipAnimation = null;
    private Rect m_blipRect = new Rect();
    private Vector3 m_vecBlipTarget = Vector3.zero;

    private GUIStyle m_blipStyle = new GUIStyle();
    private GUIContent m_blipContent = new GUIContent("Blip!");

    private List<TextMessage> m_arrTextMessages = new List<TextMessage>();
    private Rect m_messageRect;
    private GUIStyle m_style;
    /// <summary>
    /// Extra offset in message rows; set to 1 when a message leaves and eased to 0 in OnGUI so the
    /// remaining messages slide down into their new rows.
    /// </summary>
    private float m_fSlidingIndex = 0;
    /// <summary>
    /// Alpha lost per 60 fps frame; AddMessage sets 0.03 and ClearMessages raises it to 0.2.
    /// </summary>
    private float m_fMessageAlphaDec = 0;

    #endregion

    #region GETTERS

    public static TextManager GetInstance()
    {
        return instance;
    }

    #endregion

    #region MAIN_METHODS

    public void Awake()
    {
        DebugManager.Print("TextManager::Awake()", instance);

        if (instance == null)
            instance = this;
        else
        {
            // A duplicate destroys its GameObject before building lists, so only the first
            // instance handles calls.
            Destroy(gameObject);
            return;
        }

        m_arrTextCounters = new List<TextCounter>();

        m_arrFonts = new Dictionary<string, Font>();

        // Fonts are looked up by asset name; duplicate names make Dictionary.Add throw.
        foreach (Font font in Fonts)
            m_arrFonts.Add(font.name, font);
    }
    
    public Font GetFont(string name)
    {
        if (m_arrFonts.ContainsKey(name))
            return m_arrFonts[name];

        return null;
    }

    public void Add(Vector3 position, int number, float speed = 5.0f)
    {
        // Zero is skipped; positives get a "+ " prefix, so 5 reads "+ 5", while negatives keep
        // their own minus sign after a space, " -3".
        if (number != 0)
            Add(position, (number > 0 ? "+ " : " ") + number, speed);
    }

    public void Add(Vector3 position, int number, Color color, float speed = 5.0f)
    {
        if (number != 0)
            Add(position, (number > 0 ? "+ " : " ") + number, color, speed);
    }

    public void Add(Vector3 position, string text, float speed = 5.0f)
    {
        Add(position, text, Color.white, speed);
    }

    public void Add(Vector3 position, string text, Color color, float speed = 5.0f)
    {
        m_arrTextCounters.Add(new TextCounter(position, text, color, speed));
    }

    /// <summary>
    /// Scales each GUIText once: " [RES]" is appended to its name so later calls skip it. Example:
    /// size 20 in landscape on a 1600-wide screen becomes 40.
    /// </summary>
    public static void ResizeTexts()
    {
        DebugManager.Print("TextManager::ResizeTexts()");

        GUIText[] arrGUITexts = (GUIText[])FindObjectsOfType(typeof(GUIText));
        foreach (GUIText guiText in arrGUITexts)
        {
            if (!guiText.name.Contains("[RES]"))
            {
                if (ScreenManager.Landscape)
                    guiText.fontSize = (int)(guiText.fontSize * (float)Screen.width / 800f);
                else
                    guiText.fontSize = (int)(guiText.fontSize * (float)Screen.height / 800f);

                guiText.name += " [RES]";
            }
        }
    }

    /// <summary>
    /// Scales by height only, truncating: 40 on a 1200-high screen gives 60.
    /// </summary>
    public static int ResizeText(int size)
    {
        return (int)(size * (float)Screen.height / 800f); 
    }

    public static void SetTextColor(Color color)
    {
        DebugManager.Print("TextManager::SetTextColor()", color);

        GUIText[] arrGUITexts = (GUIText[])FindObjectsOfType(typeof(GUIText));
        foreach (GUIText guiText in arrGUITexts)
            guiText.color = color;
    }


    public void Start()
    {
        // Messages sit 73% down the screen with rows 3.5% of its height; screen size is read only
        // here.
        m_messageRect = new Rect( Screen.width * 0.0f, Screen.height * 0.73f, Screen.width, Screen.height * 0.035f);

        m_style = new GUIStyle();
        m_style.alignment = TextAnchor.MiddleCenter;
        m_style.normal.textColor = Color.white;
        m_style.fontSize = ResizeText(40);
        m_style.font = MessageFont;
    }

    public void OnGUI()
    {
        foreach (TextCounter tc in m_arrTextCounters)
        {
            Color color = tc.Color;
            m_style.normal.textColor = color;

            GUI.color = color;
            GuiManager.ShadowLabel( tc.Rect, new GUIContent( tc.Text), m_style, GuiManager.ShadowType.Tiny);
            // Each GUI call moves a counter up one pixel and removes 0.01 alpha, so an opaque
            // counter lasts 100 calls.
            tc.Rect = new Rect(tc.Rect.xMin, tc.Rect.yMin - 1, tc.Rect.width, tc.Rect.height);
            tc.Color.a -= 0.01f;
        }

        m_arrTextCounters.RemoveAll(t => t.Color.a <= 0);

        if( m_bBlipOn && m_blipAnimation != null )
        {
            m_blipRect = m_blipAnimation.Rectangle;
            GUI.color = new Color(1, 1, 1, m_blipAnimation.Opacity);
            GUI.depth = 5100;
            GuiManager.ShadowLabel(m_blipRect, m_blipContent, m_blipStyle, GuiManager.ShadowType.Tiny);
        }

        GUI.color = Color.white;


        List<TextMessage> arrRemove = null;

        // Eases at 0.02 per 60 fps frame, about 50 frames from 1 to 0; Clamp01 keeps a slow frame
        // from moving more than 0.02.
        if (m_fSlidingIndex > 0)
            m_fSlidingIndex -= 0.02f * Mathf.Clamp01(Time.smoothDeltaTime * 60.0f);

        int cnt = 0;

        foreach( TextMessage message in m_arrTextMessages)
        {
            // Normal messages stack upward from m_messageRect, one row per earlier message;
            // pulsating ones sit at a fixed spot below the screen middle, 2.5 rows tall, yet still
            // take a row for the messages after them.
            Rect rt = new Rect(0, message.Pulsating ? Screen.height/2 + m_messageRect.height * 2 : m_messageRect.yMin - m_messageRect.height * ( cnt + m_fSlidingIndex), m_messageRect.width, (message.Pulsating ? 2.5f : 1.0f) * m_messageRect.height);
            cnt ++;

            m_style.normal.textColor = new Color(message.Color.r, message.Color.g, message.Color.b, message.Alpha);

            message.Alpha -= m_fMessageAlphaDec * Mathf.Clamp01(Time.smoothDeltaTime * 60.0f);

            // Faded messages are removed after the loop, since the list is being enumerated.
            if( message.Alpha < 0 )
            {
                if (arrRemove == null)
                    arrRemove = new List<TextMessage>();

                arrRemove.Add(message);
            }

            if( message.Pulsating )
            {
                // Half the clamped alpha plus a 0 to 0.5 ping-pong, so while alpha is at least 1
                // the message flickers between 0.5 and 1.
                float alpha = Mathf.Clamp01(message.Alpha) / 2.0f + Mathf.PingPong(Time.time * 3, 0.5f);
                GUI.color = new Color(1, 1, 1, alpha);
                m_style.normal.textColor = new Color(message.Color.r, message.Color.g, message.Color.b, alpha);
            }

            GuiManager.ShadowLabel(rt, new GUIContent(message.Text, message.Texture), m_style, GuiManager.ShadowType.Small);
            GUI.color = Color.white;
        }

        if( arrRemove != null )
        {
            foreach (TextMessage message in arrRemove)
            {
                m_arrTextMessages.Remove(message);
                m_fSlidingIndex = 1.0f;
            }
        }
    }

    public void ClearMessages()
    {
        foreach (TextMessage message in m_arrTextMessages)
        {
            // Caps high alphas, such as a persistent message's 1000, at 10, so with the 0.2 step
            // everything is gone within about 50 frames.
            message.Alpha = Mathf.Clamp(message.Alpha, 0, 10);
        }

        m_fMessageAlphaDec = 0.2f;
    }

    public void AddMessage( string text, Color color, bool persistent = false )
    {
        // A persistent message at 1000 lasts about nine minutes at 60 fps unless ClearMessages or
        // the three-message limit removes it first.
        TextMessage message = new TextMessage(text, color, persistent ? 1000 : 10);

        // Resets the fade speed for every queued message, undoing a ClearMessages speed-up.
        m_fMessageAlphaDec = 0.03f;

        m_arrTextMessages.Add(message);

        // Keeps at most three; the oldest goes and the rest slide down.
        if( m_arrTextMessages.Count > 3 )
        {
            m_arrTextMessages.RemoveAt(0);
            m_fSlidingIndex = 1.0f;
        }
    }

    /// <summary>
    /// Text shaped "caption;texture" shows the caption beside that skin texture and pulses; text
    /// without ';' or with nothing after it goes to AddMessage unchanged.
    /// </summary>
    public void AddPulsatingMessage(string text, Color color)
    {
        TextMessage message = new TextMessage(text, color, 6);

        m_fMessageAlphaDec = 0.03f;

        string texture = null;
        if( text.Contains(";"))
        {
            string[] splitted = text.Split(';');
            message.Text = " " + splitted[0];
            texture = splitted[1];
        }

        if ( !string.IsNullOrEmpty(texture) )
        {
            message.Texture = SkinManager.GetTexture(texture);
            message.Pulsating = true;
            m_arrTextMessages.Add(message);

            if (m_arrTextMessages.Count > 3)
            {
                m_arrTextMessages.RemoveAt(0);
                m_fSlidingIndex = 1.0f;
            }
        }
        else
        {
            AddMessage(text, color);
        }
    }

    public void AddBlip(Rect rectangle, Rect target, Texture2D icon, float duration)
    {
        AddBlip(rectangle, target, icon, null, Color.white, null, duration);
    }

    public void AddBlip(Rect rectangle, Rect target, string text, Color color, Font font, float duration)
    {
        AddBlip(rectangle, target, null, text, color, font, duration);
    }

    public void AddBlip(Rect rectangle, Rect target, Texture2D icon, string text, Color color, Font font, float duration)
    {
        // Only one blip shows at a time; the previous animation is stopped before a new one
        // replaces it.
        AnimationManager.GetInstance().StopAnimation(m_blipAnimation, false);

        m_bBlipOn = true;

        // Text only when there is no icon, the icon alone when text is null or empty, otherwise
        // both.
        if (icon == null)
            m_blipContent = new GUIContent(text);
        else if (string.IsNullOrEmpty(text))
            m_blipContent = new GUIContent( icon ); 
        else
            m_blipContent = new GUIContent(text, icon);

        m_blipStyle.normal.background = m_blipStyle.active.background = null;
        m_blipStyle.normal.textColor = color;
        m_blipStyle.font = font;
        m_blipStyle.fontSize = ResizeText(40);
        m_blipStyle.alignment = TextAnchor.MiddleCenter;

        // Animates from rectangle to target's position and size over duration; OnGUI reads
        // Rectangle and Opacity on each call.
        m_blipAnimation = AnimationManager.GetInstance().StartAnimation(
            rectangle,
            new Vector3(target.x, target.y, 0),
            new Vector3(target.width, target.height, 1),
            1.0f,
            0.0f,
            duration,
            AnimationManager.AnimationType.EaseO,
            delegate()
            {
                // The blip stays hidden after its animation ends until the next AddBlip.
                m_bBlipOn = false;
            });
    }

    #endregion
}
