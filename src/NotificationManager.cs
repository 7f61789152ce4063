/*
 * Holds the content of an incoming push notification on the singleton and acts on it later from
 * the per-frame Update, once the current screen is "MainScreen". Awake claims the singleton. When
 * OnReceive gets a loading-complete message, it calls SkinLoaded. If the skin enables push
 * notifications, SkinLoaded gets the current Android activity, cancels any alarm through the
 * plugin's Alarm instance, and writes the skin's notification icon to persistent storage.
 * HandleNotification is static but writes into the instance's fields, so Awake must have run
 * before any notification arrives. Update clears the pending flag so each notification is acted on
 * once, and CompleteNotification opens the stored destination.
 */
#define DEBUGMODE

using UnityEngine;
using System.Collections.Generic;

//--------------------------------------------------------
// Cross Platform Support
//
// Notifications
//--------------------------------------------------------

//--------------------------------------------------------
/// Manages our server notifications
/// Inherits MonoBehavior 
//--------------------------------------------------------
public class NotificationManager : MonoBehaviour, ISingletonManager 
{
	// this is the unique key generated when you registered the app with OneSignal
	// See: https://documentation.onesignal.com/docs/unity-sdk#section--initialization-
	public string AppKey = "YOUR_PUSH_APP_ID";
	
	// This key is required only for Android push notifications
	public string AndroidKey = "YOUR_ANDROID_SENDER_ID";
	
	// gets our singleton instance
	public static NotificationManager GetInstance()
    {
        return instance;
    }
	
	//--------------------------------------------------------
	// MEMBERS
	//
	//--------------------------------------------------------

	private bool						m_bShowPopup    = false;
	/// <summary>
	/// Reward parsed from the payload's "value" field for Coins notifications; Update does not
	/// reset it.
	/// </summary>
	private int							m_nCoinReward   = 0;

	/// <summary>
	/// Title, message, destination and image names are copied from the payload by
	/// HandleNotification; only the title and message are cleared again by Update.
	/// </summary>
	private string						m_strTitle      = null;
	private string						m_strMessage    = null;
	private string						m_strDestination= null;
	private string						m_strImgL       = null;
	private string						m_strImgR       = null;
	
	/// <summary>
	/// Kind of the pending notification, parsed from the payload's "type" string.
	/// </summary>
	private NotificationType			m_notificationType = NotificationType.None;
	
	/// <summary>
	/// Both are fetched in SkinLoaded; the activity is passed as the context argument to
	/// CancelAlarm.
	/// </summary>
	private AndroidJavaObject			m_alarmInstance = null;
	private AndroidJavaObject			m_context       = null;
	
	/// <summary>
	/// Becomes true only when the skin supplied a notification icon and its PNG was written to
	/// disk.
	/// </summary>
	private bool						m_bNotificationIconSet = false;

	//--------------------------------------------------------
	/// Private singleton instance
	//--------------------------------------------------------
	private static NotificationManager	instance        = null;
	
	/// <summary>
	/// Member names match the payload's "type" strings in any case; "Coins" and "coins" both map
	/// to Coins, and an unknown string to None.
	/// </summary>
	public enum NotificationType
    {
        None = 0, 
        Info,
        Coins
    };
	
	//--------------------------------------------------------
	// FUNCTIONALITY
	//
	//--------------------------------------------------------
		
	// Awake
	private void Awake() 
	{
		DebugManager.Print("NotificationManager::Awake()");
		
		// singleton
		if (instance == null) 
		{
			instance    = this;
		}
		else 
		{
			// A second manager removes its own component, so GetInstance keeps returning the first
			// one.
			DestroyImmediate(this);
		}
	}

	//--------------------------------------------------------
	/// Allow us to listen for specific messages ( such as skin loading complete )
	/// @param message The message sent from a called in the form of a ManagerMessage
	/// See: MetaManager.ManagerMessage
	//--------------------------------------------------------
	public void OnReceive( MetaManager.ManagerMessage message )
    {
		DebugManager.Print("NotificationManager::OnReceive()", message);
	    		
		// Only LoadingComplete starts skin setup; every other message type is logged and ignored.
		if( message.MessageType == MetaManager.MessageType.LoadingComplete )
		{
			// respond to particular 
		    SkinLoaded();
		}
    }
	
	//--------------------------------------------------------
	/// Triggers once the skin has loaded
	//--------------------------------------------------------
	public void	SkinLoaded()
	{
		if( SkinManager.HasFeature( "PUSHNOTIFICATIONS" ) ) 
		{
			// An exception from the Java bridge, the encoding or the file write is reported
			// through DebugManager.Assert instead of leaving SkinLoaded, and any fields not yet
			// set stay unset.
			try
			{
				AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				m_context = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
				
				AndroidJavaClass alarm = new AndroidJavaClass("com.example.googleplayplugin.Alarm");
				m_alarmInstance = alarm.CallStatic<AndroidJavaObject>("GetInstance");
				// Runs on every skin load, cancelling whatever alarm was scheduled before.
				m_alarmInstance.Call("CancelAlarm", m_context);
				
				
				Texture2D notificationIcon = SkinManager.GetTexture( "notificationIcon" );
				if( notificationIcon != null ) {
					m_bNotificationIconSet = true;
	
					byte[] pngData = notificationIcon.EncodeToPNG();
	
					// The icon is stored as notificationIcon.png directly under
					// Application.persistentDataPath and overwrites any earlier copy.
					System.IO.File.WriteAllBytes(Application.persistentDataPath+"/notificationIcon.png", pngData);
				}
						

			} catch( System.Exception e ) {
				DebugManager.Assert( false, "NOTIFICATION:" + e.Message, "ASSERT NM" );
			}
		}
	}
	
	//--------------------------------------------------------
	/// Handle a received notification
	/// @param message The Message to display
	/// @param additionalData The additional payload to the notification, i.e. type, theme, reward, etc
	//--------------------------------------------------------
	private static void HandleNotification(string message, Dictionary<string, object> additionalData, bool isActive)
    {
        DebugManager.Print("NotificationManager::HandleNotification()", message, additionalData.Count, isActive);

		// A payload without "type" is ignored entirely, and any popup that is already pending
		// stays untouched.
		if( additionalData.ContainsKey( "type" ) )
		{
			string notificationType = (string) additionalData["type"];
						
			// Any case is accepted; an unknown name leaves None, which shows no popup.
			NotificationType type;
			System.Enum.TryParse(notificationType, true, out type);
			// The notification text is the default message; an Info payload's own "message" field
			// replaces it below.
			instance.m_strMessage = message;
			instance.m_notificationType = type; 
			// Set before the switch so both handled cases keep it; the default branch clears it
			// again.
			instance.m_bShowPopup = true; // trigger a popup 

			switch( type ) 
			{
			case NotificationType.Info: 
				if( additionalData.ContainsKey( "title" ) ) {
					instance.m_strTitle = (string)additionalData["title"];
				}
				if( additionalData.ContainsKey( "message" ) ) {
					instance.m_strMessage = (string)additionalData["message"];	
				}					
				if( additionalData.ContainsKey( "destination" ) ) {
					instance.m_strDestination = (string)additionalData["destination"];											
				}					
				if( additionalData.ContainsKey( "imgleft" ) ) {
					instance.m_strImgL = (string)additionalData["imgleft"];																
				}					
				if( additionalData.ContainsKey( "imgright" ) ) {
					instance.m_strImgR = (string)additionalData["imgright"];																				
				}					
			break;
			case NotificationType.Coins: 
				if( additionalData.ContainsKey( "value" ) ) {
					// The value must arrive as a string: the cast fails for other types and
					// int.Parse throws on non-digits. For example, {"type":"Coins","value":"50"}
					// stores 50 and then falls into Info to read the text fields.
					string coinAmount = (string)additionalData["value"];
					int amount = int.Parse( coinAmount );
					instance.m_nCoinReward = amount;
				}			
				goto case NotificationType.Info;
			default:
				// Reached for None, which cancels the popup set above.
				instance.m_bShowPopup = false;
			break;
			}
		}
    }

	//--------------------------------------------------------
	/// Trigger a popup if there is one waiting from a notification
	//--------------------------------------------------------
	public void Update () 
	{   
		// must be on the main screen to even attempt
		if( m_bShowPopup && ScreenManager.GetInstance ().GetScreenName() == "MainScreen" ) {	
			// Runs only while a notification is pending on the main screen; on any other screen
			// the flag stays set and the check repeats every frame.
			DebugManager.Print("NotificationManager::Update()", m_bShowPopup);			
				
			switch( m_notificationType ) 
			{
			case NotificationType.Coins: 
			break;
			case NotificationType.Info: 
			break;		
			}
			
			// reset so we don't display multiple times
			m_strMessage = string.Empty;
			m_strTitle = string.Empty;
			// Clearing the flag makes this block run once per notification, while the destination
			// is kept for CompleteNotification.
			m_bShowPopup = false;
		}
	}

	//--------------------------------------------------------
	/// Open the Notification Destination
	//--------------------------------------------------------
	private void CompleteNotification() 
	{
		DebugManager.Print("NotificationManager::CompleteNotification()");

		// A null destination means there is nothing to open; it is cleared after navigating so it
		// opens at most once.
		if( m_strDestination != null ) 
		{
			// assuming destination is a screen for now, but really we support any scene
			ScreenManager.GetInstance().Go( m_strDestination );
		
			m_strDestination = null;
		}
	}

	//--------------------------------------------------------
	/// Testing notifications straight from the editor!
	//--------------------------------------------------------
	private static void DebugNotifications()
    {
		DebugManager.Print("NotificationManager::DebugNotifications()");

        // Builds a sample Info payload and feeds it through HandleNotification as if it had been
        // received.
        Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("type", "Info");
		data.Add("title", "New Theme!");
		data.Add("message", "There's a new Halloween theme available in the Theme Store!!");
		data.Add("destination", "ThemeCarousel");
		data.Add("imgright", "THEM");

		HandleNotification("TestTheme", data, true);
    }
}
