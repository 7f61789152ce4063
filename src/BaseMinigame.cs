/*
 * Base for timed minigames. Init stores the win and lose callbacks and a full-screen rect. Update
 * counts a frame counter down and loses when it reaches zero. The default OnGUI is a full-screen
 * button that wins. WinGame and LoseGame both clear the interaction overlay, post a coloured
 * message and then run their callback.
 */
using UnityEngine;

public class BaseMinigame
{
	/// <summary>
	/// Settings for one minigame. Subclasses parse Param as an integer size, and WinGame reads
	/// Reward and Reward_Count, so Data must be set before a win.
	/// </summary>
	public class MinigameData
	{
		public string Id;

		public string Class;

		public string Difficulty;

		public string Param;

		public string Reward;

		public int Reward_Count;

		public override string ToString()
		{
			return "Lock level: " + Difficulty;
		}
	}

	public MinigameData Data;

	private Util.GenericCallback m_winCallback;

	private Util.GenericCallback m_loseCallback;

	protected Rect m_fullScreen;

	/// <summary>
	/// Counts Update calls, not seconds: 200 calls without a win means a loss.
	/// </summary>
	protected int m_nCounter = 200;

	public virtual void Init(Util.GenericCallback winCallback, Util.GenericCallback loseCallback)
	{
		m_winCallback = winCallback;
		m_loseCallback = loseCallback;
		m_fullScreen = new Rect(0f, 0f, Screen.width, Screen.height);
	}

	public virtual void Update()
	{
		m_nCounter--;
		// Only the exact step to zero loses, so later ticks go negative and LoseGame is not called
		// again from here.
		if (m_nCounter == 0)
		{
			LoseGame();
		}
	}

	public virtual void OnGUI(float alpha)
	{
		if (GUI.Button(m_fullScreen, string.Empty + m_nCounter + "\r\nTHIS IS A MINIGAME WHERE YOU HAVE TO CLICK HERE BEFORE THE TIME RUNS OUT"))
		{
			WinGame();
		}
	}

	public void LoseGame()
	{
		OverlayManager.GetInstance().GetOverlay("InteractionOverlay").GetComponent<InteractionOverlay>()
			.RemoveInteraction();
		TextManager.GetInstance().AddMessage("FAILED!", Util.ColorFromString("amber"), false);
		if (m_loseCallback != null)
		{
			m_loseCallback();
		}
	}

	public void WinGame()
	{
		OverlayManager.GetInstance().GetOverlay("InteractionOverlay").GetComponent<InteractionOverlay>()
			.RemoveInteraction();
		TextManager.GetInstance().AddMessage("+ " + Data.Reward_Count + " " + Data.Reward, Util.ColorFromString("green"), false);
		TextManager.GetInstance().AddMessage("UNLOCKED!", Util.ColorFromString("green"), false);
		if (m_winCallback != null)
		{
			m_winCallback();
		}
	}
}
