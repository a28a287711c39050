// Stand-in for UnityEngine.Renderer (Unity engine): base of the components that draw; keeps its material.
namespace UnityEngine
{
    public class Renderer : Component
    {
        public Material material { get; set; }
    }
}
