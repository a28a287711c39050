// Stand-in for UnityEngine.Light (Unity engine): lights nothing; keeps its colour and intensity.
namespace UnityEngine
{
    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
    }
}
