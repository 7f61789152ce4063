/*
 * Tracks live characters in a two-level map from each concrete runtime type to the objects of that
 * type, keyed by their object name. Characters are added and removed through Register and
 * Unregister, and Get looks one up. Destroy<T> destroys every GameObject of a type and drops that
 * type's map. The instance survives scene loads.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Facebook.MiniJSON;

public class CharacterManager : MonoBehaviour
{
	private static CharacterManager instance;

	private Dictionary<Type, Dictionary<string, BaseCharacter>> m_arrCharacters;
	
	public CharacterManager() {
		
	}

	public static CharacterManager GetInstance()
	{
		return instance;
	}

	// Awake is called when the script instance is being loaded.
	public void Awake()
	{
		DebugManager.Print("CharacterManager::Awake()");

		if (instance != null) {
			DestroyImmediate(this);
			return;
		}
		
		instance = this;
		DontDestroyOnLoad(this);

		m_arrCharacters = new Dictionary<Type, Dictionary<string,BaseCharacter>>();
	}

	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	/// <summary>
	/// Returns the named entry if present, otherwise whichever entry the type's map enumerates
	/// first, or null when the type has none. Lookup uses the exact type T, so a subclass
	/// registered under its own type is not found through its base type.
	/// </summary>
	public T Get<T>(string name = "") where T : BaseCharacter
	{
		Type type = typeof(T);
		if (m_arrCharacters.ContainsKey(type)) {
			if (name.Length > 0 && m_arrCharacters[type].ContainsKey(name)) {
				return (T)m_arrCharacters[type][name];
			}
			if (m_arrCharacters[type].Count > 0){
				foreach (string key in m_arrCharacters[type].Keys){
					return (T)m_arrCharacters[type][key];
				}
			}
		}
		return null;
	}
	
	public void Destroy<T>()
	{
		if (m_arrCharacters.ContainsKey(typeof(T))) {
			foreach (BaseCharacter value in m_arrCharacters[typeof(T)].Values) {
				if (value != null && value.gameObject) {
					Destroy(value.gameObject);
				}
			}
			
			m_arrCharacters.Remove(typeof(T));
		}
	}
	
	public void Register(object character)
	{
		if (character == null || character as BaseCharacter == null) {
			return;
		}

		BaseCharacter baseCharacter = character as BaseCharacter;
		Type type = baseCharacter.GetType();
		if (!m_arrCharacters.ContainsKey(type)) {
			m_arrCharacters.Add(type, new Dictionary<string, BaseCharacter>());
		}

		// A later character with the same name replaces the earlier entry.
		m_arrCharacters[type][baseCharacter.name] = baseCharacter;
	}
	
	public void Unregister(object character)
	{
		if (character != null) {
			Type type = character.GetType();
			
			BaseCharacter baseCharacter = character as BaseCharacter;
			if (m_arrCharacters.ContainsKey(type)) {
				// Removes the entry only if it still refers to this object, so unregistering a
				// replaced duplicate leaves the newer one in place.
				if (m_arrCharacters[type].ContainsKey(baseCharacter.name) && m_arrCharacters[type][baseCharacter.name] == baseCharacter) {
					m_arrCharacters[type].Remove(baseCharacter.name);
				}
			}
		}
	}
}
