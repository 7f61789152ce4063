/*
 * Sends analytics hits and keeps integer statistics through one scene-wide instance. Track copies
 * up to six string inputs into fixed named slots. With TrackGoogle set, a Screen type becomes a
 * screenview hit and other types become an event hit categorized by the type name. Both are built
 * on the query from GoogleGetBasicUrl and sent through ConnectionManager. The client id and app
 * version can be set beforehand or are filled on the first hit, and Start sets the screen
 * resolution. Statistics are integers in StorageManager, keyed by name, such as the STAT_ strings.
 */
using UnityEngine;
using System.Collections.Generic;

/*
*
* Base Structure for Tracking.
* Simply drag into a game object
* and call Track(TrackingType, params)
* 
*/
public class TrackingManager : MonoBehaviour, ISingletonManager
{
    /// <summary>
    /// Each member's name is sent as the event category text, so renaming a member changes what is
    /// reported.
    /// </summary>
    public enum TrackingType
    {
        Screen,
        Button,
        Gameplay,
        Multiplayer,
        Theme,
        Challenge,
        AllTexts,
        Achievement,
        Adverts,
        Endless,
        Purchase,
        PurchaseComplete,
        Social,
        Misc,
        Disconnect
    }

    public static string STAT_BATTLES_PLAYED = "STAT_BATTLES_PLAYED";
    public static string STAT_BATTLES_WON = "STAT_BATTLES_WON";
    public static string STAT_BATTLES_WON_CONSECUTIVE = "STAT_BATTLES_WON_CONSECUTIVE";
    public static string STAT_BATTLES_LOST = "STAT_BATTLES_LOST";
    public static string STAT_PERFECT_GAME = "STAT_PERFECT_GAME";
    public static string STAT_PERFECT_SHOTS = "STAT_PERFECT_SHOTS";
    public static string STAT_HIT_OPPONENT = "STAT_HIT_OPPONENT";
    public static string STAT_TOTAL_SCORES = "STAT_TOTAL_SCORES";

    public static string STAT_ONLINE_WINS = "STAT_ONLINE_WINS";
    public static string STAT_ONLINE_LOSSES = "STAT_ONLINE_LOSSES";

    //
    // MEMBERS
    //

    private static TrackingManager instance;

    public bool TrackAdjust;
    public bool TrackMixpanel;
    public bool TrackGoogle = true;

    public string PropertyId;

    public string PackageName = string.Empty;
    public string AppName = string.Empty;
    /// <summary>
    /// This is the base of the av value: SetAppVersion appends to it, and it is sent alone when
    /// SetAppVersion was never called.
    /// </summary>
    public string AppVersion = "1.0";

    private bool m_bTrackerSent = false;
    private string[] m_arrAdjustId = {
		"ADJUST_TOKEN_A", "ADJUST_TOKEN_B", "ADJUST_TOKEN_B", "ADJUST_TOKEN_B", "ADJUST_TOKEN_B", "ADJUST_TOKEN_B", "ADJUST_TOKEN_B"
	};

    /// <summary>
    /// Track copies inputs by position into an array of this length, so at most six inputs fit;
    /// slots 0 to 2 feed the Google event action, label and value.
    /// </summary>
    private string[] m_arrParamNames = { "name", "label", "value", "action", "undefined", "reserved" };
    /// <summary>
    /// This stays empty until SetClientId or the first hit, which fills it from the stored
    /// UNIQUE_ID.
    /// </summary>
    private string m_strClientId = string.Empty;
    private string m_strAppVersion = string.Empty;
    /// <summary>
    /// Start overwrites this with Screen.width x Screen.height, for example 1080x1920; hits built
    /// before Start carry the initial value.
    /// </summary>
    private string m_strScreenRes = "20x20";

    //
    // METHODS
    //

    public static TrackingManager GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        DebugManager.Print("TrackingManager::Awake()");
        // check to see if we're the only instance
        if (instance != null)
        {
            // DestroyImmediate(this) removes only this component, so the GameObject stays and the
            // first instance keeps serving GetInstance.
            DestroyImmediate(this);
            return;
        }

        instance = this;
    }

    // Use this for initialization
    void Start()
    {
        DebugManager.Print("TrackingManager::Start()");
        m_strScreenRes = Screen.width + "x" + Screen.height;
    }


    public void RefreshVars()
    {
    }

    public void SetAppVersion(string appVersion)
    {
        DebugManager.Print("TrackingManager::Start()", appVersion);
        // Joins the base AppVersion and the given text with a space, so "1.0" and "B" give "1.0
        // B"; Wyvern passes its chosen scenario name here.
        m_strAppVersion = AppVersion + " " + appVersion;
    }

    public void SetClientId(string id)
    {
        DebugManager.Print("TrackingManager::Start()", id);
        m_strClientId = id;
    }

    public void Track(string name, Dictionary<string, object> items)
    {
        if (TrackMixpanel)
			return;
    }

    // Generic call to Track
    // usage: Track(TrackingType.Screen, "FrontPage")
    // usage: Track(TrackingType.PurchaseComplete, "WeaponPacks.1", "0.99")
    public void Track(TrackingType type, params string[] input)
    {
        DebugManager.Print("TrackingManager::Track", type, input.Length);

        try
        {
            // Unfilled slots stay null; more than six inputs throws IndexOutOfRangeException,
            // which the catch below swallows, so nothing is sent.
            string[] paramValues = new string[m_arrParamNames.Length];
            for (int i = 0; i < input.Length; i++)
                paramValues[i] = input[i];

            if (TrackGoogle)
            {
                switch (type)
                {
                    case TrackingType.Screen:
                        GoogleLogScreen(paramValues[0]);
                        break;
                    default:
                        // For example, Track(PurchaseComplete, "WeaponPacks.1", "0.99") sends
                        // ec=PurchaseComplete, ea=WeaponPacks.1 and el=0.99, with no ev because
                        // slot 2 is null.
                        GoogleLogEvent(type.ToString(), paramValues[0], paramValues[1], paramValues[2]);
                        break;
                }
            }

            if (TrackAdjust)
            {
                // This return happens after the Google hit above was already sent.
                if (type == TrackingType.PurchaseComplete)
                    return;

                Dictionary<string, string> eventParams = new Dictionary<string, string>();
                eventParams.Add("category", type.ToString());
                int index = 0;
                foreach (var paramValue in paramValues)
                {
                    // Null or empty slots are skipped, so only filled slots get their names as
                    // keys next to category.
                    if (!string.IsNullOrEmpty(paramValue))
                        eventParams.Add(m_arrParamNames[index], paramValue);

                    index++;
                }
            }
        }
        catch
        {
            // Any exception thrown in the body, including one from the send calls, ends the call
            // silently.
            return;
        }
    }

    /// <summary>
    /// Builds the query prefix shared by screen and event hits; hitType becomes the t parameter.
    /// </summary>
    private string GoogleGetBasicUrl(string hitType)
    {
        DebugManager.Print("TrackingManager::GoogleGetBasicUrl()", hitType);
        // When no client id was set, the stored UNIQUE_ID is cached here; if that is also empty,
        // cid goes out empty.
        if (m_strClientId == string.Empty)
            m_strClientId = StorageManager.GetString("UNIQUE_ID", string.Empty);

        string str = "http://www.google-analytics.com/collect?";
        str += "v=1";
        str += "&ul=" + "en-us";
        str += "&t=" + hitType;
        str += "&sr=" + m_strScreenRes;
        // Only the app name and version are URL-escaped here; the property id, package, client id
        // and resolution are appended as they are.
        str += "&an=" + WWW.EscapeURL(AppName);
        str += "&tid=" + PropertyId;
        str += "&aid=" + PackageName;
        str += "&cid=" + m_strClientId;
        if (m_strAppVersion == string.Empty)
            m_strAppVersion = AppVersion;
        str += "&av=" + WWW.EscapeURL(m_strAppVersion);
        str += "&qt=" + 60 + "&z=" + 185;
        str += "&ds=app";
        return str;
    }

    private void GoogleLogScreen(string title)
    {
        DebugManager.Print("TrackingManager::GoogleLogScreen()", title);
        title = WWW.EscapeURL(title);
        string str = GoogleGetBasicUrl("screenview");
        str += "&cd=" + title;

        DebugManager.Print("TrackingManager::GoogleLogScreen()", str);
        // No callback is given, so nothing here handles the response.
        ConnectionManager.GetInstance().GetFile(str, null);
    }

    private void GoogleLogEvent(string category, string action, string label, string val)
    {
        DebugManager.Print("TrackingManager::GoogleLogEvent()", category, action, label, val);
        category = WWW.EscapeURL(category);
        action = WWW.EscapeURL(action);
        label = WWW.EscapeURL(label);

        string str = GoogleGetBasicUrl("event");
        str += "&ec=" + category;
        str += "&ea=" + action;
        // Label and value are optional and are dropped from the query when empty; val is appended
        // without escaping.
        if (!string.IsNullOrEmpty(label)) str += "&el=" + label;
        if (!string.IsNullOrEmpty(val)) str += "&ev=" + val;
        ConnectionManager.GetInstance().GetFile(str, null);
    }

    //
    // OVERRIDDEN METHODS
    //
    public void OnReceive(MetaManager.ManagerMessage message)
    {
        DebugManager.Print("TrackingManager::OnReceive()", message);
        if (message.MessageType == MetaManager.MessageType.LoadingComplete)
        {
            RefreshVars();
        }
    }

    #region Stats

    public void TrackStatistic(string statName, int increment)
    {
        // Read-add-write: a stored 4 with increment 1 becomes 5, and a missing key reads as 0, so
        // the first call stores the increment.
        StorageManager.SetInt(statName, GetStatistic(statName) + increment);
    }

    public void TrackStatistic(string statName, string kek, int value)
    {
        // Overwrites the stored value with value, whatever it held before.
        StorageManager.SetInt(statName, value);
    }

    public int GetStatistic(string statName)
    {
        return StorageManager.GetInt(statName, 0);
    }

    #endregion
}
