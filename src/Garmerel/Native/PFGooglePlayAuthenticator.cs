/*
 * Tracks Google Play Games sign-in and keeps two flags, authenticated and declined, in PlayerPrefs
 * so they survive restarts. At game start a silent sign-in is tried. If it fails for a player who
 * is neither authenticated nor declined, an explicit sign-in follows, and its outcome sets both
 * flags. SetAuthenticated raises AuthAttemptDone on every result, but raises AuthChanged only when
 * the stored flag flips.
 */
using System;
using UnityEngine;

namespace Garmerel.Native
{
    public class PFGooglePlayAuthenticator
    {
        private Action<bool> _gameStartAuthCallback;

        public event Action<bool> AuthAttemptDone;
        public event Action<bool> AuthChanged;

        public static PFGooglePlayAuthenticator Instance { get; private set; }

        public bool IsAuthenticated { get; private set; }
        public bool IsAuthDeclined { get; private set; }

        /// <summary>
        /// Each construction replaces the static Instance; missing PlayerPrefs keys read as 0, so a
        /// fresh install starts neither authenticated nor declined.
        /// </summary>
        public PFGooglePlayAuthenticator()
        {
            Instance = this;

            IsAuthenticated = PlayerPrefs.GetInt("isAuthenticated") == 1;
            IsAuthDeclined = PlayerPrefs.GetInt("isAuthDeclined") == 1;
        }

        public void TryAuthenticateOnGameStart(Action<bool> gameStartAuthCallback)
        {
            _gameStartAuthCallback = gameStartAuthCallback;

            // The true argument asks for the silent flow, which shows no sign-in UI.
            GooglePlayGames.PlayGamesPlatform.Instance.Authenticate(OnSilentAuthDone, true);
        }

        public void TryAuthenticateExplicitly()
        {
            GooglePlayGames.PlayGamesPlatform.Instance.Authenticate(OnExplicitAuthDone);
        }

        public void SignOut()
        {
            GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
            SetAuthenticated(false);
            SetAuthDeclined(true);
        }

        /// <summary>
        /// On failure, a previously authenticated player is marked signed out, a player not
        /// declined is prompted explicitly, and a declined player only gets false from the
        /// game-start callback, with both flags unchanged.
        /// </summary>
        private void OnSilentAuthDone(bool isSuccess)
        {
            if (isSuccess)
            {
                SetAuthenticated(true);
            }
            else
            {
                if (IsAuthenticated)
                {
                    SetAuthenticated(false);
                }
                else
                {
                    if (IsAuthDeclined == false)
                    {
                        TryAuthenticateExplicitly();
                    }
                    else
                    {
                        if (IsAuthDeclined && _gameStartAuthCallback != null)
                            _gameStartAuthCallback(false);
                    }
                }
            }
        }

        /// <summary>
        /// A failed explicit attempt marks the player declined, so later game starts skip the
        /// explicit prompt; a success clears that mark.
        /// </summary>
        private void OnExplicitAuthDone(bool isSuccess)
        {
            SetAuthenticated(isSuccess);
            SetAuthDeclined(!isSuccess);
        }

        private void SetAuthDeclined(bool value)
        {
            IsAuthDeclined = value;
            PlayerPrefs.SetInt("isAuthDeclined", Convert.ToInt32(value));
        }

        private void SetAuthenticated(bool value)
        {
            if (AuthAttemptDone != null)
                AuthAttemptDone(value);

            // The game-start callback is never cleared, so it also receives later results, such as
            // from an explicit sign-in or SignOut.
            if (_gameStartAuthCallback != null)
                _gameStartAuthCallback(value);

            if (IsAuthenticated == value)
                return;

            IsAuthenticated = value;
            PlayerPrefs.SetInt("isAuthenticated", Convert.ToInt32(value));

            if (AuthChanged != null)
                AuthChanged(value);
        }
    }
}
