/*
 * Shows a prompt for an interaction and, once the player accepts it, either a scrollable lore text
 * loaded from a resource or a minigame. AddInteraction prepares the interaction and sets the mode
 * to Offer. OnGUI draws the prompt and, on a click or the Y action, switches to Show, while Update
 * drives the minigame only in Show mode. Per-mode alphas fade the active view in, and every close
 * goes through ActionDone, which sends one "back" navigation event until AnimateIn resets it.
 * Start must run before AddInteraction, because line heights are measured with the style it
 * creates.
 */
#define DEBUGMODE

using UnityEngine;
using System.Collections.Generic;

//----------------------------
public class InteractionOverlay : BaseOverlay
{
	public class Interaction
	{
		public InteractionType Type;
		public string Text;
		public string Tag;
		public BaseMinigame Minigame;

		/// <summary>
		/// OnGUI builds the Offer button's label by concatenating this with an empty string: empty
		/// for text interactions, the minigame's Data for minigames.
		/// </summary>
		public override string ToString()
		{
			if(Type == InteractionType.Text)
			{
				return string.Empty;
			}
			if(Type == InteractionType.Minigame)
			{
				return string.Empty + Minigame.Data;
			}
			return string.Empty;
		}

		/// <summary>
		/// Suffix drawn after "Press " and the Y button icon in the Offer prompt.
		/// </summary>
		public string GetPrompt()
		{
			if (Type == InteractionType.Text)
			{
				return " to open the chest.";
			}
			if(Type == InteractionType.Minigame)
			{
				return " to try and unlock it";
			}
			return string.Empty;
		}
	}

	/// <summary>
	/// One line of lore text, with its resized font size and its height measured at the text area's
	/// width, both filled in by AddInteraction.
	/// </summary>
	public class TextLine
	{
		public string Text;
		public int Size;
		public int Height;

		public TextLine(string _text)
		{
			Text = _text;
		}
	}

	public enum InteractionType
	{
		Text,
		Minigame,
		None
	}

	public Font TitleFont;
	public Font DescriptionFont;
	public Font ButtonLabelFont;

	/// <summary>
	/// Set while an open popup has forced the overlay hidden, so Update can show it again once the
	/// popup closes.
	/// </summary>
	private bool m_bPopupShow = false;

	/// <summary>
	/// Sum of all line heights, used as the scroll view's content height.
	/// </summary>
	private int m_nTotalHeight = 0;

	private Rect m_recDimmer;
	private Rect m_recTitle;
	private Rect m_recBackground;
	private Rect m_recDoneButton;
	private Rect m_recText;
	private Rect m_recPress;
	private Rect m_recPrompt;

	private float m_fAlpha = 0.02f;

	private Texture2D m_texDimmer;
	private Texture2D m_texBackground;
	private Texture2D m_texDoneButton;
	private Texture2D m_texDoneButtonPressed;
	private Texture2D m_texAdvanceButton;

	private const int DEFAULT_SIZE = 27;

	public enum InteractionMode
	{
		Hidden,		//Do not show
		Offer,		//Show lore button when hovering
		Show,		//Show the lore UI
		Max
	}

	private GUIStyle m_promptStyle;
	private GUIStyle m_style;
	private GUIStyle m_titleStyle;

	private List<TextLine> m_arrLines;

	private Util.GenericCallback m_winCallback;
	private Interaction m_currentInteraction = null;
	private InteractionMode m_currentMode = InteractionMode.Hidden;

	/// <summary>
	/// One fade alpha per InteractionMode, with Max giving the length; OnGUI raises the current
	/// mode's entry and lowers the others.
	/// </summary>
	private float[] m_arrAlpha = new float[(int)InteractionMode.Max];
	private float m_fAnimationSpeed = 0.02f;

	private float m_fInc = 0.5f;

	/// <summary>
	/// Stops ActionDone from sending "back" more than once; cleared in AnimateIn.
	/// </summary>
	private bool m_bLeaving = false;
	private Vector2 m_vecScroll = Vector2.zero;

	//--------------------
	public void Awake()
	{
		DebugManager.Print("InteractionOverlay::Awake()");	
	}
	public void Start()
	{
		DebugManager.Print("InteractionOverlay::Start()");
		SetVisible(false);

		m_titleStyle = new GUIStyle();
		m_titleStyle.font = DescriptionFont;
		m_titleStyle.alignment = TextAnchor.UpperCenter;
		m_titleStyle.fontSize = TextManager.ResizeText(50);

		m_titleStyle.normal.textColor = Color.white;

		// m_style copies the title settings, but its font size is overwritten for each lore line
		// when measuring and drawing.
		m_style = new GUIStyle(m_titleStyle);

		m_promptStyle = new GUIStyle(m_titleStyle);
		m_promptStyle.fontSize = TextManager.ResizeText(30);

		float fWidth = ScreenManager.ScreenUnit * (ScreenManager.MaxScreenUnits);

		m_recBackground = new Rect((Screen.width - fWidth) * 0.5f, 0,
								   fWidth, Screen.height);

		m_recDimmer = new Rect(0, 0, Screen.width, Screen.height);

		// The button is 22% of the background wide, starts 10.5% of that width left of centre, and
		// sits in the bottom 15%.
		m_recDoneButton = new Rect(m_recBackground.center.x - m_recBackground.width * 0.105f,
								   m_recBackground.yMax - m_recBackground.height * 0.15f,
								   m_recBackground.width * 0.22f,
								   m_recBackground.height * 0.14f);

		m_recTitle = new Rect((Screen.width - fWidth) * 0.5f,
							  0,
							  fWidth,
							  ScreenManager.ScreenUnit);

		// The text area is inset by 10% of the background width on each side and starts 1.4 screen
		// units down.
		float fOffsetH = m_recBackground.width * 0.1f;

		m_recText = new Rect(m_recBackground.xMin + fOffsetH,
							 ScreenManager.ScreenUnit * 1.4f,
							 m_recBackground.width - fOffsetH * 2.0f,
							 ScreenManager.ScreenUnit * 2.5f);

		m_recPress = new Rect(Screen.width / 2 - ScreenManager.ScreenUnit, Screen.height - ScreenManager.ScreenUnit * 2.3f, ScreenManager.ScreenUnit * 2.0f, ScreenManager.ScreenUnit);
		m_recPrompt = new Rect(Screen.width / 2 - ScreenManager.ScreenUnit, Screen.height - ScreenManager.ScreenUnit * 2.1f, ScreenManager.ScreenUnit * 2.0f, ScreenManager.ScreenUnit);

		m_texDimmer = Resources.Load<Texture2D>("rect");
		m_texBackground = Resources.Load<Texture2D>("ui/list_background_console");
		m_texDoneButton = Resources.Load<Texture2D>("ui/popup_OK");
		m_texDoneButtonPressed = Resources.Load<Texture2D>("ui/popup_OK_pressed");

		m_texAdvanceButton = SkinManager.GetTexture("Y");

		base.Start();
	}

	public InteractionMode GetMode()
	{
		return m_currentMode;
	}

	public void RemoveInteraction()
	{
		// Only a pending offer is withdrawn here; once shown, closing goes through ActionDone.
		if(m_currentMode == InteractionMode.Offer)
		{
			m_currentMode = InteractionMode.Hidden;
			NavManager.GetInstance().SendEvent("back");
		}
	}

	public void AddInteraction(InteractionType _type, string _text, string _tag = "", Util.GenericCallback winCallback = null)
	{
		Interaction objInteraction = new Interaction();
		objInteraction.Type = _type;
		objInteraction.Tag = _tag;
		// Replaced on every call, so a call without a callback clears the previous one.
		m_winCallback = winCallback;

		m_currentInteraction = objInteraction;

		if(_type == InteractionType.Text)
		{
			NavManager.GetInstance().SendEvent("interaction");
			m_arrLines = new List<TextLine>();
			m_nTotalHeight = 0;
			TextAsset asset = Resources.Load<TextAsset>("books/" + _text);
			string[] arrLines = asset.text.Split('\n');

			foreach(string strLine in arrLines)
			{
				string text = strLine;
				int nSizeOffset = DEFAULT_SIZE;
				// A heading: every "=" in the line becomes a space and the result is trimmed, so
				// "== Title ==" becomes "Title", at size 27 + 15 = 42 before ResizeText.
				if(strLine.StartsWith("="))
				{
					text = text.Replace('=', ' ').Trim();
					nSizeOffset += 15;
				}

				// This tests the raw line, so a line starting with "=" never gets here; "-- Note
				// --" becomes "- Note -" at size 37.
				if(strLine.StartsWith("-"))
				{
					text = text.Replace('-', ' ').Trim();
					text = "- " + text + " -";
					nSizeOffset += 10;
				}

				TextLine line = new TextLine(text);
				m_arrLines.Add(line);

				line.Size = TextManager.ResizeText(nSizeOffset);

				// Measures with this line's size so the stored height matches how OnGUI later
				// draws it.
				m_style.fontSize = line.Size;

				line.Height = (int)m_style.CalcHeight((new GUIContent(text)), m_recText.width);
				m_nTotalHeight += line.Height;
			}
		}
		//Otherwise, it's a minigame
		else if(_type == InteractionType.Minigame)
		{
			NavManager.GetInstance().SendEvent("interaction");
			var minigame = MinigameManager.GetInstance().GetNew(_text);
			minigame.Init(WinMinigame, LoseMinigame);
			objInteraction.Minigame = minigame;
		}

		// The mode becomes Offer for every type, including None, which sends no navigation event.
		m_currentMode = InteractionMode.Offer;
	}

	public void WinMinigame()
	{
		DebugManager.Print("Minigame::Win");
		if (m_currentInteraction != null && m_currentInteraction.Type == InteractionType.Minigame)
		{
		}

		if (m_winCallback != null)
			m_winCallback.Invoke();

		// The win callback runs before the overlay navigates back.
		ActionDone();
	}

	public void LoseMinigame()
	{
		DebugManager.Print("Minigame::Lose");
		ActionDone();
	}

	public void Update()
	{
		if(m_bVisible == false && m_bVisibleQuick == false)
			return;

		// The quick-visible flag is consumed once here to restart the fade-in.
		if(m_bVisibleQuick)
		{
			m_bVisibleQuick = false;
			AnimateIn();
		}

		// A popup hides the overlay, and the overlay comes back only if it was this popup check
		// that hid it.
		if(m_bVisible && m_bPopupShow == false && PopupManager.GetInstance().IsShowing())
		{
			m_bPopupShow = true;
			SetVisible(false);
		}
		else if(m_bPopupShow && PopupManager.GetInstance().IsShowing() == false)
		{
			m_bPopupShow = false;
			SetVisible(true);
		}
        
		// Minigames advance only while in Show mode, not while merely offered.
		if(m_currentInteraction != null && m_currentInteraction.Minigame != null && m_currentMode == InteractionMode.Show)
		{
			m_currentInteraction.Minigame.Update();
		}
	}

	public void OnGUI()
	{
		if(GuiManager.EnableUI == false)
		{
			return;
		}

		// The fade steps 0.02 on each OnGUI call; once it drops below zero, nothing is drawn.
		m_fAlpha += m_bVisible ? m_fAnimationSpeed : -m_fAnimationSpeed;

		if(m_fAlpha < 0)
		{
			m_fAlpha = 0;
			return;
		}
        
		m_fAlpha = Mathf.Clamp01(m_fAlpha);

		// Read before this call's update, so the first call after a mode change sees 0 and draws
		// nothing.
		float fLastAlpha = m_arrAlpha[(int)m_currentMode];

		for(int nIndex = 0; nIndex < m_arrAlpha.Length; nIndex++)
		{
			m_arrAlpha[nIndex] -= m_fAnimationSpeed;
			m_arrAlpha[nIndex] = Mathf.Clamp01(m_arrAlpha[nIndex]);
		}

		// Net change per call: the current mode rises by 0.02 (-0.02 clamped, +0.04) and the
		// others fall by 0.02, so a fade-in takes about 50 calls.
		m_arrAlpha[(int)m_currentMode] += m_fAnimationSpeed * 2.0f;

		if(fLastAlpha == 0)
		{
			return;
		}

		if(m_currentMode == InteractionMode.Offer || m_currentMode == InteractionMode.Hidden)
		{
			GUI.color = new Color(1, 1, 1);
			// Hidden mode also takes this path while its alpha is above zero.
			if(GUI.Button(m_recPress, "" + m_currentInteraction, m_promptStyle) || InputManager.GetInstance().Get(InputManager.ActionType.Y, true))
			{
				//If it's opening a chest, execute the win callback
				if(m_currentInteraction.Type == InteractionType.Text)
				{
					// Runs at most once per interaction, since the callback is cleared after use.
					if(m_winCallback != null)
					{
						m_winCallback();
						m_winCallback = null;
					}
				}
				// Switching mode resets the fade, because Show's alpha starts near zero.
				m_currentMode = InteractionMode.Show;
				NavManager.GetInstance().SendEvent("continue");
			}

			GuiManager.SplitLabel(m_recPrompt, "Press ", m_texAdvanceButton, m_currentInteraction.GetPrompt(), m_promptStyle);
		}
		else
		{
			//If we are showing a chest
			if(m_currentInteraction.Type == InteractionType.Text)
			{
				// Black full-screen dimmer at half the panel's alpha.
				GUI.color = new Color(0, 0, 0, fLastAlpha * m_fAlpha * 0.5f);
				GUI.DrawTexture(m_recDimmer, m_texDimmer);

				GUI.color = new Color(1, 1, 1, fLastAlpha * m_fAlpha);
				GUI.DrawTexture(m_recBackground, m_texBackground);

				GuiManager.ShadowLabel(m_recTitle, new GUIContent("Lore"), m_titleStyle, GuiManager.ShadowType.Small);

				// The mouse y is flipped because Input.mousePosition starts at the bottom while
				// GUI rects start at the top; hovering shows the pressed texture.
				GUI.DrawTexture(m_recDoneButton, m_recDoneButton.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)) ? m_texDoneButtonPressed : m_texDoneButton);
				if(GUI.Button(m_recDoneButton, string.Empty, m_style) || InputManager.GetInstance().Get(InputManager.ActionType.A, false) || InputManager.GetInstance().Get(InputManager.ActionType.B, false))
				{
					ActionDone();
				}

				int nY = 0;

				// The content is as tall as all the measured lines, so the view scrolls only when
				// the text exceeds 2.5 screen units.
				Rect recScroll = new Rect(0, 0, m_recText.width * 0.9f, m_nTotalHeight); 

				m_vecScroll = GUI.BeginScrollView(m_recText, m_vecScroll, recScroll);

				foreach(TextLine line in m_arrLines)
				{
					GUIContent cont = new GUIContent(line.Text);

					int nStyleHeight = line.Height;

					Rect recLine = new Rect(0, nY, m_recText.width, nStyleHeight);
					nY += nStyleHeight;

					// m_style is shared, so each line sets its own size before drawing.
					m_style.fontSize = line.Size;
					GuiManager.ShadowLabel(recLine, cont, m_style, GuiManager.ShadowType.Tiny);
				}

				GUI.EndScrollView();
			}
			else
			{
				//Otherwise, draw a minigame
				m_currentInteraction.Minigame.OnGUI(fLastAlpha * m_fAlpha);
			}
		}
	}

	//----------------------
	private void ActionDone()
	{
		// Repeated calls, for example a held A or B action on later frames, send "back" only once.
		if(m_bLeaving == false)
		{
			m_bLeaving = true;
			NavManager.GetInstance().SendEvent("back");
		}
	}

	public override void AnimateIn()
	{
		m_bLeaving = false;
		// Every reopening starts the lore text scrolled to the top.
		m_vecScroll.y = 0;
		base.AnimateIn();
	}
}
