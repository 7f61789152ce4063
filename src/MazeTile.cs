using UnityEngine;

public class MazeTile
{
	private bool type;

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

	public void SetType(bool value)
	{
		type = value;
	}

	public new bool GetType()
	{
		return type;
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
