/*
 * Runs a character that has its own audio listener and reports to a "player" state machine. Awake
 * wires up the joystick, the camera and the state machine, and Update passes joystick presses to
 * that machine every frame. Start sets the fog and, in levels whose id contains "root", sends the
 * tutorial start event after one second. Coin pickups, wins and a special key press go to the
 * tracking service, and messages are shown through CutscenePlayer or TextManager.
 */
using UnityEngine;

public class PlayerCharacter : BaseCharacter
{
    public MyJoystick Joystick;
    private CameraControl m_camera;
    private static PlayerCharacter m_Instance = null;
    private CmaStateMachine m_stateMachine = null;
    public string m_strMessage;

	// Use this for initialization
	public override void Awake ()
	{
	    DebugManager.Print("PlayerCharacter::Awake()");

        base.Awake();
        m_Instance = this;
        // The joystick is optional; every use checks it for null.
        if(Joystick != null) Joystick.Direction = Direction4.Up;
        m_camera = Camera.main.GetComponent<CameraControl>();

        // gets or creates the state machine
        m_stateMachine = CmaManager.GetInstance().GetStateMachine("player", this);
        
        //Make sure I have an audioListener component by removing the one in the camera
		Camera.main.gameObject.GetComponent<AudioListener>().enabled = false;
		gameObject.AddComponent<AudioListener>();
	}

    public void OnGUI()
    {
    }
    
	// Called when destroyed
	public override void OnDestroy ()
	{
        DebugManager.Print("PlayerCharacter::OnDestroy()");
        base.OnDestroy();       
	}
    
	// Start is called before the first frame update
	public void Start()
	{
	    DebugManager.Print("PlayerCharacter::Start()");  
        
        if(Level.CurrentLevelId.Contains("root")) Invoke("IntroTimer",1.0f);

        //Set default fog parameters for the level
        RenderSettings.fogDensity = 0.02f;
        RenderSettings.fogMode = FogMode.Exponential;
        // Start and end distances only matter for linear fog; in exponential mode the density sets
        // the falloff.
        RenderSettings.fogStartDistance = 0f;
        RenderSettings.fogEndDistance = 50f;
	}
	
	/// <summary>
	/// Sends the event to the tutorial_started state when the tutorial starts.
	/// </summary>
	private void IntroTimer()
	{
        NavManager.GetInstance().SendEvent("tutorial_started");
	}

	// Update is called once per frame
	public override void Update ()
	{
	    base.Update();	    
		UpdateJoystick();
		// The camera follows the character, keeping its own depth.
		if(m_camera != null) m_camera.Target = new Vector3(transform.position.x, transform.position.y, m_camera.transform.position.z);
	}

	/// <summary>
	/// Updates joystick.
	/// </summary>
	public void UpdateJoystick()
	{
		if (Joystick != null)
		{
            Joystick.Show = NavManager.GetInstance().GetCurrentState().Id.Contains("Playing");
			
			// Sent every frame, pressed or not, so the state machine always has the current
			// joystick state.
			m_stateMachine.SendEvent(Joystick.Pressed ? "joystick_pressed" : "joystick_depressed");
		}
	}

    /// <summary>
    /// Performed when the player enters a trigger.
    /// </summary>
    /// <param name="other">the triggered object.</param>
    public void OnTriggerEnter(Collider other)
    {
        DebugManager.Print("LevelTile::OnEnterTile",other);        
        
        if(other.gameObject.name == "Coin")
        {
            TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Gameplay,"battery",Level.CurrentLevelId);
            SoundManager.GetInstance().PlaySound("pickup");
        }
    }

    /// <summary>
    /// Shows a pulsating message.
    /// </summary>
    public void ShowMessage()
    {
        // Adds a new CutscenePlayer component on every call.
        CutscenePlayer objPlayer = gameObject.AddComponent<CutscenePlayer>();
        objPlayer.Play(m_strMessage);
        objPlayer.CutsceneFont = TextManager.GetInstance().MessageFont;
    }
    
    public void WinGame()
    {
        TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Gameplay,"win",Level.CurrentLevelId);
    }

	/// <summary>
	/// Performed on key pressed.
	/// </summary>
	public void OnKeyboard()
	{
		// The Special1 action reports a win to tracking.
		if(InputManager.GetInstance().Get(InputManager.ActionType.Special1))
		{
			WinGame();
		}
	}

	public static void Talk(string message)
	{
		TextManager.GetInstance().AddPulsatingMessage(message,Color.white);
	}
}
