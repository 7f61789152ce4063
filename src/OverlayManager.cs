/*
 * Clones every overlay prefab assigned in the inspector under this object, keys each clone by its
 * prefab's name, and routes visibility, resize and swipe calls to the clones by name or to all of
 * them. The singleton is claimed in Start rather than Awake, so GetInstance returns null until
 * Start has run. All clones are hidden at the end of Start. The name-based setters skip unknown
 * names, but IsVisible throws KeyNotFoundException for them. A visibility call only animates or
 * snaps an overlay whose current state differs from the one requested.
 */
using UnityEngine;
using System.Collections.Generic;

public class OverlayManager : MonoBehaviour 
{
	/// <summary>
	/// Stays null until the first manager's Start runs.
	/// </summary>
	private static OverlayManager							instance;				// singleton
	
	/// <summary>
	/// Prefabs set in the inspector; they are never shown themselves, only their clones.
	/// </summary>
	public BaseOverlay[]									m_arrOverlays;			// the prefabs

	/// <summary>
	/// Keyed by the prefab's GameObject name; two prefabs with the same name would make Start throw
	/// on Add.
	/// </summary>
	private Dictionary<string, BaseOverlay>					m_arrOverlayInstances;	// the instantiated versions

	//--------------------------------------------------------------
	// Overlay Manager can only be accessed by getting the singleton instance
	//--------------------------------------------------------------
	public static OverlayManager GetInstance()
    {
        return instance;
    }
	
	//--------------------------------------------------------------
	// On start we get the prefabs and instantiate them so they're active and listening for input
	//--------------------------------------------------------------
	void Start () 
	{
		DebugManager.Print("OverlayManager::Start()");
		
		if( instance != null ) { 
			// A later manager removes its own component and keeps the first one's clones.
			DestroyImmediate(this);
			return; 
		} 
		
		instance = this; // set singleton
	
		m_arrOverlayInstances = new Dictionary<string, BaseOverlay>();
		
		// this needs to clone them
		foreach( BaseOverlay overlayPrefab in m_arrOverlays ) 
		{
			GameObject clone = Instantiate(overlayPrefab.gameObject);
			// Instantiate appends "(Clone)" to the name, so the prefab's name is restored here to
			// serve as the lookup key.
			clone.name = overlayPrefab.gameObject.name;
			// Parenting keeps the clones grouped under the manager and moves them with it.
			clone.transform.parent = this.gameObject.transform;				
			
			m_arrOverlayInstances.Add( clone.name, clone.GetComponent<BaseOverlay>() );
		}		

		// Every clone starts hidden; a clone that already reports itself as hidden is not animated
		// out.
		SetVisible(false);			
	}
	
	//--------------------------------------------------------------
	/// Animates an overlay on or off screen
	/// @param visible Whether to show or hide the overlay
	/// @param name The name of the overlay we want to do something with
	//--------------------------------------------------------------
	public void SetVisible( bool visible, string name )
	{
		DebugManager.Print("OverlayManager::SetVisible()", visible, name);

		if( !m_arrOverlayInstances.ContainsKey(name) ) return; // skip anything in the list which isn't in the array of prefabs
		
		// Nothing happens when the overlay is already in the requested state, so repeated calls do
		// not restart its animation.
		if( m_arrOverlayInstances[name].IsVisible() != visible ) 
		{
			if( visible ) { m_arrOverlayInstances[name].AnimateIn(); }
			else { m_arrOverlayInstances[name].AnimateOut(); }
		}
	}

	//--------------------------------------------------------------
	// Sets all overlays visiblity
	//--------------------------------------------------------------
	public void SetVisible(bool visible)
	{
		DebugManager.Print("OverlayManager::SetVisible()", visible);
		
		// Only looks up entries and never adds or removes any, so enumerating Keys here is
		// allowed.
		foreach( string name in m_arrOverlayInstances.Keys ) 
		{
			SetVisible(visible, name);				
		}
	}

	//--------------------------------------------------------------
	/// Snaps an overlay on or off screen without animating
	/// @param visible Whether to show or hide the overlay
	/// @param name The name of the overlay we want to do something with
	//--------------------------------------------------------------
	public void SetVisibleQuick( bool visible, string name )
	{
		DebugManager.Print("OverlayManager::SetVisible()", visible, name);

		if( !m_arrOverlayInstances.ContainsKey(name) ) return; // skip anything in the list which isn't in the array of prefabs
		
		if( m_arrOverlayInstances[name].IsVisible() != visible ) 
		{
			// Switches state directly through the overlay's SetVisible, without AnimateIn or
			// AnimateOut.
			m_arrOverlayInstances[name].SetVisible(visible);
		}
	}

	//--------------------------------------------------------------
	// Sets all overlays visiblity without animating
	//--------------------------------------------------------------
	public void SetVisibleQuick(bool visible)
	{
		DebugManager.Print("OverlayManager::SetVisible()", visible);
		
		foreach( string name in m_arrOverlayInstances.Keys ) 
		{
			SetVisibleQuick(visible, name);				
		}
	}
		
	//--------------------------------------------------------------
	// Gets the overlay
	//--------------------------------------------------------------
	public GameObject GetOverlay( string name )
	{
		DebugManager.Print("OverlayManager::GetOverlay()", name );
		
		BaseOverlay overlay;
		
		// A missing key or a null component both give null, so callers must check the result.
		if( m_arrOverlayInstances.TryGetValue( name, out overlay ) && null != overlay ) {
			return m_arrOverlayInstances[name].gameObject;		
		}
		return null;
	}
	
	//--------------------------------------------------------------
	/// Used to determine if the overlay is visible or not
	/// @params name The Name of the overlay
	//--------------------------------------------------------------
	public bool IsVisible( string name ) 
	{
		// The indexer throws KeyNotFoundException for a name that was never cloned.
		BaseOverlay overlay = m_arrOverlayInstances[name];
		return overlay.IsVisible();
	}
		
	//--------------------------------------------------------------
	/// Handles Resolution changes
	//--------------------------------------------------------------
	public void ScreenResized() 
	{
		DebugManager.Print("OverlayManager::ScreenResized()");
		
		// loop through them
		foreach( BaseOverlay overlay in m_arrOverlayInstances.Values ) 
		{
			// Forwards the resize to every clone, whether visible or not.
			overlay.ScreenResized();
		}
	}

	//--------------------------------------------------------------
	/// Handles Swipes
	/// @param direction The direction
	//--------------------------------------------------------------
	public void HandleSwipe( ScreenManager.SwipeDirection direction ) 
	{
		foreach( BaseOverlay overlay in m_arrOverlayInstances.Values ) {
			// Every clone gets the swipe, hidden ones included; each overlay decides whether to
			// react.
			overlay.HandleSwipe( direction );
		}
	}

    /// <summary>
    /// Shows the overlays.
    /// </summary>
	public void ShowOverlay()
	{
		DebugManager.Print("SHOW OVERLAY");
		// Animates every overlay in.
		SetVisible(true);
	}

    /// <summary>
    /// Hides the overlays.
    /// </summary>
    public void HideOverlay()
    {
        DebugManager.Print("HIDE OVERLAY");
        // Animates every overlay out.
        SetVisible(false);
    }
}
