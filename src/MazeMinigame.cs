using System.Collections.Generic;
using UnityEngine;

public class MazeMinigame : BaseMinigame
{
	private bool m_bOnMouse;

	private bool m_bWin;

	private bool m_bWinWasCalled;

	private bool m_bWasOnMouse;

	private int m_iTilesNr;

	private int m_iMazeFirstTile;

	private int m_iMazeLastTile;

	private int m_iAttemptsCount;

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

	private float m_fActualAttemptStartTimer = -160f;

	private Stack<MazeTile> m_pathStack;

	private List<int> m_tryedOptionsList;

	private Dictionary<MazeTile, bool> m_visitedDictionary = new Dictionary<MazeTile, bool>();

	private MazeTile[][] m_tileMatrix;

	public override void Init(Util.GenericCallback winCallback, Util.GenericCallback loseCallback)
	{
		m_iTilesNr = int.Parse(Data.Param);
		m_tileMatrix = new MazeTile[m_iTilesNr + 2][];
		for (int i = 0; i < m_iTilesNr + 2; i++)
		{
			m_tileMatrix[i] = new MazeTile[m_iTilesNr + 2];
		}
		float num = 1f / (float)(m_iTilesNr + Screen.width / Screen.height);
		m_texBackgroundWhite = Resources.Load<Texture2D>("ui/mazeBackgroundWhite");
		m_texBackgroundBlack = Resources.Load<Texture2D>("ui/mazeBackgroundBlack");
		m_texMovingObject = Resources.Load<Texture2D>("ui/mazeObject");
		m_pathStack = new Stack<MazeTile>();
		m_tryedOptionsList = new List<int>();
		m_attemptsLeftRect = new Rect((float)Screen.width / 2f, num * (float)Screen.height / 2f, num, num);
		m_bottomTextRect = new Rect((float)Screen.width / 2f, (float)Screen.height - num * (float)Screen.height / 2f, num, num);
		m_centralPointRect = new Rect(0f, (float)Screen.height / 2f - 35f, Screen.width, 70f);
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
		m_fTime += Time.smoothDeltaTime * 60f;
		if (m_tileMatrix == null)
		{
			return;
		}
		if (!IsOnWhite())
		{
			m_bOnMouse = false;
			if (m_bWasOnMouse && m_iAttemptsCount > 0)
			{
				m_fActualAttemptStartTimer = m_fTime;
				m_iAttemptsCount--;
				m_bWasOnMouse = false;
			}
			if (m_iAttemptsCount == 0)
			{
				LoseGame();
			}
		}
		Rect backgroundRect = GetTile(m_iMazeLastTile, m_iTilesNr).GetBackgroundRect();
		if (backgroundRect.Contains(new Vector3(Input.mousePosition.x, (float)Screen.height - Input.mousePosition.y, Input.mousePosition.z)) && m_bOnMouse)
		{
			m_bWin = true;
		}
	}

	private void GenerateLevel()
	{
		float num = 1f / (float)(m_iTilesNr + Screen.width / Screen.height);
		for (int i = 1; i <= m_iTilesNr; i++)
		{
			for (int j = 1; j <= m_iTilesNr; j++)
			{
				Rect rect = new Rect(num * (float)Screen.width + (float)(j - 1) * num * (float)Screen.width, num * (float)Screen.height + (float)(i - 1) * num * (float)Screen.height, num * (float)Screen.width, num * (float)Screen.height);
				MazeTile mazeTile = new MazeTile();
				mazeTile.SetBackgroundRect(rect);
				mazeTile.SetX(i);
				mazeTile.SetY(j);
				mazeTile.SetOnPath(false);
				m_tileMatrix[i][j] = mazeTile;
			}
		}
		m_pathStack.Clear();
		m_iMazeFirstTile = Random.Range(1, m_iTilesNr);
		m_pathStack.Push(m_tileMatrix[m_iMazeFirstTile][1]);
		m_pathStack.Peek().SetOnPath(true);
		while (m_pathStack.Peek().GetY() != m_iTilesNr)
		{
			if (!m_visitedDictionary.ContainsKey(m_pathStack.Peek()))
			{
				m_visitedDictionary.Add(m_pathStack.Peek(), value: true);
			}
			List<MazeTile> list = Neighbours(m_pathStack.Peek().GetX(), m_pathStack.Peek().GetY());
			int num2 = 0;
			int num3 = 0;
			foreach (MazeTile item in list)
			{
				if (item == null)
				{
					num2++;
				}
				else if (m_visitedDictionary.ContainsKey(item) && m_visitedDictionary[item])
				{
					num3++;
				}
			}
			if (num2 + num3 == 4 || num3 >= 2)
			{
				m_pathStack.Pop();
				continue;
			}
			m_tryedOptionsList.Clear();
			m_tryedOptionsList.Add(0);
			m_tryedOptionsList.Add(1);
			m_tryedOptionsList.Add(2);
			m_tryedOptionsList.Add(3);
			while (m_tryedOptionsList.Count != 0)
			{
				int index2;
				int index = Random.Range(0, m_tryedOptionsList.Count);
				index2 = m_tryedOptionsList[index];
				if (list[index2] != null && !m_visitedDictionary.ContainsKey(list[index2]))
				{
					m_pathStack.Push(list[index2]);
					break;
				}
				if (list[index2] == null || m_visitedDictionary.ContainsKey(list[index2]))
				{
					m_tryedOptionsList.RemoveAt(index);
				}
			}
		}
		foreach (MazeTile item2 in m_pathStack)
		{
			item2.SetOnPath(true);
		}
		m_iMazeLastTile = m_pathStack.Peek().GetX();
		float num4 = 1f / (float)(m_iTilesNr + Screen.width / Screen.height) * (float)Screen.width / 5f;
		m_startObjPosRect = new Rect(GetTile(m_iMazeFirstTile, 1).GetBackgroundRect().center.x - num4 / 2f, GetTile(m_iMazeFirstTile, 1).GetBackgroundRect().center.y - num4 / 2f, num4, num4);
		m_finishObjPosRect = new Rect(GetTile(m_iMazeLastTile, m_iTilesNr).GetBackgroundRect().center.x - num4 / 2f, GetTile(m_iMazeLastTile, m_iTilesNr).GetBackgroundRect().center.y - num4 / 2f, num4, num4);
		bool flag = false;
		bool flag2 = false;
		if (!GetTile(m_iMazeFirstTile - m_iTilesNr / 5, 1).IsOnPath() && !flag)
		{
			m_firstTileRect = GetTile(m_iMazeFirstTile - m_iTilesNr / 5, 1).GetBackgroundRect();
			flag = true;
		}
		if (!GetTile(m_iMazeFirstTile + m_iTilesNr / 5, 1).IsOnPath() && !flag)
		{
			m_firstTileRect = GetTile(m_iMazeFirstTile + m_iTilesNr / 5, 1).GetBackgroundRect();
			flag = true;
		}
		if (!GetTile(m_iMazeFirstTile, m_iTilesNr / 5).IsOnPath() && !flag)
		{
			m_firstTileRect = GetTile(m_iMazeFirstTile, m_iTilesNr / 5).GetBackgroundRect();
			flag = true;
		}
		if (!GetTile(m_iMazeLastTile + m_iTilesNr / 5, m_iTilesNr).IsOnPath() && !flag2)
		{
			m_lastTileRect = GetTile(m_iMazeLastTile + m_iTilesNr / 5, m_iTilesNr).GetBackgroundRect();
			flag2 = true;
		}
		if (!GetTile(m_iMazeLastTile - m_iTilesNr / 5, m_iTilesNr).IsOnPath() && !flag2)
		{
			m_lastTileRect = GetTile(m_iMazeLastTile - m_iTilesNr / 5, m_iTilesNr).GetBackgroundRect();
			flag2 = true;
		}
		if (!GetTile(m_iMazeLastTile, m_iTilesNr - m_iTilesNr / 5).IsOnPath() && !flag2)
		{
			m_lastTileRect = GetTile(m_iMazeLastTile, m_iTilesNr - m_iTilesNr / 5).GetBackgroundRect();
			flag2 = true;
		}
	}

	public override void OnGUI(float alpha)
	{
		if (m_tileMatrix == null)
		{
			return;
		}
		float num = 1f / (float)(m_iTilesNr + Screen.width / Screen.height) * (float)Screen.width / 5f;
		for (int i = 1; i <= m_iTilesNr; i++)
		{
			for (int j = 1; j <= m_iTilesNr; j++)
			{
				if (m_tileMatrix[i][j].IsOnPath())
				{
					GUI.color = new Color(1f, 1f, 1f, 1f);
					GUI.DrawTexture(m_tileMatrix[i][j].GetBackgroundRect(), m_texBackgroundWhite);
				}
				else
				{
					GUI.color = new Color(1f, 1f, 1f, 1f);
					GUI.DrawTexture(m_tileMatrix[i][j].GetBackgroundRect(), m_texBackgroundBlack);
				}
			}
		}
		if (m_bOnMouse && !m_bWin)
		{
			GUI.color = new Color(1f, 1f, 1f, Mathf.PingPong(m_fTime, 50f) / 50f);
			GUI.Label(m_lastTileRect, "Get here\nwithout\ntouching the\nblack squares", m_hintsStyle);
			GUI.color = new Color(1f, 1f, 1f, 1f);
			Rect position = new Rect(Input.mousePosition.x - num / 2f, (float)Screen.height - Input.mousePosition.y - num / 2f, num, num);
			GUI.DrawTexture(position, m_texMovingObject);
		}
		else if (!m_bWin && !m_bOnMouse)
		{
			GUI.color = new Color(1f, 1f, 1f, 1f);
			GUI.DrawTexture(m_startObjPosRect, m_texMovingObject);
			GUI.color = new Color(1f, 1f, 1f, Mathf.PingPong(m_fTime, 50f) / 50f);
			GUI.Label(m_firstTileRect, "Put the mouse\n on the green\n square", m_hintsStyle);
			if (m_startObjPosRect.Contains(new Vector3(Input.mousePosition.x, (float)Screen.height - Input.mousePosition.y, Input.mousePosition.z)))
			{
				m_bOnMouse = true;
				m_bWasOnMouse = true;
			}
		}
		if (m_bWin)
		{
			GUI.color = new Color(1f, 1f, 1f, 1f);
			GUI.DrawTexture(m_finishObjPosRect, m_texMovingObject);
			if (!m_bWinWasCalled)
			{
				m_bWinWasCalled = true;
				WinGame();
			}
		}
		if (m_fActualAttemptStartTimer + 160f >= m_fTime)
		{
			GUI.color = new Color(1f, 1f, 1f, 1f);
			GUI.DrawTexture(m_centralPointRect, m_texBackgroundBlack);
			GUI.color = new Color(1f, 1f, 1f, Mathf.PingPong(m_fTime, 50f) / 50f);
			GUI.Label(m_centralPointRect, "You lost 1 life\nLeft Attempts: " + m_iAttemptsCount, m_hintsStyle);
		}
		GUI.color = new Color(1f, 1f, 1f, 1f);
		GUI.Label(m_attemptsLeftRect, "Left Attempts: " + m_iAttemptsCount, m_leftAttemptsStyle);
		GUI.Label(m_bottomTextRect, "Put the mouse on the green square and try to get to the end tile without touching the black squares", m_hintsStyle);
	}

	private MazeTile GetTile(int x, int y)
	{
		return m_tileMatrix[x][y];
	}

	private List<MazeTile> Neighbours(int x, int y)
	{
		List<MazeTile> list = new List<MazeTile>();
		if (x + 1 < m_iTilesNr + 1)
		{
			list.Add(GetTile(x + 1, y));
		}
		else
		{
			list.Add(null);
		}
		if (x - 1 > 0)
		{
			list.Add(GetTile(x - 1, y));
		}
		else
		{
			list.Add(null);
		}
		if (y + 1 < m_iTilesNr + 1)
		{
			list.Add(GetTile(x, y + 1));
		}
		else
		{
			list.Add(null);
		}
		if (y - 1 > 0)
		{
			list.Add(GetTile(x, y - 1));
		}
		else
		{
			list.Add(null);
		}
		return list;
	}

	private bool IsOnWhite()
	{
		float num = 1f / (float)(m_iTilesNr + Screen.width / Screen.height) * (float)Screen.width / 10f;
		bool flag = false;
		bool flag2 = false;
		int num2 = 0;
		Vector3 vector = default(Vector3);
		vector = Input.mousePosition;
		vector.y = (float)Screen.height - vector.y;
		for (int i = 1; i <= m_iTilesNr; i++)
		{
			for (int j = 1; j <= m_iTilesNr; j++)
			{
				if (GetTile(i, j).GetBackgroundRect().Contains(new Vector3(vector.x - num, vector.y - num, vector.y)) && GetTile(i, j).IsOnPath() && !flag)
				{
					num2++;
					flag = true;
				}
			}
		}
		for (int k = 1; k <= m_iTilesNr; k++)
		{
			for (int l = 1; l <= m_iTilesNr; l++)
			{
				if (GetTile(k, l).GetBackgroundRect().Contains(new Vector3(vector.x + num, vector.y + num, vector.y)) && GetTile(k, l).IsOnPath() && !flag2)
				{
					num2++;
					flag2 = true;
				}
			}
		}
		if (num2 == 2)
		{
			return true;
		}
		return false;
	}
}
