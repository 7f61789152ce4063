/// <summary>
/// One achievement read from achievements/achievements: the tag the game tracks it by, its text,
/// its Game Center id and how far it has got towards its target.
/// </summary>
public class AchievementData
{
    public string Tag;
    public string Text;
    public string Id;
    public float Target;
    public float Progress;

    /// <summary>
    /// Determines whether the progress has reached the target.
    /// </summary>
    /// <returns><c>true</c> if completed; otherwise, <c>false</c>.</returns>
    public bool IsCompleted()
    {
        return Progress >= Target;
    }
}
