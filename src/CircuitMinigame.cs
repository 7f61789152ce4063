using System.Collections.Generic;
using UnityEngine;

public class CircuitMinigame : BaseMinigame
{
	private bool m_bClamped;

	private Rect m_fullScreen;

	public static float SegmentSize = 0f;

	private int m_nSelectedIndex;

	private CircuitNode.NodeType m_currentNodeType;

	private GUIStyle m_scouter;

	private List<CircuitSegment> m_arrSegments;

	public override void Init(Util.GenericCallback winCallback, Util.GenericCallback loseCallback)
	{
		base.Init(winCallback, loseCallback);
		SegmentSize = (float)Screen.width * 0.07f;
		m_fullScreen = new Rect(0f, 0f, Screen.width, Screen.height);
		m_arrSegments = new List<CircuitSegment>();
		int num = int.Parse(Data.Param);
		for (int i = 0; i < num; i++)
		{
			CircuitSegment circuitSegment = new CircuitSegment();
			circuitSegment.Index = i;
			circuitSegment.Init(Random.Range(3, 7));
			m_arrSegments.Add(circuitSegment);
		}
	}

	public override void Update()
	{
		if (m_bClamped)
		{
			return;
		}
		base.Update();
		if ((bool)InputManager.GetInstance().Get(InputManager.ActionType.Left, true))
		{
			m_nSelectedIndex--;
		}
		if ((bool)InputManager.GetInstance().Get(InputManager.ActionType.Right, true))
		{
			m_nSelectedIndex++;
		}
		m_nSelectedIndex = Mathf.Clamp(m_nSelectedIndex, 0, m_arrSegments.Count - 1);
		if ((bool)InputManager.GetInstance().Get(InputManager.ActionType.Up, true))
		{
			m_arrSegments[m_nSelectedIndex].Move(-1);
		}
		if ((bool)InputManager.GetInstance().Get(InputManager.ActionType.Down, true))
		{
			m_arrSegments[m_nSelectedIndex].Move(1);
		}
		foreach (CircuitSegment mArrSegment in m_arrSegments)
		{
			if (mArrSegment.SelectedNode == null)
			{
				m_currentNodeType = CircuitNode.NodeType.None;
				break;
			}
			if (m_currentNodeType == CircuitNode.NodeType.None)
			{
				m_currentNodeType = mArrSegment.SelectedNode.Type;
			}
			else if (mArrSegment.SelectedNode.Type != m_currentNodeType)
			{
				m_currentNodeType = CircuitNode.NodeType.None;
				break;
			}
		}
		if (m_currentNodeType == CircuitNode.NodeType.None || m_currentNodeType == CircuitNode.NodeType.Max)
		{
			return;
		}
		m_bClamped = true;
		foreach (CircuitSegment mArrSegment2 in m_arrSegments)
		{
			mArrSegment2.Clamped = true;
			mArrSegment2.MoveIndex = 1 - mArrSegment2.SelectedNode.Index;
		}
		WinGame();
	}

	public override void OnGUI(float alpha)
	{
		if (m_arrSegments == null)
		{
			return;
		}
		GUI.Label(new Rect(Screen.width / 2 + SegmentSize * m_arrSegments.Count, Screen.height / 2, Screen.width, Screen.height), string.Empty + m_nCounter);
		if (m_currentNodeType != CircuitNode.NodeType.None)
		{
			GUI.Label(m_fullScreen, " TYPE MATCH " + m_currentNodeType);
		}
		Vector2 vector = new Vector2((float)(Screen.width / 2) - SegmentSize * (float)m_arrSegments.Count / 2f, (float)(Screen.height / 2) - SegmentSize * 2.5f);
		int num = 0;
		foreach (CircuitSegment mArrSegment in m_arrSegments)
		{
			mArrSegment.Draw(alpha, vector, (m_nSelectedIndex == num) ? true : false);
			num++;
		}
	}
}
