// Stand-in for UnityEngine.ShadowProjection (Unity engine): how directional shadows are projected.
namespace UnityEngine
{
    public enum ShadowProjection
    {
        CloseFit = 0,
        StableFit = 1
    }
}
