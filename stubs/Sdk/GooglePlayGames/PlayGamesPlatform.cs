// Stand-in for Google Play Games' GooglePlayGames.PlayGamesPlatform (sign-in is not rebuilt).
using System;
using Sdk;

namespace GooglePlayGames
{
    /// <summary>
    /// No Play Games account on this machine: sign-in and achievement reports answer false on a later frame.
    /// </summary>
    public class PlayGamesPlatform
    {
        private static PlayGamesPlatform _instance;

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new PlayGamesPlatform();
                return _instance;
            }
        }

        public void Authenticate(Action<bool> callback)
        {
            Authenticate(callback, false);
        }

        public void Authenticate(Action<bool> callback, bool silent)
        {
            Answer(callback, false);
        }

        public void SignOut()
        {
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Answer(callback, false);
        }

        private static void Answer(Action<bool> callback, bool result)
        {
            if (callback != null)
                LaterFrame.Run(() => callback(result));
        }
    }
}
