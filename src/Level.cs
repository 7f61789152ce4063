/*
 * Exposes the last awakened Level through a static field, plus a static current level id.
 */
using UnityEngine;

public class Level : MonoBehaviour
{
	public static Level LevelInstance;
	public static string CurrentLevelId = "map";

	public void Awake()
	{
        DebugManager.Print("Level::Awake())");
		LevelInstance = this;
    }

	public void Load()
	{
	}
}
