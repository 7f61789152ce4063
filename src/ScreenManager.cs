/*
 * Keeps one persistent screen controller that tracks the active BaseScreen, a back-navigation
 * stack of scene names and the live touches, and turns these into scene changes and swipe events.
 * A screen registers itself when shown, which sets the ticker's key mappings and plays its entry
 * animation. Go and GoBack play the current screen's exit animation, then LoadLevel records the
 * expected scene name and starts an asynchronous load. When the load completes, LevelWasLoaded
 * re-enables input and trims the stack, or retries if a different scene came up. Each frame,
 * Update handles orientation, resizes, the Back action and swipe detection on tracked touches.
 */
using UnityEngine;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

public class ScreenManager : MonoBehaviour
{
    #region Static content
    /// <summary>
    /// Fraction of screen height above which a swipe's start point is rejected; on a
    /// 1000-pixel-high screen, swipes starting above y = 870 are ignored (Unity touch y grows
    /// upward, so this is the top strip).
    /// </summary>
    public static float UpperMargin = 0.87f;
    /// <summary>
    /// Set in Awake to the shorter screen side divided by MaxScreenUnits, e.g. 1080x1920 gives 1080
    /// / 5 = 216.
    /// </summary>
    public static float ScreenUnit = 0f;
    public static float MaxScreenUnits = 5f;
    public static bool Landscape = false;
    public enum SwipeDirection
    {
        Up = 0,
        Down = 1,
        Right = 2,
        Left = 3,
        Both = 4,
        None = 5
    }
    /// <summary>
    /// Per-finger record kept by CheckInput; InitialPosition is fixed at creation while Update
    /// refreshes phase and position, so Magnitude is the distance from first contact. Used marks a
    /// touch that has already produced a swipe.
    /// </summary>
    public class TouchInformation
    {
        public bool Used;
        public TouchPhase CurrentPhase;
        public Vector3 InitialPosition;
        public Vector3 CurrentPosition;
            
        public TouchInformation(Touch touch)
        {
            // Update runs first and InitialPosition takes the same point, so Magnitude starts at
            // zero.
            Update(touch);
            InitialPosition = touch.position;
        }

        public float Magnitude
        {
            get { return (CurrentPosition - InitialPosition).magnitude; }
        }

        public void Update(Touch touch)
        {
            CurrentPhase = touch.phase;
            CurrentPosition = touch.position;
        }
    }
    #endregion

    /// <summary>
    /// Set by the first Awake; any later instance destroys its own GameObject.
    /// </summary>
    private static ScreenManager instance;
    public static ScreenManager GetInstance() { return instance; }

    public GUISkin GuiSkin;
    public GameObject SpinnerTemplate;

    private bool m_bSwiping = false;
    private bool m_bEventSent = false;
    private Vector2 m_vecLastPosition = Vector2.one;
    private BaseScreen m_currentScreen = null;
    private int m_nFadeTimer = 0;
    /// <summary>
    /// True from the start of an exit animation until AnimateOutFinished or LoadLevel; Go and
    /// GoBack refuse to start another transition while it is set.
    /// </summary>
    private bool m_bAnimatingOut = false;
    /// <summary>
    /// Last seen screen size; both start at zero, so the first Update reports a resize.
    /// </summary>
    private float m_fCurrentHeight;
    private float m_fCurrentWidth;
    private Ticker.ItemList m_arrKeyMappings;
    private Ticker m_ticker;
    /// <summary>
    /// Static, so one flag gates every instance; Go, GoBack and most of Update return early while
    /// it is set, and each scene load clears it.
    /// </summary>
    private static bool s_bInputDisabled = false;
    private static float m_fOverlayCounter = (ConstantManager.OVERLAY_DELAY/10f);
    /// <summary>
    /// Names of visited screens, newest last; RegisterScreen appends, GoBack and LevelWasLoaded pop
    /// from the end.
    /// </summary>
    private List<string> m_arrScreenList = new List<string>();
    /// <summary>
    /// Name given to the last LoadLevel, reset to empty once the loaded scene matches it, so
    /// LevelWasLoaded can tell loads started here from others.
    /// </summary>
    private string m_strLevelToLoad = string.Empty;
    private static float s_fBottomMargin = ConstantManager.SCREEN_BOTTOM_MARGIN;

    void Awake()
    {
        DebugManager.Print("ScreenManager::Awake()", instance);
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            GameObject.Destroy(gameObject);
            return;
        }

        // Keeps the manager, its stack and its ticker alive across Single-mode scene loads.
        DontDestroyOnLoad(this);

        m_arrScreenList = new List<string>();
        m_ticker = gameObject.AddComponent<Ticker>();

        Application.targetFrameRate = 60;
        Landscape = Screen.width > Screen.height;
        float min = Mathf.Min(Screen.height, Screen.width);
        ScreenUnit = min / MaxScreenUnits;

        // LevelWasLoaded runs after every scene load, including loads not started by this class.
        SceneManager.sceneLoaded += LevelWasLoaded;
    }

    /// <summary>
    /// Calls to this method are removed at compile time unless DEBUGMODE is defined.
    /// </summary>
    [Conditional("DEBUGMODE")]
    private void PrintScreenStack()
    {
        string str = "[";
        foreach (string screen in m_arrScreenList)
            str += " "+ screen;
        str += " ]";
        DebugManager.Print("ScreenManager::ScreenStack()", str);
    }

    public void RegisterScreen(BaseScreen screen)
    {
        DebugManager.Print("ScreenManager::RegisterScreen()", screen);

        // A screen still registered is only logged; it is replaced anyway.
        if (m_currentScreen != null)
        {
            DebugManager.Print("ScreenManager::RegisterScreen()", "ERROR", "Screen register without unregistration!", screen.GetName());
        }
        
        m_currentScreen = screen;
        // Skipped if already in the stack or skippable, so revisits add no duplicate and skippable
        // screens are never returned to through the stack.
        if (!m_arrScreenList.Contains(m_currentScreen.GetName())
            && !m_currentScreen.IsSkippable())
        {
            m_arrScreenList.Add(m_currentScreen.GetName());
        }

        m_ticker.SetKeyMappings(m_currentScreen.GetKeyMappings(), false);
        m_currentScreen.AnimateIn(null);
    }
    
    public void UnregisterScreen(BaseScreen screen)
    {
        DebugManager.Print("ScreenManager::UnregisterScreen()", screen);
        
        // A mismatch is only logged; the current screen and ticker mappings are cleared
        // regardless.
        if (m_currentScreen != screen)
        {
            DebugManager.Print("ScreenManager::UnregisterScreen()", "ERROR", "Screen unregister without unregistration!", screen.GetName());
        }
        m_ticker.SetKeyMappings(null, false);
        m_currentScreen = null;
    }

    public void ShowKeyMappings(bool visible, bool center = false)
    {
        m_ticker.SetVisible(visible, center);
    }

    public void SetKeyMappings(Ticker.ItemList keys, bool hold = false)
    {
        m_ticker.SetKeyMappings(keys, hold);
    }

    public GUISkin GetDefaultSkin()
    {
        return GuiSkin;
    }

    public GameObject GetSpinnerTemplate()
    {
        return SpinnerTemplate;
    }

    /// <summary>
    /// Does not push the target; the stack grows only when the new scene's screen calls
    /// RegisterScreen.
    /// </summary>
    public void Go(string scene)
    {
        PrintScreenStack();
        
        DebugManager.Print("ScreenManager::Go()", scene);

        if (s_bInputDisabled || m_bAnimatingOut)
        {
            return;
        }

        if (m_currentScreen != null)
        {
            m_bAnimatingOut = true;
            // The scene load waits until the screen's exit animation calls back.
            m_currentScreen.AnimateOut(delegate { AnimateOutFinished(scene); });
        }
        else
        {
            AnimateOutFinished(scene);
        }
    }

    public void GoBack()
    {
        DebugManager.Print("ScreenManager::GoBack()", s_bInputDisabled);

        if (s_bInputDisabled)
        {
            DebugManager.Print("ScreenManager::GoBack()", "ABORTED", "input disabled");
            return;
        }

        if (m_bAnimatingOut)
        {
            DebugManager.Print("ScreenManager::GoBack()", "ABORTED", "already in transition");
            return;
        }

        PrintScreenStack();

        string lastName = string.Empty;

        // An open popup consumes the back action.
        if (PopupManager.GetInstance().IsShowing())
        {
            PopupManager.GetInstance().Hide();
            return;
        }

        try
        {
            // Pops until a name differs from the current screen. Stack [Main, Shop, Item] on Item
            // pops Item, then Shop, leaving [Main] with lastName Shop, which is re-pushed when
            // Shop registers. An empty stack or null current screen ends the loop by an exception
            // the empty catch swallows, leaving the last name popped, or empty.
            do
            {
                int index = m_arrScreenList.Count - 1;
                lastName = m_arrScreenList[index];
                m_arrScreenList.RemoveAt(index);
            }
            while (lastName.Equals(m_currentScreen.GetName()));
        }
        catch (Exception)
        {
        }

        if (m_currentScreen != null)
        {
            // The stack held nothing but the current screen, so back leads to QuitScreen.
            if (lastName.Equals(m_currentScreen.GetName()))
            {
                lastName = "QuitScreen";
            }
            // A screen's back name overrides the stack: entries are popped until that name is on
            // top, then it is popped too, since it is pushed again on registration. Stack [Main,
            // List] with back name Main becomes [].
            if (m_currentScreen.GetBackName() != string.Empty)
            {
                if (m_arrScreenList.Count > 0)
                {
                    while(m_arrScreenList.Count > 0 && m_arrScreenList[m_arrScreenList.Count - 1] != m_currentScreen.GetBackName())
                    {
                        m_arrScreenList.RemoveAt(m_arrScreenList.Count - 1);
                    }
                    
                    if (m_arrScreenList.Count > 0)
                    {
                        m_arrScreenList.RemoveAt(m_arrScreenList.Count - 1);
                    }
                }
                lastName = m_currentScreen.GetBackName();
            }
            DebugManager.Print("ScreenManager::GoBack()", "ANIMATING OUT", m_currentScreen.GetName(), lastName);
            m_bAnimatingOut = true;
            // lastName is captured by the delegate, so the value chosen above is the one loaded
            // after the animation.
            m_currentScreen.AnimateOut(delegate { AnimateOutFinished(lastName); });
        }
        else
        {
            DebugManager.Print("ScreenManager::GoBack()", "GOING TO", lastName);
            LoadLevel(lastName);
        }
    }

    private void AnimateOutFinished(string sceneName)
    {
        DebugManager.Print("ScreenManager::AnimateOutFinished()", sceneName);
        m_bAnimatingOut = false;
        LoadLevel(sceneName);
    }

    /// <summary>
    /// Frees unused assets and forces a garbage collection before loading; Single mode replaces all
    /// loaded scenes.
    /// </summary>
    private void LoadLevel(string sceneName)
    {
        DebugManager.Print("ScreenManager::LoadLevel()", sceneName);
        m_bAnimatingOut = false;
        m_strLevelToLoad = sceneName;
        Resources.UnloadUnusedAssets();
        GC.Collect();
        SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Single);
    }

    public void LevelWasLoaded(Scene level, LoadSceneMode mode)
    {
        PrintScreenStack();

        // Uses the active scene's name rather than the level argument.
        string loadedLevelName = SceneManager.GetActiveScene().name;
        DebugManager.Print("ScreenManager::OnLevelWasLoaded()", loadedLevelName);

        SetInputEnabled(true);

        if (loadedLevelName != m_strLevelToLoad && m_strLevelToLoad != string.Empty)
        {
            //Not all levels use the screenmanager to load, resulting in potential infinite 
            //LoadLevel loop if m_strLevelToLoad hasn't been reset, check that.
            DebugManager.Assert(false, "Tried to load "+m_strLevelToLoad+", loaded "+ loadedLevelName+" instead","ASSERT SM");
            LoadLevel(m_strLevelToLoad);
        }
        else
        {
            //this code is here to skip super special screens during back navigation
            //it is strange stack logic with no common sense - but it does the trick
            if (m_strLevelToLoad == "MainScreen")
            {
                // Reaching MainScreen through this class resets the stack to just that entry.
                m_arrScreenList.Clear();
                m_arrScreenList.Add("MainScreen");
            }
            else if (m_arrScreenList.Count > 1)
            {
                // With two or more entries, everything above the topmost occurrence of the loaded
                // name is dropped, keeping at least one entry: [Main, A, B, C] loading A becomes
                // [Main, A].
                if (m_arrScreenList.Contains(m_strLevelToLoad))
                {
                    while (m_arrScreenList.Count > 1 && m_arrScreenList[m_arrScreenList.Count - 1] != m_strLevelToLoad)
                    {
                        m_arrScreenList.RemoveAt(m_arrScreenList.Count - 1);
                    }
                }
            }
            // Cleared so later loads not started here are not treated as mismatches.
            m_strLevelToLoad = string.Empty;
        }
    }

    public BaseScreen GetScreen()
    {
        return m_currentScreen;
    }

    public string GetScreenLabel()
    {
        if (m_currentScreen == null)
        {
            return string.Empty;
        }
        return m_currentScreen.GetLabel();
    }

    public string GetScreenName()
    {
        if (m_currentScreen == null)
        {
            return string.Empty;
        }
        return m_currentScreen.GetName();
    }

    public void Update()
    {
        // Any other orientation setting is reset to auto-rotation, and a portrait reading then
        // switches to LandscapeLeft.
        if (Screen.orientation != ScreenOrientation.AutoRotation)
        {
            Screen.orientation = ScreenOrientation.AutoRotation;
            if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
            {
                Screen.orientation = ScreenOrientation.LandscapeLeft;
            }
        }

        // Notifies OverlayManager once per size change.
        if (Screen.width != m_fCurrentWidth || Screen.height != m_fCurrentHeight)
        {
            m_fCurrentHeight = Screen.height;
            m_fCurrentWidth = Screen.width;

            OverlayManager.GetInstance().ScreenResized();
        }

        if (s_bInputDisabled)
            return;

        if (InputManager.GetInstance().Get(InputManager.ActionType.Back, true))
        {
            //order of processing is important here!
            if (PopupManager.GetInstance().IsShowing())
            {
                // Returning here also skips swipe handling for this frame.
                return;
            }
            else if (OverlayManager.GetInstance() != null)
            {
                // While an OverlayManager instance exists, Back goes to the purchase overlay;
                // GoBack runs only when there is none.
                OverlayManager.GetInstance().GetOverlay("PurchaseOverlay").GetComponent<PurchaseOverlay>().BackButton(true);                
            }
            else
            {
                GoBack();
            }
        }

        if (m_currentScreen == null)
            return;

        // Touch records are refreshed before the loop reads them.
        CheckInput();
        foreach (KeyValuePair<int, TouchInformation> pair in m_arrTouchPhases)
        {
            TouchInformation info = pair.Value;
            // One start position is shared by all fingers; a Stationary touch resets it to the
            // resting point, so the swipe direction is measured from there while the threshold
            // still uses Magnitude from first contact.
            if (info.CurrentPhase == TouchPhase.Began)
            {
                m_vecStartTouchPosition = info.InitialPosition;
            }

            if (info.CurrentPhase == TouchPhase.Stationary)
            {
                m_vecStartTouchPosition = info.CurrentPosition;
                continue;
            }
            else
            {
                if (info.Magnitude > m_currentScreen.GetSwipeSensitivity())
                {
                    // A swipe starting in the top strip is ignored.
                    if (m_vecStartTouchPosition.y > Screen.height * UpperMargin)
                    {
                        UnityEngine.Debug.LogError("ScreenManager::Update() - ABORTED - margin crossed");
                        continue;
                    }

                    // Each touch produces at most one swipe.
                    if (info.Used)
                    {
                        UnityEngine.Debug.LogError("ScreenManager::Update() - ABORTED - already used - " + info.Used);
                        continue;
                    }
                    // The dominant axis picks the direction: (120, -40) gives Right with magnitude
                    // about 126.5. Only vertical swipes are also passed to OverlayManager.
                    Vector2 direction = info.CurrentPosition - m_vecStartTouchPosition;
                    
                    if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
                    {
                        m_currentScreen.HandleSwipe(direction.x > 0 ? SwipeDirection.Right : SwipeDirection.Left, direction.magnitude);
                    }
                    else
                    {
                        SwipeDirection dir = direction.y > 0 ? SwipeDirection.Up : SwipeDirection.Down;
                        m_currentScreen.HandleSwipe(dir, direction.magnitude);
                        OverlayManager.GetInstance().HandleSwipe(dir);
                    }

                    info.Used = true;
                }
                else
                {
                    UnityEngine.Debug.LogError("ScreenManager::Update() - ABORTED - magnitude too low - " + info.Magnitude);
                }
            }
        }
    }

    /// <summary>
    /// Fixed magnitude 1; skips the input-disabled check, the margin and the sensitivity threshold.
    /// </summary>
    public void SimulateSwipe(SwipeDirection direction)
    {
        DebugManager.Print("ScreenManager::SimulateSwipe()", direction);

        if (m_currentScreen != null)
        {
            m_currentScreen.HandleSwipe(direction, 1f);
        }
    }

    public void SetInputEnabled(bool enabled)
    {
        DebugManager.Print("ScreenManager::SetInputEnabled()", enabled);

        s_bInputDisabled = !enabled;
    }

    #region Touch detection helper methods
    /// <summary>
    /// Entries are keyed by fingerId and the dictionary is created on first use. A touch seen in
    /// its Ended phase is removed before the Update loop, so that loop never sees Ended for known
    /// fingers; only Ended removes an entry.
    /// </summary>
    private void CheckInput()
    {
        if (m_arrTouchPhases == null)
        {
            m_arrTouchPhases = new Dictionary<int, TouchInformation>();
        }
        foreach (Touch touch in Input.touches)
        {
            if (m_arrTouchPhases.ContainsKey(touch.fingerId))
            {
                m_arrTouchPhases[touch.fingerId].Update(touch);
                if (touch.phase == TouchPhase.Ended)
                {
                    m_arrTouchPhases.Remove(touch.fingerId);
                }
            }
            else
            {
                m_arrTouchPhases.Add(touch.fingerId, new TouchInformation(touch));
            }
        }
    }

    Vector3 m_vecStartTouchPosition;
    Dictionary<int, TouchInformation> m_arrTouchPhases;
    /// <summary>
    /// Returns the live dictionary, null until the first CheckInput.
    /// </summary>
    public Dictionary<int, TouchInformation> GetTouches()
    {
        return m_arrTouchPhases;
    }
    #endregion
}
