/*
 * One column of nodes with a vertical offset. Move shifts the offset within limits. Each Draw lets
 * the offset drift one step back toward zero every 201 draws unless Clamped, eases the drawn
 * position toward it, and takes the node sitting in drawn row 1 as SelectedNode.
 */
using System.Collections.Generic;
using UnityEngine;

public class CircuitSegment
{
	public int Index;

	public float MoveIndex;

	public List<CircuitNode> Nodes;

	public CircuitNode SelectedNode;

	public bool Clamped;

	private float m_fActualMoveIndex;

	private int m_nTimer = 200;

	public void Init(int count)
	{
		List<CircuitNode.NodeType> freeTypes = new List<CircuitNode.NodeType>();
		// Green, Yellow and Red; each is handed out at most once before types repeat at random.
		for (int i = 1; i < 4; i++)
		{
			freeTypes.Add((CircuitNode.NodeType)i);
		}
		Nodes = new List<CircuitNode>(count);
		for (int j = 0; j < count; j++)
		{
			CircuitNode node = new CircuitNode();
			// MoveIndex is still 0 here, so node 1 of every column becomes Max.
			if (j == MoveIndex + 1f)
			{
				node.Type = CircuitNode.NodeType.Max;
			}
			else if (freeTypes.Count > 0)
			{
				int index = Random.Range(0, freeTypes.Count - 1);
				node.Type = freeTypes[index];
				freeTypes.RemoveAt(index);
			}
			else
			{
				node.Type = (CircuitNode.NodeType)Random.Range(1, 4);
			}
			node.Index = j;
			Nodes.Add(node);
		}
	}

	public void Move(int dir)
	{
		MoveIndex += dir;
		// Limits depend on node count, e.g. 5 nodes allow -3 to 3.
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
		// Closes 10% of the remaining gap per draw, for smooth scrolling.
		m_fActualMoveIndex -= (m_fActualMoveIndex - MoveIndex) * 0.1f;
		// The node landing in row 1: with MoveIndex -2, node 3 is drawn two rows up, in row 1. An
		// index outside the list gives null.
		int selectedIndex = 1 - (int)MoveIndex;
		SelectedNode = ((selectedIndex >= 0 && selectedIndex < Nodes.Count) ? Nodes[selectedIndex] : null);
		int row = 0;
		foreach (CircuitNode node in Nodes)
		{
			GUI.color = (selected ? new Color(1f, 1f, 1f, alpha) : new Color(0f, 0f, 0f, alpha));
			node.Draw(alpha, offset + new Vector2(Index * CircuitMinigame.SegmentSize, (row + m_fActualMoveIndex) * CircuitMinigame.SegmentSize), node == SelectedNode);
			row++;
		}
	}
}
