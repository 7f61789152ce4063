/*
 * Shows a fading credits panel whose text scrolls by itself, read from the "credits" text
 * resource. Start builds the styles and layout rectangles from the screen unit. It then parses
 * each line, enlarges lines that start with "=" or "-", and measures and caches each line's height
 * so the total scroll height is known before drawing. Update handles a pending quick show, hides
 * the overlay while a popup is up and shows it again afterwards, and moves the scroll offset back
 * and forth between top and bottom. OnGUI fades alpha each call and draws the dimmer, panel,
 * title, done button and the cached lines inside a scroll view.
 */
using UnityEngine;
using System.Collections.Generic;


public class CreditsOverlay : BaseOverlay
{
    /// <summary>
    /// One parsed credits line: the display text, the resized font size and the wrapped height
    /// measured in Start, so OnGUI can stack lines without measuring them again.
    /// </summary>
    public class CreditLine
    {
        public string Text;
        public int    Size;
        public int    Height;


        public CreditLine(string _text)
        {
            this.Text = _text;
        }
    }


    /// <summary>
    /// Base point size before TextManager.ResizeText; heading lines add 15 and subheading lines add
    /// 10.
    /// </summary>
    private const int DEFAULT_SIZE = 20;

    private List<CreditLine>    m_arrLines;

    public Font TitleFont      = null;
    public Font DescriptionFont= null;
    public Font ButtonLabelFont       = null;

    /// <summary>
    /// Fade level from 0 to 1; OnGUI moves it by m_fAnimationSpeed on every call, toward 1 while
    /// visible and toward 0 while hidden.
    /// </summary>
    private float               m_fAlpha          = 0.0f;
    private float               m_fAnimationSpeed = 0.02f;

    /// <summary>
    /// Set when the overlay hid itself because a popup appeared, so Update knows to show it again
    /// once the popup is gone.
    /// </summary>
    private bool                m_bPopupShow      = false;

    private Vector2             m_vecScroll       = Vector2.zero;
    /// <summary>
    /// Scroll step per Update in pixels; its sign flips at either end, so the text runs down and
    /// then back up.
    /// </summary>
    private float               m_fInc            = 0.5f;
    /// <summary>
    /// Sum of all cached line heights; it is both the scroll view's content height and the limit
    /// for the scroll bounce.
    /// </summary>
    private int                 m_nTotalHeight    = 0;

    private Rect                m_recDimmer;
    private Rect                m_recTitle;
    private Rect                m_recBackground;
    private Rect                m_recDoneButton;
    private Rect                m_recText;

    private Texture2D           m_texDimmer;
    private Texture2D           m_texBackground;
    private Texture2D           m_texDoneButton;
    private Texture2D           m_texDoneButtonPressed;

    private GUIStyle            m_style;
    private GUIStyle            m_titleStyle;


    public void Awake()
    {
        DebugManager.Print("CreditsOverlay::Awake()");
    }


    public void Start()
    {
        DebugManager.Print("CreditsOverlay::Start()");

        SetVisible(false);

        m_titleStyle = new GUIStyle();
        m_titleStyle.font = TitleFont;
        m_titleStyle.alignment = TextAnchor.MiddleCenter;
        m_titleStyle.fontSize = TextManager.ResizeText(50);
        m_titleStyle.normal.textColor = Color.white;

        // Copies the title style so credit lines share its font, centering and white colour;
        // fontSize is overwritten for every line.
        m_style = new GUIStyle(m_titleStyle);

        // fBasis is the panel width in pixels; the panel is centered horizontally and spans the
        // full screen height.
        float fBasis = ScreenManager.ScreenUnit * ScreenManager.MaxScreenUnits;
        m_recBackground = new Rect((Screen.width - fBasis) * 0.5f, 0, 
                                    fBasis, Screen.height);
        m_recDimmer = new Rect(0, 0, Screen.width, Screen.height);

        // The done button is 22% of the panel width, starts 10.5% of the width left of center, and
        // its top sits 15% of the height above the panel bottom.
        m_recDoneButton = new Rect(m_recBackground.center.x - (m_recBackground.width * 0.105f), 
                                   m_recBackground.yMax - (m_recBackground.height * 0.15f), 
                                   m_recBackground.width * 0.22f,
                                   m_recBackground.height * 0.14f);

        m_recTitle = new Rect((Screen.width - fBasis) * 0.5f, 0, 
                                fBasis, 1 * ScreenManager.ScreenUnit);

        // Leaves a 10% margin on each side of the text column, e.g. a 1000 px panel gives an 800
        // px column that starts 100 px in.
        float fGap = m_recBackground.width * 0.1f;

        m_recText = new Rect(m_recBackground.xMin + fGap, 
                             1.4f * ScreenManager.ScreenUnit, 
                             m_recBackground.width - fGap * 2, 
                             2.5f * ScreenManager.ScreenUnit);

        m_texDimmer = Resources.Load<Texture2D>("rect");
        m_texBackground = Resources.Load<Texture2D>("ui/list_background_console");
        m_texDoneButton = Resources.Load<Texture2D>("ui/popup_OK");
        m_texDoneButtonPressed = Resources.Load<Texture2D>("ui/popup_OK_pressed");

        m_arrLines = new List<CreditLine>();

        string[] arrLines = Resources.Load<TextAsset>("credits").text.Split('\n');
        foreach(string line in arrLines)
        {
            string text = line;
            int size = DEFAULT_SIZE;
            // A line starting with "=" becomes a heading: every '=' turns into a space and the
            // result is trimmed, e.g. "== Team ==" becomes "Team" at size 35.
            if (line.StartsWith("="))
            {
                text = text.Replace('=', ' ').Trim();
                size += 15;
            }

            // A line starting with "-" becomes a subheading: every '-' in it, inner hyphens
            // included, turns into a space, and the trimmed text is wrapped as "- Art -" at size
            // 30.
            if (line.StartsWith("-"))
            {
                text = text.Replace('-', ' ').Trim();
                text = "- " + text + " -";
                size += 10;
            }
            CreditLine creditLine = new CreditLine(text);
            m_arrLines.Add(creditLine);

            // Height is measured with the same style, font size and width that OnGUI uses, so the
            // cached heights match the drawn rows and their sum gives the true scroll range.
            creditLine.Size = TextManager.ResizeText(size);
            m_style.fontSize = creditLine.Size;
            creditLine.Height = (int)m_style.CalcHeight(new GUIContent(text), m_recText.width);
            m_nTotalHeight += creditLine.Height;
        }

        base.Start();
    }


    public void Update()
    {
        // Does nothing while hidden, unless a quick show is pending or the overlay is only hidden
        // because of a popup.
        if (!m_bVisible && !m_bVisibleQuick && !m_bPopupShow) return;

        // A pending quick show is consumed once, and AnimateIn resets the scroll to the top.
        if (m_bVisibleQuick)
        {
            m_bVisibleQuick = false;
            AnimateIn();
        }


        // A popup appearing hides the overlay and sets the flag; when the popup closes, the flag
        // is cleared and the overlay is shown again.
        if (m_bVisible && !m_bPopupShow && (PopupManager.GetInstance().IsShowing()))
        {
            m_bPopupShow = true;
            SetVisible(false);
        }
        else if (m_bPopupShow && !(PopupManager.GetInstance().IsShowing()))
        {
            m_bPopupShow = false;
            SetVisible(true);
        }

        // When the offset reaches total height minus view height or drops below 0, the direction
        // flips and the new step is applied at once. Example: total 1000, view 400; at 600 the
        // step becomes -0.5 and the offset goes back to 599.5.
        m_vecScroll.y += m_fInc;
        if (m_vecScroll.y >= (m_nTotalHeight-m_recText.height) || m_vecScroll.y < 0)
        {
            m_fInc = -m_fInc;
            m_vecScroll.y += m_fInc;
        }
    }

    
    public void OnGUI()
    {
        // Unity calls OnGUI once per GUI event, often several times a frame, so the fade speed
        // counts per call rather than per frame.
        m_fAlpha += (m_bVisible) ? (m_fAnimationSpeed) : (-m_fAnimationSpeed);
        // Fully faded out: nothing is drawn.
        if (m_fAlpha < 0)
        {
            m_fAlpha = 0;
            return;
        }
        m_fAlpha = Mathf.Clamp01(m_fAlpha);


        // The dimmer is black at half the current alpha; everything drawn later uses a white tint
        // at full alpha.
        GUI.color = new Color(0, 0, 0, m_fAlpha * 0.5f);
        GUI.DrawTexture(m_recDimmer, m_texDimmer, ScaleMode.StretchToFill);
        GUI.color = new Color(1, 1, 1, m_fAlpha);
        GUI.DrawTexture(m_recBackground, m_texBackground, ScaleMode.StretchToFill);
        GuiManager.ShadowLabel(m_recTitle, new GUIContent("Credits"), m_titleStyle, GuiManager.ShadowType.Small);
        // The pressed texture is shown while the mouse is over the button; Input.mousePosition has
        // y pointing up, so it is flipped into GUI coordinates first.
        GUI.DrawTexture(m_recDoneButton, m_recDoneButton.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)) ? m_texDoneButtonPressed : m_texDoneButton, ScaleMode.StretchToFill);
        // An invisible button over the drawn texture; the line style has no background image, so
        // only the texture shows.
        if (GUI.Button(m_recDoneButton, string.Empty, m_style))
        {
            ActionDone();
        }

        // Rows are stacked from the top using the cached heights, inside a content rect as tall as
        // their total.
        int nYPosition = 0;
        GUI.BeginScrollView(m_recText, m_vecScroll, new Rect(0, 0, m_recText.width * 0.9f, m_nTotalHeight));
        foreach(CreditLine creditLine in m_arrLines)
        {
            GUIContent content = new GUIContent(creditLine.Text);
            int nHeight = creditLine.Height;
            Rect recRect = new Rect(0, nYPosition, m_recText.width, nHeight);
            nYPosition += nHeight;

            m_style.fontSize = creditLine.Size;
            GuiManager.ShadowLabel(recRect, content, m_style, GuiManager.ShadowType.Tiny);
        }
        GUI.EndScrollView();

    }


    /// <summary>
    /// Leaves the credits by sending the "back" navigation event.
    /// </summary>
    private void ActionDone()
    {
        NavManager.GetInstance().SendEvent("back");
    }


    /// <summary>
    /// Every show starts the scroll from the top.
    /// </summary>
    override public void AnimateIn()
    {
        m_vecScroll.y = 0;
        base.AnimateIn();
    }
}
