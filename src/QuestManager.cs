/*
 * Runs a daily set of three quests drawn from the "quests/quests" XML resource. Each active slot
 * stores a tag, a progress score and a target count in StorageManager under keys suffixed with the
 * slot index. When loading, the stored yyyyMMdd date is compared with today. On a new day every
 * slot is cleared and rerolled; otherwise NewQuests only fills slots that are still unset.
 * TrackQuest, ResetQuest and CompleteQuests change scores and save after every call. A separate
 * per-day completion state is stored under today's long-date string.
 */
using System;
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

public class QuestManager : MonoBehaviour
{
	#region Declarations
	private static QuestManager instance = null;

	public enum QuestsState
	{
		Questing,
		Completed
	}

	/// <summary>
	/// One quest definition from the XML; Text may contain a {count} placeholder that GetText
	/// fills.
	/// </summary>
	public class QuestData
	{
		public int ID;
		public string Tag;
		public string Text;
		public int Min;
		public int Max;

		public string GetText(int count)
		{
			return Text.Replace("{count}", "" + count);
		}
	}

	//Called by the configurator of the game to force a game reset. (Once)
	public bool FreshStart;

	public const string QUEST_TAG = "QUEST_TAG";
	public const string QUEST_SCORE_TAG = "QUEST_SCORE_TAG";
	public const string QUEST_COUNT_TAG = "QUEST_COUNT_TAG";
	public const string COMPLETED_TAG = "COMPLETED_TAG";
	public const string DATE_TAG = "DATE_TAG";

	/// <summary>
	/// Fixed slot count, used to size the three parallel arrays below and the indexed storage keys.
	/// </summary>
	public const int QUESTS_NUMBER = 3;

	QuestsState m_questState;
	bool m_bAllQuestsCompleted;
	string[] m_arrQuestTags;
	int[] m_arrQuestScores;
	int[] m_arrQuestCounts;

	/// <summary>
	/// Definitions in XML order; a definition's ID equals its position in this list.
	/// </summary>
	List<QuestData> m_arrAllQuests;
	#endregion

	public static QuestManager GetInstance()
	{
		return instance;
	}

	// Use this for initialization
	private void Awake()
	{
		if (instance != null)
		{
			DestroyImmediate(this);
		}
		else
		{
			instance = this;
		}

		// Fresh Start is requested, data from StorageManager is erased.
		if (FreshStart)
		{
			// Wipes all stored data, not only the quest keys.
			StorageManager.DeleteAll();
		}
	}

	private void Start()
	{
		// The key is today's long date, so on a new day nothing is found and the state falls back
		// to Questing.
		m_questState = (QuestsState)StorageManager.GetInt(DateTime.Today.ToString("D"), 0);

		m_arrAllQuests = new List<QuestData>();

		TextAsset questsAsset = Resources.Load<TextAsset>("quests/quests");
		LoadFromText(questsAsset.text);
	}

	/// <summary>
	/// Any failure is silently ignored and leaves the previous definitions in place. A single
	/// malformed quest node aborts the whole load, and fewer than five definitions are also
	/// ignored.
	/// </summary>
	public void LoadFromText(string text)
	{
		try
		{
			XmlDocument xmlData = new XmlDocument();
			xmlData.LoadXml(text);

			int counter = 0;
			List<QuestData> all = new List<QuestData>();

			foreach (XmlNode quest in xmlData.ChildNodes[0].ChildNodes)
			{
				try
				{
					QuestData questData = new QuestData();
					questData.ID = counter++;
					questData.Tag = quest.Attributes["tag"].Value;
					questData.Text = quest.Attributes["text"].Value;
					questData.Min = int.Parse(quest.Attributes["min"].Value);
					questData.Max = int.Parse(quest.Attributes["max"].Value);
					all.Add(questData);
				}
				catch
				{
					return;
				}
			}

			// Five or more definitions are needed, which leaves GetRandomQuests enough distinct
			// picks for three slots.
			if (all.Count > 4)
			{
				m_arrAllQuests = all;
				LoadQuests();

				// A stored date different from today, or no stored date, triggers a full reroll;
				// the same day only fills empty slots.
				if (StorageManager.GetString(DATE_TAG, "kekerino") != DateTime.Now.ToString("yyyyMMdd"))
				{
					RefreshQuests();
				}
				else
				{
					NewQuests();
				}
			}
		}
		catch
		{
		}
	}

	private void SaveQuests()
	{
		StorageManager.SetInt(COMPLETED_TAG, m_bAllQuestsCompleted ? 1 : 0);

		for (int i = 0; i < QUESTS_NUMBER; i++)
		{
			StorageManager.SetString(QUEST_TAG + i, m_arrQuestTags[i]);
			StorageManager.SetInt(QUEST_SCORE_TAG + i, m_arrQuestScores[i]);
			StorageManager.SetInt(QUEST_COUNT_TAG + i, m_arrQuestCounts[i]);
		}
	}

	/// <summary>
	/// The defaults "None" and -1 mark a slot as unset so that NewQuests fills it.
	/// </summary>
	private void LoadQuests()
	{
		m_bAllQuestsCompleted = StorageManager.GetInt(COMPLETED_TAG, 0) > 0;
		m_arrQuestTags = new string[QUESTS_NUMBER];
		m_arrQuestScores = new int[QUESTS_NUMBER];
		m_arrQuestCounts = new int[QUESTS_NUMBER];

		for (int i = 0; i < QUESTS_NUMBER; i++)
		{
			m_arrQuestTags[i] = StorageManager.GetString(QUEST_TAG + i, "None");
			m_arrQuestScores[i] = StorageManager.GetInt(QUEST_SCORE_TAG + i, 0);
			m_arrQuestCounts[i] = StorageManager.GetInt(QUEST_COUNT_TAG + i, -1);
		}
	}

	/// <summary>
	/// Marks every active quest as finished by setting its score to its target count.
	/// </summary>
	public void CompleteQuests()
	{
		for (int i = 0; i < m_arrQuestCounts.Length; i++)
		{
			m_arrQuestScores[i] = m_arrQuestCounts[i];
		}

		SaveQuests();
	}

	//Returns 3 random quests from game data. No dulicates.
	private string[] GetRandomQuests()
	{
		// Draws distinct list indices by rejection: a draw that repeats an earlier slot is
		// redrawn.
		int[] questIds = new int[QUESTS_NUMBER];
		string[] quests = new string[QUESTS_NUMBER];

		for (int i = 0; i < questIds.Length; i++)
		{
			bool match = false;

			do
			{
				match = false;
				questIds[i] = UnityEngine.Random.Range(0, m_arrAllQuests.Count);

				if (i > 0)
				{
					for (int j = 0; j < i; j++)
					{
						if (questIds[i] == questIds[j])
						{
							match = true;
							break;
						}
					}
				}
			}
			while (match);
		}

		for (int i = 0; i < questIds.Length; i++)
		{
			// Single throws unless exactly one definition has that ID, which the sequential IDs
			// from LoadFromText ensure.
			quests[i] = m_arrAllQuests.Where(q => q.ID == questIds[i]).Single().Tag;
		}

		return quests;
	}

	/// <summary>
	/// Adds to every slot whose tag matches and keeps each score between 0 and its target. For
	/// example, with a target of 5, a score of 4 plus 3 stores 5.
	/// </summary>
	public void TrackQuest(string qTag, int increment = 1)
	{
		for (int i = 0; i < QUESTS_NUMBER; i++)
		{
			if (m_arrQuestTags[i] == qTag)
			{
				m_arrQuestScores[i] += increment;
				m_arrQuestScores[i] = Mathf.Clamp(m_arrQuestScores[i], 0, m_arrQuestCounts[i]);
			}
		}

		SaveQuests();
	}

	public void ResetQuest(string qTag)
	{
		for (int i = 0; i < QUESTS_NUMBER; i++)
		{
			// A finished quest, where the score equals the target, keeps its progress.
			if (m_arrQuestTags[i] == qTag && m_arrQuestScores[i] != m_arrQuestCounts[i])
			{
				m_arrQuestScores[i] = 0;
			}
		}

		SaveQuests();
	}

	/// <summary>
	/// Recomputes the flag and caches it, but does not save it; the next SaveQuests call does that.
	/// </summary>
	public bool QuestsCompleted()
	{
		m_bAllQuestsCompleted = true;

		for (int i = 0; i < m_arrQuestTags.Count(); i++)
		{
			if (m_arrQuestScores[i] != m_arrQuestCounts[i])
			{
				m_bAllQuestsCompleted = false;
				break;
			}
		}
		return m_bAllQuestsCompleted;
	}

	/// <summary>
	/// Out-of-range ids are logged and reported as not completed.
	/// </summary>
	public bool QuestCompleted(int id)
	{
		if (id < 0 || id >= m_arrQuestTags.Count())
		{
			DebugManager.Error("QuestManager :: Invalid Quest ID");
			return false;
		}

		return (m_arrQuestScores[id] == m_arrQuestCounts[id]);
	}

	/// <summary>
	/// Only the tags are cleared; the counts stay, so a following NewQuests picks new tags but
	/// keeps the old targets.
	/// </summary>
	public void EmptyQuests()
	{
		for (int i = 0; i < m_arrQuestTags.Length; i++)
		{
			m_arrQuestTags[i] = "None";
		}
	}

	public void NewQuests()
	{
		StorageManager.SetString(DATE_TAG, DateTime.Now.ToString("yyyyMMdd"));

		// If any slot is "None", all three tags are rerolled and all scores reset to zero, not
		// just that slot.
		for (int i = 0; i < m_arrQuestTags.Length; i++)
		{
			if (m_arrQuestTags[i] == "None")
			{
				m_arrQuestTags = GetRandomQuests();
				m_arrQuestScores = GetInitScores(m_arrQuestTags);
				break;
			}
		}

		for (int i = 0; i < m_arrQuestCounts.Length; i++)
		{
			if (m_arrQuestCounts[i] < 0)
			{
				// The upper bound is Max + 1 because integer Range excludes it; Min 3 and Max 5
				// give 3, 4 or 5. Single requires each tag to be unique in the XML.
				m_arrQuestCounts[i] = 
                    UnityEngine.Random.Range(m_arrAllQuests.Where(q => q.Tag == m_arrQuestTags[i]).Single().Min, m_arrAllQuests.Where(q => q.Tag == m_arrQuestTags[i]).Single().Max + 1);
			}
		}

		m_bAllQuestsCompleted = false;
		SaveQuests();
	}
    
	/// <summary>
	/// Marks every slot unset so that NewQuests assigns new tags and new targets.
	/// </summary>
	public void RefreshQuests()
	{
		for (int i = 0; i < m_arrQuestTags.Length; i++)
		{
			m_arrQuestTags[i] = "None";
			m_arrQuestCounts[i] = -1;
		}

		NewQuests();
	}

	private int[] GetInitScores(string[] questTags)
	{
		int[] scores = new int[questTags.Length];
		for(int i = 0; i < questTags.Length; i++)
		{
			scores[i] = 0;
		}
		return scores;
	}

	public string[] GetQuestTexts()
	{
		string[] quests = new string[QUESTS_NUMBER];
		for (int i = 0; i < QUESTS_NUMBER; i++)
		{
			// For example, text "Get {count} coins" with target 5 and score 2 yields "Get 5
			// coins(2/5)".
			quests[i] = m_arrAllQuests.Where(q => q.Tag == m_arrQuestTags[i]).Single().GetText(m_arrQuestCounts[i]) + "(" + m_arrQuestScores[i] + "/" + m_arrQuestCounts[i] + ")";
		}
		return quests;
	}

	public QuestData GetQuest(string questTag)
	{
		return m_arrAllQuests.Where(q => q.Tag == questTag).Single();
	}

	public string[] GetActiveQuests()
	{
		return m_arrQuestTags;
	}

	public void SetQuestsState(int state)
	{
		try
		{
			m_questState = (QuestsState)state;
			// Stored under today's date key, so DoneToday reads false again once the date changes
			// and Start runs.
			StorageManager.SetInt(DateTime.Today.ToString("D"), state);
		}
		catch(Exception)
		{
			DebugManager.Error("QuestManager :: Invalid QuestState");
		}
	}

	public bool DoneToday()
	{
		return m_questState == QuestsState.Completed;
	}

	/// <summary>
	/// F9 finishes all quests at once by calling CompleteQuests.
	/// </summary>
	void Update()
	{
		if(Input.GetKeyDown(KeyCode.F9))
		{
			CompleteQuests();
		}
	}
}
