/*
 * Fades a full-screen black overlay in or out, with an optional loading icon centred over it, and
 * runs Callback once the fade has passed its end. Init chooses the direction and resets alpha.
 * OnGUI advances alpha on each call and draws the overlay. SetTexture picks the icon and the step
 * size, and Init calls it only when no icon is loaded yet.
 */
using UnityEngine;

public class Dimmer : MonoBehaviour
{
    #region Constants
    private const float							SPEED = 0.04f;
    #endregion

    #region Components
    public Util.GenericCallback		            Callback;

	#region Drawing Attributes
	Rect									        m_fullScreen;
    Rect									        m_loadingRect;

    float									        m_fAlpha			= 0.0f;

    #region Textures
    Texture2D								        m_texDimmer;		//Dimmer texture
    Texture2D								        m_texIcon;			//Loading icon texture
	#endregion

	#region Extra Parameters
	bool									        m_bShowIcon			= true;
	bool									        m_bAnimate			= true;
    #endregion

    float									        m_fAlphaInc			= SPEED;
    float									        m_fSpeed			= SPEED;
    #endregion
    #endregion
    
    #region Mono Behaviours
    public void Awake ()
    {
		DebugManager.Print	("Dimmer::Awake()");
		m_fullScreen									= new Rect(0, 0, Screen.width, Screen.height);
        // The icon uses the middle 30% of the screen, with 35% margins on each side.
        m_loadingRect				    				= new Rect(Screen.width *.35f, Screen.height *.35f, Screen.width *.3f, Screen.height *.3f);
        m_texDimmer										= Resources.Load<Texture2D>("rect");
    }

    public void Update()
    {
    }
	#endregion
	
	#region Main
	/// <summary>
	/// Initializes the dimmer.
	/// </summary>
	/// <param name="animateIn">if set to <c>true</c> animate in.</param>
	/// <param name="showIcon">if set to <c>true</c> show icon.</param>
	/// <param name="animate">if set to <c>true</c> animate.</param>
	public void Init( bool animateIn, bool showIcon = true, bool animate = true)
	{
		m_bAnimate										= animate;

		if(animateIn)
		{
			// With animateIn, alpha starts at 1.1 and falls, lifting the black overlay; otherwise
			// it starts at 0 and rises to cover the screen. The step comes from m_fSpeed, so
			// calling SetTexture before Init changes the speed used here.
			m_fAlpha									= 1.1f;
			m_fAlphaInc									= -m_fSpeed;
		}
		else
		{
			m_fAlpha									= 0;
			m_fAlphaInc									= m_fSpeed;
        }

        m_bShowIcon                                     = showIcon;

        if(m_texIcon == null)
            SetTexture();
	}

    //Set a loading texture for particular screen for esthetic effect
    public void SetTexture(string tex = "gears", float speed = SPEED)
    {
        m_texIcon                                       = Resources.Load<Texture2D>("ui/" + tex);
        m_fSpeed                                        = speed;
    }
	#endregion	

    #region OnGUI
    public void OnGUI()
    {   
        if(m_bAnimate)
            m_fAlpha									+= m_fAlphaInc;

		GUI.depth										= -1000;
		// The overlay alpha is clamped, while the icon below uses the raw value.
		GUI.color										= new Color(0, 0, 0, Mathf.Clamp01(m_fAlpha));
        GUI.DrawTexture(m_fullScreen, m_texDimmer, ScaleMode.StretchToFill);

        if(m_bShowIcon && null != m_texIcon)
        {
            GUI.color									= new Color(1, 1, 1, m_fAlpha);
            GUI.DrawTexture(m_loadingRect, m_texIcon, ScaleMode.ScaleToFit);
        }

        // The limits 1.1 and -0.1 lie beyond the visible range, so the fully black or fully clear
        // state is drawn a few times first; e.g. starting at 1.1 with steps of 0.04, alpha drops
        // below -0.1 after 30 calls.
        if(m_fAlpha > 1.1f || m_fAlpha < -0.1f)
        {   
            if(Callback != null)
            {
                Callback();
                // Cleared after running, so the callback fires once even though alpha keeps moving
                // past the limit.
                Callback								= null;
            }
        }
    }
    #endregion
}
