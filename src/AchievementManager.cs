/*
 * Loads achievement and leaderboard definitions from XML resources at start, keeps their progress
 * in memory, and saves every change through StorageManager under keys made of a fixed prefix plus
 * the item id or tag. The single instance lives in a static field reached through GetInstance, and
 * Awake removes the component of any later duplicate. Start must run before TrackAchievement or
 * TrackLeaderboard, because both only update entries already loaded into the two lists.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class AchievementManager : MonoBehaviour
{
	private static AchievementManager instance;
	private List<AchievementData> m_arrAllAchievements = new List<AchievementData>();
    private List<LeaderboardData> m_arrAllLeaderboards = new List<LeaderboardData>();

	public bool ResetAchievementsOnStart;

    public static string ACHIEVEMENT_PROGRESS_TAG = "ACHIEVEMENT_PROGRESS_TAG";
    public static string LEADERBOARD_PROGRESS_TAG = "LEADERBOARD_PROGRESS_TAG";

    #region gettersForXmlValues
	public static AchievementManager GetInstance() 
	{
		return instance;
    }

    #endregion
    //// UNITY ////

    void Awake()
    {
		if (null != AchievementManager.instance)
		{
			DestroyImmediate(this);
		}
		else
		{
			AchievementManager.instance = this;
		}
    }

	void Start()
	{
		// Read in all achievements from the file
		TextAsset achievementsText = Resources.Load<TextAsset>("achievements/achievements");

		XmlDocument xml = new XmlDocument();
		xml.LoadXml(achievementsText.text);
		
		// Each child of the root element describes one achievement. A missing tag, text, id or
		// target attribute makes Start throw when its Value is read.
		foreach ( XmlNode node in xml.ChildNodes[0].ChildNodes ) {
			AchievementData a = new AchievementData();
			a.Tag = node.Attributes["tag"].Value;
			a.Text = node.Attributes["text"].Value;
			a.Id = node.Attributes["id"].Value;
			a.Target =  float.Parse( node.Attributes["target"].Value );
			// Progress is stored as a percentage of the target. A stored 40 with target 50 gives
			// 40 * 50 * 0.01 = 20.
			a.Progress = StorageManager.GetFloat(ACHIEVEMENT_PROGRESS_TAG + a.Id) * a.Target * 0.01f;

			// Carry game center progress from previous version
			foreach(GK_AchievementTemplate template in GameCenterManager.Achievements)
			{
				if(template.Id == a.Id)
				{
					// A Game Center entry with the same id replaces the locally stored progress,
					// using the same percentage conversion.
					a.Progress = (a.Target * template.Progress * 0.01f);
				}
			}

			m_arrAllAchievements.Add(a);
		}


        TextAsset leaderboardText = Resources.Load<TextAsset>("leaderboards/leaderboards");

        XmlDocument leaderboardXml = new XmlDocument();
        leaderboardXml.LoadXml(leaderboardText.text);

        foreach (XmlNode node in leaderboardXml.ChildNodes[0].ChildNodes)
        {
            LeaderboardData a = new LeaderboardData();
            a.Tag = node.Attributes["tag"].Value;
			a.Id = node.Attributes["id"].Value;

			// Scores are stored multiplied by 14, and a stored value that is not a multiple of 14
			// loads as 0. A stored 70 loads as 5, while a stored 71 loads as 0.
			if (StorageManager.GetInt(LEADERBOARD_PROGRESS_TAG + a.Tag) % 14 != 0) {
				a.Score = 0;
			} else {
				DebugManager.GetInstance().PrintMessage("Getting Int :: " + a.Tag + " - " +  StorageManager.GetInt(LEADERBOARD_PROGRESS_TAG + a.Tag)/14);
				a.Score =  StorageManager.GetInt(LEADERBOARD_PROGRESS_TAG + a.Tag)/14;
			}
			DebugManager.GetInstance().PrintMessage("Adding Leaderboard :: "+ a.Tag + " " + a.Id + " " + a.Score);

			m_arrAllLeaderboards.Add(a);
        }
	}


    public void TrackAchievement(string tag, int increment = 1)
    {
        foreach (AchievementData achievementData in m_arrAllAchievements)
        {
            // Every unfinished achievement that shares the tag advances, so one event can feed
            // several achievements.
            if (achievementData.Tag == tag && !achievementData.IsCompleted())
            {
                // Progress is saved as a percentage of the target, the inverse of the conversion
                // in Start. Progress 20 of target 50 is written as 40.
                achievementData.Progress += increment;

                // save
                StorageManager.SetFloat(ACHIEVEMENT_PROGRESS_TAG + achievementData.Id, achievementData.Progress/achievementData.Target*100.0f);
            }
        }
    }

    public void TrackLeaderboard(string tag, int increment = 1, int value = -1)
    {
        foreach (LeaderboardData leaderboardData in m_arrAllLeaderboards)
        {
            if (leaderboardData.Tag == tag)
            {
				// A non-negative value replaces the score outright. The default -1 adds increment
				// instead, so score 5 with increment 1 becomes 6.
				if(value >= 0) {
					leaderboardData.Score = value;
				} else {
					leaderboardData.Score += increment;
				}
				DebugManager.GetInstance().PrintMessage("TrackLeaderboard ::" + leaderboardData.Id + leaderboardData.Score);

            	// save
				DebugManager.GetInstance().PrintMessage("Setting Int ::" + leaderboardData.Tag + leaderboardData.Score);
				// The score is saved multiplied by 14, which matches the divisibility check in
				// Start.
				StorageManager.SetInt(LEADERBOARD_PROGRESS_TAG + leaderboardData.Tag, leaderboardData.Score * 14);
            }
        }
    }

    void Update()
    {
        
    }
}
