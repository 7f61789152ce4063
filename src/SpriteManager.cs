/*
 * Caches sprites by path in a singleton that later copies destroy. LoadSprite loads synchronously
 * from Resources, caches under the caller's path and calls onLoad only on success; GetSprite and
 * IsSpriteLoaded read the cache. StartLoadSprite reads a PNG from StreamingAssets, caches it, runs
 * the callbacks queued under that path and clears the busy flag.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class SpriteManager : MonoBehaviour {
    private static SpriteManager instance;
    public static SpriteManager GetInstance() { return instance; }
	
	private const bool CASCADE_LOAD = false;
	
	private Dictionary<string,Sprite> m_arrSprites;
	/// <summary>
	/// Callbacks waiting per path; StartLoadSprite runs and removes the list for its path.
	/// </summary>
	private Dictionary<string,List<Util.GenericCallback>> m_arrLoadingOperations;
	private List<string> m_arrPendingOperations = new List<string>();
    private bool m_bOpInProgress = false;

    void Awake()
    {
        DebugManager.Print("SpriteManager::Awake()", instance);
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            GameObject.Destroy(gameObject);
            return;
        }

        m_arrSprites = new Dictionary<string,Sprite>();
		m_arrLoadingOperations = new Dictionary<string, List<Util.GenericCallback>>();
	}

    /// <summary>
    /// An entry for the path must be in m_arrLoadingOperations when the load finishes, or the
    /// indexer below throws KeyNotFoundException. The sprite pivots at its centre, and an already
    /// cached sprite is kept.
    /// </summary>
    private IEnumerator<WWW> StartLoadSprite(string absoluteImagePath)
    {
        DebugManager.Print("SpriteManager::StartLoadSprite()", absoluteImagePath);
        
		string finalPath = Path.Combine(Application.streamingAssetsPath, absoluteImagePath + ".png");
		WWW localFile = new WWW(finalPath);
		yield return localFile;

		Texture texture = localFile.texture;
		{
			Sprite sprite = Sprite.Create(texture as Texture2D, new Rect(0, 0, texture.width, texture.height), Vector2.one / 2);
            sprite.name = absoluteImagePath;
            if (!m_arrSprites.ContainsKey(absoluteImagePath))
            {
                m_arrSprites.Add(absoluteImagePath, sprite);
            }
        }
		
		foreach(Util.GenericCallback cb in m_arrLoadingOperations[absoluteImagePath])
		{
			if(cb != null)
			{
				cb();
			}
		}
		
		m_arrLoadingOperations.Remove(absoluteImagePath);
        m_bOpInProgress = false;
        localFile.Dispose();
		DebugManager.Print("SpriteManager::SpriteLoaded()", absoluteImagePath);
	}

    public bool IsSpriteLoaded(string absoluteImagePath)
    {
        return m_arrSprites.ContainsKey(absoluteImagePath);
    }

    public void UnloadSprite(Sprite sprite)
    {

    }

	public void LoadSprite(string absoluteImagePath, Util.GenericCallback onLoad)
	{
        // Resources paths carry no extension, so ".png" is removed for loading, but the cache key
        // stays the original string.
        string resourcePath = absoluteImagePath.Replace(".png", string.Empty);
        Sprite sprite = Resources.Load<Sprite>(resourcePath);
        if (sprite != null)
        {
            sprite.name = resourcePath;
            if (!m_arrSprites.ContainsKey(absoluteImagePath))
            {
                m_arrSprites.Add(absoluteImagePath, sprite);
            }
            // Called only when the sprite loaded; a failed load calls nothing.
            if (onLoad != null) onLoad();
        }
    }

    private void Update()
    {
    }

	/// <summary>
	/// Throws KeyNotFoundException for a path not cached; IsSpriteLoaded checks first.
	/// </summary>
	public Sprite GetSprite(string absoluteImagePath)
	{
		return m_arrSprites[absoluteImagePath];
	}
}
