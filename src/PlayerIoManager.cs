/*
 * Runs an online match over Player.IO. SignIn authenticates as a random guest and starts a
 * repeating heartbeat timer; JoinRoom, which signs in first when there is no client, joins the
 * shared room, and OnRoomJoined attaches message and disconnect handlers. HandleMessage queues
 * each message and restarts a watchdog timer, and FixedUpdate processes the queue: clock offset,
 * match setup, rejection, or forwarding to listeners. Several paths end a match with the same
 * opponent-left popup, tracking event and "back" navigation. These are watchdog expiry, regaining
 * focus after more than 15 seconds, an unrequested server disconnect, and the vs-AI connection
 * check. m_bIsManualDisconnect suppresses the popup for disconnects started from this side.
 */
using System;
using UnityEngine;
using PlayerIOClient;
using System.Text;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class PlayerIoManager : MonoBehaviour
{
	private	static PlayerIoManager				instance;

	//----------------------------------------------
	// flags
	//----------------------------------------------
	public bool									IsOnlineButPlayingWithAI = false;
	/// <summary>
	/// Adds a tag to the opponent-left popup that names which path ended the match.
	/// </summary>
	public bool									ShowDisconnectReasons = false;

	private bool								m_bHandshakeDone;
	/// <summary>
	/// Taken from the boolean at index 2 of the Match message.
	/// </summary>
	private bool								m_bIsServer;
	/// <summary>
	/// Set by Disconnect and cleared when a room is joined, so only drops the client did not
	/// request show the popup.
	/// </summary>
	private bool								m_bIsManualDisconnect = false;
	/// <summary>
	/// When set, the next server disconnect signs in and rejoins once, and then the flag is
	/// cleared.
	/// </summary>
	private bool								m_bWantsToReconnectImmediately = false;
	private bool								m_bIsInRoom = false;
	/// <summary>
	/// Controls the heartbeat, the watchdog popup and the delayed move to play; set by Match and by
	/// SetMatchStatus, cleared by every path that ends a match.
	/// </summary>
	private bool								m_bIsMatched = false;
	private bool								m_bIsPaused = false;
	
	//----------------------------------------------
	// time the app lost focus
	//----------------------------------------------
	private DateTime							m_lostFocusTime;

	//----------------------------------------------
	// server connection
	//----------------------------------------------
	private PlayerIOClient.Client				m_client;
	/// <summary>
	/// Set in OnRoomJoined; while it is null, Send drops messages.
	/// </summary>
	private PlayerIOClient.Connection			m_connection;

	//----------------------------------------------
	// callbacks
	//----------------------------------------------	
	private Util.GenericCallback				m_onSignedIn;
	/// <summary>
	/// A JoinRoom(null) keeps the stored callback, so a reconnect runs the same callback as the
	/// last join. The same holds for m_onSignedIn and SignIn(null).
	/// </summary>
	private Util.GenericCallback				m_onRoomJoined;
	
	//----------------------------------------------
	// TIMERS
	//----------------------------------------------
	private UnityTimer							m_timer;
	/// <summary>
	/// Created in SignIn and started only when a room is joined; every received message restarts
	/// it, and if it runs out, DisconnectTimer is called.
	/// </summary>
	private UnityTimer							m_disconnectTimer;
	/// <summary>
	/// Created in SignIn; in this class it is started only when focus returns and when its own
	/// handler starts it again.
	/// </summary>
	private UnityTimer							m_vsAiDisconnectTimer;
						
	//----------------------------------------------
	// communication	
	//----------------------------------------------
	private List<Message>						m_arrMessageList = new List<Message>();		
	/// <summary>
	/// Stays "N/A" until a Match message that carries a name arrives.
	/// </summary>
	private string								m_strOtherPlayerName = "N/A";
	private List<IPlayerIoListener>				m_arrListeners = new List<IPlayerIoListener>();

	//--------------------------------------------------------
	// Return the singleton
	//--------------------------------------------------------
	public static PlayerIoManager GetInstance()
    {
        return instance;
    }
	
	//--------------------------------------------------------
	// Callback for awake used to set singleton
	//--------------------------------------------------------	
	private void Awake() 
	{
		DebugManager.Print("PlayerIoManager::Awake()");
		
		// singleton
		if (instance == null) 
		{
			instance    = this;
		}
		else 
		{ 
			// A duplicate leaves the static pointing at the first manager.
			return;
		}		
	}
	
	//--------------------------------------------------------
	// Test if it's a server connection
	//--------------------------------------------------------
	public bool IsServer()
	{
		return m_bIsServer;
	}
	
	//--------------------------------------------------------
	// Not used
	//--------------------------------------------------------
	void Start() 
	{		
	}
	
	//--------------------------------------------------------
	// Authenticate with player.io
	//--------------------------------------------------------
	public void SignIn( Util.GenericCallback onSignedIn )
	{
		// When already connected, the callback runs at once and neither authentication nor the
		// timers are touched.
		if( m_connection != null && m_connection.Connected ) {
			if( onSignedIn != null ) { onSignedIn(); }
			return;
		}
		
		if( onSignedIn != null ) { m_onSignedIn = onSignedIn; }
        System.Random rnd           = new System.Random();
        // Draws a name from "Guest0" to "Guest9999", so two devices can get the same id.
        string        guestUserName = "Guest" + rnd.Next(0, 10000);

        Dictionary<string, string> connectUserIdDic = new Dictionary<string, string>() {{ "userId", guestUserName }};

        PlayerIO.Authenticate(
			"YOUR_PLAYERIO_GAME_ID",                              // your game id
			"public",                                             // your connection id
            connectUserIdDic,                                     // a dictionary with authentication arguments
			null,                                                 // a dictionary with player insight segments
			new Callback<Client>(OnAuthentication),               // called on successful authentication
			delegate(PlayerIOError error) {                       // called if an error occurred
				// On an authentication error, the popup is shown only when the current navigation
				// state's id contains "Lobby"; on other screens it is created but never shown.
				Debug.Log("Error connecting: " + error);
				
				// create a popup
				Popup popup = PopupManager.GetInstance().CreatePopup(PopupManager.PopupType.Default);
				
				popup.SetTitle( "Server is unavailable, try again later." );
				popup.OKCallback			+= delegate { NavManager.GetInstance().SendEvent("back");};				
				// Cancel and Close reuse OK's delegate, so each of the three buttons navigates
				// back.
				popup.CancelCallback 		= popup.OKCallback;
				popup.CloseCallback 		= popup.OKCallback;
				
				// only show if we're on the lobby screen
				if( NavManager.GetInstance().GetCurrentState().Id.Contains( "Lobby" ) )  {
					PopupManager.GetInstance().Show(popup);
				}
			}
		);
		
		// Used to send a signal to the server, if delayed it suggests a focus issue
		if( m_timer == null ) {
			// Created once with AutoReset, so HeartbeatTimer runs again after every interval.
			m_timer = UnityTimer.NewTimer( gameObject, 1500 );
			m_timer.AutoReset = true;
			m_timer.Elapsed = HeartbeatTimer;			
		}
		else {
			// the timer is already created so we need to stop it in case it's currently running before we start it
			// all of these instances will need a stop because we can send multiple disconnects to the server
			// even if we disconnect from our side
			m_timer.Stop();
		}
		
		// Stopping and then starting makes every SignIn restart the heartbeat interval from the
		// beginning.
		m_timer.StartTimer();
		
		if( m_disconnectTimer == null ) {
			m_disconnectTimer = UnityTimer.NewTimer( gameObject, 5000 );
			// Only created here; OnRoomJoined starts it.
			m_disconnectTimer.Elapsed = DisconnectTimer;
		}
		else {
			// the timer is already created so we need to stop it in case it's currently running before we start it
			m_disconnectTimer.Stop();
				
		}
		
		// Used to timeouts when playing vsAi
		if( m_vsAiDisconnectTimer == null ) {
			m_vsAiDisconnectTimer = UnityTimer.NewTimer( gameObject, 5000 );
			m_vsAiDisconnectTimer.Elapsed = DisconnectVsAiTimer;
		}
		else {	
			m_vsAiDisconnectTimer.Stop();
		}
	}
	
	//--------------------------------------------------------------
	// Used to determine if the app looses focus either by the Apple ID sign in modal or opening something else
	//--------------------------------------------------------------
	private void OnApplicationFocus(bool hasFocus)
    {
		// Updated on every focus change, whatever the navigation state.
		m_bIsPaused = !hasFocus;
		
		// The focus rules below apply only in the "PlayingOnline" navigation state.
		if( NavManager.GetInstance().GetCurrentState().Id == "PlayingOnline" ) {
			if( m_bIsPaused == true ) {
				m_lostFocusTime = DateTime.Now;			
				// Both watchdogs are stopped while focus is lost, so the time away is not counted
				// as the opponent dropping, and the server is told about it.
				m_disconnectTimer.Stop();
				m_vsAiDisconnectTimer.Stop();
				
				Debug.Log( "Focus :: Lost :: " + m_lostFocusTime );
				Send("LostFocus");
			}
			else {
				Debug.Log( "Focus :: Regained :: " + DateTime.Now );
				Debug.Log( "Focus :: RegainedTime ::" + ( DateTime.Now - m_lostFocusTime ).TotalSeconds );
				
				Send("RegainedFocus");				
				
				// Both watchdogs run again from a full interval once focus returns.
				m_disconnectTimer.StartTimer();
				m_vsAiDisconnectTimer.StartTimer();
				
				// 15 seconds before we disconnect
				if((DateTime.Now - m_lostFocusTime).TotalSeconds > 15) {
					
					// Being away longer than 15 s ends the match locally. For example, focus lost
					// 20 s ago gives 20 > 15, so the popup appears and the match ends.
					Popup popup = PopupManager.GetInstance().CreatePopup(PopupManager.PopupType.Default);
					
					popup.SetTitle( "Your opponent has left the match." +((ShowDisconnectReasons)?" -- FOCUS TIMER":string.Empty) );
					
					TrackingManager.GetInstance().Track( TrackingManager.TrackingType.Disconnect, new string[] { "FocusTimer","FocusTimer"} );
					
					PopupManager.GetInstance().Show(popup);
					NavManager.GetInstance().SendEvent("back"); 
					
					m_bIsMatched = false;	
					// The match flag is cleared and the watchdog stopped before disconnecting, and
					// Disconnect's manual flag keeps HandleDisconnect from showing a second popup.
					m_disconnectTimer.Stop();
					
					if( m_connection != null ) {					
						Disconnect();						
					}					
				}
			}			
		}
    }	

	//--------------------------------------------------------------
	// Recode why we're paused
	//--------------------------------------------------------------
	private void OnApplicationPause(bool pauseStatus)
    {
		m_bIsPaused = pauseStatus;
		
	}
	
	//--------------------------------------------------------------
	// When the app is quitting
	//--------------------------------------------------------------
	private void OnApplicationQuit()
	{
		Debug.Log("PlayerIoManager :: OnApplicationQuit");	
	}
	
	//--------------------------------------------------------------
	// Timer triggers these
	//--------------------------------------------------------------
	void HeartbeatTimer()
	{
		// Heartbeats go out only during a match or a vs-AI game, though the timer keeps running at
		// all other times.
		if( m_bIsMatched || IsOnlineButPlayingWithAI ) {			
			Send("Heartbeat");		
		}		
	}

	//--------------------------------------------------------------
	// We haven't received a disconnected message or a heartbeat
	//--------------------------------------------------------------
	void DisconnectTimer()
	{
		// Ends the match only when no popup is already showing, so overlapping end paths do not
		// stack popups.
		if( !PopupManager.GetInstance().IsShowing() && m_bIsMatched ) 
		{
			Popup popup = PopupManager.GetInstance().CreatePopup(PopupManager.PopupType.Default);
			
			popup.SetTitle( "Your opponent has left the match." +((ShowDisconnectReasons)?" -- DISCONNECTTIMER":string.Empty) );
			
			TrackingManager.GetInstance().Track( TrackingManager.TrackingType.Disconnect, new string[] { "DisconnectTImer","DisconnectTimer"} );
			
			PopupManager.GetInstance().Show(popup);
			
			NavManager.GetInstance().SendEvent("back"); 
			
			// The match flag is cleared before Disconnect, so the delayed move to play from a
			// pending Match no longer fires.
			m_bIsMatched = false;	
				
			m_disconnectTimer.Stop();
			
			if( m_connection != null ) {					
				Disconnect();						
			}
		}		
	}
	
	//--------------------------------------------------------------
	// We haven't received a disconnected message or a heartbeat
	//--------------------------------------------------------------
	void DisconnectVsAiTimer()
	{
		// for vsai we need to check for a connection since they could be valid without sending messages back and forth
		if(!PopupManager.GetInstance().IsShowing() 
			&& IsOnlineButPlayingWithAI
			&& !ConnectionManager.HasConnection() )  {

			// Ends a vs-AI game only when ConnectionManager reports no connection and no popup is
			// showing.
			Popup popup = PopupManager.GetInstance().CreatePopup(PopupManager.PopupType.Default);

            popup.SetTitle("Your opponent has left the match." + ((ShowDisconnectReasons) ? " -- DISCONNECTVSAI" : string.Empty) );
			
			TrackingManager.GetInstance().Track( TrackingManager.TrackingType.Disconnect, new string[] { "DisconnectVsAiTimer","DisconnectVsAiTimer"} );

			PopupManager.GetInstance().Show(popup);
			NavManager.GetInstance().SendEvent("back"); 
			
			// Clearing the flag stops the vs-AI heartbeats and keeps this branch from firing
			// again.
			IsOnlineButPlayingWithAI = false;			
			m_vsAiDisconnectTimer.Stop();				
		}
		else {
			// In every other case the timer is started again, so the check repeats after each
			// interval, even outside vs-AI play.
			m_vsAiDisconnectTimer.StartTimer();			
		}			
	}
	
	//--------------------------------------------------------------
	// Authentication successsful
	//--------------------------------------------------------------
	private void OnAuthentication(Client client) 
	{
		Debug.LogWarning("Connected to Player.IO - SUCCESS");
		
		// The URLs of both files in the game's file system are handed to SettingsManager.Load.
		string settingsFile		= client.GameFS.GetUrl("/bgsettings.txt");	
		string questFile			= client.GameFS.GetUrl("/quests.xml");			
		
		// Load the setting from our game server
		SettingsManager.GetInstance().Load( settingsFile, questFile );
		
		// Set before the callback, so a JoinRoom waiting on the sign-in finds the client.
		m_client = client;

		if( m_onSignedIn != null ) { m_onSignedIn(); }
	}
	
	//--------------------------------------------------------------
	// Join a Player IO Room
	//--------------------------------------------------------------
	public void JoinRoom( Util.GenericCallback onRoomJoined )
	{
		// create a room
		if( m_client != null ) 
		{
			if( onRoomJoined != null ) {
				// A null argument keeps the previously stored callback.
				m_onRoomJoined = onRoomJoined;
			}
			
			// A fixed room id puts every player into the same room; pairing arrives later as a
			// Match message. On a join error the message is only logged and no callback runs.
			m_client.Multiplayer.CreateJoinRoom(
				"$service-room$",                                          // Room id. If set to null a random roomid is used
				"Battlegolf",                                          // The room type started on the server
				true,                                               // Should the room be visible in the lobby?
				new Dictionary<string, string>(),                   // Room data. This data is returned to lobby list. Variabels can be modifed on the server
				new Dictionary<string, string>(),                   // User join data
				new Callback<Connection>(OnRoomJoined),             // Function executed on successful joining of the room
				delegate(PlayerIOError error){                      // Function executed if we got a PlayerIOError								
					Debug.Log("Error Joining Room: " + error);
				}
			);  
		}
		else {
			// Without a client, the same callback is kept while JoinRoom signs in and then tries
			// again.
			SignIn( delegate () {
				JoinRoom( onRoomJoined );
 			} );
		}		
	}
	
	//--------------------------------------------------------------
	// We've joined a room
	//--------------------------------------------------------------
	private void OnRoomJoined(Connection connection)
    {
		Debug.Log("Joined Room.");

		if( connection == null ) { 
			Debug.LogError("Connection was null!");			
			return;
		}

		// The watchdog exists only after SignIn has run.
		if( m_disconnectTimer == null ) {
			Debug.LogError("Timer was null!");				
			return;			
		}
		
		// Cleared so a later drop that the client did not request shows the popup again.
		m_bIsManualDisconnect = false;
		
		m_connection = connection;
		// The handlers are attached to each newly joined connection.
		m_connection.OnMessage   += HandleMessage;
		m_connection.OnDisconnect+= HandleDisconnect;
		
        if( m_onRoomJoined != null ) { m_onRoomJoined(); }
		
		// because we (can) receive a message from the server before we've paired
		// i.e. heartbeat
		// start if off now
		m_disconnectTimer.StartTimer();
		
		m_bIsInRoom = true;	
		
		m_bHandshakeDone = false; 		
	}
	
	//--------------------------------------------------------------
	// Remove anything when we need to quit
	//--------------------------------------------------------------
	private void OnDestroy()
	{		
		// Only the heartbeat timer is stopped here.
		if( m_timer != null ) {
			m_timer.Stop();					
		}
	}
		
	//--------------------------------------------------------------
	// Disconnected from server
	//--------------------------------------------------------------
	private void HandleDisconnect(object sender, string message)
	{
		// SignIn starts the heartbeat again.
		m_timer.Stop();
		
		m_bIsInRoom = false;
		
		if( !m_bIsManualDisconnect ) { 
			Popup popup = PopupManager.GetInstance().CreatePopup(PopupManager.PopupType.Default);
			
			popup.SetTitle( "Your opponent has left the match."+((ShowDisconnectReasons)?" --HANDLEDISCONNECT":string.Empty) );
			
			TrackingManager.GetInstance().Track( TrackingManager.TrackingType.Disconnect, new string[] { "HandleDisconnect","HandleDisconnect"} );

			PopupManager.GetInstance().Show(popup);		
			NavManager.GetInstance().SendEvent("back"); 
		}
		
		// Signs in again and calls JoinRoom(null), which reuses the stored room-joined callback.
		if( m_bWantsToReconnectImmediately ) {
			SignIn( delegate() {
				JoinRoom(null);				
			});			
			m_bWantsToReconnectImmediately= false;
		}
		
		m_disconnectTimer.Stop();
		m_bIsMatched = false;
		
		// With no client, the next JoinRoom has to sign in first.
		m_client 		= null;	
	}
	
	//--------------------------------------------------------------
	// Send a message to the server
	//--------------------------------------------------------------
	public void Send(string type, params object[] parameters)
	{		
		// Heartbeats are not logged, since one is sent on every timer tick.
		if( type != "Heartbeat" ) { Debug.Log("Sending : " + type); }

		if( parameters == null || parameters.Length == 0 ) {
			// An empty argument list is replaced by a single placeholder string, so every message
			// carries at least one argument.
			parameters = new object[] { "nothing " };
		}		
		
		if( m_connection != null )	{
			// Without a connection the message is dropped without any error.
			m_connection.Send(type, parameters);			
		}
	}
	
	//--------------------------------------------------------------
	// Received a message from the server
	//--------------------------------------------------------------
	public void HandleMessage(object sender, Message m) 
	{		
		// Any message from the server, heartbeats included, restarts the watchdog from its full
		// interval.
		m_disconnectTimer.Stop();
		m_disconnectTimer.StartTimer();

		m_arrMessageList.Add( m );		
	}
	
	//--------------------------------------------------------------
	// Go through any messages that have been added this update
	//--------------------------------------------------------------
	private void FixedUpdate()
	{			
		foreach( Message m in m_arrMessageList ) 
		{
			switch( m.Type ) 
			{			
			case "InitAck":
				long theirTicks	= m.GetLong(0);
				long ourTicks	 = MainLogic.InitTime;
				long currentTime = DateTime.UtcNow.Ticks;
				
				// Half the time since MainLogic.InitTime is taken as the one-way delay.
				long theirPing = Math.Abs( ( currentTime - ourTicks) / 2 );				
				// For example, with ourTicks = 1000, now = 1400 and theirTicks = 5300, the ping is
				// 200 and the offset is (5300 - 200) - 1000 = 4100, which GetServerTime adds to
				// the local time.
				long timeDifference = ( theirTicks - theirPing ) - ourTicks;
				
				MainLogic.DiffTime = timeDifference;				
				break;
				
			case "Match":	
				 
				// The Match message carries the opponent's hat type at index 0, the opponent type
				// at 1, the server flag at 2, an int for SetPlatformData at 3, the level index
				// bytes at 4 and the opponent's name at 5.
				Debug.Log( "Match made! " + m.GetInt(0) + " " + m.GetInt(1) );

				// we are placed into a match, 
				m_bIsMatched 			= true;
				MainLogic.OnlineOpponentHatType 	= m.GetInt(0);
				MainLogic.OnlineOpponentType 		= m.GetInt(1);
				
				m_bIsServer				= m.GetBoolean(2);
			
				byte[] levelIndices = m.GetByteArray(4);
				
				if( m.Count > 5 ) {
					m_strOtherPlayerName = m.GetString(5);					
				}
			
				MainLogic.SetPlatformData( m.GetInt(3), levelIndices );
				// Play starts on the first entry of MainLogic.LevelIndices.
				MainLogic.CurrentLevelIndex = MainLogic.LevelIndices[0];	
				

				// Waits for the delay given to Util.ExecuteDelayed and moves to play only if still
				// matched then, so a match ended in between cancels the move.
				StartCoroutine( Util.ExecuteDelayed( () => {
					if( m_bIsMatched ) {
						NavManager.GetInstance().SendEvent("play");
					}
				}, 2.0f));
								
				// Listeners receive Match messages as well.
				ForwardMessage(m);		
			break;				
				
			case "Reject":
				Popup popup = PopupManager.GetInstance().CreatePopup(PopupManager.PopupType.Default);
			
				// The first string in the Reject message becomes the popup title.
				popup.SetTitle( m.GetString(0) );
				
				TrackingManager.GetInstance().Track( TrackingManager.TrackingType.Disconnect, new string[] { "WrongVersion","WrongVersion"} );
				
				PopupManager.GetInstance().Show(popup);

				// Disconnect sets the manual flag, so HandleDisconnect does not add a second
				// popup.
				Disconnect();
				NavManager.GetInstance().SendEvent("back"); 
			break;
			case "PlayerLeft":
				ForwardMessage(m);		
			break;			
			default: 
				ForwardMessage(m);		
			break;
			}		
		}	
		// Cleared after the loop, so each message is processed once.
		m_arrMessageList.Clear();	
	}
	
	void Update() {
	}

	//--------------------------------------------------------------
	// Sends messages to any listeners
	//--------------------------------------------------------------	
	private void ForwardMessage(Message m) 
	{
		// A listener must not register or unregister from inside GotMessage, because the list is
		// being enumerated here.
		foreach( IPlayerIoListener listener in m_arrListeners ) {
			listener.GotMessage(m);
		}
	}
	
	//--------------------------------------------------------------
	// Gets the other person's player name
	//--------------------------------------------------------------	
	public string GetOtherPlayerName()
	{
		return m_strOtherPlayerName;
	}
	
	//--------------------------------------------------------------
	// Gets the server time
	//--------------------------------------------------------------	
	public long GetServerTime()
    {
        // Local UTC ticks plus the offset from InitAck give the server time; GetLocalTime below
        // reverses this.
        return DateTime.UtcNow.Ticks + MainLogic.DiffTime;
    }

	//--------------------------------------------------------------
	// Gets the local time	
	//--------------------------------------------------------------	
    public long GetLocalTime(long ticks) 
	{
        // Turns server ticks back into local ticks, so GetLocalTime(GetServerTime()) equals the
        // local UTC ticks at that moment.
        return ticks - MainLogic.DiffTime;
    }
	
	//--------------------------------------------------------------
	// Register a listener to receive messages
	//--------------------------------------------------------------	
	public void RegisterListener( IPlayerIoListener listener ) {
		// Registering the same listener twice has no effect.
		if( !m_arrListeners.Contains( listener ) ) {
			m_arrListeners.Add( listener );
		}		
	}
	
	//--------------------------------------------------------------
	// Unregister a listener
	//--------------------------------------------------------------	
	public void UnregisterListener( IPlayerIoListener listener ) {
		if( m_arrListeners.Contains( listener ) ) {
			m_arrListeners.Remove( listener );	
		}
	}
	
	//--------------------------------------------------------------
	// Set flag for auto reconnect
	//--------------------------------------------------------------	
	public void WantsToReconnectImmediately( bool wants = true ) {
		// Calling it without an argument turns auto-reconnect on.
		m_bWantsToReconnectImmediately = wants;
	}

	//--------------------------------------------------------------
	// Disconnect from server
	//--------------------------------------------------------------		
	public void Disconnect() {
		// Does nothing unless connected; the manual flag is set before disconnecting so that
		// HandleDisconnect shows no popup.
		if( m_connection != null && m_connection.Connected ) {
			m_bIsManualDisconnect = true;
			m_disconnectTimer.Stop();
			m_connection.Disconnect();
		}
	}
	
	//--------------------------------------------------------------
	// Set state
	//--------------------------------------------------------------	
	public void SetMatchStatus( bool status ) {
		// Setting it true turns heartbeats and the watchdog popup on without a Match message.
		m_bIsMatched = status;
	}
	
	//--------------------------------------------------------------
	// Get state
	//--------------------------------------------------------------	
	public bool IsInRoom() {
		return m_bIsInRoom;
	}
}
