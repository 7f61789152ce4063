/*
 * Draws a texture in immediate-mode GUI, centred on the transform's x and y taken as GUI pixel
 * coordinates and rotated by angle degrees around its centre. Update marks it visible only while
 * colour alpha is above 0.01, and each draw recomputes the rect from the current transform.
 */
using UnityEngine;

public class RotatableGuiItem : MonoBehaviour
{
	public Texture2D texture;

	public float angle;

	public Vector2 size = new Vector2(128f, 128f);

	public Color color;

	public int depth;

	public bool hidden;

	private Vector2 m_vecPos = new Vector2(0f, 0f);

	private Rect m_rect;

	private Vector2 m_vecPivot;

	private bool m_bIsOnScreen;

	public void Start()
	{
		DebugManager.Print("RotatableGuiItem::Start()");
		UpdateSettings();
	}

	public void Update()
	{
		m_bIsOnScreen = color.a > 0.01f;
	}

	private void UpdateSettings()
	{
		if (!hidden)
		{
			m_vecPos = new Vector2(transform.position.x, transform.position.y);
			m_rect = new Rect(m_vecPos.x - size.x * 0.5f, m_vecPos.y - size.y * 0.5f, size.x, size.y);
			m_vecPivot = new Vector2(m_rect.xMin + m_rect.width * 0.5f, m_rect.yMin + m_rect.height * 0.5f);
		}
	}

	public void OnGUI()
	{
		if (!hidden && GuiManager.EnableUI)
		{
			Redraw();
		}
	}

	public void Redraw()
	{
		if (m_bIsOnScreen)
		{
			GUI.color = color;
			// A non-finite angle is replaced with 0 in the field itself, so it stays 0 afterwards.
			if (float.IsNaN(angle) || float.IsInfinity(angle))
			{
				angle = 0f;
			}
			UpdateSettings();
			// Saved and restored so the rotation does not carry over to later GUI drawing.
			Matrix4x4 matrix = GUI.matrix;
			GUIUtility.RotateAroundPivot(angle, m_vecPivot);
			GUI.depth = depth;
			GUI.DrawTexture(m_rect, texture);
			GUI.matrix = matrix;
		}
	}
}
