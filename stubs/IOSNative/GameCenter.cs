// Stand-in for the iOS Native plugin's Game Center parts (global namespace, as the plugin has
// them): GameCenterManager, GameCenter_RTM and the GK_ types. Nobody is signed in to Game Center
// here: Player is null, calls that need a player fail through their events, and the Game Center
// screens print what they would show.
using System;
using System.Collections.Generic;
using SA.Common.Models;
using UnityEngine;

public static class GameCenterManager
{
	private const int ERROR_NOT_SIGNED_IN = 1;

	public static event Action<Result> OnAuthFinished;
	public static event Action<GK_LeaderboardResult> OnScoreSubmitted;
	public static event Action<GK_LeaderboardResult> OnLeadrboardInfoLoaded;
	public static event Action<GK_LeaderboardResult> OnScoresListLoaded;
	public static event Action<Result> OnAchievementsLoaded;

	// The signed-in player; nobody signs in here.
	public static GK_Player Player { get; private set; }

	public static bool IsPlayerAuthenticated
	{
		get { return Player != null; }
	}

	// The achievements loaded for the player; none without a player.
	public static List<GK_AchievementTemplate> Achievements { get; } = new List<GK_AchievementTemplate>();

	public static void Init()
	{
		Debug.Log("Game Center: no Apple account on this device, nobody signs in");
		if (OnAuthFinished != null) { OnAuthFinished(new Result(NotSignedIn())); }
	}

	public static void ShowLeaderboards()
	{
		Debug.Log("Game Center: would show the leaderboards; nobody is signed in");
	}

	public static void ShowAchievements()
	{
		Debug.Log("Game Center: would show the achievements; nobody is signed in");
	}

	public static void ShowGmaeKitNotification(string title, string message)
	{
		Debug.Log("Game Center banner: " + title + ": " + message);
	}

	public static void ReportScore(long score, string leaderboardId)
	{
		Debug.Log("Game Center: score " + score + " for " + leaderboardId + " not reported; nobody is signed in");
		if (OnScoreSubmitted != null) { OnScoreSubmitted(new GK_LeaderboardResult(new GK_Leaderboard(), NotSignedIn())); }
	}

	public static void LoadAchievements()
	{
		if (OnAchievementsLoaded != null) { OnAchievementsLoaded(new Result(NotSignedIn())); }
	}

	public static void SubmitAchievement(float percent, string achievementId, bool isCompleteNotification)
	{
		Debug.Log("Game Center: achievement " + achievementId + " at " + percent + "% not submitted; nobody is signed in");
	}

	public static void ResetAchievements()
	{
		Debug.Log("Game Center: no achievements to reset; nobody is signed in");
	}

	// The loaded achievement with that id, or one with no progress.
	public static GK_AchievementTemplate GetAchievement(string achievementId)
	{
		foreach (GK_AchievementTemplate achievement in Achievements)
		{
			if (achievement.Id == achievementId) { return achievement; }
		}
		return new GK_AchievementTemplate { Id = achievementId };
	}

	private static Error NotSignedIn()
	{
		return new Error(ERROR_NOT_SIGNED_IN, "The player is not signed in to Game Center");
	}
}

// Real-time Game Center matches; they need a signed-in player, so there is no instance here.
public class GameCenter_RTM
{
	public static GameCenter_RTM Instance { get; private set; }

	public void FindMatchWithNativeUI(int minPlayers, int maxPlayers, string message)
	{
		Debug.Log("Game Center: would look for a match of " + minPlayers + "-" + maxPlayers + " players (\"" + message + "\")");
	}

	public void CancelMatchSearch()
	{
		Debug.Log("Game Center: match search cancelled");
	}

	public void FinishMatchmaking()
	{
		Debug.Log("Game Center: matchmaking finished");
	}

	public void Disconnect()
	{
		Debug.Log("Game Center: left the match");
	}
}

public class GK_Player
{
	public string Alias { get; }
}

public class GK_AchievementTemplate
{
	public string Id;
	public string Title;
	public float Progress;
}

public enum GK_TimeSpan
{
	ALL_TIME
}

public enum GK_CollectionType
{
	FRIENDS
}

public class GK_Score
{
	public string LeaderboardId { get; }
	public long LongScore { get; }
	public int Rank { get; }
	public float DecimalFloat_2 { get; }
}

public class GK_Leaderboard
{
	// The signed-in player's score; there is no signed-in player.
	public GK_Score GetCurrentPlayerScore(GK_TimeSpan timeSpan, GK_CollectionType collection)
	{
		return null;
	}
}

public class GK_LeaderboardResult : Result
{
	public GK_LeaderboardResult(GK_Leaderboard leaderboard, Error error) : base(error)
	{
		Leaderboard = leaderboard;
	}

	public GK_Leaderboard Leaderboard { get; }
}
