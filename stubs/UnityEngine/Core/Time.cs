// Stand-in for UnityEngine.Time (Unity engine): simulated clock with a fixed 1/60 s frame step.
namespace UnityEngine
{
    public static class Time
    {
        public const float FrameStep = 1f / 60f;

        private static float _timeScale = 1f;

        public static float timeScale
        {
            get { return _timeScale; }
            set { _timeScale = value < 0f ? 0f : value; }
        }

        public static float deltaTime { get; private set; } = FrameStep;
        public static float unscaledDeltaTime { get; private set; } = FrameStep;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = FrameStep;
            deltaTime = FrameStep * _timeScale;
            time += deltaTime;
            unscaledTime += FrameStep;
            realtimeSinceStartup += FrameStep;
        }

        // The clocks keep running: in one process they never go back, and the game's statics keep times read from them.
        internal static void Reset()
        {
            _timeScale = 1f;
            deltaTime = FrameStep;
            unscaledDeltaTime = FrameStep;
            fixedDeltaTime = 0.02f;
        }
    }
}
