/*
 * Puzzle of side-by-side columns of typed nodes. Init builds Param columns, and Update moves the
 * selection with Left/Right and shifts the selected column with Up/Down. Each column's Draw sets
 * its SelectedNode, which Update then reads, so drawing must run before a match can be found. The
 * game is won when every column's selected node shares one type other than Max, and all columns
 * then freeze.
 */
using System.Collections.Generic;
using UnityEngine;

public class CircuitMinigame : BaseMinigame
{
	private bool m_bClamped;

	/// <summary>
	/// Side of one node square in pixels, 7% of screen width. CircuitSegment and CircuitNode read
	/// it when drawing.
	/// </summary>
	public static float SegmentSize = 0f;

	private int m_nSelectedIndex;

	private CircuitNode.NodeType m_currentNodeType;

	private GUIStyle m_scouter;

	private List<CircuitSegment> m_arrSegments;

	public override void Init(Util.GenericCallback winCallback, Util.GenericCallback loseCallback)
	{
		base.Init(winCallback, loseCallback);
		SegmentSize = Screen.width * 0.07f;
		m_arrSegments = new List<CircuitSegment>();
		int segmentCount = int.Parse(Data.Param);
		for (int i = 0; i < segmentCount; i++)
		{
			CircuitSegment segment = new CircuitSegment();
			segment.Index = i;
			// The int overload of Random.Range excludes the upper bound, so each column gets 3 to
			// 6 nodes.
			segment.Init(Random.Range(3, 7));
			m_arrSegments.Add(segment);
		}
	}

	public override void Update()
	{
		// Set on a win; it stops input, the countdown and further checks.
		if (m_bClamped)
		{
			return;
		}
		base.Update();
		if (InputManager.GetInstance().Get(InputManager.ActionType.Left, true))
		{
			m_nSelectedIndex--;
		}
		if (InputManager.GetInstance().Get(InputManager.ActionType.Right, true))
		{
			m_nSelectedIndex++;
		}
		m_nSelectedIndex = Mathf.Clamp(m_nSelectedIndex, 0, m_arrSegments.Count - 1);
		if (InputManager.GetInstance().Get(InputManager.ActionType.Up, true))
		{
			m_arrSegments[m_nSelectedIndex].Move(-1);
		}
		if (InputManager.GetInstance().Get(InputManager.ActionType.Down, true))
		{
			m_arrSegments[m_nSelectedIndex].Move(1);
		}
		// The type carries over from the previous frame and is cleared only on a null selection or
		// a mismatch, so it survives only when all columns agree.
		foreach (CircuitSegment segment in m_arrSegments)
		{
			if (segment.SelectedNode == null)
			{
				m_currentNodeType = CircuitNode.NodeType.None;
				break;
			}
			if (m_currentNodeType == CircuitNode.NodeType.None)
			{
				m_currentNodeType = segment.SelectedNode.Type;
			}
			else if (segment.SelectedNode.Type != m_currentNodeType)
			{
				m_currentNodeType = CircuitNode.NodeType.None;
				break;
			}
		}
		// Every column starts with its Max node selected, so excluding Max prevents an immediate
		// win.
		if (m_currentNodeType == CircuitNode.NodeType.None || m_currentNodeType == CircuitNode.NodeType.Max)
		{
			return;
		}
		m_bClamped = true;
		foreach (CircuitSegment segment in m_arrSegments)
		{
			segment.Clamped = true;
			// Equals the column's current whole offset, pinning the matched node now that Clamped
			// stops drift.
			segment.MoveIndex = 1 - segment.SelectedNode.Index;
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
		// Centres the grid horizontally, e.g. 4 columns of 50 pixels on a 1000-wide screen start
		// at x 400; the top sits 2.5 node heights above centre.
		Vector2 offset = new Vector2((float)(Screen.width / 2) - SegmentSize * m_arrSegments.Count / 2f, (float)(Screen.height / 2) - SegmentSize * 2.5f);
		int index = 0;
		foreach (CircuitSegment segment in m_arrSegments)
		{
			segment.Draw(alpha, offset, m_nSelectedIndex == index);
			index++;
		}
	}
}
