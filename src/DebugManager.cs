/*
 * Gathers debug settings and log output in one scene-wide instance. Awake loads name/value pairs
 * from the Resources XML "debug" into m_arrDebugVars, which Get<T> converts on demand, and may
 * open a log file. Print, Error and Assert format their arguments with ParseMessage and pass the
 * line to Write. Write sends it to the log file, the Unity console and, when toggled with D, a
 * scrolling screen list drawn by OnGUI. The class also holds a separate 23-line panel fed by
 * PrintMessage, debug key shortcuts, and a play-time counter stored through StorageManager.
 */
#define DEBUGMODE
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using System.ComponentModel;

using System.Diagnostics;
using Debug = UnityEngine.Debug;


public class DebugManager : MonoBehaviour {
	
	//---------------------FOR RELEASE-------------------------//
	
	public const bool DebugMode = true;
	private const bool AssertsOnExceptions = true;
	public const bool Soak = false;
	public const bool DebugTexts = false;
	public const bool DebugNameChange = false;
	public const bool DebugStore = false;
	public const bool DebugNoPurchases = false;
	public const bool DebugNoPowerupDisplay = false;
	public const bool DebugNoToolDisplay = false;
	public const bool DebugNoPurchaseDisplay = false;
	public const bool DebugNoScoreDisplay = false;
	public const bool DebugSkipIntroIfNotReady = false;
	public const bool DebugTutorialSuperFast = false;
	public const bool DebugNotifications = false;
	public const bool DebugPopups = true;
	public const bool DebugOldIphone = false;
	public const bool NeverLose = false;

	
	//--------------------------------------------------------//
	
	private static string Filter = "";
	
	public static int SvnVersion = -2;	//TWO = RESOURCES;  ONE = SERVER BUT RESOURCES;
	
	//-------DEBUG OUTPUT CONFIG----------//
	private static bool OutputToConsole = true;
	private static bool OutputToScreen = false;
	public const int MAX_LOG_FILES = 10;
	/// <summary>
	/// MAX_LENGTH is the number of characters kept per screen line; MAX_TEXTS is the number of
	/// lines shown before the list scrolls.
	/// </summary>
	public const int MAX_LENGTH = 75;
	public const int MAX_TEXTS = 10;
	
	/// <summary>
	/// Only the last path part, LOGS, is used; StartFileLog places that folder under
	/// persistentDataPath.
	/// </summary>
	private string m_logPath = "../LOGS";
	
	public static int TotalTimeInSeconds = 0;
	
	public const int ROW_HEIGHT = 15;

	
	private static DebugManager instance;
	
	//-------SCREEN CONSOLE---------------//
	private List<string> m_arrTexts;
	/// <summary>
	/// Screen lines keyed by label, drawn above the scrolling lines and updated in place by
	/// StaticPrint.
	/// </summary>
	private Dictionary<string, string> m_arrStaticTexts;
	/// <summary>
	/// Raw text of each setting from the debug XML, keyed by element name; Get&lt;T&gt; converts
	/// it.
	/// </summary>
	private Dictionary<string, string> m_arrDebugVars;
	/// <summary>
	/// Counts scrolling lines added, up to MAX_TEXTS; after that Write scrolls instead of adding.
	/// </summary>
	private int m_nIndex;
	private int m_nFontSize;
	private Rect m_textArea;
	private Rect m_background;
	/// <summary>
	/// Set when the svn setting, or the default when it is absent, is negative.
	/// </summary>
	private bool m_bSvnMixed;
	GUIStyle m_debugStyle;
	GUIStyle m_debugBackgroundStyle;
	
	//-------FILE LOG OUTPUT---------------//	
	private StreamWriter m_logFileStream;
	/// <summary>
	/// The moment play time was last added to TotalTimeInSeconds.
	/// </summary>
	private DateTime m_oldTime;
	
	private static Vector3 ORIGINAL_POSITION = new Vector3(0f, 1f, 100);
	private static Vector3 TEXT_OFFSET = new Vector3(0, 0.02f, 0f);
	public static bool LocShowTags = false;
	
	public static DebugManager GetInstance () {
		return instance;
	}
	
	/// <summary>
	/// A duplicate destroys its whole GameObject, so only the first instance remains. DebugSettings
	/// must run before Get&lt;bool&gt;("CreateLogs"), because Get reads m_arrDebugVars.
	/// </summary>
	void Awake () {
		if(instance != null){
			DestroyImmediate(gameObject);
			return;
		}
		else
			instance = this;

		UnityEngine.SceneManagement.SceneManager.sceneLoaded += LevelWasLoaded;
		
		m_arrTexts = new List<string>();
		m_arrStaticTexts = new Dictionary<string, string>();
		m_nFontSize = 10;
		transform.position = new Vector3(0f,0f,ORIGINAL_POSITION.z);


		// Sends Unity log messages to LogCallback so that exceptions appear as assert lines.
		Application.RegisterLogCallback(new Application.LogCallback(LogCallback));
		

		DebugSettings();
		

		if(Get<bool>("CreateLogs"))
			StartFileLog();
		
		m_background = new Rect(0,0,Screen.width, 150);


		InitDebug();

	}

	/// <summary>
	/// Turns each logged exception into an assert line unless the HideAsserts setting is true.
	/// </summary>
	public void LogCallback(string title, string message, LogType type){
		if(type == LogType.Exception && !Get<bool>("HideAsserts")){
			Assert(false,title + " " + message,"EXCEPTION");
		}
		
	}
	
	public void OnDestroy () {
		UnityEngine.SceneManagement.SceneManager.sceneLoaded -= LevelWasLoaded;
		// Only the live instance clears the log callback. A duplicate destroyed in Awake never
		// registered one and must not remove the first instance's.
		if(instance == this) Application.RegisterLogCallback(null);
		if(m_logFileStream != null){
			m_logFileStream.Close();
			m_logFileStream = null;
		}
	}
	
	
	public void Start () {

		ReadTotalTime();
		DebugCode();
				
		m_debugStyle = new GUIStyle();
		m_debugBackgroundStyle = new GUIStyle();

	}
	
	private void StartFileLog(){
		// One file per run in the LOGS folder under the data folder; the oldest go past MAX_LOG_FILES.
		string folder = Path.Combine(Application.persistentDataPath, Path.GetFileName(m_logPath));
		Directory.CreateDirectory(folder);
		string[] arrFiles = Directory.GetFiles(folder, "*.log");
		Array.Sort(arrFiles);
		// File names are timestamps, so the name sort puts the oldest first. The loop deletes
		// Length - MAX_LOG_FILES + 1 files so that, with the new file, 10 remain: 12 existing
		// files lose indices 0 to 2, leaving 9. With fewer than 10 files nothing is deleted.
		for(int i=0; i<=arrFiles.Length - MAX_LOG_FILES; i++){
			File.Delete(arrFiles[i]);
		}
		// Names the file by the current time to the millisecond. AutoFlush writes each line to
		// disk without waiting for Close.
		m_logFileStream = new StreamWriter(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".log"));
		m_logFileStream.AutoFlush = true;
	}
	

	private void LogToFile(string line){
		if(m_logFileStream != null){
			m_logFileStream.WriteLine(line);
		}
	}
	
	// Add here the debug functionality you want per test per episode. Pretty useless.
	private void DebugCode(){
	}
	
	private void DebugSettings(){
		Print("DebugManager::DebugSettings");
		
		m_textArea = new Rect(0,Screen.height - 20, Screen.width, 20);
		
		
		m_arrDebugVars = new Dictionary<string, string>();
		
		// The settings element must be the document's first node; each child element becomes one
		// entry and comments are skipped. Any failure is swallowed and keeps what was read so far,
		// including a missing asset, a duplicate element name or a missing svn or Filter entry.
		TextAsset data = (TextAsset)Resources.Load("debug", typeof(TextAsset));
		try{
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			// No external resources are resolved while parsing.
			doc.XmlResolver = null;
			
			doc.LoadXml(data.text);
			
			
			System.Xml.XmlNode debug = doc.ChildNodes[0];
			foreach(System.Xml.XmlNode node in debug.ChildNodes){
				if(node.NodeType == System.Xml.XmlNodeType.Comment)continue;
				m_arrDebugVars.Add(node.Name, node.InnerText);
				Print("DebugManager::DebugSettings",node.Name, node.InnerText);
			}
			
			SvnVersion = int.Parse(m_arrDebugVars["svn"]);
			Filter = m_arrDebugVars["Filter"];
			
		}catch{
			
		}

		// A negative value marks mixed mode and is stored as positive: the default -2 becomes
		// SvnVersion 2 with m_bSvnMixed set.
		if(SvnVersion < 0){
			m_bSvnMixed = true;
			SvnVersion = -SvnVersion;
		}
		
	}
	
	/// <summary>
	/// Converts the stored text with the type's TypeDescriptor converter. A missing key gives
	/// default(T), so an absent bool flag reads false, and "true" read as bool gives true. A value
	/// the converter cannot parse throws to the caller.
	/// </summary>
	public static T Get<T>(string key){
		T result = default(T);
		if (instance.m_arrDebugVars.ContainsKey(key))
		{
			var conv = TypeDescriptor.GetConverter(typeof(T));
			if(conv == null)return result;
			object val = conv.ConvertFromString(instance.m_arrDebugVars[key]);
			if(val == null)return result;
			result = (T)val;
			return result;
		}
		return result;
	}
	
	/// <summary>
	/// Nothing is drawn while GuiManager.EnableUI is false, including the GOD MODE label and the
	/// message panel. Static lines come first, then scrolling lines, ROW_HEIGHT 15 pixels apart:
	/// with two static and three scrolling lines, the rows start at y 3, 18, 33, 48 and 63.
	/// </summary>
	public void OnGUI(){
		if(!GuiManager.EnableUI)return;
		
		Color col = Color.yellow;
		m_debugStyle.normal.textColor = col;
		GUI.color = col;
		GUI.depth = -5000;
		
		
		if(OutputToScreen){
			
			GUI.color = new Color(0,0,0,0.6f);
			GUI.Label(m_background, string.Empty, m_debugBackgroundStyle);
			GUI.color = Color.white;
			int i=0;
			foreach(string key in m_arrStaticTexts.Keys){
				Rect line = new Rect(3,3+i*ROW_HEIGHT,Screen.width, 100);
				GUI.Label(line, m_arrStaticTexts[key], m_debugStyle);
				i++;
			}
			for(int j=0; j<m_arrTexts.Count; j++){
				Rect line = new Rect(3,3+i*ROW_HEIGHT,Screen.width, 100);
				GUI.Label(line, m_arrTexts[j], m_debugStyle);
				i++;
			}

			
		}
		
		if(Get<bool>("GodMode")){
			col = Color.red;
			m_debugStyle.normal.textColor = col;
			GUI.color = col;
			
			GUI.Label(new Rect(m_textArea.center.x - 50f, m_textArea.y - 30, 50, 30), "GOD MODE!", m_debugStyle);
			
		}

		
		// The message panel and its Clear and Pause buttons appear only after ShowDebug(true).
		if(!m_bShowDebug)return;

		GUI.Box(m_recDebug, "");
		GUI.Box(m_recDebug, m_strAllDebugMessages, m_stlDebug);
		if(GUI.Button(m_recClearMessages, "CLEAR")){
			ClearMessages();
		}
		if(GUI.Button(m_recPauseMessages, m_bPauseDebug?"CONTINUE":"PAUSE")){
			m_bPauseDebug = !m_bPauseDebug;
		}
	}
	
	/// <summary>
	/// Debug shortcuts. GetKey fires on every frame the key is held (F, N, W), while P, D and U act
	/// once per press or release.
	/// </summary>
	public void Update () {
		
		if(FindObjectOfType<MainLogic>() != null && Input.GetKey(KeyCode.F)){
			FindObjectOfType<MainLogic>().WinGame();
		}
		
		if(Input.GetKey(KeyCode.N)){
			UserManager.SetCoins(0);
		}

		if(Input.GetKeyDown(KeyCode.P)){
			Debug.Break();
		}
		
		if(Input.GetKeyUp(KeyCode.D)){
			OutputToScreen = !OutputToScreen;
		}

		if(Input.GetKeyUp(KeyCode.U)){
			GuiManager.EnableUI = !GuiManager.EnableUI;
	    }
		if(Input.GetKey(KeyCode.W)){
			// W sends the win event matching the current one- or two-player play state; other
			// states ignore the key.
			if(NavManager.GetInstance().GetCurrentState().Id == "Playing1p"){
				NavManager.GetInstance().SendEvent("to_win");
		    }
			if(NavManager.GetInstance().GetCurrentState().Id == "Playing2p"){
				NavManager.GetInstance().SendEvent("to_p1win");
		    }
	    }
	}
	
	//=====================DEBUG+ASSERT===================//
	[Conditional("DEBUGMODE")]
	public static void Print(params object[] text){
		// [Conditional] removes calls from any file that does not define DEBUGMODE; this file and
		// ConnectionManager's both define it at the top. Print returns quietly before Awake has
		// run. With a non-empty Filter, only lines whose first argument contains it are written.
		if(instance == null)return;
		if(!string.IsNullOrEmpty(Filter) && !text[0].ToString().Contains(Filter))return;
		string line = ParseMessage(text);
		instance.Write(line);
		
	}
	[Conditional("DEBUGMODE")]
	public static void Error(params object[] text){
		if(instance == null)return;
		string line = ParseMessage(text);
		instance.Write(line, true);
		
	}
	
	[Conditional("DEBUGMODE")]
	public static void Assert(string message, string title = "ASSERT"){
		Assert(false, message, title);
	}
	
	[Conditional("DEBUGMODE")]
	public static void Assert(bool condition, string message, string title = "ASSERT"){
		// Writes only when the condition is false.
		if(instance != null && !condition){
			instance.Write("ASSERT! "+message);
		}
	}
	
	/// <summary>
	/// Puts the first argument on its own line, and the rest tab-indented and comma-separated on
	/// the next; null shows as "null". Print("A::B()", "ERROR", 5) gives "A::B()\n\t\tERROR, 5".
	/// </summary>
	private static string ParseMessage(object[] text){
		string line = string.Empty+(text[0]??"null");
		line+="\n";
		if(text.Length > 1){
			line+="\t\t"+(text[1]??"null");
			for(int i=2; i<text.Length; i++){
				line+=", "+(text[i]??"null");
			}
		}
		return line;
	}
	//======================================================//
	
	private void Write(string text, bool error = false){
		
		// LOG
		LogToFile(text);
		
		// CONSOLE
		if(OutputToConsole){
			if(error){
				Debug.LogError(text);
			}
			else{
				Debug.Log(text);
			}
		}
		
		// SCREEN
		if(OutputToScreen){
			// Lines are cut to MAX_LENGTH before line breaks are handled, so the newline from
			// ParseMessage counts toward the 75 characters.
			text = ProcessForScreen(text);
			// The first MAX_TEXTS lines are appended. After that, each line shifts up one and the
			// new line takes the last slot, so the oldest line drops off.
			if(m_nIndex < MAX_TEXTS){
				m_nIndex++;
				m_arrTexts.Add(text);
			}
			else{
				for(int i=0; i<m_arrTexts.Count-1; i++){	// scroll if more lines
					m_arrTexts[i] = m_arrTexts[i+1];
				}
				m_arrTexts[m_arrTexts.Count-1] = text;
			}
		}
		
		
	}
	
	[Conditional("DEBUGMODE")]
	public void StaticPrint(string label, string text){
		// Ignored entirely while screen output is off. An existing label is updated, or removed
		// when text is null or empty; a new label is added even with empty text.
		if(OutputToScreen){
			if(m_arrStaticTexts.ContainsKey(label)){
				if(!string.IsNullOrEmpty(text))
					m_arrStaticTexts[label] = text;
				else
					m_arrStaticTexts.Remove(label);
			}
			else
				m_arrStaticTexts.Add(label, text);
		}
	}
	
	// LENGTH + LOCALIZATION
	private string ProcessForScreen(string message){
		message = message.Substring(0,Mathf.Min(message.Length,MAX_LENGTH)).NoReturns();	// REMOVE RETURNS
		return message;
	}
	
	//===========================TIME++++++++=========================//	
	public void ReadTotalTime(){
		m_oldTime = DateTime.Now;
		// Reloads the stored total and starts timing the current interval from now.
		TotalTimeInSeconds = StorageManager.GetInt("TOTAL_TIME", 0);
	}
	
	public void WriteTotalTime(){
		StorageManager.SetInt("TOTAL_TIME", TotalTimeInSeconds);
	}
	
	public void OnApplicationQuit(){
		WriteTotalTime();
	}
	
	public void LevelWasLoaded(UnityEngine.SceneManagement.Scene level, UnityEngine.SceneManagement.LoadSceneMode mode){
		// Adds whole seconds since the last mark: a scene loaded 90.7 seconds after it adds 90.
		TotalTimeInSeconds += (int)(DateTime.Now-m_oldTime).TotalSeconds;
		m_oldTime = DateTime.Now;
	}
	//====================================================//
	
	//*******************NEW DEBUG*********************//
	string[] m_arrDebugMessages;
	string m_strAllDebugMessages;
	GUIStyle m_stlDebug;
	Rect m_recDebug;
	Rect m_recClearMessages;
	Rect m_recPauseMessages;
	Rect m_recShowDebug;
	bool m_bShowDebug;
	bool m_bPauseDebug;
	
	public void InitDebug(){
		// 23 message slots, with the oldest shown at the top.
		m_arrDebugMessages = new string[23];
		
		m_stlDebug = new GUIStyle();
		// Font size scales with ScreenManager.ScreenUnit and is 14 at a unit of 97.
		m_stlDebug.fontSize = (int)(14*(ScreenManager.ScreenUnit/97));
		m_stlDebug.normal.textColor = Color.white;
		
		m_bShowDebug = false;
		m_bPauseDebug = false;
		float width = ScreenManager.ScreenUnit * ScreenManager.MaxScreenUnits * 0.8f;
		// A square panel, 80% of the usable width, centred at the top of the screen.
		m_recDebug = new Rect((Screen.width - width) * 0.5f, 0f, width, width);
		
		// Clear sits one unit from the right edge and one unit above the bottom. Pause and show
		// stack below it, each a third of a unit tall, so the last one ends at the bottom edge.
		m_recClearMessages = new Rect(Screen.width - ScreenManager.ScreenUnit * 1f, Screen.height * 1f - ScreenManager.ScreenUnit, ScreenManager.ScreenUnit / 1.5f, ScreenManager.ScreenUnit / 3f);
		m_recPauseMessages = new Rect(m_recClearMessages.x, m_recClearMessages.yMax, m_recClearMessages.width, m_recClearMessages.height);
		m_recShowDebug = new Rect(m_recPauseMessages.x, m_recPauseMessages.yMax, m_recPauseMessages.width, m_recPauseMessages.height);
	}
	
	/// <summary>
	/// Shifts each slot up one, rebuilds the joined text and puts the new message last. While
	/// paused, messages are dropped rather than queued. Unused slots are null and add empty lines.
	/// </summary>
	public void PrintMessage(string message){
		if(m_bPauseDebug)return;
		
		m_strAllDebugMessages = string.Empty;
		for(int i=0; i<m_arrDebugMessages.Length - 1; i++){
			m_arrDebugMessages[i] = m_arrDebugMessages[i+1];
			m_strAllDebugMessages+=m_arrDebugMessages[i]+"\n";
		}
		m_arrDebugMessages[m_arrDebugMessages.Length - 1] = message;
		m_strAllDebugMessages+=message;
	}
	
	private void ClearMessages(){
		for(int i=0; i<m_arrDebugMessages.Length; i++){
			m_arrDebugMessages[i] = string.Empty;
		}
		m_strAllDebugMessages = string.Empty;
	}
	
	public void ShowDebug(bool show){
		m_bShowDebug = show;
	}
}
