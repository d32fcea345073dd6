// Stand-in for Unity's UnityEngine.Social and UnityEngine.SocialPlatforms: a local platform with no signed-in user
// (authenticate answers false) (engine not rebuilt).
using System;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;

namespace UnityEngine
{
    public static class Social
    {
        private static ISocialPlatform _active = new Local();

        public static ISocialPlatform Active
        {
            get { return _active; }
            set { _active = value ?? new Local(); }
        }

        public static ILocalUser localUser
        {
            get { return _active.localUser; }
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            _active.ReportProgress(achievementID, progress, callback);
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            _active.ReportScore(score, board, callback);
        }

        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            _active.LoadAchievements(callback);
        }

        public static void ShowAchievementsUI()
        {
            _active.ShowAchievementsUI();
        }

        public static void ShowLeaderboardUI()
        {
            _active.ShowLeaderboardUI();
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
        bool isFriend { get; }
        UserState state { get; }
        Texture2D image { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
        void Authenticate(Action<bool, string> callback);
        void LoadFriends(Action<bool> callback);
        IUserProfile[] friends { get; }
        bool authenticated { get; }
        bool underage { get; }
    }

    public enum UserState
    {
        Online,
        Offline,
        Playing
    }

    public interface IAchievement
    {
        void ReportProgress(Action<bool> callback);
        string id { get; set; }
        double percentCompleted { get; set; }
        bool completed { get; }
        bool hidden { get; }
        DateTime lastReportedDate { get; }
    }

    public interface ILeaderboard
    {
        string id { get; set; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void LoadAchievements(Action<IAchievement[]> callback);
        void ReportScore(long score, string board, Action<bool> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
        void Authenticate(ILocalUser user, Action<bool> callback);
        void Authenticate(ILocalUser user, Action<bool, string> callback);
        bool GetLoading(ILeaderboard board);
    }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    public class UserProfile : IUserProfile
    {
        public string userName { get; protected set; } = "Uninitialized";
        public string id { get; protected set; } = "0";
        public bool isFriend { get; protected set; }
        public UserState state { get; protected set; } = UserState.Offline;
        public Texture2D image { get; protected set; }
    }

    public class LocalUser : UserProfile, ILocalUser
    {
        public IUserProfile[] friends { get { return new IUserProfile[0]; } }
        public bool authenticated { get; private set; }
        public bool underage { get { return false; } }

        public void Authenticate(Action<bool> callback)
        {
            Social.Active.Authenticate(this, callback);
        }

        public void Authenticate(Action<bool, string> callback)
        {
            Social.Active.Authenticate(this, callback);
        }

        public void LoadFriends(Action<bool> callback)
        {
            callback?.Invoke(false);
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    /// <summary>Unity's platform where none is available: nothing signs in.</summary>
    public class Local : ISocialPlatform
    {
        private readonly Impl.LocalUser _user = new Impl.LocalUser();

        public ILocalUser localUser { get { return _user; } }
        public void ReportProgress(string achievementID, double progress, Action<bool> callback) { callback?.Invoke(false); }
        public void LoadAchievements(Action<IAchievement[]> callback) { callback?.Invoke(new IAchievement[0]); }
        public void ReportScore(long score, string board, Action<bool> callback) { callback?.Invoke(false); }
        public void ShowAchievementsUI() { }
        public void ShowLeaderboardUI() { }
        public void Authenticate(ILocalUser user, Action<bool> callback) { callback?.Invoke(false); }
        public void Authenticate(ILocalUser user, Action<bool, string> callback) { callback?.Invoke(false, "No social platform"); }
        public bool GetLoading(ILeaderboard board) { return false; }
    }
}
