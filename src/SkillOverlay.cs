/*
 * Provides a HUD overlay for skills. Awake loads textures and computes layout rectangles and text
 * styles, scaled by platform and by ConstantManager.GUI_SCALE. Start looks up the
 * InteractionOverlay. Update turns a quick-visible request into AnimateIn, and after each
 * AnimateIn it ignores the A, Y and X buttons until all three have been released once. SkillButton
 * wraps a PieTimer and reacts to press changes according to the timer's type. OnGUI fades alpha by
 * ANIMATION_SPEED per call, and SetVisible reaches the base only while m_bReceiveVisibleCalls is
 * true.
 */
using UnityEngine;

public class SkillOverlay : BaseOverlay 
{
	// Variables
	public SkillButton CurrentSkill;
	public PieTimer PieTemplate;
	public Font TitleFont;
	public Font DescriptionFont;

	// Assets
	private InteractionOverlay m_interactionOverlay;
	
	// Counters
	private DigitalCounter m_objRodCounter;

	// Images
	private Texture m_texDimmer;
	private Texture m_texButtonBackground;
	private Texture m_texButtonCallout;
	private Texture m_texSkillBackground;

	// Animation
	public static float ANIMATION_SPEED = 0.2f;
	public static float HIGH_ALPHA = 1.0f;
	public static float LOW_ALPHA = 0.6f;

	// Properties
	private Rect m_screenRect;
	private Rect m_titleRect;
	private Rect m_switchRect;
	private Rect m_skillBackgroundRect;

	// Styles
	private GUIStyle m_switchStyle;
	private GUIStyle m_titleStyle;
	private GUIStyle m_subtitleStyle;
	private GUIStyle m_descriptionStyle;

	// Configuration
	private float m_fTitleHeight;
	private float m_fSubtitleHeight;
	private float m_fCalloutSize;	
	private bool m_bIgnoreFlip;
	
	// Flags
	private bool m_bReset = true;
	/// <summary>
	/// While false, every SetVisible call is dropped.
	/// </summary>
	private bool m_bReceiveVisibleCalls = true;
	private bool m_bPressedBefore = false;
	
	// Flags
	private bool m_bPopupShow = false;
	
	// Tracking
	private float m_fAlpha;

	// Local
	public class SkillButton 
	{
		// Visuals
		public string Texture;
		public Rect Rectangle;

		// Timer
		public PieTimer Button;
		
		// Status
		public string Status = string.Empty;
		public Color StatusColor = Color.white;

		// Pressed flag
		private bool m_bPressed;

		// Initializer
		public SkillButton( string _texture )
		{
			// Button must be assigned before Pressed is set, since the setter writes to Button.
			Texture = _texture;
		}

		// Set pressed
		public bool Pressed
		{
			get 
			{
				return m_bPressed;
			} 

			set
			{
				// The setter acts only on a change of state, so assigning true repeatedly does not
				// increment a Discrete timer again.
				if ( m_bPressed != value )
				{
					m_bPressed = value;
					Button.Pressed = m_bPressed;

					switch ( Button.Type )
					{
					// Stops the timer and restarts it through StartFixed with 0.01, targeting
					// MaxValue when pressed or MinValue when released.
					case PieTimer.TimerType.Elastic:
						{
							Button.Stop();
							Button.StartFixed( 0.01f, 
							                  null, 
							                  ( m_bPressed ) ? Button.MaxValue : Button.MinValue );
						}
						break;
					// The timer increments once per press. Release does nothing.
					case PieTimer.TimerType.Discrete:
						{
							if ( m_bPressed )
								Button.Inc();
						}
						break;
					// On release, a timer that is not running is set to MaxValue and stopped.
					case PieTimer.TimerType.Charged:
						{
						    if ( !Button.IsRunning() && !m_bPressed )
							{
								Button.Value = Button.MaxValue;
								Button.Stop();
							}
						}
							break;
					// This type has no reaction to a press change.
					case PieTimer.TimerType.FixedCharged:
						{
						}
							break;
					}
				}
			} 
		}
	}

	// Initialize
	public void Awake() 
	{
		DebugManager.Print( "SkillOverlay::Awake())" );
		
		// Images
		m_texDimmer = Resources.Load<Texture2D>("slider/slider_dimmer");
		m_texButtonBackground = Resources.Load<Texture2D>("slider/button_back");
		m_texSkillBackground = Resources.Load<Texture2D>("ui/bottom_background");


		// Hero button size
		float fAbilityButtonSize;
		// Mobile buttons are 1.5 screen units wide and others are 1.0.
		if (SkinManager.Platform == SkinManager.PlatformType.Mobile)
		{
			fAbilityButtonSize = ScreenManager.ScreenUnit * 1.5f;
		}
		else
		{
			fAbilityButtonSize = ScreenManager.ScreenUnit * 1.0f;
		}

		// Margin
		float fMargin = ScreenManager.ScreenUnit * 0.1f;
		
		// Size
		float fSmallButtonWidthHeight = fAbilityButtonSize * 0.8f * ConstantManager.GUI_SCALE;
		float ui_scale = 0.8f;

		// The strip is centered at the screen bottom, eight button widths wide and one tall,
		// scaled by 0.8 and GUI_SCALE. Example: with a button size of 100 and GUI_SCALE 1, the
		// strip is 640 by 80 at x = width/2 - 320.
		m_skillBackgroundRect = new Rect(Screen.width / 2 - fAbilityButtonSize * 4 * ui_scale * ConstantManager.GUI_SCALE,
		                                 Screen.height - fAbilityButtonSize * ui_scale * ConstantManager.GUI_SCALE,
		                                 fAbilityButtonSize * 8 * ui_scale * ConstantManager.GUI_SCALE,
		                                 fAbilityButtonSize * 1 * ui_scale * ConstantManager.GUI_SCALE);

		// Main rects
		m_switchRect = new Rect(ScreenManager.Landscape ? fAbilityButtonSize + fMargin : Screen.width * 0.50f - fSmallButtonWidthHeight * 0.5f,
		                        Screen.height - fSmallButtonWidthHeight - fMargin * 2,
		                        fSmallButtonWidthHeight,
		                        fSmallButtonWidthHeight);
		
		// -------- HUD Styles
		
		// Main styles
		m_switchStyle = new GUIStyle( );

		// Other strings
		m_screenRect = new Rect( 0, 0, Screen.width, Screen.height );
		
		// Title style
		m_titleRect = new Rect(Screen.width / 2 - fAbilityButtonSize * 1.5f, fMargin, fAbilityButtonSize * 3, fAbilityButtonSize * 0.6f);

		m_titleStyle = new GUIStyle();
		m_titleStyle.alignment = TextAnchor.MiddleCenter;

		m_titleStyle.font = TitleFont;
		m_titleStyle.fontSize = TextManager.ResizeText( 60 );
		
		m_titleStyle.normal.textColor = Color.white;	
		
		// Subtitle style
		m_subtitleStyle = new GUIStyle();
		m_subtitleStyle.alignment = TextAnchor.UpperCenter;

		m_subtitleStyle.font = TitleFont;
		m_subtitleStyle.fontSize = TextManager.ResizeText( 40 );
		m_subtitleStyle.normal.textColor = Color.white;	

		// description style
		m_descriptionStyle = new GUIStyle();
		m_descriptionStyle.alignment = TextAnchor.UpperCenter;
		
		m_descriptionStyle.font = DescriptionFont;
		m_descriptionStyle.fontSize = TextManager.ResizeText( 20 );
		m_descriptionStyle.normal.textColor = Color.white;	
		m_descriptionStyle.wordWrap = true;

		// Title height
		m_fTitleHeight = m_subtitleStyle.CalcSize( new GUIContent("T") ).y;

		// Subtitle height
		m_fSubtitleHeight = m_descriptionStyle.CalcSize( new GUIContent("T") ).y;
	}

	public void Start() 
	{
		float size; 
		
		if (SkinManager.Platform == SkinManager.PlatformType.Mobile)
			size = ScreenManager.ScreenUnit * 0.9f;
		else
			size = ScreenManager.ScreenUnit * 0.8f;
		
		float fMargin = size * 0.01f * ConstantManager.GUI_SCALE;
		
		float ui_scale = 0.9f * ConstantManager.GUI_SCALE;

		// Requires an overlay registered as "InteractionOverlay" that carries an
		// InteractionOverlay component.
		m_interactionOverlay = OverlayManager.GetInstance().GetOverlay( "InteractionOverlay" ).GetComponent<InteractionOverlay>();

		base.Start();
	}

	// Update is called once per frame
	public void Update() 
	{
		// This runs before the visibility check, so a quick-show request is handled even while
		// m_bVisible is still false.
		if ( m_bVisibleQuick )
		{
			// Reset
			m_bVisibleQuick = false;
			
			// Show
			AnimateIn();
		}

		if ( !m_bVisible )
			return;

		// While m_bReset is set, holding any of A, Y or X ends the update early, so a button held
		// as the overlay opened does not act.
		if ( InputManager.GetInstance().Get( InputManager.ActionType.A, false ) || 
		     InputManager.GetInstance().Get( InputManager.ActionType.Y, false ) || 
		     InputManager.GetInstance().Get( InputManager.ActionType.X, false ) ) 
		{
			if (m_bReset)
			{
				return;
			}
		}
		
		// The guard is lifted only on a frame where none of the three buttons is held.
		if ( !InputManager.GetInstance().Get( InputManager.ActionType.A, false ) && 
		    !InputManager.GetInstance().Get( InputManager.ActionType.Y, false ) && 
		    !InputManager.GetInstance().Get( InputManager.ActionType.X, false ) ) 
		{
			m_bReset = false;
		}
		
		// Check touches
		bool touched = false;
		foreach ( Touch touch in Input.touches )
		{
			// Get position
			Vector3 position = touch.position;

			// Register as touched
			touched = true;
		}

		// m_bPressedBefore is cleared once the current skill is no longer pressed.
		if ( CurrentSkill != null && !CurrentSkill.Pressed && m_bPressedBefore )
		{
			m_bPressedBefore = false;
		}

	}

	// Presses the skill
	public void PressSkill( SkillButton skill )
	{
		// CurrentSkill is replaced first, then pressed, so the timer reaction runs on the new
		// skill unless it was already pressed.
		CurrentSkill = skill;
		CurrentSkill.Pressed = true;
	}
	
	
	// OnGUI is called for rendering and handling GUI events
	public void OnGUI() 
	{
		// Check user interface
		if ( !GuiManager.EnableUI )
			return;

		// Compute alpha
		m_fAlpha += ( m_bVisible ) ? ANIMATION_SPEED : -ANIMATION_SPEED;

		// Check if visible
		if ( m_fAlpha < 0f )
		{
			// Ignore draw
			m_fAlpha = 0f;
			// At 0.2 per call, a full fade takes five OnGUI calls.
			return;
		}
		
		// Clamp alpha
		m_fAlpha = Mathf.Clamp01( m_fAlpha );

		int index = 0;

		// Main depth
		if (SkinManager.Platform != SkinManager.PlatformType.Mobile)
		{
			// Reset depth to start
			GUI.depth = -10;
			
			if (index > 0)
			{
				// Set color
				Color color = new Color(1f, 1f, 1f, m_fAlpha);
				GUI.color = color;
				
				// Draw background
				GUI.DrawTexture( m_skillBackgroundRect, m_texSkillBackground );
			}
		}

		// Reset depth
		GUI.depth = -600;
	}

	// Shows all skills
	private void ShowSkills()
	{
		DebugManager.Print( "SkillOverlay::ShowSkills())" );
	}

	// Hides all skills
	private void HideSkills()
	{
		DebugManager.Print( "SkillOverlay::HideSkills())" );
	}

	// AnimateIn
	public override void AnimateIn() 
	{
		// m_bReset is set before the base animation starts, arming the input guard in Update.
		m_bReset = true;
		
		base.AnimateIn();
	}

	// AnimateOut
	public override void AnimateOut() 
	{
		// HideSkills runs before the base AnimateOut.
		HideSkills();

		base.AnimateOut();
	}
	
	// Setvisible
	public override void SetVisible( bool visible ) 
	{
		if ( m_bReceiveVisibleCalls )
			base.SetVisible( visible );	
	}
}
