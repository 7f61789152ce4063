using System.Collections.Generic;
using UnityEngine;

public class CircuitSegment
{
	public int Index;

	public float MoveIndex;

	public List<CircuitNode> Nodes;

	public CircuitNode SelectedNode;

	public bool Clamped;

	private float m_nActualMoveIndex;

	private int m_nTimer = 200;

	public void Init(int count)
	{
		List<CircuitNode.NodeType> list = new List<CircuitNode.NodeType>();
		for (int i = 1; i < 4; i++)
		{
			list.Add((CircuitNode.NodeType)i);
		}
		Nodes = new List<CircuitNode>(count);
		for (int j = 0; j < count; j++)
		{
			CircuitNode circuitNode = new CircuitNode();
			if ((float)j == MoveIndex + 1f)
			{
				circuitNode.Type = CircuitNode.NodeType.Max;
			}
			else if (list.Count > 0)
			{
				int index = Random.Range(0, list.Count - 1);
				circuitNode.Type = list[index];
				list.RemoveAt(index);
			}
			else
			{
				circuitNode.Type = (CircuitNode.NodeType)Random.Range(1, 4);
			}
			circuitNode.Index = j;
			Nodes.Add(circuitNode);
		}
	}

	public void Move(int dir)
	{
		MoveIndex += dir;
		MoveIndex = Mathf.Clamp(MoveIndex, -1 - Nodes.Count / 2, Nodes.Count / 2 + 1);
	}

	public void Draw(float alpha, Vector2 offset, bool selected)
	{
		if (Mathf.Abs(MoveIndex) > 0.01f && !Clamped)
		{
			if (m_nTimer < 0)
			{
				MoveIndex -= Mathf.Sign(MoveIndex);
				m_nTimer = 200;
			}
			else
			{
				m_nTimer--;
			}
		}
		m_nActualMoveIndex -= (m_nActualMoveIndex - MoveIndex) * 0.1f;
		int num = 1 - (int)MoveIndex;
		SelectedNode = ((num >= 0 && num < Nodes.Count) ? Nodes[num] : null);
		int num2 = 0;
		foreach (CircuitNode node in Nodes)
		{
			GUI.color = (selected ? new Color(1f, 1f, 1f, alpha) : new Color(0f, 0f, 0f, alpha));
			node.Draw(alpha, offset + new Vector2((float)Index * CircuitMinigame.SegmentSize, ((float)num2 + m_nActualMoveIndex) * CircuitMinigame.SegmentSize), node == SelectedNode);
			num2++;
		}
	}
}
