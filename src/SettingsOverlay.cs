/*
 * Shows a settings screen over a dimmed backdrop. The player moves a highlight with up and down
 * input, toggles the highlighted row, and closes the screen with back input or a Done button.
 * Start builds the layout rectangles, textures and the static styles shared by every row, then
 * creates the rows. Update handles input and steps the overlay aside while a popup is showing.
 * OnGUI fades the overlay by alpha and draws each row through Setting.Draw, where ToggleSetting
 * adds a clickable on/off box. Awake must fill the key mappings before Update hands them to
 * ScreenManager.
 */
#define DEBUGMODE

using UnityEngine;
using System.Collections.Generic;

public class SettingsOverlay : BaseOverlay
{
	// Variables
	public Font TitleFont;
	public Font DescriptionFont;
	public Font ButtonLabelFont;
	
	// Configurations
	private float m_fAnimationSpeed = 0.02f;

	// Flags
	private bool m_bPopupShow = false;
	private bool m_bButtonsReady = false;

	// Main properties
	private float m_fAlpha;
	private Rect m_recDimmer;
	private Rect m_recTitle;
	private Rect m_recBackground;
	private Rect m_recDoneButton;

	// Images
	private Texture2D m_texDimmer;
	private Texture2D m_texBackground;
	private Texture2D m_texDoneButton;
	private Texture2D m_texDoneButtonPressed;
	private Texture2D m_texSelected;

	// Styles
	private GUIStyle m_style;
	private GUIStyle m_doneStyle;
	private GUIStyle m_titleStyle;
	
	// Setting items
	private List<Setting> m_arrSettings;
	
	// Key mappings
	private Ticker.ItemList m_arrKeyMappings;

	// Selected
	private int m_nSelectedIndex = -1;

	// Initialize
	public void Awake()
	{
		// The mappings pair the labels MOVE, SET and DONE with input actions. Update re-sends them
		// while the overlay is visible.
		DebugManager.Print( "SettingsOverlay::Awake()" );

		// Key Mappings
		m_arrKeyMappings = new Ticker.ItemList()
		{
			{ "MOVE", InputManager.ActionType.Move },
			{ "SET", InputManager.ActionType.A },
			{ "DONE", InputManager.ActionType.Back },
		};

	}
	
	public void Start()
	{
		DebugManager.Print( "SettingsOverlay::Start()" );
		
		// Base
		SetVisible( false );
		
		// Main style
		m_style = new GUIStyle();
		
		// Title style
		m_titleStyle = new GUIStyle();
		m_titleStyle.font = TitleFont;
		m_titleStyle.alignment = TextAnchor.MiddleCenter;
		m_titleStyle.fontSize = TextManager.ResizeText( 50 );
		m_titleStyle.normal.textColor = Color.white;
		
		// Main properties
		float fBackgroundWidth = ScreenManager.ScreenUnit * ScreenManager.MaxScreenUnits;
		// The background is a horizontally centered column that spans the full screen height.
		// Example: with a screen width of 1920 and a column width of 1200, x is (1920 - 1200) *
		// 0.5 = 360.
		m_recBackground = new Rect( ( Screen.width - fBackgroundWidth ) * .5f,
		                                     0,
		                                     fBackgroundWidth,
		                                     Screen.height );
		m_recDimmer = new Rect( 0f,
		                        0, 
		                        Screen.width, 
		                        Screen.height );

		// The button spans from 11.5% of the column width left of center to 12.5% right of it. Its
		// top sits 16% of the height above the bottom and it is 15% tall, which leaves a 1% gap
		// under it.
		m_recDoneButton = new Rect(m_recBackground.center.x - m_recBackground.width * 0.115f,
		                         m_recBackground.yMax - m_recBackground.height * 0.16f,
		                         m_recBackground.width * 0.24f,
		                         m_recBackground.height * 0.15f);
		
		m_recTitle = new Rect( ( Screen.width - fBackgroundWidth) * .5f,
		                      0, 
		                      fBackgroundWidth, 
		                      ScreenManager.ScreenUnit );
		
		// Images
		m_texDimmer = Resources.Load<Texture2D>( "rect" );
		m_texBackground = Resources.Load<Texture2D>( "ui/list_background_console" );

		m_texDoneButton = Resources.Load<Texture2D>("ui/list_done_button");
		m_texDoneButtonPressed =  Resources.Load<Texture2D>("ui/list_done_button_pressed");
		m_texSelected =  Resources.Load<Texture2D>("ui/store_menu_item_selected");

		//Buttons
		m_doneStyle = new GUIStyle( );
		// Normal and hover share the unpressed image, so only the active (held) state shows the
		// pressed texture.
		m_doneStyle.normal.background = m_doneStyle.hover.background = m_texDoneButton;
		m_doneStyle.active.background = m_texDoneButtonPressed;

		
		// Item list
		m_arrSettings = new List<Setting>();
		
		// Item's styles
		Setting.TitleStyle = new GUIStyle();
		// These styles and textures are static and shared by every Setting instance. They must be
		// set here, before OnGUI calls any Draw.
		Setting.TitleStyle.alignment = TextAnchor.LowerLeft;
		Setting.TitleStyle.normal.background = Setting.TitleStyle.hover.background = Setting.TitleStyle.active.background = null;
		Setting.TitleStyle.normal.textColor = Setting.TitleStyle.hover.textColor = Setting.TitleStyle.active.textColor = Color.white;
		Setting.TitleStyle.font = TitleFont;
		Setting.TitleStyle.fontSize = TextManager.ResizeText( 40 );
		
		Setting.DescriptionStyle = new GUIStyle();
		Setting.DescriptionStyle.alignment = TextAnchor.UpperLeft;
		Setting.DescriptionStyle.normal.background = Setting.DescriptionStyle.hover.background = Setting.DescriptionStyle.active.background = null;
		Setting.DescriptionStyle.normal.textColor = Setting.DescriptionStyle.hover.textColor = Setting.DescriptionStyle.active.textColor = Color.white;
		Setting.DescriptionStyle.font = DescriptionFont;
		Setting.DescriptionStyle.fontSize = TextManager.ResizeText( 20 );

		Setting.ButtonLabelStyle = new GUIStyle();
		// ImageOnly makes the toggle draw just the checkbox texture, so the ON/OFF text in its
		// GUIContent is not shown.
		Setting.ButtonLabelStyle.imagePosition = ImagePosition.ImageOnly;
		Setting.ButtonLabelStyle.alignment = TextAnchor.MiddleRight;
		Setting.ButtonLabelStyle.normal.background = Setting.ButtonLabelStyle.hover.background = Setting.ButtonLabelStyle.active.background = null;
		Setting.ButtonLabelStyle.normal.textColor = Setting.ButtonLabelStyle.hover.textColor = Setting.ButtonLabelStyle.active.textColor = Color.white;
		Setting.ButtonLabelStyle.font = ButtonLabelFont;
		Setting.ButtonLabelStyle.fontSize = TextManager.ResizeText( 30 );
		
		Setting.Background = Resources.Load<Texture2D>( "ui/list_item_background" );
		Setting.SelectedBackground = Resources.Load<Texture2D>( "ui/list_item_background_selected" );
		
		ToggleSetting.OnTexture = Resources.Load<Texture2D>( "ui/checkbox_checked");
		ToggleSetting.OffTexture = Resources.Load<Texture2D>( "ui/checkbox");
		
		ToggleSetting Sound = new ToggleSetting()
		{
			Title = "Sound",
			Description = "turns sounds on and off",
			On = true
		};
		// This delegate captures Sound, so it is assigned after the initializer. It flips the mute
		// state, then re-reads On from SoundManager, which overwrites the flip
		// ToggleSetting.CallAction already made and keeps the box matching the real mute state.
		Sound.Action = delegate() 
		{	
			SoundManager.GetInstance().SetMute(!SoundManager.GetInstance().IsMuted());
			Sound.On = !SoundManager.GetInstance().IsMuted();
		};
		
		ToggleSetting FlipControls = new ToggleSetting()
		{
			Title = "Flip Controls",
			Description = "flips the joystick and buttons",
			On = false,
			Action = delegate() 
			{	
			}
		};
		
		ToggleSetting FullScreen = new ToggleSetting()
		{
			Title = "Full Screen",
			Description = "play the game in full screen",
			On = false,
			Action = delegate() 
			{
			}
		};
		
		m_arrSettings.Add( Sound );
		
		// The list always holds exactly two rows: Sound, then one platform-dependent item.
		if ( SkinManager.Platform == SkinManager.PlatformType.Mobile)
			m_arrSettings.Add( FlipControls );
		else
			m_arrSettings.Add( FullScreen );
		
		// Rows are sized as if there were at least three of them. The top margin takes 30% of the
		// height and the row height is computed from the middle 40%. Example: with a height of
		// 1080, margin_y is 324 and each row is 144 tall. The rows start 1.2 × 144 = 172.8 apart,
		// at y 324 and 496.8, leaving a 20% gap between them.
		int buttonCount = ( m_arrSettings.Count < 3 ) ? 3 : m_arrSettings.Count;
		float margin_y = m_recBackground.height * 0.3f;
		float margin_x = m_recBackground.width * 0.1f;
		float height = ( m_recBackground.height - margin_y * 2.0f) / ( buttonCount );
		for ( int i = 0; i < m_arrSettings.Count; i++)
		{
			m_arrSettings[i].Rectangle = new Rect( m_recBackground.x + margin_x, 
			                                       m_recBackground.y + i * height * 1.2f + margin_y, 
			                                       m_recBackground.width - (margin_x * 2.0f ), 
			                                       height );
		}
		base.Start();
	}
	
	// Update is called once per frame
	public void Update()
	{
		// Invisible
		if ( !m_bVisible )
		{
			// Hiding clears the selection so no row is highlighted on reopening. From -1, the
			// first Up or Down press clamps to row 0.
			if ( m_nSelectedIndex >= 0 )
				m_nSelectedIndex = -1;
			return;
		}

		// The quick-visible request is consumed once here and turned into AnimateIn.
		if ( m_bVisibleQuick )
		{
			// Reset
			m_bVisibleQuick = false;
			
			// Show
			AnimateIn();
		}

		// Hide upon popup
		if ( m_bVisible && !m_bPopupShow && PopupManager.GetInstance().IsShowing() )
		{
			// m_bPopupShow records that this overlay hid itself for a popup. The branch below then
			// re-shows it only in that case, once the popup is gone.
			m_bPopupShow = true;
			
			SetVisible( false );
		}
		// Show when popup is hidden
		else if ( m_bPopupShow && !PopupManager.GetInstance().IsShowing() )
		{
			m_bPopupShow = false;
			
			SetVisible( true );
		}
		
		if ( m_bVisible )
		{
			// Item navigation
			if ( InputManager.GetInstance().Get( InputManager.ActionType.Up, true) )
			{
				// The clamp stops navigation at the first and last rows instead of wrapping
				// around.
				m_nSelectedIndex--;
				m_nSelectedIndex = Mathf.Clamp( m_nSelectedIndex, 0, m_arrSettings.Count - 1);
			} else if ( InputManager.GetInstance().Get( InputManager.ActionType.Down, true) )
			{
				m_nSelectedIndex++;
				m_nSelectedIndex = Mathf.Clamp( m_nSelectedIndex, 0, m_arrSettings.Count - 1);
			}
			
			// Run action
			if ( InputManager.GetInstance().Get( InputManager.ActionType.Advance, true) && m_nSelectedIndex >= 0 && m_nSelectedIndex < m_arrSettings.Count )
				m_arrSettings[ m_nSelectedIndex ].CallAction();
			
			// Close overlay
			if ( InputManager.GetInstance().Get( InputManager.ActionType.B, true ) )		
				ActionDone();

		}
		
		// The mappings are re-sent every frame while visible and no popup is showing, so they
		// return once a popup closes.
		if ( m_bVisible && !PopupManager.GetInstance().IsShowing() )
			ScreenManager.GetInstance().SetKeyMappings( m_arrKeyMappings, false );
	}
	
	// OnGUI is called for rendering and handling GUI events
	public void OnGUI() 
	{
		// Compute alpha
		m_fAlpha += ( m_bVisible ) ? m_fAnimationSpeed : -m_fAnimationSpeed;
		
		// Check if visible
		if ( m_fAlpha < 0f )
		{
			// Ignore draw
			m_fAlpha = 0f;
			// Alpha changes by 0.02 per OnGUI call, so a full fade takes 50 calls. Once it falls
			// below zero nothing is drawn, including the Done button, so the button can no longer
			// be clicked.
			return;
		}
		
		// Clamp alpha
		m_fAlpha = Mathf.Clamp01( m_fAlpha );
		
		// Set color
		GUI.color = new Color(0, 0, 0, m_fAlpha * 0.5f); 
		// The dimmer is black at half the fade alpha, so at full fade the screen behind is
		// darkened by 50%.
		GUI.DrawTexture( m_recDimmer, m_texDimmer );

		// Set color
		GUI.color = new Color(1, 1, 1, m_fAlpha); 
		
		// Background
		GUI.DrawTexture( m_recBackground, m_texBackground );
		
		// Title
		GuiManager.ShadowLabel( m_recTitle, new GUIContent("Settings" ), m_titleStyle, GuiManager.ShadowType.Small);
		
		// Draw Done button
		if (GUI.Button(m_recDoneButton, string.Empty, m_doneStyle))
			ActionDone();

		// The loop index is compared with m_nSelectedIndex to pick the highlighted background. A
		// value of -1 highlights no row.
		int index = 0;
		foreach ( Setting setting in m_arrSettings )
		{
			// ToggleSetting.Draw also reads mouse clicks through GUI.Toggle, so clicked toggles
			// run their actions here in OnGUI rather than in Update.
			setting.Draw( index == m_nSelectedIndex );
			index++;
		}
	}	

	private void ActionDone() {
		// The mappings are hidden before the "back" event is sent, so closing goes through
		// NavManager rather than through SetVisible.
		ScreenManager.GetInstance().ShowKeyMappings( false, false );
		
		NavManager.GetInstance().SendEvent( "back" );
	}

	// Setting item
	public class Setting
	{
		// All
		public static GUIStyle TitleStyle;
		public static GUIStyle DescriptionStyle;
		public static GUIStyle ButtonLabelStyle;
		public static Texture2D Background;
		public static Texture2D SelectedBackground;
		
		// Properties
		public string Title;
		public string Description;
		public string ButtonLabel;
		public Rect Rectangle;
		public Util.GenericCallback Action;
		
		/// <summary>
		/// The title fills 20% to 60% of the row height and the description, in parentheses, fills
		/// 60% to 100%. Both are inset 5% from the left and use 60% of the width, leaving the right
		/// side for subclasses.
		/// </summary>
		public virtual void Draw( bool selected = false )
		{
			// Draw Background
			GUI.DrawTexture( Rectangle, selected ? SelectedBackground : Background );
			
			// Draw title
			GUI.Label( new Rect( Rectangle.x + Rectangle.width * 0.05f, Rectangle.y + Rectangle.height * 0.2f, Rectangle.width * 0.6f, Rectangle.height * 0.4f),
			          Title, TitleStyle );
			
			GUI.Label( new Rect( Rectangle.x + Rectangle.width * 0.05f, Rectangle.y + Rectangle.height * 0.6f, Rectangle.width * 0.6f, Rectangle.height * 0.4f),
			          "(" + Description + ")", DescriptionStyle );
		}

		public virtual void CallAction()
		{
			// A null Action is skipped, so a row without a delegate does nothing when activated.
			if ( Action != null )
				Action();
		}
	}
	
	public class ToggleSetting : Setting
	{
		public bool On;
		public static Texture2D OnTexture;
		public static Texture2D OffTexture;
		
		public override void Draw( bool selected = false )
		{
			// Draw parent
			base.Draw( selected );
			
			// Draw button
			ButtonLabel = (On) ? "ON" : "OFF";
			// The toggle box covers the right part of the row, from 45% to 5% of the width before
			// its right edge, at full row height.
			var rectangle = new Rect( Rectangle.xMax - Rectangle.width * 0.45f,
			                         Rectangle.y,
			                         Rectangle.width * 0.40f,
			                         Rectangle.height);

			// GUI.Toggle returns the clicked state. A difference from On means the player clicked,
			// and CallAction then flips On itself, so mouse and keyboard go through the same path.
			bool result = GUI.Toggle( rectangle, On, new GUIContent( ButtonLabel, (On) ? OnTexture : OffTexture ), SettingsOverlay.Setting.ButtonLabelStyle );
			if ( result != On )
				CallAction();
		}

		public override void CallAction()
		{
			// On is flipped before the base runs Action, so Action sees the new value.
			On = !On;
			base.CallAction();
		}
	}
}
