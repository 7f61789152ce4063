/*
 * Shows a row of clickable action buttons on console platforms and fades between button lists.
 * SetKeyMappings queues a list, OnGUI fades the current one out, and SetQueuedMappings swaps in
 * the queued list once it is transparent. The new list then fades back in while visible. A list
 * can be held and later restored by passing null with hold set. Start builds the styles, including
 * the static circle styles used by DrawCallout and DrawCounter, so those helpers need a started
 * Ticker.
 */
using UnityEngine;
using System.Collections.Generic;

public class Ticker : MonoBehaviour
{
	/// <summary>
	/// Alpha changes by this much per OnGUI call, so a full fade takes 50 calls.
	/// </summary>
	public const float ALPHA_INC = 0.02f;
	
	public class ItemList : List<Ticker.Item>
	{
		/// <summary>
		/// Wraps a label and an action in a new Item.
		/// </summary>
		public void Add(string _label , InputManager.ActionType _action)
		{
			this.Add( new Ticker.Item { Action = _action, Label = _label } );
		}
	}
	
	public class Item
	{
		public string Label;
		public InputManager.ActionType Action;
		public Texture2D Texture;
	}

	public Font TickerFont;
	
	private ItemList m_arrItems;
	private ItemList m_arrQueuedItems;
	/// <summary>
	/// Holds the list saved by a hold. It is restored when SetKeyMappings is called with null and
	/// hold set.
	/// </summary>
	private ItemList m_arrHeldItems;
	
	private Rect m_backRect;
	private Rect m_startRect;
	
	private GUIStyle m_tickerStyle;
	private static GUIStyle m_descriptionStyle = new GUIStyle();
	
	private float m_fAlpha;
	private bool m_bVisible;
	
	/// <summary>
	/// Holds the requested centering, which is applied only while the ticker is fully faded out.
	/// </summary>
	private bool m_bNextCenter;
	private bool m_bCenter;

	private static GUIStyle m_redCircleStyle;
	private static GUIStyle m_grayCircleStyle;
	
	//// UNITY ////
	
	public void Awake()
	{
		DebugManager.Print("Ticker::Awake()");
	}
	
	public void Start ()
	{
		// init
		float unit = ScreenManager.ScreenUnit;
		
		// style
		m_tickerStyle = new GUIStyle();
		m_tickerStyle.font = TickerFont;
		m_tickerStyle.fontSize = TextManager.ResizeText(16);
		m_tickerStyle.alignment = TextAnchor.MiddleLeft;
		m_tickerStyle.normal.textColor = Color.white;
		m_tickerStyle.hover.textColor = Color.gray;
		m_tickerStyle.wordWrap = true;

		// circle
		m_redCircleStyle = new GUIStyle();
		m_redCircleStyle.active.background = m_redCircleStyle.normal.background = m_redCircleStyle.hover.background 
			= Resources.Load<Texture2D>("ui/red_circle");
		m_redCircleStyle.active.textColor = m_redCircleStyle.normal.textColor = m_redCircleStyle.hover.textColor = Color.white;
		m_redCircleStyle.font = TickerFont;
		m_redCircleStyle.fontSize = TextManager.ResizeText(30);
		m_redCircleStyle.alignment = TextAnchor.MiddleCenter;

		m_grayCircleStyle = new GUIStyle(m_redCircleStyle);
		m_grayCircleStyle.active.background = m_grayCircleStyle.normal.background = m_grayCircleStyle.hover.background 
			= Resources.Load<Texture2D>("ui/gray_circle");

		// vars
		m_backRect = new Rect(Screen.width-unit*2.0f,0.0f,unit*2.0f,Screen.height);
		m_startRect = new Rect(unit*0.2f,Screen.height-unit*0.4f,unit*0.9f,unit*0.3f); 

	}
	
	public void OnGUI()
	{
        // With nothing to draw and nothing waiting, there is no work to do.
        if(m_arrQueuedItems == null && (m_arrItems == null || m_arrItems.Count <= 0))
			return;
		
		// update alpha
		m_fAlpha += (m_bVisible && m_arrQueuedItems == null) ? ALPHA_INC : -ALPHA_INC;
		
		// queued items
		if(m_fAlpha < ALPHA_INC)
		{
			// Alpha falls while a list is queued or the ticker is hidden. Once it drops below one
			// step, the queued list is swapped in, and later calls fade it in if visible.
			if(m_arrQueuedItems != null)
				SetQueuedMappings();
			
			m_fAlpha = Mathf.Clamp01(m_fAlpha);
			
			// set next
			if(m_bNextCenter != m_bCenter)
				m_bCenter = m_bNextCenter;
			
			return;
		}
		
		m_fAlpha = Mathf.Clamp01(m_fAlpha);
		GUI.color = new Color(1.0f,1.0f,1.0f,m_fAlpha);
		
		// console
		if(SkinManager.Platform == SkinManager.PlatformType.Console && m_arrItems != null)
		{
			// depth
			GUI.depth = -2000;
			
			// Each button takes 1.1 widths, so half the row is count * width * 0.55. Three 90-wide
			// buttons span 297 and start 148.5 left of center.
			float startX = m_bCenter ? Screen.width/2 - m_arrItems.Count * m_startRect.width * 0.55f : 0.0f;
			
			// draw items
			int n = 0;
			foreach(Item item in m_arrItems)
			{
				// rect
				Rect rect = m_startRect.Move(new Vector2( startX + m_startRect.width * 1.1f * n++ , 0.0f ) );
				
				// Without an icon, the action name follows the label. A click sends the action to
				// InputManager.
				if(GUI.Button(rect,new GUIContent(item.Label+ ((item.Texture == null) ? "" + item.Action : ""), item.Texture),m_tickerStyle))
					InputManager.GetInstance().Set(item.Action);
			}
		}
	}
	
	//// METHODS ////
	
	public void SetVisible(bool visible, bool center = false)
	{
		m_bVisible = visible;
		m_bNextCenter = center;
	}
	
	public void SetKeyMappings(ItemList list, bool hold = false)
	{
		// Null with hold restores the held list and forgets it, while null alone queues an empty
		// list, which fades the bar out. A list that is already current, held or queued is
		// ignored. A new list with hold first saves the current one so it can be restored.
		if(list==null)
		{
			if(hold)
			{
				list = m_arrHeldItems;
				m_arrHeldItems=null;
			}
			else
				list = new ItemList();
		}		
		else if(list == m_arrItems || list == m_arrHeldItems || list == m_arrQueuedItems)
			return;
		else if(hold)
			m_arrHeldItems = m_arrItems;
		
		// Any accepted list makes the ticker visible and waits in the queue until OnGUI has faded
		// out.
		m_bVisible = true;
		m_arrQueuedItems=list;
	}
	
	public void SetQueuedMappings()
	{
		m_arrItems=m_arrQueuedItems;
		m_arrQueuedItems=null;
		
		// A null item stops the loop, leaving later items without icons.
		foreach(Item item in m_arrItems)
		{
			if(item == null)
				return;
			
			try
			{
				// Icons are looked up by the action's name. A failed lookup is reported and the
				// loop goes on.
				item.Texture = SkinManager.GetTexture(""+item.Action);
			}
			catch
			{
				DebugManager.Assert("Couldn't find key icon for:"+item.Action,"ASSERT");
			}
		}
	}
	
	//// STATIC ////

	public static void DrawCallout(Rect rect, Texture texture, bool up=true)
	{
		float unit = ScreenManager.ScreenUnit;

		float size = unit * 0.25f;

		Color tint = GUI.color;
		GUI.color = new Color(1.0f,1.0f,1.0f,0.5f);
		// The icon is a quarter-unit square with a third of it past the right edge. With up set, a
		// third of it sits above the top edge, and otherwise half of it sits below the bottom
		// edge.
		Rect callRect = new Rect( rect.xMax - (size*2.0f/3.0f), up ? rect.yMin-size/3.0f : rect.yMax - size/2.0f ,size,size);
		GUI.Label(callRect,texture,m_descriptionStyle);
		// GUI.color is restored after the half-transparent draw.
		GUI.color = tint;
	}	

	public static void DrawCounter(Rect source, int value, bool active, bool up=true)
	{
		float size = source.width * 0.6f;
		// The circle is 60% of the source width and overlaps the left edge by a third of its size.
		// Active counters use the red style and others the gray one.
		Rect numRect = new Rect(source.xMin-size/3.0f,up ? source.yMin-size/5.0f : source.yMax - size*2.0f/3.0f,size,size);
		GUI.Label(numRect,""+value,active ? m_redCircleStyle : m_grayCircleStyle);
	}
}
