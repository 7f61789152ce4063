/*
 * One square of a circuit column, drawn as a button labelled with its type; the selected node is
 * tinted yellow, others keep the colour the caller set.
 */
using UnityEngine;

public class CircuitNode
{
	public enum NodeType
	{
		None = 0,
		Green = 1,
		Yellow = 2,
		Red = 3,
		Max = 4
	}

	public int Index;

	public NodeType Type = NodeType.Green;

	public void Draw(float alpha, Vector2 position, bool center)
	{
		if (center)
		{
			GUI.color = new Color(1f, 1f, 0f, alpha);
		}
		Rect buttonRect = new Rect(position.x, position.y, CircuitMinigame.SegmentSize, CircuitMinigame.SegmentSize);
		GUI.Button(buttonRect, string.Empty + Type);
	}
}
