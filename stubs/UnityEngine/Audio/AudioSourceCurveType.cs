// Stand-in for UnityEngine.AudioSourceCurveType (Unity engine): which curve of an AudioSource is set.
namespace UnityEngine
{
    public enum AudioSourceCurveType
    {
        /// <summary>
        /// Unity also has SpatialBlend, ReverbZoneMix and Spread.
        /// </summary>
        CustomRolloff = 0
    }
}
