using System;
using UnityEngine;

/// <summary>
/// The hat select screen's button for a free chest (after a reward video). It becomes active once
/// the cooldown since the last free chest, stored by HatSelectScreen as LAST_FREE_CHEST, has
/// passed, and shows the time left until then.
/// </summary>
public class TimerButton : MonoBehaviour
{
    /// <summary>
    /// Storage key of the time of the last free chest, written as DateTime.ToBinary() text.
    /// </summary>
    public const string LAST_FREE_CHEST = "LAST_FREE_CHEST";

    /// <summary>
    /// Minutes between two free chests.
    /// </summary>
    public float CooldownMinutes = 60f;

    /// <summary>
    /// Shows the time left, as hh:mm:ss, while the button is not active.
    /// </summary>
    public TextMesh TimerText;

    /// <summary>
    /// Determines whether a free chest can be had now.
    /// </summary>
    /// <returns><c>true</c> if active; otherwise, <c>false</c>.</returns>
    public bool IsActive()
    {
        return GetTimeLeft() <= TimeSpan.Zero;
    }

    /// <summary>
    /// Update is called once per frame.
    /// </summary>
    void Update()
    {
        TimeSpan tsLeft = GetTimeLeft();

        if (tsLeft > TimeSpan.Zero)
        {
            TimerText.text = (tsLeft.Hours < 10 ? "0" : string.Empty) + tsLeft.Hours + ":" + (tsLeft.Minutes < 10 ? "0" : string.Empty) + tsLeft.Minutes + ":" + (tsLeft.Seconds < 10 ? "0" : string.Empty) + tsLeft.Seconds;
        }
        else
        {
            TimerText.text = string.Empty;
        }
    }

    /// <summary>
    /// Time left until the cooldown since the last free chest has passed; zero or less when it
    /// has, or when no free chest was ever taken.
    /// </summary>
    private TimeSpan GetTimeLeft()
    {
        if (!StorageManager.HasKey(LAST_FREE_CHEST))
        {
            return TimeSpan.Zero;
        }

        DateTime datLastFreeChest = DateTime.FromBinary(Convert.ToInt64(StorageManager.GetString(LAST_FREE_CHEST, string.Empty)));

        return datLastFreeChest.AddMinutes(CooldownMinutes) - DateTime.Now;
    }
}
