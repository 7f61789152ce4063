/*
 * Loads key=value settings from a URL and lets callers wait for a key to arrive. Load starts two
 * downloads: the settings file fills m_arrSettings and fires any callbacks subscribed to each key
 * as it is parsed, and the quests file goes to QuestManager as text. Subscribe calls back at once
 * if the key is known. Otherwise it queues the callback and restarts a ten-second timer, and when
 * that elapses FlushSubscribers calls every queued callback whether or not its key arrived, then
 * empties the queue. The typed Get overloads return the supplied default when a key is missing or
 * doesn't parse.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

public class SettingsManager : MonoBehaviour {
	private static SettingsManager instance = null;
	private Dictionary<string, string> m_arrSettings = new Dictionary<string, string>();
	/// <summary>
	/// Callbacks waiting per key; they leave either when LoadSettingsFile parses that key or when
	/// FlushSubscribers runs.
	/// </summary>
	private Dictionary<string, List<Action>> m_arrSubscribers = new Dictionary<string, List<Action>> ();
	private Coroutine m_flushCoroutine;

	public static SettingsManager GetInstance() {
		return SettingsManager.instance;
	}

	void Awake() {
		DebugManager.Print ("SettingsManager::Awake()");
		if (instance == null) {			
			instance = this;			
		} else {					
			return;
		}
	}

	public void Start() {
		// The timer starts even with no subscribers yet; each Subscribe restarts it.
		m_flushCoroutine = StartCoroutine (FlushSubscribers ());
	}

	public void Load(string fileUrl, string questsUrl) {
		StartCoroutine (LoadSettingsFile (fileUrl));
		StartCoroutine (LoadQuestsFile (questsUrl));
	}

	IEnumerator <WaitForSeconds> FlushSubscribers() {
		yield return new WaitForSeconds (10);
		foreach (string key in m_arrSubscribers.Keys) {
			foreach (Action subscriber in m_arrSubscribers[key]) {
				if (subscriber != null)
					subscriber ();
			}				
		}
		m_arrSubscribers.Clear ();
	}

	IEnumerator<WWW> LoadQuestsFile(string url) {
		WWW www = new WWW (url);
		yield return www;
		QuestManager.GetInstance ().LoadFromText (www.text);
		www.Dispose ();
	}

	IEnumerator<WWW> LoadSettingsFile(string url) {		
		WWW www = new WWW (url);
		yield return www;
		// Cleared only after the download finishes, so earlier values stay readable while it
		// loads.
		m_arrSettings.Clear ();
		string file = www.text;
		www.Dispose ();
		foreach (string setting in file.Split('\n')) {			
			// Splits at the first '=' only, so values may contain '=': "url=a=b" gives key url and
			// value a=b. Lines without '=' are skipped, and a later duplicate key overwrites the
			// earlier value.
			string[] tokens = setting.Split (new char[] { '=' }, 2);
			if (tokens.Length == 2) {
				string key = tokens [0].Trim ();
				m_arrSettings [key] = tokens[1].Trim();
				if (m_arrSubscribers.ContainsKey(key)) {
					List<Action> subscribers = m_arrSubscribers [key];
					// Removed before invoking, so each callback fires once, and callbacks calling
					// Get already see the stored value.
					m_arrSubscribers.Remove (key);
					foreach (Action subscriber in subscribers) {	
						if (subscriber != null)
							subscriber ();
					}					
				}
			}
		}
		yield return null;
	}

	public void Subscribe(string key, Action onDataLoaded) {
		if (m_arrSettings.ContainsKey (key)) {
			if (onDataLoaded != null)
				onDataLoaded ();
			return;
		}
			
		// Each new subscription pushes the flush ten seconds further out.
		if (m_flushCoroutine != null) {
			StopCoroutine (m_flushCoroutine);
		}
		m_flushCoroutine = StartCoroutine (FlushSubscribers());

		if (m_arrSubscribers.ContainsKey (key)) {
			m_arrSubscribers [key].Add (onDataLoaded);
		} else {
			m_arrSubscribers.Add (key, new List<Action> { onDataLoaded });
		}
		 
	}

	public string Get(string key, string defaultValue = null) {
		if (m_arrSettings.ContainsKey (key)) {
			return m_arrSettings [key];
		}
		return defaultValue;
	}

	public int Get(string key, int defaultValue) {
		if (m_arrSettings.ContainsKey (key)) {
			int iValue = defaultValue;
			// Parses with the current culture; only the float overload passes the invariant
			// culture.
			if (Int32.TryParse (m_arrSettings [key], out iValue))
				return iValue;
			else {
				return defaultValue;
			}
		}
		return defaultValue;
	}

	public float Get(string key, float defaultValue) {
		if (m_arrSettings.ContainsKey (key)) {
			float value = defaultValue;
			// Invariant culture with thousands separators allowed, so "1,234.5" reads as 1234.5
			// whatever the device locale.
			if (Single.TryParse (m_arrSettings [key], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
				return value;
			else {
				return defaultValue;
			}
		}
		return defaultValue;
	}

	public T Get<T>(string key, T defaultValue) {
		if (m_arrSettings.ContainsKey (key)) {						
			try {
				// Any conversion failure, including a type whose converter can't read strings,
				// falls back to the default.
				return (T) System.ComponentModel.TypeDescriptor.GetConverter (typeof(T)).ConvertFromInvariantString (m_arrSettings [key]);			
			} catch {
				return defaultValue;
			}
		}
		return defaultValue;
	}
}
