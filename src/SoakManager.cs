// Simple lightweight robot programmable via scripting,
//	to perform automatic / timed UI tasks.
// Useful for soak testing.
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine.EventSystems;

public class SoakManager : MonoBehaviour {

	private static SoakManager instance = null;

	private bool m_bRunning = false;
	private bool m_bLoaded = false;
	/// <summary>
	/// Frames left to wait; while above zero, Update only counts down and swipes.
	/// </summary>
	private int m_nWaitCounter = 0;
	private int m_nWaitMinDelay;
	/// <summary>
	/// Screen name awaited once the frame wait ends; cleared when ScreenManager reports that
	/// screen.
	/// </summary>
	private string m_strWaitScene = null;
	private int m_nSwipeCounter = 0;
	/// <summary>
	/// Frames between simulated swipes; the counter reloads to this after each swipe.
	/// </summary>
	private int m_nSwipeInterval;
	private ScreenManager.SwipeDirection m_swipeDirection  = ScreenManager.SwipeDirection.None;
	private List<string> m_arrScript;
	private int m_nLineIndex;
	private Rect m_textArea;

	private DateTime m_dateStart;

	public static SoakManager GetInstance() {
		return SoakManager.instance;
	}

	void Awake() {

		DebugManager.Print ("SoakManager::Awake()");
		if (instance != null) {
			// A second instance removes itself, leaving the first as the singleton.
			GameObject.DestroyImmediate (this);
			return;
		}
		instance = this;

		m_dateStart = DateTime.Now;

	}

	public void Start() {
		DebugManager.Print ("SoakManager::Start()");
		ParseScript();
		// Update does nothing until the script is parsed here, even if Run was called first.
		m_bLoaded = true;
		m_textArea = new Rect (0, Screen.height - 40, Screen.width , 20);
	}

	public void Run() {
		DebugManager.Print ("SoakManager::Start()");
		m_bRunning = true;
		// Restarts from the first script command; wait counters and swipe direction keep their
		// values.
		m_nLineIndex = 0;

	}

	public bool IsRunning() {
		return m_bRunning;
	}

	public void Stop() {
		DebugManager.Print ("SoakManager::Stop()", m_bRunning);
		m_bRunning = false;
	}

	public void ParseScript() {
		DebugManager.Print ("SoakManager::ParseScript()");
		m_arrScript = new List<string>();
		TextAsset scriptAsset = (TextAsset) Resources.Load("soak_menu", typeof(TextAsset));

		string[] arrLine = null;
		if (null != scriptAsset) {
			// Splitting on both CR and LF leaves empty entries for CRLF endings; those are dropped
			// below.
			arrLine = scriptAsset.text.Split('\n','\r');
		}

		if (arrLine != null) {
			foreach (string strLine in arrLine) {
				if ((strLine == null) || (strLine.Length == 0)) {
					continue;
				}
				// Halves each run of double spaces once, e.g. four spaces become two; the
				// tokenizer later splits on every space.
				string strCmd = strLine.Trim ().Replace ("  "," ");
				if (strCmd.Length == 0 || strCmd == string.Empty) {
					continue;
				}
				m_arrScript.Add (strCmd);
			}
		}
	}

	public void Update() {
		if (!m_bRunning || !m_bLoaded) {
			return;
		}

		// A visible popup freezes the script, including waits and swipes.
		if (PopupManager.GetInstance ().IsShowing ()) {
			return;
		}

		// Waiting counter == 0 ?
		// If not, we should be waiting for duration / frames...
		if (m_nWaitCounter > 0) {
			// Numeric waits count frames, not seconds, and swiping continues during the wait.
			SimulateSwipes ();
			m_nWaitCounter--;
			return;
		}

		// We are waiting for screen to be shown...
		if (m_strWaitScene != null) {
			// A screen wait begins only after the frame counter, set to m_nWaitMinDelay, reaches
			// zero.
			SimulateSwipes ();
			string strScreen = ScreenManager.GetInstance ().GetScreenName ();
			if (strScreen == m_strWaitScene) {
				m_strWaitScene = null;
			}
			return;
		}

		// Swipe mode ends when the next command runs; a swipe command sets it again.
		m_swipeDirection = ScreenManager.SwipeDirection.None;

		if (m_nLineIndex < m_arrScript.Count) {
			string strCmd = m_arrScript [m_nLineIndex];
			Execute (strCmd);
			m_nLineIndex++;
		} else {
			// The reset takes a frame of its own, so the first command runs again on the next
			// Update.
			m_nLineIndex = 0;	// Restart script.
		}
	}

	public void OnGUI() {
		if (!m_bRunning) {
			return;
		}
		GUI.color = Color.black;
		GUI.Label(m_textArea, "SOAKING ["+(DateTime.Now - m_dateStart)+"]");
	}

	private void SimulateSwipes() {
		if (m_swipeDirection != ScreenManager.SwipeDirection.None) {
			if (m_nSwipeCounter > 0) {
				m_nSwipeCounter--;
			} else {
				m_nSwipeCounter = m_nSwipeInterval;
				// With Both, each swipe picks left or right at random, since Range(0, 2) gives 0
				// or 1.
				ScreenManager.GetInstance ().SimulateSwipe (
					(m_swipeDirection == ScreenManager.SwipeDirection.Both) ? 
					((UnityEngine.Random.Range(0, 2) == 0) ? ScreenManager.SwipeDirection.Left : ScreenManager.SwipeDirection.Right) :
					m_swipeDirection);
			}
		}
	}

	private void Execute(string command) {
		DebugManager.Print ("SoakManager::Execute()", command);

		Debug.LogWarning ("SoakManager::Execute() "+command);

		// Commands starting with #, : or // are ignored.
		if ((command == null) || (command.Length == 0) || (command[0] == '#') || (command.StartsWith(":")) || (command.StartsWith("//"))) {
			return;
		}

		// Spaces, pipes, parentheses and commas all separate tokens, so "swipe(both,2,5)" and
		// "swipe both 2 5" both start swipe, both, 2, 5.
		string[] attr = command.Split (new char[] { ' ', '|', '(', ',', ')' });
		Execute (attr);
	}

	private void Execute(string [] attr) {
		DebugManager.Print ("SoakManager::Execute()", attr.Length);

		switch (attr[0]) {
		// Only %ANDROID% commands run, with the prefix dropped; %IOS% and %WEBPLAYER% commands are
		// skipped, and unknown commands do nothing.
		case "%IOS%":
			return;
		case "%ANDROID%":
			Execute (attr.Skip (1).ToArray ());
			return;
		case "%WEBPLAYER%":
			return;
		case "wait":
			WaitFor (attr [1]);
			return;
		case "wait_delay":
			// Minimum frames to wait before checking for a named screen in later waits.
			m_nWaitMinDelay = int.Parse (attr [1]);
			return;
		case "press":
			BaseScreen screen;
			screen = ScreenManager.GetInstance ().GetScreen ();
			if (screen != null) {
				// The press index is 0 when no argument is given.
				screen.HandlePress (attr.Length > 1 ? int.Parse (attr [1]) : 0);
			}
			return;
		case "back":
			ScreenManager.GetInstance ().GoBack ();
			return;
		case "swipe":
			Swipe (attr);
			return;
		case "go":
			ScreenManager.GetInstance ().Go (attr [1]);
			return;
		}
	}

	private void Swipe(string[] swipeParam) {
		DebugManager.Print ("SoakManager::Swipe()", swipeParam[1]);
		// An unknown direction keeps None, which Update set before this command, so the wait still
		// applies without swiping.
		switch (swipeParam [1]) {
		case "both":
			m_swipeDirection = ScreenManager.SwipeDirection.Both;
			break;
		case "left":
			m_swipeDirection = ScreenManager.SwipeDirection.Left;                  
			break;
		case "right":
			m_swipeDirection = ScreenManager.SwipeDirection.Right;                  
			break;
		}
		// Format is swipe, direction, wait, interval; the wait may be a frame count or a screen
		// name.
		WaitFor (swipeParam [2]);
		m_nSwipeInterval = int.Parse (swipeParam [3]);
	}

	private void WaitFor(string what) {
		DebugManager.Print ("SoakManager::WaitFor()", what);
		int nWait;
		// A number waits that many frames; anything else is a screen name, checked after
		// m_nWaitMinDelay frames. "wait 30" pauses 30 frames, and "wait Shop" waits for a screen
		// named Shop.
		if (int.TryParse (what, out nWait)) {
			m_nWaitCounter = nWait;
		} else {
			m_strWaitScene = what;
			m_nWaitCounter = m_nWaitMinDelay;                
		}
	}
}
