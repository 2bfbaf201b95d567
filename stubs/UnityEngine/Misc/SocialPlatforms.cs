// Stand-in for Unity's Social API (UnityEngine.SocialPlatforms): no platform is reachable, so the local user is never authenticated and every request calls back false.
using System;

namespace UnityEngine.SocialPlatforms
{
    public enum UserState { Online, OnlineAndAway, OnlineAndBusy, Offline, Playing }

    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
        UserState state { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
        void Authenticate(Action<bool, string> callback);
    }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    public class UserProfile : IUserProfile
    {
        public string userName { get; protected set; } = "";
        public string id { get; protected set; } = "0";
        public UserState state { get; protected set; } = UserState.Offline;
    }

    public class LocalUser : UserProfile, ILocalUser
    {
        public bool authenticated => false;
        public void Authenticate(Action<bool> callback) => callback?.Invoke(false);
        public void Authenticate(Action<bool, string> callback) => callback?.Invoke(false, "No social platform");
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    public static class GameCenterPlatform
    {
        public static void ShowDefaultAchievementCompletionBanner(bool value) { }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        static readonly SocialPlatforms.Impl.LocalUser s_localUser = new SocialPlatforms.Impl.LocalUser();
        public static SocialPlatforms.ILocalUser localUser => s_localUser;
        public static void ReportScore(long score, string board, Action<bool> callback) => callback?.Invoke(false);
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => callback?.Invoke(false);
        public static void ShowLeaderboardUI() { }
        public static void ShowAchievementsUI() { }
    }
}
