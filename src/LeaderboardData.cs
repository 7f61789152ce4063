/// <summary>
/// One leaderboard entry: an identifier, a tag and an integer score.
/// </summary>
public class LeaderboardData
{
    public string Id;
    public string Tag;
    public int Score;
}
