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
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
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
    }

    public class LocalUser : UserProfile, ILocalUser
    {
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
