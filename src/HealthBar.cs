/*
 * Draws a floating health bar and name tag above a character, reading the character's
 * HealthBehaviour, and spawns a coloured floating number whenever the rounded health changes. Init
 * must receive the source before Update or OnGUI run, since both read it without a check. Update
 * tracks health and the max, resetting the bar's alpha on each change. OnGUI fades the bar and
 * places it at the character's projected screen position.
 */
using UnityEngine;

public class HealthBar : MonoBehaviour
{
	#region Components
	private			int								m_nValue			= 50;	                          	//Current Health Value
	private			int								m_nMin				= 0;			                      	//Minimal Health Value
	private			int								m_nMax				= 100;			                      	//Maximal Health Value
	private			float							m_fAlpha			= 1.0f;								//How visible it is
	private			float							m_fOffset			= 0;								//Vertical offset
	private			float							m_fInitialWidth		= 0;

	private			HealthBehaviour					m_object							;					//Object that defines health
	
	private			Rect							m_backRect							;
	private			Texture							m_texture							;					//Health bar texture
     
    private	        GUIStyle                        m_nameStyle                         ;                   //Object name Style
	#endregion
    
    #region Main Methods
 	 
    public void Awake()
    {
        DebugManager.Print("HealthBar::Awake()");
		m_texture									= Resources.Load<Texture2D>("rect");

        // The bar and its vertical lift scale with ScreenUnit, so they keep the same share of the
        // screen at any resolution.
        float sz									= ScreenManager.ScreenUnit;
        m_backRect									= new Rect(0, 0, 
                                                            sz * 0.8f, 
                                                            sz * 0.07f);
        m_fOffset									= sz * 0.5f;
    }
	
	 /// <summary>
	 /// Init with the specified source.
	 /// </summary>
	 /// <param name="source">Source.</param>
	public void Init(HealthBehaviour source)
	{	
		m_object									= source;

        //Object Name Style
		m_nameStyle									= new GUIStyle();
		m_nameStyle.normal.textColor				= Color.white;
        m_nameStyle.fontSize						= TextManager.ResizeText(25);
        m_nameStyle.font							= TextManager.GetInstance().GetFont("Default");
	}
	#endregion

	#region Update
	 public void Update()
	 {
		 // Health is rounded, and negative health counts as 0.
		 int val									= Mathf.Clamp( Mathf.RoundToInt(m_object.Health), 0, int.MaxValue);

		 if(m_nValue != val)
		 {
            int Diff                                = val - m_nValue;
            
            // WorldToScreenPoint measures y upward while GUI y grows downward, hence Screen.height
            // minus y here and in OnGUI.
            Vector2 position                        = Camera.main.WorldToScreenPoint(m_object.gameObject.transform.position);

			// Diff is signed; e.g. a drop from 80 to 65 shows -15 in red, and a rise from 65 to 80
			// shows +15 in green.
			TextManager.GetInstance().Add
				(
				new Vector3(position.x, Screen.height - position.y),
				Diff,
                Diff > 0 ? Color.green : Color.red,
				5.0f 
				);
            
            m_fAlpha								= 1.0f;

			m_nValue								= val;
		 }
		 
		 m_nMin										= 0;	
		 // The max is reread every frame, so a changed MaxHealth resizes the fill at once.
		 m_nMax										= (int)m_object.MaxHealth;
	 }

	 public void OnGUI()
	 {
        if(!m_object.Visible)
			return;
		
		//Fadeout the bar
        m_fAlpha									-= m_nValue == 0 ? 0.03f : 0.003f;
						 
		Vector2 pos									= Camera.main.WorldToScreenPoint(m_object.gameObject.transform.position);
                
        // The name tag sits three bar heights above the bar; the fill starts at the same x as the
        // back and its width is the health share, e.g. 80 of 100 fills 80% of the back width.
        Rect nameRect								= new Rect(pos.x - m_backRect.width/2, Screen.height - pos.y - m_fOffset - m_backRect.height * 3, 
                                                            m_backRect.width, m_backRect.height),
			backRect								= new Rect(pos.x - m_backRect.width/2, Screen.height - pos.y - m_fOffset, 
                                                            m_backRect.width, m_backRect.height),
			frontRect								= new Rect(pos.x - m_backRect.width/2, Screen.height - pos.y - m_fOffset, 
                                                            m_backRect.width * ((float)m_nValue/m_nMax), m_backRect.height);
        
        //Name tag
        GUI.color									= new Color (1,1,1, m_fAlpha - 0.4f);
        GUI.Label(nameRect, m_object.name, m_nameStyle);
        
        GUI.color									= new Color (0.2f,0,0.2f, 0.1f + m_fAlpha);
        GUI.DrawTexture(backRect , m_texture);
        
        GUI.color									= new Color (0.8f,0,0.2f, 0.2f + m_fAlpha);
        GUI.DrawTexture(frontRect, m_texture);
	 }
	 #endregion

	#region Attribute Setters/Getters
	 public void SetValue(int value)
	 {
		// Sets the shown value without a floating number; if it differs from the rounded health,
		// Update replaces it on the next frame and spawns a number for the difference.
		if(m_nValue == value)
			return;

		m_nValue									= value;
     }
    #endregion
}
