/*
 * Draws the end-of-level panel over gameplay: a win or loss icon, a title, taunt text, optional
 * stickers, and a continue or retry button. Start builds the styles, loads the textures and
 * computes the static layout through ScreenResized. AnimateIn and AnimateOut start a rectangle
 * animation; while it runs, Update copies its rectangle and opacity each frame and derives every
 * child rectangle from it. OnGUI draws the panel only when the current navigation state's parent
 * id contains "InGame" and its own id does not contain "Intro", and its buttons send string events
 * to NavManager. LevelWasLoaded runs on every scene load and collapses the panel. Other code sets
 * the sticker flags and the taunt text through the public setters.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;


public class GameplayOverlay : BaseOverlay
{
    public Font DefaultFont      = null;
    public Font TauntFont        = null;

    private Rect      m_centerRect;
    private Rect      m_fullRect; 
    private Rect      m_backRect;
    private Rect      m_hintRect;
    private Rect      m_titleRect;
    private Rect      m_subtitleRect;
    private Rect      m_backgroundRect;

    /// <summary>
    /// Child rectangles taken from the animated panel; Update recomputes them only while an
    /// animation runs, so after it ends they keep their last values.
    /// </summary>
    private Rect      m_animatedBackgroundRect;
    private Rect      m_animatedCenterRect;
    private Rect      m_animatedCloseRect;
    private Rect      m_upgradeStickerRect;
    private Rect      m_levelStickerRect;
    private Rect      m_questStickerRect;
    private Rect      m_tauntRect;

    private GUIStyle  m_buttonStyle;
    private GUIStyle  m_centerButtonStyle;
    private GUIStyle  m_closeButtonStyle;
    private GUIStyle  m_titleStyle;
    private GUIStyle  m_subtitleStyle;
    private GUIStyle  m_tauntStyle;
    private GUIStyle  m_hintStyle;
    private GUIStyle  m_stickerStyle;

    private Texture2D m_continueTexture;
    private Texture2D m_tryagainTexture;
    private Texture2D m_continuePressedTexture;
    private Texture2D m_tryagainPressedTexture;
    private Texture2D m_titleBackground;
    private Texture2D m_texButton;
    private Texture2D m_tapToPlay = null;
    private Texture2D m_backTexture = null;
    private Texture2D m_endBackground = null;
    private Texture2D m_winIcon = null;
    private Texture2D m_loseIcon = null;
    private Texture2D m_upgradeSticker = null;
    private Texture2D m_levelSticker = null;
    private Texture2D m_questSticker = null;

    private bool      m_bShowUpgradeSticker = false;
    private bool      m_bShowLevelSticker = false;
    /// <summary>
    /// Press guard for the center button: after one navigation event it stays set until a GUI call
    /// in which neither the click nor the Advance input fires.
    /// </summary>
    private bool      m_bSomethingPressed = false;

    /// <summary>
    /// The running panel animation, or null when none runs; both completion callbacks set it back
    /// to null.
    /// </summary>
    private AnimationManager.AnimationData m_animationData = null;
    /// <summary>
    /// Panel opacity driven by the animation, separate from m_fAlpha, which fades the whole overlay
    /// in and out.
    /// </summary>
    private float     m_fBackgroundOpacity = 0.0f;
    private float     m_fAlpha = 0.0f;
    private string    m_strDescription = string.Empty;
    private string    m_strTaunt = string.Empty;

    public override void Start()
    {
        DebugManager.Print("GameplayOverlay::Start()");

        // Base button style with white text below the image and bottom alignment; the title,
        // subtitle, hint and sticker styles are copied from it in a chain, so each inherits font
        // and colour before overriding them.
        m_buttonStyle = new GUIStyle();
        m_buttonStyle.normal.textColor = m_buttonStyle.hover.textColor = Color.white;
        m_buttonStyle.imagePosition = ImagePosition.ImageAbove;
        m_buttonStyle.fontSize = TextManager.ResizeText(40);
        m_buttonStyle.alignment = TextAnchor.LowerCenter;
        m_buttonStyle.font = DefaultFont;
        m_centerButtonStyle = new GUIStyle();
        m_closeButtonStyle = new GUIStyle();
        // The close button is drawn only from its background textures: normal and hover share one
        // image, and active uses the pressed one.
        m_closeButtonStyle.normal.background = m_closeButtonStyle.hover.background = Resources.Load<Texture2D>("ui/close");
        m_closeButtonStyle.active.background = Resources.Load<Texture2D>("ui/close_pressed");

        m_titleStyle = new GUIStyle(m_buttonStyle);
        m_titleStyle.fontSize = TextManager.ResizeText(70);
        m_titleStyle.alignment = TextAnchor.MiddleCenter;

        m_subtitleStyle = new GUIStyle(m_titleStyle);
        m_subtitleStyle.fontSize = TextManager.ResizeText(30);

        m_hintStyle = new GUIStyle(m_subtitleStyle);
        m_hintStyle.alignment = TextAnchor.UpperCenter;
        m_hintStyle.normal.textColor = new Color(1, 1, 1, 0.6f);
        m_hintStyle.wordWrap = true;

        m_tauntStyle = new GUIStyle();
        m_tauntStyle.normal.textColor = m_buttonStyle.hover.textColor = Color.white;
        m_tauntStyle.alignment = TextAnchor.MiddleCenter;
        m_tauntStyle.font = TauntFont;

        m_stickerStyle = new GUIStyle(m_subtitleStyle);
        m_stickerStyle.fontSize = TextManager.ResizeText(30);
        m_stickerStyle.font = DefaultFont;
        m_stickerStyle.alignment = TextAnchor.MiddleCenter;
        m_stickerStyle.normal.textColor = new Color(1, 1, 1, 0.6f);
        m_stickerStyle.wordWrap = true;

        m_titleBackground = SkinManager.GetTexture("button");
        m_texButton = SkinManager.GetTexture("A");

        m_continueTexture = Resources.Load<Texture2D>("ui/continue_button");
        m_tryagainTexture = Resources.Load<Texture2D>("ui/retry_button");
        m_continuePressedTexture = Resources.Load<Texture2D>("ui/continue_button_pressed");
        m_tryagainPressedTexture = Resources.Load<Texture2D>("ui/retry_button_pressed");
        m_tapToPlay = Resources.Load<Texture2D>("ui/tap_to_play");
        m_backTexture = Resources.Load<Texture2D>("ui/back_button");
        m_endBackground = Resources.Load<Texture2D>("ui/popup_background");
        m_winIcon = Resources.Load<Texture2D>("ui/win_icon");
        m_loseIcon = Resources.Load<Texture2D>("ui/lose_icon");
        m_upgradeSticker = Resources.Load<Texture2D>("ui/upgrade_sticker");
        m_levelSticker = Resources.Load<Texture2D>("ui/level_sticker");
        m_questSticker = Resources.Load<Texture2D>("ui/quest_sticker");

        // Builds the initial layout here; later screen changes come through the ScreenResized
        // override.
        ScreenResized();

        base.Start();

        // Subscribes to scene loads so LevelWasLoaded resets the panel for every new scene.
        SceneManager.sceneLoaded += LevelWasLoaded;
    }


    public override void ScreenResized()
    {
        DebugManager.Print("GameplayOverlay::ScreenResized()");
        float fScreenUnit = ScreenManager.ScreenUnit;
        float fTitleGap = ScreenManager.ScreenUnit * 0.2f;

        // Center button area is 1.3 by 0.9 units, centered horizontally, with its top 2.1 units
        // above the screen bottom. Screen.width / 2 is integer division, so odd widths round down.
        m_centerRect = new Rect(Screen.width / 2 - fScreenUnit * 0.65f, Screen.height - fScreenUnit * 2.1f, fScreenUnit * 1.3f, fScreenUnit * 0.9f);
        // The hint row is centered between the bottom of the center area and the screen bottom,
        // then moved down by a fifth of a unit.
        m_hintRect = new Rect(Screen.width / 2 - fScreenUnit * 2.5f, m_centerRect.yMax + ((Screen.height - m_centerRect.yMax) / 2f) - fScreenUnit / 2 + fTitleGap, fScreenUnit * ScreenManager.MaxScreenUnits, fScreenUnit);
        // In landscape the panel is a square (MaxScreenUnits - 1) units wide and 0.1 unit from the
        // top. In portrait it has the same width but is one unit taller and starts 0.3 units down.
        // Example with 6 units of 100 px in landscape: 500 by 500 px at y = 10.
        m_backgroundRect = ScreenManager.Landscape ? new Rect(Screen.width / 2 - (ScreenManager.MaxScreenUnits - 1) * fScreenUnit / 2,
                                                              fScreenUnit * 0.1f, 
                                                              (ScreenManager.MaxScreenUnits - 1) * fScreenUnit, 
                                                              (ScreenManager.MaxScreenUnits - 1) * fScreenUnit) : 
                                                   new Rect(Screen.width / 2 - (ScreenManager.MaxScreenUnits - 1) * fScreenUnit / 2,
                                                            fScreenUnit * 0.3f, 
                                                            (ScreenManager.MaxScreenUnits - 1) * fScreenUnit, 
                                                            (ScreenManager.MaxScreenUnits) * fScreenUnit);
        // The back button is half a unit square, inset by fTitleGap / 4, which is 0.05 units from
        // the top-left corner.
        m_backRect = new Rect(fTitleGap / 4, fTitleGap / 4, ScreenManager.ScreenUnit / 2, ScreenManager.ScreenUnit / 2);
        m_fullRect = new Rect(0, 0, Screen.width, Screen.height);
        m_titleRect = new Rect(Screen.width / 2 - ScreenManager.MaxScreenUnits * fScreenUnit, 
                               fScreenUnit, 
                               ScreenManager.MaxScreenUnits * fScreenUnit,
                               fScreenUnit * 2);
        m_subtitleRect = new Rect(fScreenUnit * 0.5f, 
                                  fScreenUnit * 1f, 
                                  (ScreenManager.MaxScreenUnits - 1) * fScreenUnit,
                                  fScreenUnit * 0.5f );

        base.ScreenResized();
    }


    public void Update()
    {
        // Child rectangles are fractions of the current animated panel, so they grow and shrink
        // with it. Example: a 500 px wide panel gives a center button 170 px wide (0.34) whose
        // left edge is 85 px left of the center.
        if (m_animationData != null)
        {
            m_animatedBackgroundRect = m_animationData.Rectangle;
            m_animatedCenterRect = new Rect(m_animatedBackgroundRect.center.x - m_animatedBackgroundRect.width * 0.17f, 
                                            m_animatedBackgroundRect.yMax - m_animatedBackgroundRect.height * 0.3f,
                                            m_animatedBackgroundRect.width * 0.34f,
                                            m_animatedBackgroundRect.height * 0.22f);
            // The close button's height comes from the panel width (15%), not its height, so its
            // shape does not depend on panel height.
            m_animatedCloseRect = new Rect(m_animatedBackgroundRect.xMax - m_animatedBackgroundRect.width * 0.16f, 
                                           m_animatedBackgroundRect.y + m_animatedBackgroundRect.height * 0.05f,
                                           m_animatedBackgroundRect.width * 0.12f,
                                           m_animatedBackgroundRect.width * 0.15f);
            m_levelStickerRect = new Rect(m_animatedBackgroundRect.xMax - m_animatedBackgroundRect.width * 0.305f, 
                                          m_animatedBackgroundRect.y + m_animatedBackgroundRect.height * 0.26f,
                                          m_animatedBackgroundRect.width * 0.145f,
                                          m_animatedBackgroundRect.width * 0.145f);
            // The upgrade sticker sits directly below the level sticker and has the same size.
            m_upgradeStickerRect = new Rect(m_levelStickerRect.x, 
                                            m_levelStickerRect.yMax,
                                            m_levelStickerRect.width,
                                            m_levelStickerRect.height );
            m_questStickerRect = new Rect(m_animatedBackgroundRect.x + m_animatedBackgroundRect.width * 0.16f,
                                            m_animatedBackgroundRect.y + m_animatedBackgroundRect.height * 0.3f,
                                            m_animatedBackgroundRect.width * 0.145f,
                                            m_animatedBackgroundRect.width * 0.17f );
            m_tauntRect = new Rect(m_animatedBackgroundRect.center.x - m_animatedBackgroundRect.width * 0.325f,
                                   m_animatedBackgroundRect.center.y + m_animatedBackgroundRect.height * 0.02f,
                                   m_animatedBackgroundRect.width * 0.65f,
                                   m_animatedBackgroundRect.height * 0.17f);
            // The taunt font scales with the animated width relative to the full background. At
            // half width, 40 becomes 20 before ResizeText.
            m_tauntStyle.fontSize = TextManager.ResizeText((int)(40 * (m_animatedBackgroundRect.width / m_backgroundRect.width)));

            m_fBackgroundOpacity = m_animationData.Opacity;
        }
    }


    public override void AnimateIn()
    {
        // Clears pending text messages before the panel appears.
        TextManager.GetInstance().ClearMessages();

        // Intro states get no key mappings and no panel animation. Other states label the A action
        // "ADVANCE" when the state id contains "Won" and "RETRY" otherwise.
        if (!NavManager.GetInstance().GetCurrentState().Id.Contains("Intro"))
        {
            bool bWon = NavManager.GetInstance().GetCurrentState().Id.Contains("Won");
            ScreenManager manager = ScreenManager.GetInstance();
            Ticker.ItemList list = new Ticker.ItemList();
            list.Add(bWon ? "ADVANCE" : "RETRY", InputManager.ActionType.A);
            list.Add("WORK BENCH", InputManager.ActionType.Y);
            list.Add("BACK TO MAP", InputManager.ActionType.Back );
            manager.SetKeyMappings(list);

            // Grows from a 0.01 px rectangle at screen center to the background rectangle while
            // opacity goes from 0 to 1 with elastic easing. The callback nulls m_animationData so
            // Update stops overwriting the final layout.
            m_animationData = AnimationManager.GetInstance().StartAnimation(new Rect(Screen.width*0.5f, Screen.height*0.5f, 0.01f, 0.01f), 
                                                                            new Vector3(m_backgroundRect.x, m_backgroundRect.y, 0), 
                                                                            new Vector3(m_backgroundRect.width, m_backgroundRect.height, 1), 
                                                                            0, 1, 40, AnimationManager.AnimationType.ElasticEaseIO, 
                                                                            delegate() {
                m_animationData = null;
            });
        }

        base.AnimateIn();
    }


    /// <summary>
    /// Removes the key mappings and shrinks the panel from the background rectangle to a point at
    /// screen center while opacity goes from 1 to 0.
    /// </summary>
    public override void AnimateOut()
    {
        TextManager.GetInstance().ClearMessages();
        ScreenManager.GetInstance().SetKeyMappings(null);

        m_animationData = AnimationManager.GetInstance().StartAnimation(m_backgroundRect, 
                                                                        new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0), 
                                                                        new Vector3(0.01f, 0.01f, 0),
                                                                        1, 0, 10, AnimationManager.AnimationType.EaseIO, 
                                                                        delegate() {
            m_animationData = null;
        });

        base.AnimateOut();
    }


    /// <summary>
    /// Resets the press guard and snaps the overall fade to fully on or off according to
    /// visibility. It then collapses the panel, stickers and taunt area into a 0.1 px rectangle at
    /// screen center with zero opacity, so nothing from the previous level shows before the next
    /// AnimateIn.
    /// </summary>
    public void LevelWasLoaded(Scene level, LoadSceneMode mode)
    {
        m_bSomethingPressed = false;
        m_fAlpha = (m_bVisible) ? 1.0f : 0.0f;
        m_animatedBackgroundRect = new Rect(Screen.width * 0.5f, Screen.height * 0.5f, 0.1f, 0.1f);
        m_levelStickerRect = new Rect(m_animatedBackgroundRect.xMax - m_animatedBackgroundRect.width * 0.23f, 
                                      m_animatedBackgroundRect.y + m_animatedBackgroundRect.height * 0.37f,
                                      m_animatedBackgroundRect.width * 0.2f,
                                      m_animatedBackgroundRect.width * 0.2f);
        m_upgradeStickerRect = new Rect(m_levelStickerRect.x, 
                                        m_levelStickerRect.yMax,
                                        m_levelStickerRect.width,
                                        m_levelStickerRect.height);
        m_questStickerRect = new Rect(m_animatedBackgroundRect.x + m_animatedBackgroundRect.width * 0.03f,
                                        m_animatedBackgroundRect.y + m_animatedBackgroundRect.height * 0.37f,
                                        m_animatedBackgroundRect.width * 0.2f,
                                        m_animatedBackgroundRect.width * 0.4f);
        m_tauntRect = new Rect(m_animatedBackgroundRect.x + m_animatedBackgroundRect.width * 0.03f,
                                m_animatedBackgroundRect.y + m_animatedBackgroundRect.height * 0.52f,
                                m_animatedBackgroundRect.width * 0.94f,
                                m_animatedBackgroundRect.height * 0.35f);
        // With a 0.1 px panel the width ratio is tiny, so the taunt font starts near zero before
        // ResizeText.
        m_tauntStyle.fontSize = TextManager.ResizeText((int)(40 * (m_animatedBackgroundRect.width / m_backgroundRect.width)));
        m_fBackgroundOpacity = 0.0f;
    }


    private void OnGUI()
    {
        // Fades by 0.05 per GUI call; below 0.01 nothing is drawn.
        m_fAlpha += (m_bVisible) ? 0.05f : -0.05f;
        m_fAlpha = Mathf.Clamp01(m_fAlpha);
        if (m_fAlpha < 0.01f)
        {
            return;
        }

        GUI.color = new Color(1, 1, 1, m_fAlpha);

        NavState state = NavManager.GetInstance().GetCurrentState();
        // A state without a parent never shows the menu. The check runs on every GUI call, so the
        // key mapping bar follows the current state.
        bool bShowMenu = (state.Parent != null) && (state.Parent.Id.Contains("InGame") && !state.Id.Contains("Intro"));
        ScreenManager.GetInstance().ShowKeyMappings(bShowMenu);        

        if (!bShowMenu) return;

        bool bWon = state.Id.Contains("Won");

        // From here on the panel's animated opacity replaces the overall fade as the tint.
        GUI.color = new Color(1, 1, 1, m_fBackgroundOpacity);

        // Mobile only: a top-left back button that sends "back".
        if (SkinManager.Platform == SkinManager.PlatformType.Mobile)
        {
            GUI.DrawTexture(m_backRect, m_backTexture, ScaleMode.StretchToFill);
            if (GUI.Button(m_backRect, string.Empty, m_titleStyle))
            {
                NavManager.GetInstance().SendEvent("back");
            }
        }

        GUI.DrawTexture(m_animatedBackgroundRect, m_endBackground, ScaleMode.ScaleAndCrop);
        // The win or loss icon fills 40% of the panel width and 25% of its height, centered
        // horizontally, starting 27% down.
        Rect iconRect = new Rect(m_animatedBackgroundRect.center.x - m_animatedBackgroundRect.width * 0.2f, 
                                 m_animatedBackgroundRect.y + m_animatedBackgroundRect.height * 0.27f,
                                 m_animatedBackgroundRect.width * 0.4f,
                                 m_animatedBackgroundRect.height * 0.25f);

        GUI.DrawTexture(iconRect, bWon ? m_winIcon : m_loseIcon, ScaleMode.ScaleAndCrop);
        // On a win the quest sticker shows a "done/total" label built from the two local counters.
        if (bWon)
        {
            GUI.DrawTexture(m_questStickerRect, m_questSticker, ScaleMode.ScaleAndCrop);
            int nQuestsTotal = 0;
            int nQuestsDone = 0;
            GUI.Label(new Rect(m_questStickerRect.x,
                                m_questStickerRect.y + m_questStickerRect.height * 0.1f,
                                m_questStickerRect.width,
                                m_questStickerRect.height * 0.9f), string.Empty + nQuestsDone + "/" + nQuestsTotal, m_stickerStyle);
        }

        // The level sticker shows only on a win with its flag set. Its click, which sends "back",
        // is skipped while PurchaseOverlay or SettingsOverlay is visible.
        if (bWon && m_bShowLevelSticker)
        {
            GUI.DrawTexture(m_levelStickerRect, m_levelSticker, ScaleMode.ScaleAndCrop);
            if (!OverlayManager.GetInstance().IsVisible("PurchaseOverlay") && !OverlayManager.GetInstance().IsVisible("SettingsOverlay"))
            {
                if (GUI.Button(m_levelStickerRect, string.Empty, m_buttonStyle))
                {
                    NavManager.GetInstance().SendEvent("back");
                }
            }
        }

        // Because && binds tighter than ||, holding Y shows the upgrade sticker whatever the
        // outcome or flag. When no blocking overlay is visible, Y sends "upgrade" just like a
        // click.
        bool bButton = InputManager.GetInstance().Get(InputManager.ActionType.Y, false);
        if (bWon && m_bShowUpgradeSticker || bButton)
        {
            GUI.DrawTexture(m_upgradeStickerRect, m_upgradeSticker, ScaleMode.ScaleAndCrop);
            if (!OverlayManager.GetInstance().IsVisible("PurchaseOverlay") && !OverlayManager.GetInstance().IsVisible("SettingsOverlay"))
            {
                if (GUI.Button(m_upgradeStickerRect, string.Empty, m_buttonStyle) || (bButton))
                {
                    NavManager.GetInstance().SendEvent("upgrade");
                }
            }
        }

        GuiManager.ShadowLabel(m_tauntRect, new GUIContent(m_strTaunt), m_tauntStyle, GuiManager.ShadowType.Small);
        // The title "Victory!" or "Failure!" sits at the top of the panel in the taunt style, so
        // it scales with the panel as well.
        Rect titleRect = new Rect(m_animatedBackgroundRect.center.x - m_animatedBackgroundRect.width * 0.25f,
                               m_animatedBackgroundRect.y + m_animatedBackgroundRect.height * 0.05f,
                               m_animatedBackgroundRect.width * 0.5f,
                               m_animatedBackgroundRect.height * 0.14f);
        GuiManager.ShadowLabel(titleRect, new GUIContent(bWon ? "Victory!" : "Failure!"), m_tauntStyle, GuiManager.ShadowType.Small);

        // The close button sends "back" and, unlike the other buttons, is not blocked by the
        // purchase or settings overlays.
        if (GUI.Button(m_animatedCloseRect, string.Empty, m_closeButtonStyle))
        {
            NavManager.GetInstance().SendEvent("back");
        }

        // The center button's textures follow the outcome: continue on a win, retry on a loss.
        m_centerButtonStyle.normal.background = m_centerButtonStyle.hover.background = (bWon ? m_continueTexture : m_tryagainTexture);
        m_centerButtonStyle.active.background = (bWon ? m_continuePressedTexture : m_tryagainPressedTexture);
        if (!OverlayManager.GetInstance().IsVisible("PurchaseOverlay") && !OverlayManager.GetInstance().IsVisible("SettingsOverlay"))
        {
            // A click or the Advance input sends "back" after a win and "continue" after a loss.
            // The guard makes consecutive firing calls send only one event, and any call without
            // input, or with a blocking overlay visible, clears the guard.
            if (GUI.Button(m_animatedCenterRect, string.Empty, m_centerButtonStyle) || InputManager.GetInstance().Get(InputManager.ActionType.Advance, false))
            {
                if (m_bSomethingPressed == true) return;
                m_bSomethingPressed = true;

                if (bWon)
                {
                    NavManager.GetInstance().SendEvent("back");
                }
                else
                {
                    NavManager.GetInstance().SendEvent("continue");
                }
            }
            else
            {
                m_bSomethingPressed = false;
            }
        }
        else
        {
            m_bSomethingPressed = false;
        }
    }


    /// <summary>
    /// Set by outside code; the upgrade sticker is drawn only on a won state, or while Y is held.
    /// </summary>
    public void ShowUpgradeSticker(bool show)
    {
        m_bShowUpgradeSticker = show;
    }


    /// <summary>
    /// Set by outside code; the level sticker is drawn only on a won state.
    /// </summary>
    public void ShowLevelSticker(bool show)
    {
        m_bShowLevelSticker = show;
    }


    /// <summary>
    /// The stored text is drawn in the taunt area on every GUI call.
    /// </summary>
    public void SetTauntText(string text)
    {
        m_strTaunt = text;
    }
}
