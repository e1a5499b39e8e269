// Stand-in of the Unity engine (UnityEngine.Social, UnityEngine.SocialPlatforms): the social API forwards to
// Social.Active; the built-in local platform has no game service, so its sign-in fails.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
    }

    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
        bool completed { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void Authenticate(ILocalUser user, Action<bool> callback);
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void LoadAchievements(Action<IAchievement[]> callback);
        void ShowAchievementsUI();
    }

    internal sealed class LocalPlatform : ISocialPlatform, ILocalUser
    {
        public ILocalUser localUser { get { return this; } }
        public string userName { get { return ""; } }
        public string id { get { return "0"; } }
        public bool authenticated { get { return false; } }
        public void Authenticate(Action<bool> callback) { Authenticate(this, callback); }
        public void Authenticate(ILocalUser user, Action<bool> callback) { Engine.NextFrame(() => callback?.Invoke(false)); }
        public void ReportProgress(string achievementID, double progress, Action<bool> callback) { Engine.NextFrame(() => callback?.Invoke(false)); }
        public void LoadAchievements(Action<IAchievement[]> callback) { Engine.NextFrame(() => callback?.Invoke(new IAchievement[0])); }
        public void ShowAchievementsUI() { }
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        static ISocialPlatform s_active;
        internal static void Reset() { s_active = null; }
        public static ISocialPlatform Active { get { return s_active ?? (s_active = new LocalPlatform()); } set { s_active = value; } }
        public static ILocalUser localUser { get { return Active.localUser; } }
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
        public static void LoadAchievements(Action<IAchievement[]> callback) { Active.LoadAchievements(callback); }
        public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
    }
}
