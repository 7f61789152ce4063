/*
 * Mouse maze. Init reads the grid size N from Param, and GenerateLevel carves a random path of
 * white tiles from the left column to the right column. The player picks up the token on the start
 * tile and drags it to the end tile, keeping it on white. Pickup and the win happen in OnGUI.
 * Update tracks leaving the path, spends one of three attempts and calls LoseGame when none
 * remain. The base countdown is unused because Update never calls the base.
 */
using System.Collections.Generic;
using UnityEngine;

public class MazeMinigame : BaseMinigame
{
	/// <summary>
	/// True while the token follows the cursor.
	/// </summary>
	private bool m_bOnMouse;

	private bool m_bWin;

	/// <summary>
	/// Guards WinGame so OnGUI calls it only once.
	/// </summary>
	private bool m_bWinWasCalled;

	/// <summary>
	/// Set on pickup and cleared when the token leaves white, so each drop costs exactly one
	/// attempt.
	/// </summary>
	private bool m_bWasOnMouse;

	private int m_iTilesNr;

	/// <summary>
	/// Row of the start tile in column 1; m_iMazeLastTile is the row of the end tile in column N.
	/// </summary>
	private int m_iMazeFirstTile;

	private int m_iMazeLastTile;

	private int m_iAttemptsCount;

	/// <summary>
	/// Time in roughly 60ths of a second, driving the blinking and the lost-life banner.
	/// </summary>
	private float m_fTime;

	private Texture2D m_texBackgroundWhite;

	private Texture2D m_texBackgroundBlack;

	private Texture2D m_texMovingObject;

	private Rect m_attemptsLeftRect;

	private Rect m_firstTileRect;

	private Rect m_lastTileRect;

	private Rect m_bottomTextRect;

	private Rect m_startObjPosRect;

	private Rect m_finishObjPosRect;

	private Rect m_centralPointRect;

	private GUIStyle m_leftAttemptsStyle;

	private GUIStyle m_hintsStyle;

	/// <summary>
	/// Start time of the lost-life banner; -160 keeps it hidden once time passes zero.
	/// </summary>
	private float m_fActualAttemptStartTimer = -160f;

	private Stack<MazeTile> m_pathStack;

	private List<int> m_tryedOptionsList;

	/// <summary>
	/// Every tile the generator ever stepped on, including backtracked dead ends, so none is
	/// entered twice.
	/// </summary>
	private Dictionary<MazeTile, bool> m_visitedDictionary = new Dictionary<MazeTile, bool>();

	/// <summary>
	/// Sized N+2 per side, but only indices 1 to N hold tiles; index 0 and N+1 stay null.
	/// </summary>
	private MazeTile[][] m_tileMatrix;

	public override void Init(Util.GenericCallback winCallback, Util.GenericCallback loseCallback)
	{
		m_iTilesNr = int.Parse(Data.Param);
		m_tileMatrix = new MazeTile[m_iTilesNr + 2][];
		for (int i = 0; i < m_iTilesNr + 2; i++)
		{
			m_tileMatrix[i] = new MazeTile[m_iTilesNr + 2];
		}
		// Screen.width / Screen.height is integer division, so 1920x1080 adds 1: with N 8 each
		// tile spans 1/9 of the screen on each axis.
		float tileScale = 1f / (m_iTilesNr + Screen.width / Screen.height);
		m_texBackgroundWhite = Resources.Load<Texture2D>("ui/mazeBackgroundWhite");
		m_texBackgroundBlack = Resources.Load<Texture2D>("ui/mazeBackgroundBlack");
		m_texMovingObject = Resources.Load<Texture2D>("ui/mazeObject");
		m_pathStack = new Stack<MazeTile>();
		m_tryedOptionsList = new List<int>();
		m_attemptsLeftRect = new Rect(Screen.width / 2f, tileScale * Screen.height / 2f, tileScale, tileScale);
		m_bottomTextRect = new Rect(Screen.width / 2f, Screen.height - tileScale * Screen.height / 2f, tileScale, tileScale);
		// 70-pixel band across the screen centre for the lost-life banner.
		m_centralPointRect = new Rect(0f, Screen.height / 2f - 35f, Screen.width, 70f);
		Start();
		m_leftAttemptsStyle = new GUIStyle();
		m_leftAttemptsStyle.alignment = TextAnchor.MiddleCenter;
		m_leftAttemptsStyle.fontSize = TextManager.ResizeText(40);
		m_leftAttemptsStyle.font = TextManager.GetInstance().GetFont("Default");
		m_leftAttemptsStyle.normal.textColor = (m_leftAttemptsStyle.active.textColor = (m_leftAttemptsStyle.hover.textColor = Color.cyan));
		m_hintsStyle = new GUIStyle();
		m_hintsStyle.alignment = TextAnchor.MiddleCenter;
		m_hintsStyle.fontSize = TextManager.ResizeText(30);
		m_hintsStyle.font = TextManager.GetInstance().GetFont("Default");
		m_hintsStyle.normal.textColor = (m_hintsStyle.active.textColor = (m_hintsStyle.hover.textColor = Color.cyan));
		m_iAttemptsCount = 3;
		base.Init(winCallback, loseCallback);
	}

	/// <summary>
	/// Any exception reruns generation, for example Peek on an emptied path stack or a hint lookup
	/// that falls outside the filled grid.
	/// </summary>
	private void Start()
	{
		try
		{
			GenerateLevel();
		}
		catch
		{
			Start();
		}
	}

	public override void Update()
	{
		// smoothDeltaTime times 60 advances about 1 per frame at 60 fps.
		m_fTime += Time.smoothDeltaTime * 60f;
		if (m_tileMatrix == null)
		{
			return;
		}
		// Runs every frame, but attempts drop only when a carried token leaves white.
		if (!IsOnWhite())
		{
			m_bOnMouse = false;
			if (m_bWasOnMouse && m_iAttemptsCount > 0)
			{
				m_fActualAttemptStartTimer = m_fTime;
				m_iAttemptsCount--;
				m_bWasOnMouse = false;
			}
			// With no attempts left, LoseGame is called.
			if (m_iAttemptsCount == 0)
			{
				LoseGame();
			}
		}
		Rect backgroundRect = GetTile(m_iMazeLastTile, m_iTilesNr).GetBackgroundRect();
		// GUI rects measure y down from the top, so mouse y is flipped; Rect.Contains uses only x
		// and y.
		if (backgroundRect.Contains(new Vector3(Input.mousePosition.x, Screen.height - Input.mousePosition.y, Input.mousePosition.z)) && m_bOnMouse)
		{
			m_bWin = true;
		}
	}

	private void GenerateLevel()
	{
		float tileScale = 1f / (m_iTilesNr + Screen.width / Screen.height);
		for (int i = 1; i <= m_iTilesNr; i++)
		{
			for (int j = 1; j <= m_iTilesNr; j++)
			{
				// Tile (i, j) starts one tile in from the top-left: i picks the row and j the
				// column, so GetX returns the row and GetY the column.
				Rect rect = new Rect(tileScale * Screen.width + (j - 1) * tileScale * Screen.width, tileScale * Screen.height + (i - 1) * tileScale * Screen.height, tileScale * Screen.width, tileScale * Screen.height);
				MazeTile mazeTile = new MazeTile();
				mazeTile.SetBackgroundRect(rect);
				mazeTile.SetX(i);
				mazeTile.SetY(j);
				mazeTile.SetOnPath(false);
				m_tileMatrix[i][j] = mazeTile;
			}
		}
		m_pathStack.Clear();
		// The int Random.Range excludes N, so the start row is 1 to N-1.
		m_iMazeFirstTile = Random.Range(1, m_iTilesNr);
		m_pathStack.Push(m_tileMatrix[m_iMazeFirstTile][1]);
		m_pathStack.Peek().SetOnPath(true);
		// Randomised depth-first walk that ends when the top of the stack reaches the last column.
		while (m_pathStack.Peek().GetY() != m_iTilesNr)
		{
			if (!m_visitedDictionary.ContainsKey(m_pathStack.Peek()))
			{
				m_visitedDictionary.Add(m_pathStack.Peek(), value: true);
			}
			List<MazeTile> neighbours = Neighbours(m_pathStack.Peek().GetX(), m_pathStack.Peek().GetY());
			int outsideCount = 0;
			int visitedCount = 0;
			foreach (MazeTile neighbour in neighbours)
			{
				if (neighbour == null)
				{
					outsideCount++;
				}
				else if (m_visitedDictionary.ContainsKey(neighbour) && m_visitedDictionary[neighbour])
				{
					visitedCount++;
				}
			}
			// Backtracks when boxed in, or when a tile touches a visited tile besides the one it
			// came from, so the path does not run alongside tiles already walked.
			if (outsideCount + visitedCount == 4 || visitedCount >= 2)
			{
				m_pathStack.Pop();
				continue;
			}
			// Tries the four directions in random order, dropping blocked ones; the check above
			// guarantees one is open, so this loop always pushes.
			m_tryedOptionsList.Clear();
			m_tryedOptionsList.Add(0);
			m_tryedOptionsList.Add(1);
			m_tryedOptionsList.Add(2);
			m_tryedOptionsList.Add(3);
			while (m_tryedOptionsList.Count != 0)
			{
				int direction;
				int index = Random.Range(0, m_tryedOptionsList.Count);
				direction = m_tryedOptionsList[index];
				if (neighbours[direction] != null && !m_visitedDictionary.ContainsKey(neighbours[direction]))
				{
					m_pathStack.Push(neighbours[direction]);
					break;
				}
				if (neighbours[direction] == null || m_visitedDictionary.ContainsKey(neighbours[direction]))
				{
					m_tryedOptionsList.RemoveAt(index);
				}
			}
		}
		// The stack now holds just the route from start to end; popped dead ends stay black.
		foreach (MazeTile tile in m_pathStack)
		{
			tile.SetOnPath(true);
		}
		m_iMazeLastTile = m_pathStack.Peek().GetX();
		// The token is a fifth of a tile wide.
		float objectSize = 1f / (m_iTilesNr + Screen.width / Screen.height) * Screen.width / 5f;
		m_startObjPosRect = new Rect(GetTile(m_iMazeFirstTile, 1).GetBackgroundRect().center.x - objectSize / 2f, GetTile(m_iMazeFirstTile, 1).GetBackgroundRect().center.y - objectSize / 2f, objectSize, objectSize);
		m_finishObjPosRect = new Rect(GetTile(m_iMazeLastTile, m_iTilesNr).GetBackgroundRect().center.x - objectSize / 2f, GetTile(m_iMazeLastTile, m_iTilesNr).GetBackgroundRect().center.y - objectSize / 2f, objectSize, objectSize);
		bool firstTileRectSet = false;
		bool lastTileRectSet = false;
		// Places the start hint on a non-path tile N/5 rows above, else below, else in column N/5
		// of the start row; with N 10 and start row 4 it tries rows 2 then 6. If none is free, the
		// rect keeps its earlier value.
		if (!GetTile(m_iMazeFirstTile - m_iTilesNr / 5, 1).IsOnPath() && !firstTileRectSet)
		{
			m_firstTileRect = GetTile(m_iMazeFirstTile - m_iTilesNr / 5, 1).GetBackgroundRect();
			firstTileRectSet = true;
		}
		if (!GetTile(m_iMazeFirstTile + m_iTilesNr / 5, 1).IsOnPath() && !firstTileRectSet)
		{
			m_firstTileRect = GetTile(m_iMazeFirstTile + m_iTilesNr / 5, 1).GetBackgroundRect();
			firstTileRectSet = true;
		}
		if (!GetTile(m_iMazeFirstTile, m_iTilesNr / 5).IsOnPath() && !firstTileRectSet)
		{
			m_firstTileRect = GetTile(m_iMazeFirstTile, m_iTilesNr / 5).GetBackgroundRect();
			firstTileRectSet = true;
		}
		// Same search for the end hint: N/5 rows below, then above, then N/5 columns back from the
		// last column.
		if (!GetTile(m_iMazeLastTile + m_iTilesNr / 5, m_iTilesNr).IsOnPath() && !lastTileRectSet)
		{
			m_lastTileRect = GetTile(m_iMazeLastTile + m_iTilesNr / 5, m_iTilesNr).GetBackgroundRect();
			lastTileRectSet = true;
		}
		if (!GetTile(m_iMazeLastTile - m_iTilesNr / 5, m_iTilesNr).IsOnPath() && !lastTileRectSet)
		{
			m_lastTileRect = GetTile(m_iMazeLastTile - m_iTilesNr / 5, m_iTilesNr).GetBackgroundRect();
			lastTileRectSet = true;
		}
		if (!GetTile(m_iMazeLastTile, m_iTilesNr - m_iTilesNr / 5).IsOnPath() && !lastTileRectSet)
		{
			m_lastTileRect = GetTile(m_iMazeLastTile, m_iTilesNr - m_iTilesNr / 5).GetBackgroundRect();
			lastTileRectSet = true;
		}
	}

	public override void OnGUI(float alpha)
	{
		if (m_tileMatrix == null)
		{
			return;
		}
		float objectSize = 1f / (m_iTilesNr + Screen.width / Screen.height) * Screen.width / 5f;
		for (int i = 1; i <= m_iTilesNr; i++)
		{
			for (int j = 1; j <= m_iTilesNr; j++)
			{
				if (m_tileMatrix[i][j].IsOnPath())
				{
					GUI.color = Color.white;
					GUI.DrawTexture(m_tileMatrix[i][j].GetBackgroundRect(), m_texBackgroundWhite);
				}
				else
				{
					GUI.color = Color.white;
					GUI.DrawTexture(m_tileMatrix[i][j].GetBackgroundRect(), m_texBackgroundBlack);
				}
			}
		}
		if (m_bOnMouse && !m_bWin)
		{
			// PingPong over 50 makes alpha rise from 0 to 1 and back every 100 time units.
			GUI.color = new Color(1f, 1f, 1f, Mathf.PingPong(m_fTime, 50f) / 50f);
			GUI.Label(m_lastTileRect, "Get here\nwithout\ntouching the\nblack squares", m_hintsStyle);
			GUI.color = Color.white;
			Rect position = new Rect(Input.mousePosition.x - objectSize / 2f, Screen.height - Input.mousePosition.y - objectSize / 2f, objectSize, objectSize);
			GUI.DrawTexture(position, m_texMovingObject);
		}
		else if (!m_bWin && !m_bOnMouse)
		{
			GUI.color = Color.white;
			GUI.DrawTexture(m_startObjPosRect, m_texMovingObject);
			GUI.color = new Color(1f, 1f, 1f, Mathf.PingPong(m_fTime, 50f) / 50f);
			GUI.Label(m_firstTileRect, "Put the mouse\n on the green\n square", m_hintsStyle);
			// Pickup happens here, when the cursor enters the start token's rect.
			if (m_startObjPosRect.Contains(new Vector3(Input.mousePosition.x, Screen.height - Input.mousePosition.y, Input.mousePosition.z)))
			{
				m_bOnMouse = true;
				m_bWasOnMouse = true;
			}
		}
		if (m_bWin)
		{
			GUI.color = Color.white;
			GUI.DrawTexture(m_finishObjPosRect, m_texMovingObject);
			// m_bWin stays set, so the token keeps being drawn on the end tile after the single
			// WinGame call.
			if (!m_bWinWasCalled)
			{
				m_bWinWasCalled = true;
				WinGame();
			}
		}
		// Shows the lost-life banner for 160 time units after an attempt is lost.
		if (m_fActualAttemptStartTimer + 160f >= m_fTime)
		{
			GUI.color = Color.white;
			GUI.DrawTexture(m_centralPointRect, m_texBackgroundBlack);
			GUI.color = new Color(1f, 1f, 1f, Mathf.PingPong(m_fTime, 50f) / 50f);
			GUI.Label(m_centralPointRect, "You lost 1 life\nLeft Attempts: " + m_iAttemptsCount, m_hintsStyle);
		}
		GUI.color = Color.white;
		GUI.Label(m_attemptsLeftRect, "Left Attempts: " + m_iAttemptsCount, m_leftAttemptsStyle);
		GUI.Label(m_bottomTextRect, "Put the mouse on the green square and try to get to the end tile without touching the black squares", m_hintsStyle);
	}

	private MazeTile GetTile(int x, int y)
	{
		return m_tileMatrix[x][y];
	}

	private List<MazeTile> Neighbours(int x, int y)
	{
		List<MazeTile> neighbours = new List<MazeTile>();
		// Direction order is 0 row+1, 1 row-1, 2 column+1, 3 column-1, matching the indices
		// GenerateLevel picks; null marks the grid edge.
		if (x + 1 < m_iTilesNr + 1)
		{
			neighbours.Add(GetTile(x + 1, y));
		}
		else
		{
			neighbours.Add(null);
		}
		if (x - 1 > 0)
		{
			neighbours.Add(GetTile(x - 1, y));
		}
		else
		{
			neighbours.Add(null);
		}
		if (y + 1 < m_iTilesNr + 1)
		{
			neighbours.Add(GetTile(x, y + 1));
		}
		else
		{
			neighbours.Add(null);
		}
		if (y - 1 > 0)
		{
			neighbours.Add(GetTile(x, y - 1));
		}
		else
		{
			neighbours.Add(null);
		}
		return neighbours;
	}

	private bool IsOnWhite()
	{
		// Half the token width; the token's top-left and bottom-right corners are tested.
		float halfObjectSize = 1f / (m_iTilesNr + Screen.width / Screen.height) * Screen.width / 10f;
		bool topLeftOnWhite = false;
		bool bottomRightOnWhite = false;
		int cornersOnWhite = 0;
		Vector3 mousePosition = Input.mousePosition;
		mousePosition.y = Screen.height - mousePosition.y;
		for (int i = 1; i <= m_iTilesNr; i++)
		{
			for (int j = 1; j <= m_iTilesNr; j++)
			{
				// Each corner counts at most once, and both must lie on path tiles; a corner on
				// black or off the grid fails.
				if (GetTile(i, j).GetBackgroundRect().Contains(new Vector3(mousePosition.x - halfObjectSize, mousePosition.y - halfObjectSize, mousePosition.y)) && GetTile(i, j).IsOnPath() && !topLeftOnWhite)
				{
					cornersOnWhite++;
					topLeftOnWhite = true;
				}
			}
		}
		for (int k = 1; k <= m_iTilesNr; k++)
		{
			for (int l = 1; l <= m_iTilesNr; l++)
			{
				if (GetTile(k, l).GetBackgroundRect().Contains(new Vector3(mousePosition.x + halfObjectSize, mousePosition.y + halfObjectSize, mousePosition.y)) && GetTile(k, l).IsOnPath() && !bottomRightOnWhite)
				{
					cornersOnWhite++;
					bottomRightOnWhite = true;
				}
			}
		}
		if (cornersOnWhite == 2)
		{
			return true;
		}
		return false;
	}
}
