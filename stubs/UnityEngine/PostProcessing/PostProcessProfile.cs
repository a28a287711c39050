// Stand-in for UnityEngine.Rendering.PostProcessing.PostProcessProfile (Post Processing Stack v2): a profile asset, only referenced.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessProfile : ScriptableObject
    {
    }
}
