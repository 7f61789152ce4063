/*
 * Base for full screens that register themselves with ScreenManager when they wake and unregister
 * when they are destroyed. Each screen is identified by m_strName, which defaults to the runtime
 * type name. Awake also reports a screen view to TrackingManager for every screen except the one
 * named "MainLogic". AnimateIn and AnimateOut run their callback at once; subclasses can override
 * them to hold the callback until a transition ends.
 */
using UnityEngine;

public class BaseScreen : MonoBehaviour
{
	public delegate void ButtonCallback();

	#region Attributes
	/// <summary>
	/// Read through InGame and IsSkippable; both stay false unless a subclass sets them.
	/// </summary>
	protected	bool		m_bInGame								= false;
	protected	bool		m_bSkipNavigation						= false;

	protected string 	m_strName								= string.Empty;
	protected string 	m_strLabel								= string.Empty;
	protected string 	m_strBackName							= string.Empty;

	protected Ticker.ItemList m_arrKeyMappings					= null;
	#endregion

	#region MonoBehaviours
	public virtual void Awake()
	{
		DebugManager.Print("BaseScreen::Awake()", m_strName);
		// A subclass that sets m_strName before calling base.Awake keeps its own name, which is
		// then used for both registration and tracking.
		if (m_strName == string.Empty)
			m_strName											= GetType().Name;

		ScreenManager screenManager 							= ScreenManager.GetInstance();
		// Either manager may be absent, so a screen can still wake without them.
		if (screenManager != null)
			screenManager.RegisterScreen(this);

		TrackingManager trackingManager							= TrackingManager.GetInstance();
		if(trackingManager != null && m_strName != "MainLogic")
			trackingManager.Track(TrackingManager.TrackingType.Screen, m_strName);
	}
	
	public virtual void AnimateIn(ButtonCallback cbAnimateIn)
	{
		// The callback runs synchronously, so code after this call in the caller already sees the
		// transition as finished.
		DebugManager.Print("BaseScreen::AnimateIn()", cbAnimateIn);
        //Call the callback immediately
        //You can override this method to handle delayed transition
        if (cbAnimateIn != null)
		    cbAnimateIn();
	}

	public virtual void AnimateOut(ButtonCallback cbAnimateOut)
	{
		DebugManager.Print("BaseScreen::AnimateOut()", cbAnimateOut);
		//Call the callback immediately
		//You can override this method to handle delayed transition
		if (cbAnimateOut != null)
			cbAnimateOut();
	}

	public virtual void HandleSwipe(ScreenManager.SwipeDirection dir, float magnitude)
	{
		DebugManager.Print("BaseScreen::HandleSwipe()", dir);
	}

	public virtual void HandlePress(int index)
	{
		DebugManager.Print("BaseScreen::HandlePress()", index);
    }
	#endregion

	public bool InGame()					{ return m_bInGame; 					 }
	public string GetLabel()				{ return m_strLabel; 					 }
	public string GetName()					{ return m_strName; 					 }
	public void SetBackName(string backName){ m_strBackName = backName;				 }
	public string GetBackName()				{ return m_strBackName;					 }
	public Ticker.ItemList GetKeyMappings()	{ return m_arrKeyMappings;				 }

	//We get here after actual destruction. Do not use this method to provide further dependency in other destructors
	//To execute something before ScreenManager, use OnEnable() from functions that need particular order
	public virtual void OnDestroy()			{ if (ScreenManager.GetInstance() != null) ScreenManager.GetInstance().UnregisterScreen(this);}

    public bool IsSkippable()				{ return m_bSkipNavigation;					}
    public virtual float GetSwipeSensitivity() { return ConstantManager.EPS;             }
}
