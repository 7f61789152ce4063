/*
 * Maps game actions such as Advance, Back or the four directions to ordered lists of input
 * triggers: keys, joystick buttons, named buttons and axes, and Android key codes. The singleton
 * builds its action table in Update on the first frame the skin is loaded, adding Android triggers
 * on the mobile platform. On the console platform it looks up the current Activity once and then
 * pulls an array of key states from it each frame, which GetAndroidKey indexes. Get evaluates an
 * action's triggers at most once per frame and returns a shared Result.
 */
#define DEBUGMODE
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class InputManager : MonoBehaviour 
{	
	public enum TriggerType
	{
		Axis,
		Key,
		Button,
		AndroidKey,
		None
	}
	
	/// <summary>
	/// These values index the bool array returned by GetKeys; they are not Unity KeyCodes.
	/// </summary>
	public enum AndroidKey
	{
		Button1	= 188,
		Button2	= 189,
		Button3	= 190,
		Button4	= 191,
		Button5 = 192,
		Button6 = 193,
		Button7 = 197,
		
		ButtonA	= 96,
		ButtonB	= 97,
		ButtonX	= 99,
		ButtonY	= 100,
		ButtonL1 = 102,
		ButtonL2 = 104,
	}
	
	/// <summary>
	/// LT, RT, BT, Tab, Move and None get no table entry in Update, so Get on them returns a new
	/// unpressed Result.
	/// </summary>
	public enum ActionType
	{
		Advance,
		Back,
		Escape,
		
		A,
		B,
		X,
		Y,
		
		RB,
		LB,
		BB,
		
		LT,
		RT,
		BT,
		
		Tab,
		
		Left,
		Move,
		Right,
		Up,
		Down,
		
		Special1,
		
		None
	}
	
	public class Result
	{
		public TriggerType Type = TriggerType.None;
		public bool Pressed = false;
		public float Value = 0.0f;
		
		
		/// <summary>
		/// Lets a Result be tested directly in a condition, as Action.Update's loop does.
		/// </summary>
		public static implicit operator bool(Result r)
		{
			return r.Pressed;
		}
		
		public void Reset()
		{
			Pressed = false;
			Value = 0.0f;
		}
	}
	
	public class Action : IEnumerable<Trigger>
	{
		public string Name;
		public ActionType Type = ActionType.None;
		
		/// <summary>
		/// After Update this refers to a trigger's own m_result object, so the same instance is
		/// reset and overwritten on later frames.
		/// </summary>
		public Result Result = new Result();
		
		private List<Trigger> m_arrTriggers;
		
		/// <summary>
		/// One-shot press raised by Set and consumed by the next evaluation.
		/// </summary>
		private bool m_bSet;
		
		/// <summary>
		/// Starts at -1 so the first call always evaluates, since frameCount is never negative.
		/// </summary>
		private int m_nLastFrame = -1;
		
		public Action(List<Trigger> _triggers)
		{
			m_arrTriggers = _triggers;
		}
		
		#region IEnumerable implementation
		public IEnumerator<Trigger> GetEnumerator ()
		{
			return m_arrTriggers.GetEnumerator();
		}
		#endregion
		#region IEnumerable implementation
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator ()
		{
			return GetEnumerator();
		}
		#endregion
		
		public void Set()
		{
			m_bSet = true;
		}
		
		public void Update(bool onlyOnce)
		{
			int nFrame = Time.frameCount;
			// Later calls in the same frame return the cached Result, even when they pass a
			// different onlyOnce.
			if (nFrame == m_nLastFrame)
			{
				return;
			}
			
			m_nLastFrame = nFrame;
			
			if (Result != null)
			{
				Result.Reset();
			}
			
			// A forced press skips polling, so the triggers' edge state does not advance on that
			// frame.
			if (m_bSet)
			{
				Result.Pressed = true;
				m_bSet = false;
				return;
			}
			
			foreach (Trigger trigger in this)
			{
				// This is an assignment: Result takes each trigger's result in turn and the loop
				// stops at the first pressed one. If none is pressed, Result ends as the last
				// trigger's unpressed result.
				if ((Result = trigger.Update(onlyOnce)))
				{
					break;
				}
			}
		}
	}
	
	public class Trigger
	{
		public TriggerType Type = TriggerType.None;
		
		internal KeyCode m_key;
		internal AndroidKey m_androidKey;
		internal string m_strAxis;
		internal float m_fDirection;
		
		internal Result m_result = new Result();
		
		public Trigger(AndroidKey _androidKey)
		{
			Type = TriggerType.AndroidKey;
			m_androidKey = _androidKey;
		}
		
		public Trigger(KeyCode _key)
		{
			Type = TriggerType.Key;
			m_key = _key;
		}
		
		public Trigger(string _button)
		{
			Type = TriggerType.Button;
			m_strAxis = _button;
		}
		
		public Trigger(string _axis, float _direction)
		{
			Type = TriggerType.Axis;
			m_strAxis = _axis;
			m_fDirection = _direction;
		}
		
		/// <summary>
		/// Records that an edge-only query saw the input held, so the next edge-only query reports
		/// false while the input stays held.
		/// </summary>
		private bool m_bOnlyOnce = false;
		/// <summary>
		/// AndroidKey and Axis triggers do their edge detection here. If the input is held across
		/// three onlyOnce calls, they return true, false, false. A call with the input up clears
		/// the flag, so the next press returns true again. Any onlyOnce=false call also clears the
		/// flag.
		/// </summary>
		public Result Update(bool onlyOnce)
		{
			bool bLastOnlyOnce = m_bOnlyOnce;
			m_bOnlyOnce = onlyOnce;

			switch (Type)
			{
				case TriggerType.AndroidKey:
					m_result.Pressed = InputManager.GetInstance().GetAndroidKey(m_androidKey);
					if (m_bOnlyOnce && m_result.Pressed)
					{
						if (bLastOnlyOnce)
						{
							m_result.Pressed = false;
						}
						return m_result;
					}
					else if (m_bOnlyOnce && !m_result.Pressed)
					{
						m_bOnlyOnce = false;
					}
					return m_result;
				
				case TriggerType.Axis:
					m_result.Value = Input.GetAxis(m_strAxis);
					// A direction above 0.5 tests Value > 0.5, and any other direction tests Value
					// < -0.5. For example, with direction -1, a Value of -0.3 is not pressed and
					// -0.8 is pressed.
					m_result.Pressed = m_fDirection > 0.5f ? m_result.Value > 0.5f : m_result.Value < -0.5f;
					
					if (m_bOnlyOnce && m_result.Pressed)
					{
						if (bLastOnlyOnce)
						{
							m_result.Pressed = false;
						}
						return m_result;
					}
					else if (m_bOnlyOnce && !m_result.Pressed)
					{
						m_bOnlyOnce = false;
						return m_result;
					}
					return m_result;
					
				case TriggerType.Button:
					// Button and Key triggers use Unity's down-this-frame queries for onlyOnce
					// instead of m_bOnlyOnce.
					m_result.Pressed = onlyOnce ? Input.GetButtonDown(m_strAxis) : Input.GetButton(m_strAxis);
					return m_result;
					
				case TriggerType.Key:
					m_result.Pressed = onlyOnce ? Input.GetKeyDown(m_key) : Input.GetKey(m_key);
					return m_result;
			}
			
			return m_result;
		}
	}

	/// <summary>
	/// The Add overloads let the collection initializers in Update mix KeyCode, AndroidKey,
	/// button-name strings and ready-made Trigger entries.
	/// </summary>
	public class TriggerList : List<Trigger>
	{
		#region Trigger Creators
        public TriggerList()
        {
        }

		public  void Add(KeyCode _key)
		{
			Add(new Trigger(_key));
		}
		
		public void Add(string _button)
		{
			Add(new Trigger(_button));
		}
		
		public void Add(string _axis, float _direction)
		{
			Add(new Trigger(_axis, _direction));
		}
		
		public void Add(AndroidKey _key)
		{
			Add(new Trigger(_key));
		}
		#endregion
	}
	
	
	//===========================
	// Member Variables
	//===========================
	
	//INPUT
	private Dictionary<ActionType, Action> m_arrActions;
	
	private Result m_result;
	
	/// <summary>
	/// Latest key states from the Activity; while this is null, GetAndroidKey returns false.
	/// </summary>
	private bool[] m_keys = null;
	
	/// <summary>
	/// Ensures the Activity lookup runs once, on the first frame the skin is loaded.
	/// </summary>
	private bool m_bSkinLoaded = false;
	
	//===========================
	// Member Actions
	//===========================
	
	//SINGLETON
	private static InputManager instance = null;	
	public static InputManager GetInstance()
	{
		return instance;
	}
			
	//UNITY	FUNCTIONS
	public void Awake()
	{
		DebugManager.Print("InputManager::Awake()");
		
		if(instance == null)
		{ 
			instance = this; 
		}		
		else
		{ 
			// A duplicate destroys its whole GameObject and returns before DontDestroyOnLoad, so
			// the first instance stays the singleton.
			Destroy (this.gameObject); 
			return; 
		}
		DontDestroyOnLoad(this);
	}
	
	AndroidJavaObject m_activity = null;
	
	public void Update()
	{
		//LOAD KEYS
		if (m_arrActions == null && SkinManager.IsLoaded() )
		{
			// Until this table exists, Get returns unpressed results and Set does nothing. B uses
			// Alpha3 on mobile and LeftShift elsewhere.
			m_arrActions = new Dictionary<ActionType, Action>{
		
				{ ActionType.Advance, new Action((SkinManager.Platform == SkinManager.PlatformType.Mobile) ? new TriggerList(){
					AndroidKey.ButtonA, 
					KeyCode.Space, 
					KeyCode.Joystick1Button0, 
					KeyCode.JoystickButton16} : new TriggerList(){
					KeyCode.Space, 
					KeyCode.Joystick1Button0, 
					KeyCode.JoystickButton16
				})},
			
				{ ActionType.Back, new Action((SkinManager.Platform == SkinManager.PlatformType.Mobile) ? new TriggerList(){
					AndroidKey.ButtonB, 
					KeyCode.Escape, 
					KeyCode.Joystick1Button1, 
					KeyCode.JoystickButton17} : new TriggerList(){
					KeyCode.Escape, 
					KeyCode.Joystick1Button1, 
					KeyCode.JoystickButton17
				})},
				
				{ ActionType.A, new Action((SkinManager.Platform == SkinManager.PlatformType.Mobile) ? new TriggerList(){
					AndroidKey.ButtonA, 
					KeyCode.Space, 
					KeyCode.Joystick1Button0, 
					KeyCode.JoystickButton16
				} : new TriggerList(){
					KeyCode.Space, 
					KeyCode.Joystick1Button0, 
					KeyCode.JoystickButton16
				})},
				
				{ ActionType.B, new Action((SkinManager.Platform == SkinManager.PlatformType.Mobile) ? new TriggerList(){
					AndroidKey.ButtonB, 
					KeyCode.Escape, 
					KeyCode.Joystick1Button1, 
					KeyCode.JoystickButton17,
					KeyCode.Alpha3
				} : new TriggerList(){
					AndroidKey.ButtonB, 
					KeyCode.Escape, 
					KeyCode.Joystick1Button1, 
					KeyCode.JoystickButton17,
					KeyCode.LeftShift
				})},
				
				{ ActionType.X, new Action(new TriggerList(){
						AndroidKey.ButtonX, 
						KeyCode.Return, 
						KeyCode.Joystick1Button2, 
						KeyCode.JoystickButton15, 
						KeyCode.Q,
						"Fire3"} ) },
				
				{ ActionType.Y, new Action(new TriggerList(){
						AndroidKey.ButtonY, 
						KeyCode.JoystickButton3, 
						KeyCode.JoystickButton18, 
						KeyCode.E,
						"Fire4"} ) },
				
				{ ActionType.Left, new Action(new TriggerList(){
						KeyCode.LeftArrow, 
						KeyCode.A,
						new Trigger("Horizontal", -1.0f),
						new Trigger("Horizontal_1", -1.0f)} ) },
				
				{ ActionType.Right, new Action(new TriggerList(){
						KeyCode.RightArrow, 
						KeyCode.D,
						new Trigger("Horizontal", 1.0f),
						new Trigger("Horizontal_1", 1.0f)} ) },
				
				{ ActionType.Down, new Action(new TriggerList(){
						KeyCode.DownArrow, 
						KeyCode.S,
						new Trigger("Vertical", -1.0f),
						new Trigger("Vertical_1", -1.0f)} ) },
				
				{ ActionType.Up, new Action(new TriggerList(){
						KeyCode.UpArrow, 
						KeyCode.W,
						new Trigger("Vertical", 1.0f),
						new Trigger("Vertical_1", 1.0f)} ) },
				
				{ ActionType.BB, new Action(new TriggerList(){
						AndroidKey.Button5,
						AndroidKey.Button6,
						KeyCode.JoystickButton4, 
						KeyCode.JoystickButton5,
						KeyCode.I	} ) },
				
				{ ActionType.LB, new Action(new TriggerList(){
						AndroidKey.Button5,
						KeyCode.JoystickButton4, 
						KeyCode.I} ) },
				
				{ ActionType.RB, new Action(new TriggerList(){
						AndroidKey.Button6,
						KeyCode.JoystickButton5,
						KeyCode.I} ) },
				
				{ ActionType.Special1, new Action(new TriggerList(){
						KeyCode.JoystickButton9, 
						KeyCode.F} ) },
				
				{ ActionType.Escape, new Action(new TriggerList(){
						AndroidKey.Button7,
						KeyCode.Escape,
						KeyCode.JoystickButton7,
						"Fire7"} ) },
			};
		}
		
		// Because of the else, the frame that acquires the Activity does not poll it yet.
		if (m_activity != null)
		{
			m_keys = m_activity.Call<bool[]>("GetKeys");
			
			int nKey = 0;
			foreach (var key in m_keys)
			{
				// nKey is incremented before the test, so the logged number is the array index
				// plus one.
				++nKey;
				if (key)
				{
					DebugManager.Print("KEY::", "AndroidKeyCode down: " + nKey);
				}
			}
		}
		else if (!m_bSkinLoaded && SkinManager.IsLoaded())
		{
			// Only the console platform looks up the Activity; elsewhere m_activity stays null and
			// every Android key reads false.
			if (SkinManager.Platform == SkinManager.PlatformType.Console)
			{
				var pluginClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				if( pluginClass != null) 
				{
					m_activity = pluginClass.GetStatic<AndroidJavaObject>("currentActivity");
				}
			}
			
			m_bSkinLoaded = true;
		}
		
		foreach (KeyCode akCode in Enum.GetValues (typeof(KeyCode)))
		{
			if (Input.GetKeyDown(akCode))
			{
				DebugManager.Print("KEY::", "KeyCode down: " + akCode);
			}
		}
	}
	
	public bool GetAndroidKey(AndroidKey key)
	{
		// The bounds check uses the enum value itself: Button1 (188) needs an array of at least
		// 189 entries.
		if (m_keys != null && m_keys.Length > (int)key)
		{
			return m_keys[(int)key];
		}		
		return false;
	}
	
	/// <summary>
	/// The action's next evaluation reports a press once.
	/// </summary>
	public void Set(ActionType action)
	{
		if (m_arrActions != null && m_arrActions.ContainsKey(action))
		{
			m_arrActions[action].Set();
		}
	}
	
	public Result Get(ActionType action, bool onlyOnce = false)
	{	
		if (m_arrActions != null && m_arrActions.ContainsKey(action) && m_arrActions[action] != null)
		{
			m_arrActions[action].Update(onlyOnce);
			return m_arrActions[action].Result;
		}		
		return new Result();
	}
}
