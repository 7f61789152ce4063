/*
 * One maze cell: its screen rect, whether it is on the white path, and its grid coordinates, where
 * X is the row and Y the column as MazeMinigame fills them in.
 */
using UnityEngine;

public class MazeTile
{
	private bool onPath;

	private Rect backgroundRect;

	private int x;

	private int y;

	public void SetBackgroundRect(Rect value)
	{
		backgroundRect = value;
	}

	public Rect GetBackgroundRect()
	{
		return backgroundRect;
	}

	public void SetOnPath(bool value)
	{
		onPath = value;
	}

	public bool IsOnPath()
	{
		return onPath;
	}

	public void SetX(int val)
	{
		x = val;
	}

	public int GetX()
	{
		return x;
	}

	public void SetY(int val)
	{
		y = val;
	}

	public int GetY()
	{
		return y;
	}

	public override string ToString()
	{
		return "MT(" + backgroundRect + ")";
	}
}
