/*
 * Keeps one scene-wide instance that instantiates a single level prefab at a time and replaces any
 * level already loaded. GetCurrentLevel exposes the live level object, and UnloadLevel destroys
 * it.
 */
using UnityEngine;

using Facebook.MiniJSON;

public class ChallengeManager : MonoBehaviour
{
	public static int WIN_SCORE = 5;
	private static ChallengeManager instance;
	
	private string DEBUG_LEVEL = "2777";

	private bool m_bIsTutorial;

	public GameObject[] LevelPrefabs;
	public GameObject[] PlatformPrefabs;
	
	private GameObject m_currentLevel;
	
	public ChallengeManager() {
		
	}

	public static ChallengeManager GetInstance()
	{
		return instance;
	}
	
	// Awake is called when the script instance is being loaded.
	public void Awake()
	{
		DebugManager.Print("ChallengeManager::Awake()");
		
		// A second copy removes only this component and leaves the first instance registered.
		if (instance != null) {
			DestroyImmediate(this);
			return;
		}

		instance = this;
	}

	public GameObject GetCurrentLevel()
	{
		return m_currentLevel;
	}

	public void LoadLevel(int level, float posY = -15.0f)
	{
		// A stored value of 0 marks a tutorial run, and 0 is also the default when nothing is
		// stored.
		m_bIsTutorial = StorageManager.GetInt(MainLogic.FIRST_TIME_PLAYING_TAG, 0) == 0;

		if (m_currentLevel != null) {
			UnloadLevel();
		}

		if (m_bIsTutorial) {
			m_currentLevel = Instantiate(LevelPrefabs[0]);
		}
		else {
			// Levels past the end reuse the last prefab: level 7 with 5 prefabs loads index 4.
			int index = Mathf.Min(level, LevelPrefabs.Length-1);
			m_currentLevel = Instantiate(LevelPrefabs[index]);
		}
		m_currentLevel.transform.position = new Vector3(0.0f, posY, m_currentLevel.transform.position.z);
	}

	public void UnloadLevel()
	{
		if (m_currentLevel != null) {
			Destroy(m_currentLevel);
		}

		m_currentLevel = null;
	}
}
