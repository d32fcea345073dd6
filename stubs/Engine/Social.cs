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

        public static ILocalUser localUser
        {
            get { return _active.localUser; }
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string id { get; }
        UserState state { get; }
        Texture2D image { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        IUserProfile[] friends { get; }
        bool authenticated { get; }
    }

    public enum UserState
    {
        Online,
        Offline,
        Playing
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    public class UserProfile : IUserProfile
    {
        public string id { get; protected set; } = "0";
        public UserState state { get; protected set; } = UserState.Offline;
        public Texture2D image { get; protected set; }
    }

    public class LocalUser : UserProfile, ILocalUser
    {
        public IUserProfile[] friends { get { return new IUserProfile[0]; } }
        public bool authenticated { get; private set; }
    }
}

namespace UnityEngine.SocialPlatforms
{
    /// <summary>Unity's platform where none is available: nothing signs in.</summary>
    public class Local : ISocialPlatform
    {
        private readonly Impl.LocalUser _user = new Impl.LocalUser();

        public ILocalUser localUser { get { return _user; } }
    }
}
