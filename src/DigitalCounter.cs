/*
 * Shows an integer as a row of digit images drawn with the immediate-mode GUI, counting the shown
 * value toward a target instead of jumping to it. Init or SetValue sets the target. Each frame,
 * Update fades alpha toward the Show state and, every few frames, moves the shown value closer to
 * the target. OnGUI draws through the static Draw, which other code can also call directly. The
 * digit textures are loaded on first use and shared by all instances.
 */
using UnityEngine;

public class DigitalCounter : MonoBehaviour 
{
    #region Constants
    //Default value for delayed counting
    public	const float									COUNTER_DELAY = 3.0f;
    #endregion

    #region Enumerations
    public enum Anchor { UpLeft, UpRight, DownLeft, DownRight }
	#endregion

	#region Attributes
	private static	Texture2D[]							m_arrTextures;						//Image for each digit

	//For display proposes
	private			int									m_nGuiDepth			= -999;
	private			int									m_nValue			= 0;				//Number to display
	private			int									m_nTarget			= 0;				//Number we want to achieve

	private			Vector2								m_vecPosition		= Vector2.zero;		//Position in GUI coordinates
	private         float                               m_fSize				= 1.0f;				//Image size in pixels (47 is default)
	private         float                               m_fKerning			= 1.0f;				//horizontal margins between symbols

	private         Anchor                              m_Anchor							;		//Where the anchor is

	//Counter related
	private			float								m_fCounter			= 0;
	
	//Visibility
	private			float								m_fAlpha			= 0;                //Animate-in/animate-out
	private			bool								m_bShow				= false;
	#endregion

	#region Properties
	public static Texture2D[]						    Textures
	{
		get
		{
			if (m_arrTextures == null)
            {
				// Loads digits/0 through digits/9, so a digit's value is its index.
				m_arrTextures 		= new Texture2D[10];
				for (int i = 0; i < 10; i++)
					m_arrTextures[i]= Resources.Load<Texture2D>("digits/" + i);
			}

			return m_arrTextures;
		}
	}
	#endregion

	#region Main Methods
	void Start ()
    {
	
	}
	
	void Update ()
    {
		//Fade-in and out
		if (m_bShow && m_fAlpha < 1.0f)
			m_fAlpha += 0.05f;
		if (!m_bShow && m_fAlpha > 0.0f)
            m_fAlpha -= 0.05f;

		//Counter value
		if (m_nTarget != m_nValue)
		{
            // Large gaps close by halving and small ones by one; e.g. counting from 0 to 100 shows
            // 50, 75, 87, then 88, 89 and so on.
            int delta			= Mathf.Abs(m_nTarget - m_nValue);
			delta				= delta < 15 ? 1 : delta / 2;

            // smoothDeltaTime times 60 counts roughly in 60 fps frames, so at that rate a step
            // happens about every three frames.
            if (m_fCounter < COUNTER_DELAY)
				m_fCounter += Time.smoothDeltaTime * 60.0f;
			else
			{
				m_fCounter		= 0;
				m_nValue		+= m_nValue < m_nTarget ? delta : m_nValue > m_nTarget ? -delta : 0;
			}
		}
	}
		
	void OnGUI()
	{
        if (!GuiManager.EnableUI)
        	return;
		
		GUI.depth				= m_nGuiDepth;
		Draw(m_vecPosition, m_nValue, m_fSize, m_fKerning, m_fAlpha, m_Anchor);
	}
	#endregion
	
	#region Interface
	public void Init(Vector2 pos, int val, float sz, float kern, Anchor anch, int depth = -999)
	{
		m_nGuiDepth				= depth;
		m_vecPosition			= pos;
		m_nTarget				= val;
		m_fSize					= sz;
		m_fKerning 				= kern;
		m_Anchor				= anch;
	}

	public void SetValue(int val)
	{
		m_nTarget				= val;
	}

	public void Show(bool show)
	{
		m_bShow 				= show;
	}

    public static void Draw(Vector2 position, int number = 47995, float size = 47, float kerning = 1, float alpha = 1, Anchor anchor = Anchor.UpLeft)
    {
        Draw(position, number.ToString(), size, kerning, alpha, anchor);
    }

    public static void Draw(Vector2 position, string number = "47995", float size = 47, float kerning = 1, float alpha = 1, Anchor anchor = Anchor.UpLeft)
    {	
		// GUI.color stays set for every later GUI draw in this pass, not only for these digits.
		GUI.color					= new Color(1, 1, 1, alpha);

        // Each glyph is size wide and 1.5 times as tall.
        float cWidth				= size,
                cHeight				= size * 1.5f;

		float xStart				= 0;
		float yStart				= 0;
		int	xDir					= 1;
		int iStart					= 0;
		int iEnd					= 0;
		
		//Relative coordinates
		switch(anchor)
		{
			// Right anchors start one glyph left of the position and walk the string backwards, so
			// the last digit ends at the anchor; down anchors raise the row by its height; e.g.
			// UpRight at x 500 with size 47 puts the last digit at 453 and the one before it at
			// 406.
			case Anchor.UpLeft:		xStart = position.x;			yStart = position.y;				xDir =  1;	iStart = 0;					iEnd = number.Length;		break;
			case Anchor.UpRight:    xStart = position.x - cWidth;   yStart = position.y;				xDir = -1;	iStart = number.Length - 1;	iEnd = -1;					break;
			case Anchor.DownLeft:	xStart = position.x;			yStart = position.y - cHeight;		xDir =  1;	iStart = 0;					iEnd = number.Length;		break;
			case Anchor.DownRight:  xStart = position.x - cWidth;   yStart = position.y - cHeight;		xDir = -1;	iStart = number.Length- 1;	iEnd = -1;					break;
		}

		int iDraw		            = 0;
        for (int i = iStart; xDir > 0 ? i < iEnd : i > iEnd ; i += xDir)
        {
            // Each character becomes a texture index, so the string must hold only the digits 0 to
            // 9.
            int digit		        = (int)(char.GetNumericValue(number[i]));
			// Kerning scales the spacing between glyphs, not their size.
			GUI.DrawTexture(new Rect(xStart + iDraw * cWidth * xDir * kerning, yStart, cWidth, cHeight), Textures[digit]);
			
            iDraw++;
		}
	}
	#endregion
}
