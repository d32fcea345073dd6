// Stand-in for Unity's UnityEngine.Playables (PlayableDirector, PlayState, DirectorWrapMode) (engine not rebuilt).
// Headless there is no timeline asset: a director plays a timeline of `duration` seconds, its time advancing with the frames.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing, Delayed }

    public enum DirectorWrapMode { Hold, Loop, None }

    public enum DirectorUpdateMode { DSPClock, GameTime, UnscaledGameTime, Manual }

    public class PlayableDirector : Behaviour
    {
        private static readonly List<PlayableDirector> s_directors = new List<PlayableDirector>();
        private static bool s_hooked;

        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private DirectorWrapMode m_WrapMode = DirectorWrapMode.None;
        [SerializeField] private DirectorUpdateMode m_TimeUpdateMode = DirectorUpdateMode.GameTime;
        [SerializeField] private double m_InitialTime;
        /// <summary>Length of the (absent) timeline asset, in seconds.</summary>
        [SerializeField] private double m_Duration = 3.0;

        [NonSerialized] private bool _autoPlayed;
        [NonSerialized] private bool _wasActive;
        [NonSerialized] private PlayState _state = PlayState.Paused;
        [NonSerialized] private double _time;

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> stopped;

        public double duration { get { return m_Duration; } }
        public PlayState state { get { return _state; } }

        public PlayableDirector()
        {
            s_directors.Add(this);
            if (!s_hooked)
            {
                s_hooked = true;
                FrameHooks.Register(UpdateAll);
            }
        }

        public void Play()
        {
            _autoPlayed = true;
            if (_state == PlayState.Playing)
            {
                return;
            }
            _state = PlayState.Playing;
            played?.Invoke(this);
        }

        /// <summary>Back to the initial time, Paused (Unity reports a stopped director as Paused).</summary>
        public void Stop()
        {
            bool wasPlaying = _state == PlayState.Playing;
            _state = PlayState.Paused;
            _time = m_InitialTime;
            if (wasPlaying)
            {
                stopped?.Invoke(this);
            }
        }

        /// <summary>
        /// Per frame: playOnAwake starts a director once it is active, deactivating stops it; a playing one advances
        /// and wraps at the end (a director that was never in an active scene object, such as a placeholder, plays when told).
        /// </summary>
        private static void UpdateAll()
        {
            s_directors.RemoveAll(d => d == null);
            foreach (PlayableDirector d in s_directors.ToArray())
            {
                bool activeNow = d.isActiveAndEnabled;
                if (!activeNow && d._wasActive)
                {
                    d.Stop();
                    d._autoPlayed = false;
                }
                d._wasActive = activeNow;
                if (activeNow && !d._autoPlayed && d.m_PlayOnAwake)
                {
                    d._time = d.m_InitialTime;
                    d.Play();
                    continue;
                }
                if (d._state != PlayState.Playing || d.m_TimeUpdateMode == DirectorUpdateMode.Manual)
                {
                    continue;
                }
                d._time += d.m_TimeUpdateMode == DirectorUpdateMode.GameTime ? Time.deltaTime : Time.unscaledDeltaTime;
                if (d._time < d.m_Duration)
                {
                    continue;
                }
                switch (d.m_WrapMode)
                {
                    case DirectorWrapMode.Loop:
                        d._time = d.m_Duration > 0.0 ? d._time % d.m_Duration : 0.0;
                        break;
                    case DirectorWrapMode.Hold:
                        d._time = d.m_Duration;
                        break;
                    default:
                        d.Stop();
                        break;
                }
            }
        }
    }
}
