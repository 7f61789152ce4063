/*
 * On-screen touch pad in the bottom-left corner that turns input into a pressed flag and one of
 * four directions. Update first reads the directional input actions, then any touch near the pad,
 * which overrides them. A touch's angle from the pad centre picks the direction and places a
 * marker on the pad's rim; without touches, the marker angle eases back to the chosen direction.
 * OnGUI fades the pad in or out and draws the texture for the current direction, rotated by
 * Offset. The rects depend on the screen size and are rebuilt on Awake and on every write to Show.
 */
using UnityEngine;

public class MyJoystick : MonoBehaviour
{
	#region Constants
	/// <summary>
	/// Half of a 90-degree sector, so the sector boundaries fall at ±45 and ±135 degrees.
	/// </summary>
	static private float				HALF					= 45.0f;
	/// <summary>
	/// Rest angles of the marker, indexed by the Direction4 value.
	/// </summary>
	static private float[]				ANGLES					= new float[] { 0, -90.0f, 180.0f, 90.0f };
	#endregion

    #region Attributes
    public	bool							AlwaysWalk						= false;

	private	bool							m_bShow							= false;
	Vector3									m_vecMarkerPosition				= Vector3.zero;
	Vector3									m_vecCenter						= Vector3.zero;
	private	bool							m_bDrawMarker					= false;
	private float							m_fAngle						= 90.0f;

    //Rectangles
    Rect									m_markerRect;

	Rect									m_centerRect;
	Rect									m_leftRect;
	Rect									m_rightRect;
	Rect									m_topRect; 
	Rect									m_bottomRect;

    //Textures
    Texture									m_texButton;
	/// <summary>
	/// Indexed by Direction4; Direction4.Max selects the image drawn when the pad is not pressed.
	/// </summary>
	Texture[]								m_arrButtonTextures				= new Texture[5];

	//Alpha value. For fade-in and fade-out
	float									m_fAlpha						= 0;

    //Button state
    public bool								Pressed							= false;
	public Direction4						Direction						= Direction4.Up;
	public float							Offset							= 15;
    public bool								Analog							= true;
    #endregion
    #region Public Methods
	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="MyJoystick"/> show.
	/// </summary>
	/// <value><c>true</c> if show; otherwise, <c>false</c>.</value>
	public bool Show
	{
		get
		{
			return m_bShow;
		}

		set
		{
			// Rebuilding here picks up a resolution change whenever the pad is shown or hidden.
			SetupRects();

		    m_bShow = value;
        }
	}
    #endregion

    #region Mono Behaviours
    public void Awake()
    {
		DebugManager.Print("Joystick::Awake()");
		m_texButton									= Resources.Load<Texture2D>("button");
		for(int i = 0; i < 5; i++)
        	m_arrButtonTextures[i]					= Resources.Load<Texture2D>("button" + i);

        SetupRects ();
    }

    public void Update()
    {
		if(!Show)
			return;

        // Each frame starts from AlwaysWalk, so when it is set the pad reports pressed even
        // without input.
        Pressed									= AlwaysWalk;
	
		if(Analog)
        {
            m_bDrawMarker                       = false;

            // The checks run in order and the last held action wins, so Right beats all the
            // others.
            if (InputManager.GetInstance().Get(InputManager.ActionType.Up, false))
			{   
				Pressed							= true;
				Direction						= Direction4.Up;
			}
            if (InputManager.GetInstance().Get(InputManager.ActionType.Down, false))
			{   
				Pressed							= true;
				Direction						= Direction4.Down;
			}
            if (InputManager.GetInstance().Get(InputManager.ActionType.Left, false))
			{   
				Pressed							= true;
				Direction						= Direction4.Left;
			}
            if (InputManager.GetInstance().Get(InputManager.ActionType.Right, false))
			{   
				Pressed							= true;
				Direction						= Direction4.Right;
			}

			bool									moving					= false;

			foreach(Touch touch in Input.touches)
			{
				Vector3 fingerPos				= touch.position;
				// Any touch counts as moving, even one outside the pad, and that stops the marker
				// from returning.
				moving							= true;

				float distance					= (m_vecCenter - fingerPos).magnitude;
		
				// Only touches within the pad radius plus the marker radius steer the pad.
				if(distance < m_centerRect.width / 2 + m_markerRect.width / 2)
				{
					Pressed						= true;
                    m_bDrawMarker               = true;
					
					// Places the marker on a ring whose radius is the pad radius minus the marker
					// radius, pointing toward the finger.
					m_vecMarkerPosition			= m_vecCenter - (m_vecCenter - fingerPos).normalized * (m_centerRect.width/2 - m_markerRect.width/2);
					
					// The angle of the vector from finger to centre is 0 when the finger is left
					// of centre and takes the sign of that vector's y; Offset is then added. E.g.
					// with Offset 15, a finger straight left gives 15, inside ±45, so Left; a
					// finger straight right gives 195, outside every range, so Right.
					m_fAngle					= Offset + Vector3.Angle(m_vecCenter - fingerPos, Vector3.right) * Mathf.Sign((m_vecCenter - fingerPos).y);

					Direction					= Direction4.Right;
					if(m_fAngle >= -HALF && m_fAngle < HALF)
						Direction				= Direction4.Left;
					else if(m_fAngle >= HALF && m_fAngle < 3 * HALF)
						Direction				= Direction4.Down;
					else if(m_fAngle >= -3 * HALF && m_fAngle < -HALF)
						Direction				= Direction4.Up;
                }
			}

			//Marker return
	   		if(!moving)
			{
				// Each frame covers 30% of the remaining angle toward the rest angle, with Offset
				// taken off.
				float target					= -Offset + ANGLES[(int)Direction];
				float speedAngle				= target - m_fAngle;
				m_fAngle						+= speedAngle * 0.3f;
				
				m_vecMarkerPosition				= m_vecCenter - (Quaternion.Euler(new Vector3(0, 0, m_fAngle)) * Vector3.right).normalized * (m_centerRect.width/2 - m_markerRect.width/2);
			}
		}
    }

	public void OnGUI()
	{
        if (!GuiManager.EnableUI)
        	return;
		
		// Drawing happens only on the mobile platform; Update still reads input on other
		// platforms.
		if(SkinManager.Platform != SkinManager.PlatformType.Mobile)
			return;

		// Alpha moves per OnGUI call; once the pad is hidden and alpha falls below 0, nothing is
		// drawn.
		m_fAlpha								+= Show ? 0.05f : -0.05f;
		if(m_fAlpha < 0)
		{
			m_fAlpha							= 0;
			return;
		}

		m_fAlpha								= Mathf.Clamp01(m_fAlpha);

		GUI.color								= new Color(1,1,1,m_fAlpha);  
		GUI.depth								= -1000;
		
        if(Analog)
        {
			Matrix4x4 oldMatrix					= GUI.matrix;

			// The pivot converts the centre back to GUI coordinates with y down; the old matrix is
			// restored afterwards so later GUI is not rotated.
			GUIUtility.RotateAroundPivot(Offset, new Vector3 (m_vecCenter.x, Screen.height - m_vecCenter.y, 0));
			GUI.DrawTexture(m_centerRect, m_arrButtonTextures[Pressed ? (int)Direction : (int) Direction4.Max]);

			GUI.matrix							= oldMatrix;
		}
    }
    #endregion

    #region Private Methods
    //Recalculate rects relative to a current resolution.
    //Edit this function if you want to change joystick or button sizes and positions
    private void SetupRects()
    {
        // The pad is two ScreenUnits wide, and the negative corner offset pushes it a tenth of a
        // unit past the screen edges.
        float szCenter							= ScreenManager.ScreenUnit * 2;
        float offsetFromCorner					= -ScreenManager.ScreenUnit * 0.1f;

        Rect bottomrightrect					= new Rect(Screen.width - szCenter - offsetFromCorner, Screen.height - szCenter - offsetFromCorner, szCenter, szCenter);
					
		// Mirrors the bottom-right rect to the bottom-left; e.g. on a 1000 by 600 screen with a
		// unit of 100, the right rect sits at x 810, y 410, so the pad sits at x -10 with size
		// 200.
		m_centerRect							= new Rect(Screen.width - bottomrightrect.x - bottomrightrect.width, bottomrightrect.y, bottomrightrect.width, bottomrightrect.height);
		
		m_leftRect								= new Rect(m_centerRect.xMin, m_centerRect.yMin, 					m_centerRect.width/2, 	m_centerRect.width/2); 
		m_topRect 								= new Rect(m_centerRect.xMin + m_centerRect.width/2, m_centerRect.yMin, 			m_centerRect.width/2, 	m_centerRect.width/2);
		m_rightRect 							= new Rect(m_centerRect.xMin + m_centerRect.width/2, m_centerRect.yMin+m_centerRect.width/2,m_centerRect.width/2, 	m_centerRect.width/2); 
		m_bottomRect 							= new Rect(m_centerRect.xMin, m_centerRect.yMax-m_centerRect.width/2, 				m_centerRect.width/2,	m_centerRect.width/2); 
		// The marker is a square 10% of the screen width on each side.
		m_markerRect							= new Rect(0, 0, 													Screen.width *0.1f, 	Screen.width *0.1f); 

		// The centre is stored in touch coordinates, with y measured up from the bottom, to match
		// Touch.position; e.g. for the pad above, GUI centre (90, 510) becomes (90, 90).
		m_vecCenter								= new Vector3(m_centerRect.center.x, Screen.height - m_centerRect.center.y, 0);
	}
	#endregion
}
