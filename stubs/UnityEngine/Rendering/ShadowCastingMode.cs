// Stand-in for UnityEngine.Rendering.ShadowCastingMode (Unity engine): whether a draw casts shadows.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        ShadowsOnly = 3
    }
}
