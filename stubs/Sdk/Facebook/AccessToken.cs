// Stand-in for the Facebook SDK for Unity's Facebook.Unity.AccessToken (sign-in is not rebuilt).
using System.Collections.Generic;

namespace Facebook.Unity
{
    /// <summary>
    /// A signed-in user's token. Nobody signs in here, so CurrentAccessToken stays null.
    /// </summary>
    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string UserId { get; private set; }

        public IEnumerable<string> Permissions { get; private set; }
    }
}
