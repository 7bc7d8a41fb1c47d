// Stand-in for UnityEngine.Time: game and real time advanced by EngineLoop.Frame (deterministic).
using System;

namespace UnityEngine
{
    public static class Time
    {
        internal static double _time;
        internal static double _realtime;
        internal static double _levelLoadTime;
        internal static float _deltaTime = 1f / 30f;
        internal static int _frameCount;
        private static float _timeScale = 1f;

        public static float time { get { return (float)_time; } }
        public static float deltaTime { get { return _deltaTime; } }
        public static float unscaledDeltaTime { get { return EngineLoop.FrameStep; } }
        public static float realtimeSinceStartup { get { return (float)_realtime; } }
        public static float timeSinceLevelLoad { get { return (float)(_time - _levelLoadTime); } }
        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale
        {
            get { return _timeScale; }
            set
            {
                // This stub rejects only negative values, unlike Unity, which also refuses values
                // above 100 with this same error and keeps the old scale.
                if (value < 0f)
                {
                    Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100.");
                    return;
                }
                _timeScale = value;
            }
        }

        internal static void Reset()
        {
            _time = 0.0;
            _realtime = 0.0;
            _levelLoadTime = 0.0;
            _timeScale = 1f;
            _frameCount = 0;
            _deltaTime = EngineLoop.FrameStep;
            fixedDeltaTime = 0.02f;
        }
    }
}
