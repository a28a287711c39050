// Stand-in for UnityEngine.QualitySettings (Unity engine): quality levels and shadow/sync settings, kept.
namespace UnityEngine
{
    public static class QualitySettings
    {
        /// <summary>
        /// The level is fixed here, whereas Unity returns the level chosen in the settings.
        /// </summary>
        private static readonly int _level = 3;

        public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };

        public static ShadowProjection shadowProjection { get; set; } = ShadowProjection.StableFit;
        public static int shadowCascades { get; set; } = 4;
        public static float shadowDistance { get; set; } = 150f;
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;

        public static int GetQualityLevel()
        {
            return _level;
        }
    }
}
