/*
 * Shows a top-level overlay that fades in and out, picks a settings or home icon from the root
 * navigation state, and handles the back action. Start loads the icons, lays out rects through
 * ScreenResized and subscribes to scene loads to refresh the stored screen name. Update chooses
 * the icon each frame. OnGUI fades the overlay and, after a half-second delay, flags the home
 * button on screens other than the main and hat-opening screens. BackButton quits, asks for
 * confirmation or navigates back, depending on the root state.
 */
#define DEBUGMODE

using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;

//-----------------------------------------
public class PurchaseOverlay : BaseOverlay
{
	//assets
	public Font OverlayFont;
	
	//style
	GUIStyle m_stlButtons;
	
	//textures
	private Texture2D m_texCurrent;
	private Texture2D m_texBack;
	private Texture2D m_texSettings;
	
	//static strings
	string m_strLevelName = "Purchase Overlay";

	//rects
	Rect m_recTitle;
	Rect m_recBack;

	//values
	float m_fAlpha;

	/// <summary>
	/// Set by the delayed action in OnGUI and cleared immediately on the main and hat-opening
	/// screens.
	/// </summary>
	private bool m_bShowHomeButton = false;

	/// <summary>
	/// True while a delayed home-button update is pending, so OnGUI starts only one coroutine at a
	/// time.
	/// </summary>
	bool m_bSwitchingState = false;
	
	//--------------------
	public override void Start()
	{
		base.Start();
		DebugManager.Print("PurchaseOverlay::Start()");

		m_stlButtons = new GUIStyle();

		m_texBack = Resources.Load<Texture2D>("ui/home_button");
		m_texSettings = Resources.Load<Texture2D>("ui/settings_button");

		ScreenResized();

		// The screen name is refreshed after each scene load.
		SceneManager.sceneLoaded += LevelWasLoaded;
	}
	
	//----------------------
	public override void ScreenResized()
	{
		DebugManager.Print("PurchaseOverlay::ScreenResized()");

		float fButtonWidth = (SkinManager.Platform != SkinManager.PlatformType.Mobile) ? (ScreenManager.ScreenUnit * 0.8f) : (ScreenManager.ScreenUnit);
		
		float fButtonHeight = ScreenManager.ScreenUnit * 2.0f;
		float fButtonWidthFull = ScreenManager.ScreenUnit * (ScreenManager.MaxScreenUnits - 1);
		
		// A square 0.4 screen units wide, 0.1 units from the top and 0.2 units in from the right
		// edge.
		m_recBack = new Rect(Screen.width - ScreenManager.ScreenUnit * 0.6f, ScreenManager.ScreenUnit * 0.1f,
			ScreenManager.ScreenUnit * 0.4f, ScreenManager.ScreenUnit * 0.4f);
		
		m_recTitle = new Rect(Screen.width - ScreenManager.ScreenUnit,
			ScreenManager.ScreenUnit * 0.5f,
			fButtonWidthFull,
			m_recBack.height);
	}

	//----------------------
	public void LevelWasLoaded(Scene level, LoadSceneMode mode)
	{
		m_strLevelName = ScreenManager.GetInstance().GetScreenName();
	}

	//---------------------
	public void Update()
	{
		// Escape reaches BackButton through ScreenManager's Back poll (Escape is bound to both).
		m_texCurrent = NavManager.GetInstance().GetRootState().Id.Contains("MainScreen") ? m_texSettings : m_texBack;
	}
	
	//---------------------
	public void OnGUI()
	{
		if(GuiManager.EnableUI == false)
		{
			return;
		}
		
		if(m_bVisible)
			m_fAlpha += 0.02f;
		else
			m_fAlpha -= 0.02f;
		
		m_fAlpha = Mathf.Clamp01(m_fAlpha);

		if(m_bVisibleQuick)
		{
			// The quick flag skips the fade and snaps alpha to fully shown or fully hidden.
			m_fAlpha = m_bVisible == true ? 1 : 0;
			m_bVisibleQuick = false;
		}

		// Below 0.01 the overlay counts as invisible and nothing further runs.
		if(m_fAlpha < 0.01f)
		{
			return;
		}

		//Make sure the world gui doesn't go in the way of our purchase ui
		GUI.depth = -500;
		GUI.color = new Color(1, 1, 1, m_fAlpha);

		//home
		if(m_bSwitchingState == false)
		{
			string strRootID = NavManager.GetInstance().GetRootState().Id;
			if(strRootID.Contains("MainScreen") == false && strRootID.Contains("HatOpeningScreen") == false)
			{
				// While on other screens, a new half-second delay starts each time the previous
				// one finishes.
				StartCoroutine(Util.ExecuteDelayed(() => {
					m_bShowHomeButton = true;
					m_bSwitchingState = false;
				}, 0.5f));
				m_bSwitchingState = true;

			}
			else
				m_bShowHomeButton = false;
		}
	}
		
	public override void SetVisible(bool visible)
	{
		DebugManager.Print("PurchaseOverlay::SetVisible() " + visible);
		base.SetVisible(visible);
	}
		
	//-----------------------
	public void BackButton(bool fromBack = false)
	{
		DebugManager.Print("PurchaseOverlay::BackButton()");
		// Back presses are ignored while any popup is up.
		if(PopupManager.GetInstance().IsShowing())
			return;

		string rootID = NavManager.GetInstance().GetRootState().Id;

		string stateID = NavManager.GetInstance().GetCurrentState().Id;

		//If we are on the main screen and we press back, just close the game
		if(rootID.Contains("MainScreen"))
		{
			// The click sound is requested just before quitting.
			SoundManager.GetInstance().PlaySound("snd_buttonclick", false, 0.4f, false);
            Application.Quit();
		}

		//if going back from the resume popup in the infinite level UI
		else if(rootID.Contains("InfiniteLevel"))
		{
			// Online states under the infinite level ignore back entirely.
			if(stateID.Contains("Online"))
				return;
            
			Popup popup = PopupManager.GetInstance().CreatePopup(PopupManager.PopupType.Default);
			popup.SetTitle("Are you sure?");
			// Confirming navigates back and closes the popup; cancelling leaves the state
			// unchanged.
			popup.OKCallback = () => {
				NavManager.GetInstance().SendEvent("back");
				PopupManager.GetInstance().Hide();
			};
			PopupManager.GetInstance().Show(popup);
		}
		else
			NavManager.GetInstance().SendEvent("back");
	}
}
