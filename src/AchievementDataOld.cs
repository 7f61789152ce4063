using UnityEngine;

/// <summary>
/// An achievement of the older achievement code: built from the studio's achievement list
/// (AchievementManagerOLD), where it completes when the tracked Target reaches Value, or from
/// Game Center's list (AppleManager), which fills Id, Title and AchProgress.
/// </summary>
public class AchievementDataOld
{
    public string Sku;
    public string Title;
    public string Description;
    /// <summary>
    /// Name of the tracked counter this achievement watches.
    /// </summary>
    public string Target;
    /// <summary>
    /// Counter value at which the achievement completes.
    /// </summary>
    public int Value;
    public int Progress;
    public int Reward;
    public bool Completed;
    public string GooglePlayId;
    public Sprite Sprite;

    public string Id;
    public string AchProgress;

    public AchievementDataOld()
    {
    }

    public AchievementDataOld(string sku, string name, string desc, string target, int value)
    {
        Sku = sku;
        Title = name;
        Description = desc;
        Target = target;
        Value = value;
    }

    public override string ToString()
    {
        return "ACHIEVEMENT(" + Sku + ", " + Title + ", " + Target + ", " + Value + ", " + Progress + ", " + Completed + ")";
    }
}
