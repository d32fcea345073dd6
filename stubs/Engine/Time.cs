// Stand-in for Unity's UnityEngine.Time: each frame advances a fixed 1/60 s step scaled by timeScale; no wall clock (engine not rebuilt).
namespace UnityEngine
{
    public static class Time
    {
        /// <summary>The fixed step of one frame, in seconds.</summary>
        public const float FrameStep = 1f / 60f;

        internal static double s_time;
        internal static double s_unscaledTime;
        internal static double s_realtime;
        internal static double s_levelLoadTime;
        private static float _deltaTime = FrameStep;
        private static float _unscaledDeltaTime = FrameStep;
        private static float _timeScale = 1f;
        private static int _frameCount;

        public static float time { get { return (float)s_time; } }
        public static float realtimeSinceStartup { get { return (float)s_realtime; } }
        public static float deltaTime { get { return _deltaTime; } }
        public static float unscaledDeltaTime { get { return _unscaledDeltaTime; } }
        public static int frameCount { get { return _frameCount; } }

        public static float timeScale
        {
            get { return _timeScale; }
            set
            {
                if (value < 0f)
                {
                    Debug.LogError("Time.timeScale is out of range. The value cannot be less than 0.0.");
                    return;
                }
                _timeScale = value;
            }
        }

        internal static void Reset()
        {
            _frameCount = 0;
            s_time = 0;
            s_unscaledTime = 0;
            s_realtime = 0;
            s_levelLoadTime = 0;
            _timeScale = 1f;
            _deltaTime = FrameStep;
            _unscaledDeltaTime = FrameStep;
        }

        /// <summary>
        /// Each frame adds the fixed 1/60 s step, so realtimeSinceStartup counts frames rather than
        /// wall-clock time, unlike Unity, which reads the real elapsed time.
        /// </summary>
        internal static void Advance()
        {
            _frameCount++;
            _unscaledDeltaTime = FrameStep;
            _deltaTime = FrameStep * _timeScale;
            s_time += _deltaTime;
            s_unscaledTime += FrameStep;
            s_realtime += FrameStep;
        }
    }
}
