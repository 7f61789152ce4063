// Stand-in for UnityEngine.SocialPlatforms (Game Center / Play Games through Social): a plain
// sign-in service that is not signed in; reports fail and the UI call prints.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface IAchievement
    {
        string id { get; set; }
        bool completed { get; }
    }
    public interface ILocalUser
    {
        bool authenticated { get; }
    }
    class LocalUser : ILocalUser
    {
        public bool authenticated => false;
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        public static ILocalUser localUser { get; } = new LocalUser();
        public static void LoadAchievements(Action<IAchievement[]> callback) => callback?.Invoke(new IAchievement[0]);
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => callback?.Invoke(false);
        public static void ShowAchievementsUI() => Console.WriteLine("[Social] ShowAchievementsUI");
    }
}
