// Stand-in for UnityEngine.Time: game time advanced by the stand-in loop in fixed steps.
namespace UnityEngine
{
    public static class Time
    {
        static float _timeScale = 1f;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad { get { return time - _levelLoadTime; } }
        public static float fixedTime { get { return time; } }
        public static float fixedUnscaledTime { get { return unscaledTime; } }
        public static float fixedDeltaTime { get; set; } = EngineLoop.FrameStep;
        /// <summary>
        /// There is no smoothing here: this equals deltaTime, while Unity returns a smoothed value.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get; private set; }
        public static float timeScale { get { return _timeScale; } set { _timeScale = Mathf.Max(0f, value); } }

        static float _levelLoadTime;

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            unscaledTime += step;
            // This advances by the loop's step, not by the wall clock as Unity's does.
            realtimeSinceStartup += step;
            deltaTime = step * _timeScale;
            time += deltaTime;
        }

        internal static void MarkLevelLoaded() { _levelLoadTime = time; }

        internal static void ResetClock()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = _levelLoadTime = 0f;
            frameCount = 0;
            _timeScale = 1f;
        }
    }
}
