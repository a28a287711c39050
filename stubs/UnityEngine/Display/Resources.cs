// Stand-in for UnityEngine.Resources (Unity engine): asset memory; nothing to unload here.
namespace UnityEngine
{
    public static class Resources
    {
        public static void UnloadUnusedAssets()
        {
        }
    }
}
