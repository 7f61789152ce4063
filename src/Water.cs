/*
 * Bobs the object around its start position. Each Update adds a fixed per-frame step on x and y
 * and reverses a step once that axis reaches its Range band. With Speed 0.01 and Range 0.1, it
 * climbs for 10 frames, then takes 20 frames to reach the lower edge.
 */
using UnityEngine;

public class Water : MonoBehaviour
{
	public float Range;

	public float HorizontalRange;

	public float Speed;

	public float HorizontalSpeed;

	private float m_fIncrement;

	private float m_fInitHeight;

	private float m_fHorizontalIncrement;

	private float m_fInitX;

	private void Start()
	{
		m_fIncrement = Speed;
		m_fHorizontalIncrement = HorizontalSpeed;
		m_fInitHeight = base.transform.position.y;
		m_fInitX = base.transform.position.x;
	}

	private void Update()
	{
		// If the position sits outside the band, for instance after SetPosition or with Range 0,
		// this holds every frame and the step flips each time, so the object jitters between two
		// points.
		if ((double)base.transform.position.y <= (double)m_fInitHeight - (double)Range || (double)base.transform.position.y >= (double)m_fInitHeight + (double)Range)
		{
			m_fIncrement = 0f - m_fIncrement;
		}
		if ((double)base.transform.position.x <= (double)m_fInitX - (double)HorizontalRange || (double)base.transform.position.x >= (double)m_fInitX + (double)HorizontalRange)
		{
			m_fHorizontalIncrement = 0f - m_fHorizontalIncrement;
		}
		base.transform.position += new Vector3(m_fHorizontalIncrement, m_fIncrement, 0f);
	}

	public void SetPosition(Vector3 position)
	{
		base.transform.position = position;
	}
}
