/*
 * Keeps the player's PlayFab user data in a local dictionary and writes changes back in batches.
 * Login signs in with a custom id; on success it fetches the user data, which replaces the local
 * dictionary and clears LoginInProgress. Save, Delete and DeleteAll edit the dictionary and queue
 * dirty keys or keys to remove; SyncData only sets a pending flag. FixedUpdate counts down a tick
 * timer, and when it reaches zero with a sync pending it sends the queue through SyncDataImmediate
 * and SyncDataList, then starts empty lists. Get and HasKey read only the local copy.
 */
using UnityEngine;
using System.Collections.Generic;

using PlayFab;
using PlayFab.ClientModels;

public class PlayFabManager: MonoBehaviour 
{
	private static PlayFabManager			instance;
	/// <summary>
	/// Counted in FixedUpdate ticks; with Unity's default fixed step of 0.02 s, 1200 ticks are
	/// about 24 seconds between sends.
	/// </summary>
	private static int						FRAMES_BETWEEN_UPDATES = 1200;

	public bool								IsLoggedIn;
	/// <summary>
	/// Starts true and becomes false once the data arrives or either the login or the fetch fails.
	/// </summary>
	public bool								LoginInProgress = true;  // flag for login
	public string							PlayerId = null;
    /// <summary>
    /// Set by SyncData; cleared by FixedUpdate after a batch has been sent.
    /// </summary>
    private bool                            m_bSyncDataPending = false;

    /// <summary>
    /// Only the Value of each record is read or written here.
    /// </summary>
    private Dictionary<string, UserDataRecord> m_data = new Dictionary<string, UserDataRecord>();
	
	/// <summary>
	/// Starts at the full interval, so no sync can go out during the first interval after start.
	/// </summary>
	private int 							m_nTimer = FRAMES_BETWEEN_UPDATES;
	/// <summary>
	/// May be null between syncs, because SyncData can store a null list here.
	/// </summary>
	private List<string>					m_arrKeysToRemove = new List<string>();
	/// <summary>
	/// Keys whose values changed since the last send, or whose send failed, each listed at most once.
	/// </summary>
	private List<string>					m_arrDirtyKeys = new List<string>();

	//--------------------------------------------------------
	// Used to get the singleton
	//--------------------------------------------------------
	public static PlayFabManager GetInstance() {
		return instance;
	}
	
	//--------------------------------------------------------
	// Sets the singleton
	//--------------------------------------------------------
	private void Awake() {

		DebugManager.Print("PlayFabManager::Awake()");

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
	/// Create the anonmymous user
	/// @param id The unique id is the identifier
	//--------------------------------------------------------
	public void Login( string id)
	{
		Debug.LogWarning( "PlayFab::Login " + id );

		PlayerId = id;

		// CreateAccount makes an unknown id create a new account instead of failing.
		var request = new LoginWithCustomIDRequest
        {
            CustomId = id,
            CreateAccount = true
        };
        
		PlayFabClientAPI.LoginWithCustomID(request, OnLoginSuccess, OnLoginFailure);

		// Reset here; OnLoginSuccess sets it true when the callback arrives.
		IsLoggedIn = false;  // always false first
	}
		
	//--------------------------------------------------------
	/// Used to trigger the server to check for data changes
	//--------------------------------------------------------
	private void FixedUpdate()
	{	
		if( m_nTimer >= 0 ) { 
			// Stops at -1. Once the interval has passed, the next pending sync goes out on the
			// following tick without waiting.
			m_nTimer--;
		}
	
		// At most one batch per interval: after a send the timer restarts at 1200.
		if( m_bSyncDataPending && m_nTimer <= 0 ) {

			Debug.Log( "PlayFab::FixedUpdate Syncing " + m_arrDirtyKeys.Count + " items" );
			
			m_nTimer = FRAMES_BETWEEN_UPDATES;
			
			SyncDataImmediate(m_arrKeysToRemove);
			
			// New lists are created instead of clearing, so the list passed to the request is not
			// emptied afterwards.
			m_arrKeysToRemove = new List<string>();
			m_arrDirtyKeys = new List<string>();
			
			m_bSyncDataPending = false;
		}
	}

	//--------------------------------------------------------
	/// Triggers a server sync
	/// @param keysToRemove A list of keys we would like to remove
	//--------------------------------------------------------
	private void SyncData( List<string> keysToRemove = null ) 
	{
			if( m_bSyncDataPending ) 
			{
				// combine old keys with new list of keys to remove
				if(keysToRemove!=null) {
					// The list may be null because the first call in this cycle can store a null
					// list. For example, Save() followed by Delete("a") yields the list ["a"].
					if( m_arrKeysToRemove == null ) {
						m_arrKeysToRemove = new List<string>();
					}
					foreach( string key in keysToRemove ) {
						if( !m_arrKeysToRemove.Contains( key ) ) {
							// Duplicate removal keys are merged once.
							m_arrKeysToRemove.Add( key );
						}
					}
				}
			}
			else {
				// set the flag and the keys to remove list
				m_bSyncDataPending = true;
				// Keeps the caller's list itself, not a copy.
				m_arrKeysToRemove = keysToRemove;
			}
	}

	//--------------------------------------------------------
	/// Chunks up the data and then sends it to the server. Max value from the server is 10 items at a time
	//--------------------------------------------------------
	private void SyncDataImmediate( List<string> keysToRemove = null )
	{
		int itemsInChunk = 0;
		Dictionary<string, string> chunkData = new Dictionary<string, string>();

		foreach( string dirtyKey in m_arrDirtyKeys ) 
		{ 
			// Dirty keys no longer in the dictionary, such as deleted ones, are skipped and not
			// sent as data.
			if(m_data.ContainsKey( dirtyKey ) ) 
			{
				// have to pack the data into 10 item pieces otherwise the query fails - Playfab max call
				itemsInChunk++;
				chunkData.Add( dirtyKey, m_data[dirtyKey].Value );

				// A request goes out every 9 values. For example, 20 dirty keys are sent as 9, 9
				// and then the final 2.
				if( itemsInChunk == 9 ) {
					SyncDataList( chunkData, keysToRemove );
					
					// only need them envoked once
					keysToRemove = null;

					// reset out next pass variables
					itemsInChunk = 0;
					chunkData = new Dictionary<string, string>();					
				}
			}
		}
		
		// A last request is sent for leftover values, or for removals alone when no data remained;
		// removal keys travel only with the first request.
		if( chunkData.Count > 0 || ( keysToRemove != null && keysToRemove.Count > 0 ) ) {
			SyncDataList( chunkData, keysToRemove );
		}
	}
	
	//--------------------------------------------------------
	// Performs the server call
	//--------------------------------------------------------
	private void SyncDataList( Dictionary<string, string> data, List<string> keysToRemove )
	{
		PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest()
		{
			Data		= data,
			KeysToRemove = keysToRemove
		}, OnDataUpdated, error => OnUpdateFailure( error, data, keysToRemove ));
	}
	
	//--------------------------------------------------------
	/// Save's data to PlayFab's Server
	/// @params key The Key for the value required
	/// @param value The Value assigned to the key
	//--------------------------------------------------------
	public void Save( string key, string value) 
	{
		if( m_data.ContainsKey( key ) ) {			
			UserDataRecord record = m_data[ key ];
			// An unchanged value returns early and does not mark the key dirty or schedule a sync.
			if( record.Value ==    value ) { return; } 			
			record.Value = value;
		}	
		else {
			// A new key gets a fresh record that holds only its Value.
			m_data.Add( key, new UserDataRecord() { Value = value} );
		}
		
		if( !m_arrDirtyKeys.Contains( key ) ) {
			m_arrDirtyKeys.Add( key );
		}
		
		// Only schedules the send; the value reaches the server on the next batch.
		SyncData();		
	} 
	
	//--------------------------------------------------------
	// Used to retrieve data from the hash 
	//--------------------------------------------------------
	public string Get( string key, string defaultValue )
	{
		// Reads the local copy only; the defaultValue is returned for keys the server has not
		// delivered or that were deleted.
		if( m_data.ContainsKey(key) ) { 
			return m_data[ key ].Value;
		}
		return defaultValue;		
	}
	
	//--------------------------------------------------------
	// Check if the key exists
	//--------------------------------------------------------
	public bool HasKey( string key )
	{
		return m_data.ContainsKey(key);
	}
	
	//--------------------------------------------------------
	// Clears out the data from memory and server
	//--------------------------------------------------------
	public void DeleteAll()
	{
		// The keys are copied before Clear so the removal list outlives the dictionary's contents.
		List<string> keys = new List<string>();
		foreach(string key in m_data.Keys) {
			keys.Add(key);
		}
		m_data.Clear();		
		// Every key held locally is queued for removal on the server.
		SyncData( keys );  // empty the whole thing
	}
	
	//--------------------------------------------------------
	// Removes an individual value
	//--------------------------------------------------------
	public void Delete( string key )
	{	
		// The key is queued for removal on the server even when it is not held locally.
		if( m_data.ContainsKey( key ) ) {
			m_data.Remove( key );
		}
		
		List<string> keys = new List<string>();
		keys.Add( key ); 
		
		SyncData( keys );		
	}
	
	//--------------------------------------------------------
	// RESPONDERS
	//--------------------------------------------------------
	
	//--------------------------------------------------------
	/// Successfully logged in to playfab
	/// @param result Contains info about the returned results
	//--------------------------------------------------------
	private void OnLoginSuccess( LoginResult result  )
	{
		Debug.LogWarning( "Connected to PlayFab - SUCCESS" );
		
		// IsLoggedIn is true before the data arrives; LoginInProgress stays true until
		// OnDataRetrieved or OnGetFailure.
		IsLoggedIn = true;

		// Retrieve data						
		PlayFabClientAPI.GetUserData(new GetUserDataRequest()
		{
			PlayFabId = result.PlayFabId
		}, OnDataRetrieved, OnGetFailure);
	}
	
	//--------------------------------------------------------
	/// Received data from server
	/// @param result Contains the Data
	//--------------------------------------------------------
	private void OnDataRetrieved( GetUserDataResult result)
	{
		Debug.Log("PlayFab::OnDataRetrieved: " + result.DataVersion);
			
		LoginInProgress = false;			
		// Replaces the dictionary wholesale with the server's copy, dropping any local entries
		// that are not in it.
		m_data = result.Data;
	}
	
	//--------------------------------------------------------
	/// Sent data successfully
	/// @param result Contains information about the result
	//--------------------------------------------------------
	private void OnDataUpdated( UpdateUserDataResult result)
	{
		Debug.Log("PlayFab::OnDataUpdated: " + result.DataVersion);
	}

	//--------------------------------------------------------
	/// Failed to log in to playfab
	/// @param error Contains information about the error
	//--------------------------------------------------------
	private void OnLoginFailure( PlayFabError error )
	{
		// Clearing the flag lets waiting code continue after a failed login, with IsLoggedIn still
		// false.
		LoginInProgress = false;			
		
		Debug.LogError("PlayFab::OnLoginFailure: " + error.GenerateErrorReport());
	}
	
	//--------------------------------------------------------
	/// Couldn't retreive the data from the server
	/// @param error Contains information about the error
	//--------------------------------------------------------
	private void OnGetFailure(PlayFabError error)
	{
		// The login succeeded but m_data keeps whatever it held before.
		LoginInProgress = false;			
		
		Debug.LogError("PlayFab::OnGetFailure: " + error.GenerateErrorReport());
	}
	
	//--------------------------------------------------------
	/// Couldn't update server data
	/// @param error Contains information about the error
	//--------------------------------------------------------
	private void OnUpdateFailure( PlayFabError error, Dictionary<string, string> data, List<string> keysToRemove )
	{		
		// Keys from the failed batch are queued again, so the next batch sends their current
		// values and the removals of keys not saved again since.
		foreach( string key in data.Keys ) {
			if( !m_arrDirtyKeys.Contains( key ) ) {
				m_arrDirtyKeys.Add( key );
			}
		}
		if( keysToRemove != null ) {
			keysToRemove.RemoveAll( key => m_data.ContainsKey( key ) );
		}
		SyncData( keysToRemove );
		Debug.LogError("PlayFab::OnUpdateFailure: " + error.GenerateErrorReport());
	}
}
